namespace QTouch.ViewModel
{
    /// <summary>
    /// ICE設備可用的模式
    /// </summary>
    public enum EnlargeMode
    {
        /// <summary>
        /// 一倍減敏
        /// </summary>
        x1 = 0,
        /// <summary>
        /// 2,4倍
        /// </summary>
        x2x4,
        /// <summary>
        /// 未知
        /// </summary>
        Unknown
    }
}
