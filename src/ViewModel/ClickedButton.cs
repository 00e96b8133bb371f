namespace QTouch.ViewModel
{
    /// <summary>
    /// 訊息框按了哪個按鈕。
    /// 用來取代MessageBoxResult。
    /// </summary>
    public enum ClickedButton
    {
        /// <summary>
        /// 初始值
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// 確認
        /// </summary>
        Ok,
        /// <summary>
        /// 否
        /// </summary>
        No,
        /// <summary>
        /// 取消
        /// </summary>
        Cancel
    }
}
