namespace QTouch.ViewModel
{
    /// <summary>
    /// 主要用于CustomerCalibration
    /// 為了區分不同的Calibration的巨集程式用。
    /// </summary>
    public enum CalibrationType
    {
        /// <summary>
        /// 一般的Calibration
        /// </summary>
        Normal,
        /// <summary>
        /// external sensor (Not in the IC) and Cs values
        /// </summary>
        ExternalC,
        /// <summary>
        /// 開啟Bic也要做
        /// </summary>
        BigC,
        /// <summary>
        /// 會減緩運作，大C相關
        /// </summary>
        GroupBigC,
        /// <summary>
        /// 未知
        /// </summary>
        Unknown
    }
}
