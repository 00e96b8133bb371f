namespace QTouch.ViewModel
{
    /// <summary>
    /// 訊息框的種類
    /// </summary>
    public enum MessageBoxType
    {
        /// <summary>
        /// 初始值
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// 顯示錯誤訊息
        /// </summary>
        Error = 0,
        /// <summary>
        /// 顯示警告訊息
        /// </summary>
        Warning,
        /// <summary>
        /// 顯示正確訊息
        /// </summary>
        Information,
        /// <summary>
        /// 顯示問題訊息
        /// </summary>
        Question,
    }
}
