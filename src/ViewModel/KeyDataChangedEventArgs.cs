/*
 * Event data for one new scan sample: the key index and the point to plot, both fixed at
 * construction.
 */
using System;
using System.Windows;

namespace QTouch.ViewModel
{
    /// <summary>
    /// 按鍵掃描到新數值; Index 為 -1 時清除所有資料
    /// </summary>
    public class KeyDataChangedEventArgs : EventArgs
    {
        public KeyDataChangedEventArgs(int index, Point dataSource)
        {
            Index = index;
            DataSource = dataSource;
        }

        public int Index { get; private set; }

        public Point DataSource { get; private set; }
    }
}
