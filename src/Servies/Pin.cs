using System;
using System.Collections.Generic;

namespace QTouch.Servies
{
    /// <summary>
    /// 一支腳位: 可選的類型, 與模擬時讀寫的位址
    /// </summary>
    public class Pin
    {
        public Pin(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public List<PinType> PinTypes { get; } = new List<PinType>();

        public PinType CurrentPinType { get; set; }

        public PinType DefaultPinType { get; set; }

        /// <summary>
        /// 模擬時讀取按鍵數值的 RAM 位址與位元組數
        /// </summary>
        public int ThresholdReadAddress { get; set; }

        public int ThresholdReadBytes { get; set; }

        /// <summary>
        /// 寫入按鍵啟用狀態的 (位址, 位元); 位址 0xFF 表示沒有
        /// </summary>
        public Tuple<byte, byte> TouchEnableWriteAddress { get; set; }

        /// <summary>
        /// 寫入 Extra Cap 的 (位址, 位元); 位址 0xFF 表示沒有
        /// </summary>
        public Tuple<byte, byte> ExtraCapWriteAddress { get; set; }
    }
}
