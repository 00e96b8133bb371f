namespace QTouch.ViewModel
{
    /// <summary>
    /// 訊息框的按鈕種類
    /// </summary>
    public enum MessageBoxButtonType
    {
        /// <summary>
        /// 初始值
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Ok按鈕
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Ok 與 Cancel 按鈕
        /// </summary>
        OkCancel,
        /// <summary>
        /// 確認按鈕與取消按鈕。
        /// </summary>
        YesNo,
        /// <summary>
        /// 確認按鈕，否按鈕與取消按紐。 
        /// </summary>
        YesNoCancel
    }
}
