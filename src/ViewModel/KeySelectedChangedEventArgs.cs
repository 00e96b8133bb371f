/*
 * Event data carrying the index of the newly selected key, fixed at construction.
 */
using System;

namespace QTouch.ViewModel
{
    /// <summary>
    /// 選擇的按鍵改變
    /// </summary>
    public class KeySelectedChangedEventArgs : EventArgs
    {
        public KeySelectedChangedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }
}
