namespace QTouch.ViewModel
{
    /// <summary>
    /// 模擬按鍵是否被Touch
    /// </summary>
    public enum TouchType
    {
        /// <summary>
        /// Not touch
        /// </summary>
        NoTouch,
        /// <summary>
        /// Is touch
        /// </summary>
        Touch,
        /// <summary>
        /// 未知
        /// </summary>
        Unknown
    }
}
