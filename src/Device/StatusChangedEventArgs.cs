using System;
using Nyquest.USBClassLibrary;

namespace QTouch.Device
{
    /// <summary>
    /// 裝置狀態變更事件參數
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="newStatus">裝置新狀態</param>
        public StatusChangedEventArgs(DeviceStatus newStatus)
        {
            // The setter is public, and one instance is passed to every subscriber, so a change
            // made by one handler is seen by later ones.
            NewStatus = newStatus;
        }

        /// <summary>
        /// 裝置新狀態
        /// </summary>
        public DeviceStatus NewStatus { get; set; }
    }
}
