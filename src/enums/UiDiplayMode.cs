namespace QTouch.enums
{
    /// <summary>
    /// 要開啟的Phone類別
    /// </summary>
    public enum UiDiplayMode
    {
        /// <summary>
        /// 未知或介面關閉
        /// </summary>
        UnKnow = 0,
        /// <summary>
        /// 補GUI，使用於QTouch
        /// </summary>
        NY8TMAutoGeneration = 1,
        /// <summary>
        /// NY8TM_PHONE-PC 的類別
        /// </summary>
        NY8TM = 2,
        /// <summary>
        /// NY9TM
        /// </summary>
        NY9T = 3,
        /// <summary>
        /// NY9TS
        /// </summary>
        NY9TS = 4,

        /// <summary>
        /// Explicit values keep the numbering unbroken: Nx1 and Nx1EF take 5 and 6, between NY9TS
        /// and NY8T.
        /// </summary>
        Nx1 = 5,
        Nx1EF = 6,
        /// <summary>
        /// NY8T
        /// </summary>
        NY8T = 7,
        /// <summary>
        /// NY8TE
        /// </summary>
        NY8TE = 8
    }
}
