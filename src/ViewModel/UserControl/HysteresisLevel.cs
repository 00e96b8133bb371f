namespace QTouch.ViewModel.UserControl
{
    /// <summary>
    /// 每個Key都有一個自動補償功能 此狀態是啟用 切換為關閉
    /// </summary>
    public enum HysteresisLevel
    {
        /// <summary>
        /// 停用
        /// </summary>
        DISABLE,
        /// <summary>
        /// 小
        /// </summary>
        SMALL,
        /// <summary>
        /// 大
        /// </summary>
        LARGE,
        /// <summary>
        /// 未知
        /// </summary>
        UNKNOWN = -1
    }
}
