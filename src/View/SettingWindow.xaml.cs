/*
 * Hosts a settings dialog whose view model starts from the current countdown, scan-times and
 * display-mode values. After construction, callers register callbacks for countdown and scan-times
 * changes. If the window closes and the view model has not set IsOk, Cancel is called on it.
 */
using System;
using System.Windows;
using QTouch.enums;
using QTouch.ViewModel;

namespace QTouch.View
{
    public partial class SettingWindow
    {
        public SettingWindow(int defaultValue, int defaultScanTimesValue, UiDiplayMode uiDisplayMode)
        {
            InitializeComponent();
            var vm = new SettingViewModel(defaultValue, defaultScanTimesValue, uiDisplayMode);
            DataContext = vm;
            vm.CloseWindwoAction = Close;
        }

        public void SetCountDownValueChangedAction(Action<int> action)
        {
            // Silently does nothing if DataContext is not a SettingViewModel; the scan-times
            // setter below behaves the same.
            var vm = DataContext as SettingViewModel;
            if (vm != null)
                vm.CountDownValueChangedAction = action;
        }

        public void SetScanTimesValueChangedAction(Action<int> action)
        {
            var vm = DataContext as SettingViewModel;
            if (vm != null)
                vm.ScanTimesValueChangedAction = action;
        }

        /// <summary>
        /// Runs however the window is closed; when IsOk is still false the dialog was not
        /// confirmed, so the view model's Cancel is invoked.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            var vm = DataContext as SettingViewModel;
            if (vm != null && !vm.IsOk)
                vm.Cancel();
        }
    }
}
