/*
 * A selectable option that is either a define value with display text or an integer range with a
 * step, depending on the constructor used; the other fields keep their defaults.
 */
namespace QTouch.Servies
{
    public class OptionItem
    {
        public string DefineValue { get; internal set; }

        public string DisplayValue { get; internal set; }

        public int MinValue { get; internal set; }
        
        public int MaxValue { get; internal set; }
        
        public int Increment { get; internal set; }

        public OptionItem(string defineValue, string displayValue) 
        {
            DefineValue = defineValue;
            DisplayValue = displayValue;
        }

        public OptionItem(int minValue, int maxValue, int increment) 
        {
            MinValue = minValue;
            MaxValue = maxValue;
            Increment = increment;
        }

        /// <summary>
        /// Items built by the range constructor return null here.
        /// </summary>
        public override string ToString()
        {
            return DisplayValue;
        }
    }
}
