/*
 * Carries calibration results and per-key settings into the simulation window. The per-key lists
 * are parallel, so index i in every list refers to the same key or pin. As the main view model
 * builds it, a normal body fills only NoTouchData, ThresholdData and EnlargeOption and leaves the
 * demo code settings null. A demo code body fills every per-pin list instead.
 */
using System;
using System.Collections.Generic;
using QTouch.enums;
using QTouch.Servies;

namespace QTouch.ViewModel
{
    /// <summary>
    /// 校正結果交給模擬視窗的資料
    /// </summary>
    /// <remarks>
    /// EnableStatus 為空表示一般 NY9T body; 有內容表示 demo code body, 此時以各腳位的位址讀寫裝置。
    /// </remarks>
    public class CalibrationToSimulateDataBridge
    {
        /// <summary>
        /// For normal bodies this is taken from the current key count rather than from the list
        /// lengths. For demo code bodies it equals the number of pins.
        /// </summary>
        public int KeyNumber { get; set; }

        public List<string> KeyNameList { get; } = new List<string>();

        public UiDiplayMode UiDisplayMode { get; set; }

        /// <summary>
        /// "ByRef" 或 "ByKey"
        /// </summary>
        public string CalibrationType { get; set; }

        /// <summary>
        /// 各按鍵的放大倍數 "x1" / "x2" / "x4"
        /// </summary>
        public List<string> EnlargeOption { get; } = new List<string>();

        public List<bool> EnableStatus { get; } = new List<bool>();

        public List<int> NoTouchData { get; } = new List<int>();

        public List<int> ThresholdData { get; } = new List<int>();

        public List<int> ThresholdMaxData { get; } = new List<int>();

        public List<int> ThresholdMinData { get; } = new List<int>();

        public List<int> ExtraCapData { get; } = new List<int>();

        public List<int> ExtraCapMaxData { get; } = new List<int>();

        public List<int> ExtraCapMinData { get; } = new List<int>();

        public DataScopeSettings DataScopeSettings { get; set; }

        public UpdateTouchBackgroundSettings UpdateTouchBackgroundSetting { get; set; }

        public InKeySettings InKeyBackgroundSetting { get; set; }

        public int CalibrationCodeBreakAddress { get; set; }

        /// <summary>
        /// Read address per pin, aligned by index with ThresholdReadBytes, which gives the byte
        /// count to read.
        /// </summary>
        public List<int> ThresholdReadAddress { get; } = new List<int>();

        public List<int> ThresholdReadBytes { get; } = new List<int>();

        /// <summary>
        /// (位址, 位元); 位址 0xFF 表示沒有
        /// </summary>
        public List<Tuple<byte, byte>> TouchEnableWriteAddress { get; } = new List<Tuple<byte, byte>>();

        /// <summary>
        /// Same (address, bit) layout as TouchEnableWriteAddress, one entry per pin.
        /// </summary>
        public List<Tuple<byte, byte>> ExtraCapWriteAddress { get; } = new List<Tuple<byte, byte>>();
    }
}
