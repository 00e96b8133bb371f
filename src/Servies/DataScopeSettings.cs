/*
 * Holds minimum and maximum display counts, a maximum display times value and an array of count
 * labels, all set once in the constructor.
 */
namespace QTouch.Servies
{
    public class DataScopeSettings
    {
        public DataScopeSettings(int minDisplayCount, int maxDisplayCount, int maxDisplayTimes, int[] displayCountLabel)
        {
            MinDisplayCount = minDisplayCount;
            MaxDisplayCount = maxDisplayCount;
            MaxDisplayTimes = maxDisplayTimes;
            DisplayCountLabel = displayCountLabel;
        }

        public int MinDisplayCount { get; private set; }
        
        public int MaxDisplayCount { get; private set; }

        public int MaxDisplayTimes { get; private set; }

        /// <summary>
        /// The label array is kept by reference, so later changes made by the caller show through.
        /// </summary>
        public int[] DisplayCountLabel { get; private set; }
    }
}
