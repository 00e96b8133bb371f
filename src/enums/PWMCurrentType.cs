namespace QTouch.enums
{
    /// <summary>
    /// PWM電流 類別
    /// </summary>
    public enum PWMCurrentType
    {
        /// <summary>
        /// The numeric values are set explicitly, so reordering members does not change them.
        /// </summary>
        Ultra = 0,
        Large = 1,
        Normal = 2
    }
}
