/*
 * Shows a countdown and scan progress window over a TimerViewModel built from a count, a start
 * index and two chip flags. The view model resizes and closes the window through callbacks.
 * Callers push scan settings and register break, pause, start-scan and finish actions through
 * setters. Each setter casts DataContext directly, so a DataContext of another type throws
 * InvalidCastException, and a null one throws NullReferenceException at member access.
 */
using System;
using System.Windows;
using QTouch.ViewModel;

namespace QTouch.View
{
    public partial class TimerWindow
    {
        public TimerWindow(int count, int startIndex, bool isNY9TS02A = false, bool isNx1 = false)
        {
            InitializeComponent();
            var vm = new TimerViewModel(count, startIndex, isNY9TS02A, isNx1);
            DataContext = vm;
            vm.CloseAction = () => Close();
            vm.SetWindowHeightAction = height => Height = height;
            vm.SetWindowWidthAction = width => Width = width;
        }

        public void SetTimes(int times)
        {
            ((TimerViewModel)DataContext).ExeTimes = times;
        }

        public void SetTickCount(int count)
        {
            ((TimerViewModel)DataContext).TickCount = count;
        }

        /// <summary>
        /// Sets both ends of the scan range on the view model together.
        /// </summary>
        public void SetScanRange(string firstKey, string lastKey)
        {
            var vm = (TimerViewModel)DataContext;
            vm.FirstKeyString = firstKey;
            vm.LastKeyString = lastKey;
        }

        public void SetScanType(ScanType scanType)
        {
            ((TimerViewModel)DataContext).ScanType = scanType;
        }

        public void SetBreakAction(Action action)
        {
            ((TimerViewModel)DataContext).BreakAction = action;
        }

        public void SetPauseAction(Action action)
        {
            ((TimerViewModel)DataContext).PauseAction = action;
        }

        public void SetStartScanAction(Action action)
        {
            ((TimerViewModel)DataContext).StartScanAction = action;
        }

        public void SetIsDownloadState(bool isDownloadState)
        {
            ((TimerViewModel)DataContext).IsDownloadState = isDownloadState;
        }

        /// <summary>
        /// Only starts the view model's countdown; the settings and actions it uses must already
        /// have been set through the methods above.
        /// </summary>
        public void StartCountDown()
        {
            ((TimerViewModel)DataContext).StartCountDown();
        }

        public void SetScanFinishAction(Action action)
        {
            ((TimerViewModel)DataContext).ScanFinishAction = action;
        }

        public void SetScanCountNx1(int scanCount)
        {
            ((TimerViewModel)DataContext).ScanCountNX1 = scanCount;
        }

        /// <summary>
        /// Every close, by any route, calls BreakAction and then StartScanAction, so both must be
        /// set beforehand or closing throws NullReferenceException.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            var vm = (TimerViewModel)DataContext;
            vm.BreakAction();
            vm.StartScanAction();
        }
    }
}
