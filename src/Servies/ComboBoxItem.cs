/*
 * An immutable display/value pair for option lists. ToString returns the display name, so controls
 * that show items as text list that name.
 */
namespace QTouch.Servies
{
    /// <summary>
    /// 下拉選單的一個項目
    /// </summary>
    public class ComboBoxItem
    {
        public ComboBoxItem(string displayName, int value)
        {
            DisplayName = displayName;
            Value = value;
        }

        public string DisplayName { get; private set; }

        public int Value { get; private set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
