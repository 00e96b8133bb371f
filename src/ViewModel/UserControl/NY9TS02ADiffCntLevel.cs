namespace QTouch.ViewModel.UserControl
{
    /// <summary>
    /// 差分碼流 的設定程度
    /// </summary>
    public enum NY9TS02ADiffCntLevel
    {
        /// <summary>
        /// 8差分碼流
        /// </summary>
        Cnt8,
        /// <summary>
        /// 12差分碼流
        /// </summary>
        Cnt12,
        /// <summary>
        /// 20差分碼流
        /// </summary>
        Cnt20,
        /// <summary>
        /// 30差分碼流
        /// </summary>
        Cnt30,
        /// <summary>
        /// 40差分碼流
        /// </summary>
        Cnt40,
        /// <summary>
        /// 52差分碼流
        /// </summary>
        Cnt52,
        /// <summary>
        /// 62差分碼流
        /// </summary>
        Cnt62,
        /// <summary>
        /// 72差分碼流
        /// </summary>
        Cnt72,
        /// <summary>
        /// 96差分碼流
        /// </summary>
        Cnt96,
        /// <summary>
        /// 126差分碼流
        /// </summary>
        Cnt126,
        /// <summary>
        /// 未知type
        /// </summary>
        Unknown = -1
    }
}
