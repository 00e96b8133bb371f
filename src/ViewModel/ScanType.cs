namespace QTouch.ViewModel
{
    /// <summary>
    /// Graph Data的依據
    /// </summary>
    public enum ScanType
    {
        /// <summary>
        /// 背景強度
        /// </summary>
        Background,
        /// <summary>
        /// 所有按鍵
        /// </summary>
        AllTouchKey,
        /// <summary>
        /// 單一按鍵
        /// </summary>
        SingleTouchKey,
        /// <summary>
        /// 未知
        /// </summary>
        Unknown
    }
}
