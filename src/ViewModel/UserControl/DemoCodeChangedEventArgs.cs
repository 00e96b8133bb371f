/*
 * Event arguments carrying the demo code item that became selected, fixed at construction.
 */
using System;
using QTouch.Servies;

namespace QTouch.ViewModel.UserControl
{
    public class DemoCodeChangedEventArgs : EventArgs
    {
        public DemoCodeChangedEventArgs(DemoCodeItem demoCodeItem)
        {
            DemoCodeItem = demoCodeItem;
        }

        public DemoCodeItem DemoCodeItem { get; private set; }
    }
}
