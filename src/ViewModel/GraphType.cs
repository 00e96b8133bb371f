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
        /// 原始數值.
        /// </summary>
        RawData,
        /// <summary>
        /// 與背景值的差.
        /// </summary>
        DeltaReferenceCount,
        /// <summary>
        /// The unknown
        /// </summary>
        UNKNOWN = -1
    }
}
