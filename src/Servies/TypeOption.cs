/*
 * Holds one configurable option. The name and GUI kind are fixed at construction. A default,
 * current, minimum and maximum value with a step serve the up-down form. A list of entries with
 * the chosen one serves the drop-down form.
 */
using System.Collections.Generic;

namespace QTouch.Servies
{
    /// <summary>
    /// 腳位或腳位組的一個選項: up-down 數值或下拉選單
    /// </summary>
    public class TypeOption
    {
        public TypeOption(string name, GuiType guiType)
        {
            Name = name;
            GuiType = guiType;
        }

        public string Name { get; private set; }

        public GuiType GuiType { get; private set; }

        public int DefaultValue { get; set; }

        public int CurrentValue { get; set; }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public int Increment { get; set; }

        /// <summary>
        /// The list instance is created once and never replaced, so callers fill it in place.
        /// </summary>
        public List<ComboBoxItem> Items { get; } = new List<ComboBoxItem>();

        public ComboBoxItem SelectedItem { get; set; }
    }
}
