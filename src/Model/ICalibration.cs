using System.Windows;

namespace QTouch.Model
{
    /// <summary>
    /// 校正取得THR與NoTouch的設定值
    /// </summary>
    internal interface ICalibration
    {
        /// <summary>
        /// 回傳Key的THR數值
        /// </summary>
        int ThresholdData { get; }
        /// <summary>
        /// 回傳Key的NoTouch數值
        /// </summary>
        int NoTouchData { get; }
        /// <summary>
        /// 寫入Key的NoTouch數值
        /// </summary>
        void SetNoTouchData(int value);
    }
}
