using System.Collections.Generic;

namespace QTouch.Servies
{
    /// <summary>
    /// 腳位的一種用法 (例如 Touch Key) 與其選項
    /// </summary>
    public class PinType
    {
        public PinType(string displayName, int value)
        {
            DisplayName = displayName;
            Value = value;
        }

        public string DisplayName { get; private set; }

        public int Value { get; private set; }

        /// <summary>
        /// 是否為觸控按鍵; 觸控按鍵的前兩個選項是 Threshold 與 Extra Cap
        /// </summary>
        public bool IsTouchKey { get; set; }

        public List<TypeOption> Options { get; } = new List<TypeOption>();

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
