namespace QTouch.ViewModel
{
    /// <summary>
    /// 畫出圖的樣式
    /// </summary>
    public enum GraphType
    {
        /// <summary>
        /// 長條圖.
        /// </summary>
        BARCHART,
        /// <summary>
        /// 折線圖.
        /// </summary>
        LINEGRAPTH,
        /// <summary>
        /// The unknown
        /// </summary>
        UNKNOWN = -1
    }
}
