namespace QTouch.ViewModel.UserControl
{
    /// <summary>
    /// NY9TS02A 按鍵編號
    /// </summary>
    public enum NY9TS02AKey
    {
        /// <summary>
        /// TP1_1K
        /// </summary>
        TP1 = 0,
        /// <summary>
        /// TP2_100K
        /// </summary>
        TP2 = 1,
        /// <summary>
        /// unknow
        /// </summary>
        Unknown = -1
    }
}
