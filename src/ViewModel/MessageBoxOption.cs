namespace QTouch.ViewModel
{
    /// <summary>
    /// 訊息框的額外選項
    /// </summary>
    public enum MessageBoxOption
    {
        /// <summary>
        /// 初始值
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// 不再顯示今天的訊息窗
        /// </summary>
        DontShowToday = 0,
        /// <summary>
        /// 重覆執行動作
        /// </summary>
        RepeatAction,
        /// <summary>
        /// 裝置故障排除
        /// </summary>
        DeviceHelp,
    }
}
