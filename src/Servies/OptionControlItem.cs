/*
 * One GUI control within an option group: its GuiType and label, string and integer default and
 * current values, a unit, and its selectable OptionItem entries.
 */
using System.Collections.Generic;

namespace QTouch.Servies
{
    public class OptionControlItem
    {
        public OptionControlItem(GuiType type, string displayLabel)
        {
            Type = type;
            DisplayLabel = displayLabel;
            // The entry list starts empty and is filled in place.
            ItemList = new List<OptionItem>();
        }

        public GuiType Type { get; internal set; }

        public string DisplayLabel { get; internal set; }

        public string DefaultValue { get; set; }
        
        public string Value { get; set; }

        public int DefaultValueInt { get; set; }
        
        public int ValueInt { get; set; }
        
        public string Unit { get; set; }

        public List<OptionItem> ItemList { get; private set; }
    }
}
