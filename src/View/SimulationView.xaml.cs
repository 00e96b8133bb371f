/*
 * Hosts a simulation window as a thin shell around a SimulationViewModel, which it builds from the
 * data bridge and UART flag. The view model receives hooks into the window: the current
 * dispatcher, a close action, the window itself as owner, and a focus action. Callers configure it
 * after construction through setters that each do nothing if DataContext is not a
 * SimulationViewModel, and read back the updated bridge or the download flag. On unload the plot's
 * data source is cleared, the device is stopped and any after-close callback runs.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Nyquest.USBClassLibrary;
using QTouch.ViewModel;

namespace QTouch.View
{
    public partial class SimulationView
    {
        public SimulationView(CalibrationToSimulateDataBridge dataBridge, bool isEngineerMode, bool isUARTMode = false)
        {
            InitializeComponent();
            var vm = new SimulationViewModel(dataBridge, isUARTMode);
            vm.IsEngineerMode = isEngineerMode;
            // A non-empty EnableStatus list selects the newer verify view; SimulationResultView
            // uses the same test to decide whether to collapse extra columns.
            vm.UsingNewVerifyView = dataBridge.EnableStatus.Count != 0;
            DataContext = vm;
            // The constructor runs on the UI thread, so this captures the UI dispatcher for the
            // view model.
            vm.MainDispatcher = Dispatcher.CurrentDispatcher;
            vm.CloseAction = Close;
            vm.OwnerWindow = this;
            vm.SetFocusAction = SetFocus;
        }

        public void OnSimulationViewUnloaded(object sender, EventArgs e)
        {
            // The plot is cleared even if DataContext is not a SimulationViewModel;
            // AfterCloseAction runs only after StopDevice has returned.
            DiagnosticScopeView.plotter.ClearItemsSource();
            var vm = DataContext as SimulationViewModel;
            if (vm == null)
                return;
            vm.StopDevice();
            if (vm.AfterCloseAction != null)
                vm.AfterCloseAction();
        }

        public void SetAfterCloseAction(Action action)
        {
            var vm = DataContext as SimulationViewModel;
            if (vm == null)
                return;
            vm.AfterCloseAction = action;
        }

        public void SetLevelChangedAction(Action<int> action)
        {
            var vm = DataContext as SimulationViewModel;
            if (vm == null)
                return;
            vm.SensetivityLevelChangedAction = action;
        }

        /// <summary>
        /// The function is only stored here; calling it is left to the view model.
        /// </summary>
        public void SetDownloadCalibrationBin(Func<IDeviceResult> func)
        {
            var vm = DataContext as SimulationViewModel;
            if (vm == null)
                return;
            vm.DownloadCalibrationBin = func;
        }

        public void SetIsEngineerMode(bool isEngineerMode)
        {
            var vm = DataContext as SimulationViewModel;
            if (vm == null)
                return;
            vm.IsEngineerMode = isEngineerMode;
        }

        public void SetNeedDownloadCalibrationBin(bool needDownload)
        {
            var vm = DataContext as SimulationViewModel;
            if (vm == null)
                return;
            vm.NeedDownloadCalibrationBin = needDownload;
        }

        /// <summary>
        /// Reports true when there is no SimulationViewModel, so a caller treats the calibration
        /// bin as still needing download.
        /// </summary>
        public bool GetNeedDownloadCalibrationBin()
        {
            var vm = DataContext as SimulationViewModel;
            return vm == null || vm.NeedDownloadCalibrationBin;
        }

        public void UpdateDataBridge(CalibrationToSimulateDataBridge dataBridge)
        {
            var vm = DataContext as SimulationViewModel;
            if (vm == null)
                return;
            vm.UpdateDataBridge(dataBridge);
        }

        public void SetSensitivityLevelEnable(bool isEnable)
        {
            var vm = DataContext as SimulationViewModel;
            if (vm == null)
                return;
            vm.SensitivityLevelEnable = isEnable;
        }

        private void SetFocus()
        {
            Focus();
        }

        /// <summary>
        /// Returns the view model's current bridge, which reflects any UpdateDataBridge call, or
        /// null when DataContext is not a SimulationViewModel.
        /// </summary>
        public CalibrationToSimulateDataBridge LoadUpdatedDataBridge()
        {
            var vm = DataContext as SimulationViewModel;
            return vm == null ? null : vm.DataBridge;
        }
    }
}
