namespace QTouch.ViewModel
{
    /// <summary>
    /// 設備的狀態
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// 未知的狀態
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 設備沒有連線.
        /// </summary>
        Disconnect,
        /// <summary>
        /// 設備已經連線.
        /// </summary>
        Connected,
        /// <summary>
        /// 設備正在掃描中.
        /// </summary>
        Scanning
    }
}
