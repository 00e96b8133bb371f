namespace QTouch.ViewModel
{
    /// <summary>
    /// NY9TS02A慢掃選項的功能模式
    /// </summary>
    public enum NY9TS02AOptionMode
    {
        /// <summary>
        /// CS校正模式
        /// </summary>
        /// <remarks>
        /// 可以特別顯示較多資訊，可以手動調整BurstCurrent與SlowScanDivider
        /// </remarks>
        NormalMcuMode = 0,
        /// <summary>
        /// 簡易模式
        /// </summary>
        Easy,
        /// <summary>
        /// 未知模式
        /// </summary>
        Unknown,
    }
}
