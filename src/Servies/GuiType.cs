namespace QTouch.Servies
{
    /// <summary>
    /// 數值輸入的控制項GUI類別
    /// </summary>
    public enum GuiType
    {
        /// <summary>
        /// Up Down 控制項
        /// </summary>
        IntegerUpDown,
        /// <summary>
        /// 組合式列表控制項
        /// </summary>
        ComboBox,
        /// <summary>
        /// 未知
        /// </summary>
        Unknow = -1
    }
}
