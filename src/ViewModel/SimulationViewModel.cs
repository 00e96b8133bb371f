/*
 * Runs a touch-sensor simulation on a connected device through DeviceService and feeds key, group
 * and in-key counts to a VerifyViewModel and a DiagnosticScopeViewModel for display. There are
 * three acquisition paths. In UART mode all work goes to UARTDebugService. When
 * DeviceService.IsNewEv is set, a background thread loops over packed sensor words. Otherwise each
 * device Done status triggers one read on MainDispatcher: plain reference-count polling when the
 * bridge has no enable status, or a background, in-key and touch state machine when it does.
 * RunOrPause toggles the shared _stopFlag (true means stopped), and a two-second DispatcherTimer
 * restarts the device when a scan does not finish.
 */
using Nyquest.Tools;
using Nyquest.USBClassLibrary;
using QTouch.Command;
using QTouch.Device;
using QTouch.enums;
using QTouch.Servies;
using QTouch.View;
using System;
using System.Windows;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace QTouch.ViewModel
{
    public class SimulationViewModel : ViewModelBase
    {
        /// <summary>
        /// Phases of SimulationFunctionAutoGenBody. GET_BACKGROUND averages idle counts per key.
        /// ADJUST_INKEY raises the in-key extra cap until its count is within Min..Max. SIMULATION
        /// compares live counts against the averaged background.
        /// </summary>
        private enum AutoGenBodySimulationState
        {
            GET_BACKGROUND = 0,
            SIMULATION = 1,
            ADJUST_INKEY = 2,
            UNKNOWN = -1,
        }

        #region Static
        /// <summary>
        /// Gradients run from white at the top to the colour at the bottom. RunBrush marks the
        /// stopped state and PauseBrush marks the running state.
        /// </summary>
        private static readonly Brush RunBrush = new LinearGradientBrush(Colors.White, Colors.LawnGreen, new Point(0.5, 0), new Point(0.5, 1));
        private static readonly Brush PauseBrush = new LinearGradientBrush(Colors.White, Colors.IndianRed, new Point(0.5, 0), new Point(0.5, 1));
        #endregion

        #region Public
        public Window OwnerWindow { get; set; }
        /// <summary>
        /// Holds key configuration and results shared with the verify and scope view models.
        /// UpdateDataBridge replaces it, and the auto-gen path writes NoTouchData and the in-key
        /// ExtraCapValue back into it.
        /// </summary>
        public CalibrationToSimulateDataBridge DataBridge;

        /// <summary>
        /// Choices for the level selector; the constructor selects 4 through SelectedLevelIndex.
        /// </summary>
        public int[] SensitivityLevelItem { get; } = new int[] { 0x0, 0x1, 0x2, 0x3, 0x4, 0x5, 0x6, 0x7 };
        #endregion

        #region Private
        /// <summary>
        /// One point list per group; the constructor creates DataSetCount (4) lists. Both the plain
        /// path and the new-EV thread append to them, and View passes them to the result window.
        /// </summary>
        private List<List<Point>> _groupData = new List<List<Point>>();

        private const int MaxGroupNumber = 4;
        private const int MaxKeyNumber = 16;
        /// <summary>
        /// GetRefCountData replaces these arrays on every scan. Slot MaxKeyNumber (16) of the key
        /// array holds the in-key count that SimulationFunction copies into _inKeyData.
        /// </summary>
        private int[] _keyRefCountArray;
        private int[] _groupRefCountArray;
        /// <summary>
        /// Per-channel sample counters for the new-EV thread, used as X coordinates. The array has
        /// MaxKeyNumber + 5 = 21 slots, covering keys 0–15 and channels 16–20, which IsSupportPin
        /// always accepts.
        /// </summary>
        private readonly int[] _keyScanIndexArray;

        /// <summary>
        /// In-key count samples. The same list goes to UARTDebugService and the result window, and
        /// the first SIMULATION pass clears it.
        /// </summary>
        private readonly List<int> _inKeyData;

        /// <summary>
        /// X coordinate of plain-path samples; Reset sets it back to 0.
        /// </summary>
        private int _scanTimes;
        private int _selectedLevelIndex;

        private bool _isViewEnable;

        private Brush _simulateButtonBackground = RunBrush;

        /// <summary>
        /// Number of group lists created; SimulationFunction fills indices 0..MaxGroupNumber-1, so
        /// the two must agree.
        /// </summary>
        private const int DataSetCount = 4;

        /// <summary>
        /// Read once when the object is built, so a later change in DeviceService does not switch
        /// paths for this instance.
        /// </summary>
        private readonly bool _isNewEv = DeviceService.IsNewEv;
        /// <summary>
        /// True means stopped. Starting true makes the first RunOrPause call a Run.
        /// </summary>
        private bool _stopFlag = true;

        private const string RunText = "Run";
        private const string PauseText = "Pause";
        private const string ConnectText = "Connect";
        private const string DisconnectText = "Disconnect";

        private const string SimulationTitleText = "Simulation";
        private const string UARTDebugTitleText = "Touch Count Monitor";

        //UART
        private List<byte> _uartDataLog = UARTDebugService.UARTDataLog;//Save UART data

        //NewEv
        private readonly ManualResetEvent _newEvEvent = new ManualResetEvent(true);

        //AutoGenBody
        private DispatcherTimer _scanHangTimer;
        #endregion

        #region Properties
        public bool IsViewEnable
        {
            get { return _isViewEnable; }
            set
            {
                _isViewEnable = value;
                OnPropertyChanged("IsViewEnable");
            }
        }

        /// <summary>
        /// Fixed in the constructor; also true for the Nx1 and Nx1EF display modes.
        /// </summary>
        public bool IsUARTMode { get; }

        private string _simulateButtonText = RunText;
        public string SimulateButtonText
        {
            get { return _simulateButtonText; }
            set
            {
                _simulateButtonText = value;
                OnPropertyChanged("SimulateButtonText");
            }
        }

        private string _titleText = SimulationTitleText;
        public string TitleText
        {
            get { return _titleText; }
            set
            {
                if (_titleText == value)
                    return;
                _titleText = value;
                OnPropertyChanged("TitleText");
            }
        }

        /// <summary>
        /// Created on the first new-EV run and cleared by NewEvStop; later runs only reopen
        /// _newEvEvent.
        /// </summary>
        private Thread _newEvSimThread;
        /// <summary>
        /// Non-null only while a progress window is open. SimulationFunctionAutoGenBody opens a new
        /// window only when this is null.
        /// </summary>
        private ProgressWindow _progressWindow;
        /// <summary>
        /// Shared by every progress window, so progress carries over: a successful download adds 50
        /// and background averaging fills the rest.
        /// </summary>
        private ProgressViewModel _progressVm;
        private const string InitializeProgressText = "Initialize Simulation Process... Please Wait...";

        public bool UsingNewVerifyView { get; set; }

        public VerifyViewModel VerifyViewModel { get; }
        public DiagnosticScopeViewModel DiagnosticScopeViewModel { get; }

        public ICommand SimulationCommand { get; set; }
        public ICommand ResetCommand { get; set; }
        public ICommand ViewCommand { get; set; }
        public ICommand ExitCommand { get; set; }

        public Action CloseAction { get; set; }
        public Action AfterCloseAction { get; set; }
        public Action SetFocusAction { get; set; }

        public bool SensitivityLevelEnable
        {
            get { return _sensitivityLevelEnable; }
            set
            {
                if (_sensitivityLevelEnable == value)
                    return;
                _sensitivityLevelEnable = value;
                OnPropertyChanged("SensitivityLevelEnable");
            }
        }

        /// <summary>
        /// Invoked by the SelectedLevelIndex setter, only when the value actually changes.
        /// </summary>
        public Action<int> SensetivityLevelChangedAction { get; set; }

        public bool IsEngineerMode { get; set; }

        /// <summary>
        /// When true and DownloadCalibrationBin is set, the next Run downloads first. It is cleared
        /// on success and set again by Exit (when extra caps exist) and after a device timeout.
        /// </summary>
        public bool NeedDownloadCalibrationBin { get; set; }
        public Func<IDeviceResult> DownloadCalibrationBin { get; set; }

        private Dispatcher _mainDispatcher;
        /// <summary>
        /// The setter also hands the dispatcher to UARTDebugService. Non-UART Done handling calls
        /// Invoke on it, so it must be set before a run.
        /// </summary>
        public Dispatcher MainDispatcher
        {
            get { return _mainDispatcher; }
            set
            {
                _mainDispatcher = value;
                UARTDebugService.MainDispatcher = value;
            }
        }

        /// <summary>
        /// Runs after the field is stored and the change notified, so the callback sees the new
        /// level. In the constructor no callback is attached yet, so the initial 4 only notifies.
        /// </summary>
        public int SelectedLevelIndex
        {
            get { return _selectedLevelIndex; }
            set
            {
                if (_selectedLevelIndex != value)
                {
                    _selectedLevelIndex = value;
                    OnPropertyChanged("SelectedLevelIndex");

                    SensetivityLevelChangedAction?.Invoke(_selectedLevelIndex);
                }
            }
        }

        private bool _sensitivityLevelEnable;
        /// <summary>
        /// Subtracted from bridge addresses before WriteRegister and before indexing the GetRamData
        /// array. For example, address 0x35 becomes index 0x15.
        /// </summary>
        private const int RamStartOffset = 0x20;

        private Visibility _senLevelVisibility;
        /// <summary>
        /// The constructor makes this visible only when EnableStatus is empty, the plain
        /// reference-count mode.
        /// </summary>
        public Visibility SenLevelVisibility
        {
            get { return _senLevelVisibility; }
            set
            {
                if (_senLevelVisibility == value)
                    return;

                _senLevelVisibility = value;
                OnPropertyChanged("SenLevelVisibility");
            }
        }

        public Brush SimulateButtonBackground
        {
            get { return _simulateButtonBackground; }
            set
            {
                _simulateButtonBackground = value;
                OnPropertyChanged("SimulateButtonBackground");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// An empty EnableStatus selects plain mode: a raw-data scope from 0 to 4096 with unlimited
        /// samples. A non-empty EnableStatus selects auto-gen mode: delta reference counts, with
        /// the Y range taken from DataScopeSettings padded by 200. For example, MinDisplayCount
        /// 1000 and MaxDisplayCount 3000 give a range of 800..3200.
        /// </summary>
        public SimulationViewModel(CalibrationToSimulateDataBridge dataBridge, bool isUARTMode = false)
        {
            DataBridge = dataBridge;
            SenLevelVisibility = dataBridge.EnableStatus.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            VerifyViewModel = new VerifyViewModel(dataBridge);
            VerifyViewModel.ThresholdValueChanged = ThresholdValueChanged;
            VerifyViewModel.ExtraCapValueChanged = ExtraCapValueChanged;

            var isNx1Model = dataBridge.UiDisplayMode == UiDiplayMode.Nx1EF
                     || dataBridge.UiDisplayMode == UiDiplayMode.Nx1;

            DiagnosticScopeViewModel = new DiagnosticScopeViewModel(dataBridge.EnableStatus.Count != 0, dataBridge);
            DiagnosticScopeViewModel.IsNY9TS02A = dataBridge.UiDisplayMode == UiDiplayMode.NY9TS;
            DiagnosticScopeViewModel.SupportGraphType = dataBridge.EnableStatus.Count == 0 ? GraphType.RawData : GraphType.DeltaReferenceCount;
            // Nx1 models are capped at 300 displayed samples in auto-gen mode; otherwise
            // MaxDisplayTimes from the settings applies.
            DiagnosticScopeViewModel.MaxDisplayDataCount = dataBridge.EnableStatus.Count == 0 ? int.MaxValue : isNx1Model ? 300 : dataBridge.DataScopeSettings.MaxDisplayTimes;
            DiagnosticScopeViewModel.YLowerValue = dataBridge.EnableStatus.Count == 0 ? 0 : dataBridge.DataScopeSettings.MinDisplayCount - 200;
            DiagnosticScopeViewModel.YUpperValue = dataBridge.EnableStatus.Count == 0 ? 4096 : dataBridge.DataScopeSettings.MaxDisplayCount + 200;
            DiagnosticScopeViewModel.DisplayCountLabel = dataBridge.EnableStatus.Count == 0 ? null : dataBridge.DataScopeSettings.DisplayCountLabel;
            DiagnosticScopeViewModel.MultiSelectScopeItem = dataBridge.UiDisplayMode != UiDiplayMode.Nx1EF
                    && dataBridge.UiDisplayMode != UiDiplayMode.Nx1;

            // Non-short-circuit OR of two bools; the result matches ||.
            IsUARTMode = isUARTMode | isNx1Model;
            _inKeyData = new List<int>();

            if (IsUARTMode)
            {
                TitleText = UARTDebugTitleText;
                _scanTimes = 0;
                // Writes the backing field, so no change notification is raised here.
                _simulateButtonText = ConnectText;

                UARTDebugService.InitUARTDebug(dataBridge, _inKeyData);
                UARTDebugService.VerifyViewModel = VerifyViewModel;
                UARTDebugService.DiagnosticScopeViewModel = DiagnosticScopeViewModel;
                DiagnosticScopeViewModel.MaxDataCount = 36000;
            }

            VerifyViewModel.CurrentKeyNumber = dataBridge.KeyNumber;
            DiagnosticScopeViewModel.CurrentKeyNumber = dataBridge.KeyNumber;
            // No SensetivityLevelChangedAction can be attached yet, so this only sets and notifies
            // the level.
            SelectedLevelIndex = 4;
            SimulationCommand = new RelayCommand(RunOrPause);
            ResetCommand = new RelayCommand(Reset);
            ViewCommand = new RelayCommand(View);
            ExitCommand = new RelayCommand(Exit);

            // Device status drives two paths: a disconnect calls Exit, and each Done starts one
            // scan read.
            QTouch.Device.DeviceService.DeviceStatusChanged += OnDeviceStatusChanged;

            for (int i = 0; i < DataSetCount; i++)
                _groupData.Add(new List<Point>());
            _keyScanIndexArray = new int[MaxKeyNumber + 5];
            for (int i = 0; i < MaxKeyNumber + 5; i++)
                _keyScanIndexArray[i] = 0;
            // One progress view model is reused for the object's lifetime; see _progressVm.
            _progressVm = new ProgressViewModel { ProgressText = InitializeProgressText, ProgressValue = 0 };
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Stops a running simulation first through RunOrPause, so no scan reads the old bridge
        /// after it is replaced.
        /// </summary>
        public void UpdateDataBridge(CalibrationToSimulateDataBridge dataBridge)
        {
            if (_stopFlag == false)
                RunOrPause();

            DataBridge = dataBridge;
            VerifyViewModel.UpdateDataBridge(dataBridge);
        }

        /// <summary>
        /// Only raises the flag. The next dispatcher read then returns early and leaves the device
        /// halted. Button text and the new-EV gate are left unchanged.
        /// </summary>
        public void StopDevice()
        {
            _stopFlag = true;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Flips _stopFlag first, then acts on the new value. The UART path returns early. A failed
        /// download flips the flag back so the view stays stopped.
        /// </summary>
        protected void RunOrPause()
        {
            _stopFlag = !_stopFlag;

            if (IsUARTMode)
            {
                // UART mode hands connect and disconnect to UARTDebugService, passing the new stop
                // state, and only relabels the button here.
                UARTDebugService.EnableViewAction = EnableView;
                UARTDebugService.UARTDebugFunction(_stopFlag);

                if (!_stopFlag)
                {
                    SimulateButtonText = DisconnectText;
                    SimulateButtonBackground = PauseBrush;
                }
                else
                {
                    SimulateButtonText = ConnectText;
                    SimulateButtonBackground = RunBrush;
                }

                return;
            }

            if (!_stopFlag)//Run
            {
                //bin
                if (NeedDownloadCalibrationBin && DownloadCalibrationBin != null)
                {
                    // The progress window opens only in auto-gen mode, where background averaging
                    // later carries the bar from 50 to about 100.
                    if (DataBridge.EnableStatus.Count != 0)
                    {
                        _progressVm.ProgressValue = 0;
                        _progressWindow = new ProgressWindow(_progressVm);
                        _progressWindow.Owner = OwnerWindow;
                        _progressWindow.ShowInTaskbar = false;
                        _progressWindow.Topmost = true;
                        _progressWindow.Show();
                    }

                    var downloadRes = DownloadCalibrationBin();
                    if (downloadRes.Success)
                    {
                        NeedDownloadCalibrationBin = false;
                        // Half the bar for the download. For example, with AverageTimes 10 each
                        // background sample then adds 5.
                        _progressVm.ProgressValue += 50;
                    }
                    else
                    {
                        MessageBox.Show(downloadRes.Messages, "Q-Touch", MessageBoxButton.OK, MessageBoxImage.Error);
                        _progressWindow?.Close();
                        _progressWindow = null;
                        SetFocusAction?.Invoke();
                        // Restores the stopped state so the button still offers Run.
                        // NeedDownloadCalibrationBin stays true, so the next Run retries the
                        // download.
                        _stopFlag = !_stopFlag;
                        return;
                    }
                }

                DeviceService.Reset(false);

                if (DataBridge.EnableStatus.Count != 0)
                {
                    // The device halts at the calibration break address on each pass. Each halt is
                    // followed by one SimulationFunctionAutoGenBody call through the Done handler.
                    DeviceService.AddBreakpoint(DataBridge.CalibrationCodeBreakAddress);

                    // Merges enable bits per register. Item1 of an address is the register (0xFF
                    // means none) and Item2 is the bit. For example, enabled keys at (0x40, 0) and
                    // (0x40, 3) give one entry (0x40, 0x09). A disabled key adds 0, so its bit
                    // stays clear.
                    var enableStatusAddress = new List<Tuple<byte, byte>>();

                    for (int i = 0; i < DataBridge.TouchEnableWriteAddress.Count; i++)
                    {
                        var touchEnableAddress = DataBridge.TouchEnableWriteAddress[i];
                        var touchEnableStatus = DataBridge.EnableStatus[i];

                        if (touchEnableAddress.Item1 != 0xFF)
                        {
                            var registerIndex = enableStatusAddress.FindIndex(status => status.Item1 == touchEnableAddress.Item1);
                            var bitValue = touchEnableStatus ? 1 : 0;

                            if (registerIndex == -1)
                            {
                                enableStatusAddress.Add(Tuple.Create(touchEnableAddress.Item1, (byte)(bitValue << touchEnableAddress.Item2)));
                            }
                            else
                            {
                                // Tuples are immutable, so the entry is removed and re-added with
                                // the merged byte. This moves the entry to the end but still
                                // writes each register only once.
                                var writeValue = enableStatusAddress[registerIndex].Item2;
                                writeValue |= (byte)(bitValue << touchEnableAddress.Item2);
                                enableStatusAddress.RemoveAt(registerIndex);
                                enableStatusAddress.Add(Tuple.Create(touchEnableAddress.Item1, writeValue));
                            }
                        }
                    }

                    foreach (var status in enableStatusAddress)
                        DeviceService.WriteRegister(status.Item1 - RamStartOffset, status.Item2);

                    // Indexes ExtraCapWriteAddress with the same i, so that list must be at least
                    // as long as ExtraCapData. Entries whose address is 0xFF are skipped.
                    for (int i = 0; i < DataBridge.ExtraCapData.Count; i++)
                    {
                        int cap = DataBridge.ExtraCapData[i];
                        var extraCapAddress = DataBridge.ExtraCapWriteAddress[i];

                        if (extraCapAddress.Item1 != 0xFF)
                            DeviceService.WriteRegister(extraCapAddress.Item1 - RamStartOffset, cap);
                    }

                    // IsEnabled = true starts the two-second watchdog at once. Each auto-gen pass
                    // stops and restarts it.
                    _scanHangTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2), IsEnabled = true };
                    _scanHangTimer.Tick += ScanHangTimerAutoGenTick;
                }

                //Run Device
                DeviceService.Run();

                if (_isNewEv)
                {
                    Thread.Sleep(200);//Wait for first time count has been calculated.
                    DeviceService.Pause();
                    // NewEvStop writes 0x00 to the same register.
                    DeviceService.WriteRegister(0x0d, 0x04);

                    // Only one reader thread is created. Later runs just open the gate with Set.
                    if (_newEvSimThread == null)
                    {
                        _newEvSimThread = new Thread(SimulationFunctionNewEv) { IsBackground = true };
                        _newEvSimThread.Start();
                    }
                    _newEvEvent.Set();
                }
                IsViewEnable = true;
                SimulateButtonText = PauseText;
                SimulateButtonBackground = PauseBrush;
            }
            else
            {
                SimulateButtonText = RunText;
                SimulateButtonBackground = RunBrush;

                // The new-EV path closes the gate and ends the thread. The auto-gen path resets
                // the device and stops the watchdog. The plain path only relies on the flag: the
                // next Done read stops the timer and returns.
                if (_isNewEv)
                {
                    NewEvStop();
                }
                else if (DataBridge.EnableStatus.Count != 0)
                {
                    DeviceService.Reset(true);

                    _scanHangTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Returns to the stopped state and resets device-specific state for the active path.
        /// Points already collected in _groupData and _inKeyData are kept.
        /// </summary>
        protected void Reset()
        {
            if (IsUARTMode)
            {
                // In UART mode scope item visibility updates are switched off while the key count
                // and first item are reset, then switched back on.
                DiagnosticScopeViewModel.UpdateScopeItemVisibility = false;
            }
            DiagnosticScopeViewModel.CurrentKeyNumber = DataBridge.KeyNumber;
            DiagnosticScopeViewModel.Items[0].Visibility = Visibility.Visible;

            if (IsUARTMode)
            {
                DiagnosticScopeViewModel.UpdateScopeItemVisibility = true;
                if (!_stopFlag)
                {
                    // A connected UART session is closed through UARTDebugService before it is
                    // reinitialised below.
                    RunOrPause();
                }

            }
            // Forces the stopped state even when RunOrPause was not called, which also covers the
            // non-UART paths.
            _stopFlag = true;
            _scanTimes = 0;

            SimulateButtonText = IsUARTMode ? ConnectText : RunText;
            SimulateButtonBackground = RunBrush;
            IsViewEnable = false;

            if (IsUARTMode)
            {
                _scanTimes = 0;
                _simulateButtonText = ConnectText;

                UARTDebugService.InitUARTDebug(DataBridge, _inKeyData);
                UARTDebugService.VerifyViewModel = VerifyViewModel;
                UARTDebugService.DiagnosticScopeViewModel = DiagnosticScopeViewModel;
            }
            else if (_isNewEv)
            {
                NewEvStop();
                // Zeroing the counters restarts every new-EV channel's X axis at 0.
                for (int i = 0; i < MaxKeyNumber + 5; i++)
                    _keyScanIndexArray[i] = 0;
            }
            else if (DataBridge.EnableStatus.Count != 0)
            {
                DeviceService.Reset(true);
                _scanHangTimer?.Stop();
                // Restarts the state machine at background capture and re-enables extra-cap
                // editing, which entering SIMULATION turned off.
                _currentCount = 0;
                _currentState = AutoGenBodySimulationState.GET_BACKGROUND;
                VerifyViewModel.ChangeExtraCapSetStatus(true);
            }
        }

        /// <summary>
        /// Stops a running simulation first, so no new samples are appended while the modal result
        /// window reads the lists.
        /// </summary>
        protected void View()
        {
            //Stop
            if (!_stopFlag)
                RunOrPause();

            if (IsUARTMode && _uartDataLog.Count != 0 && IsEngineerMode)
            {
                // Only in engineer mode with logged UART bytes; a write failure is reported in a
                // message box rather than thrown.
                try
                {
                    File.WriteAllBytes("D:\\UART_Log.bin", _uartDataLog.ToArray());
                }
                catch (Exception ex)
                {
                    MessageService.ShowError(ex.Message, "Q-Touch");
                }
            }

            //Show
            var resultWindow = new SimulationResultView(DiagnosticScopeViewModel, DataBridge, _groupData, _inKeyData, IsEngineerMode, IsUARTMode);
            resultWindow.AdjustWindowSize();
            resultWindow.Owner = OwnerWindow;
            // ShowDialog blocks until the result window closes.
            resultWindow.ShowDialog();
        }

        /// <summary>
        /// When extra caps exist, Exit resets the state machine and marks the calibration bin for a
        /// fresh download on the next run. CloseAction is called without a null check, so it must
        /// be assigned. A device disconnect also reaches this method.
        /// </summary>
        protected void Exit()
        {
            if (DataBridge.ExtraCapData.Count != 0)
            {
                Reset();
                NeedDownloadCalibrationBin = true;
                if (_progressWindow != null)
                {
                    _progressWindow.Close();
                    _progressWindow = null;
                }
            }

            _stopFlag = true;

            NewEvStop();

            CloseAction();
        }

        /// <summary>
        /// Does nothing outside new-EV mode. The gate is closed before the thread is ended, so the
        /// loop stops waiting at WaitOne.
        /// </summary>
        private void NewEvStop()
        {
            if (!_isNewEv)
                return;

            _newEvEvent.Reset();
            if (_newEvSimThread != null)
            {
                _newEvSimThread.Abort();
                _newEvSimThread = null;
            }
            DeviceService.WriteRegister(0x0d, 0x00);//Resume CTMU Hardware engine in MPLAB11/12 mode.
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Done is ignored in new-EV mode because its thread polls on its own. The other paths
        /// marshal the read onto MainDispatcher with a blocking Invoke. Statuses other than
        /// Disconnected and Done are ignored.
        /// </summary>
        protected void OnDeviceStatusChanged(object sender, StatusChangedEventArgs e)
        {
            var status = e.NewStatus;
            switch (status)
            {
                case Nyquest.USBClassLibrary.DeviceStatus.Disconnected:
                    Exit();
                    return;
                case Nyquest.USBClassLibrary.DeviceStatus.Done:
                    if (!_isNewEv)
                    {
                        if (DataBridge.EnableStatus.Count != 0)
                            MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => SimulationFunctionAutoGenBody()));
                        else
                            MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => SimulationFunction(null, EventArgs.Empty)));
                    }
                    break;
            }
        }

        /// <summary>
        /// Plain path, one scan per Done. If stopped, it returns with the device halted. A failed
        /// read resumes the device and waits for the next Done. In ByKey calibration a count is
        /// scaled by its EnlargeOption, so 700 with x4 plots as 2800.
        /// </summary>
        protected void SimulationFunction(object sender, EventArgs e)
        {
            _scanHangTimer?.Stop();

            if (_stopFlag)
                return;

            // Reads KeyNumber keys; the arrays come back new on each call.
            if (!DeviceService.GetRefCountData(DataBridge.KeyNumber, out _keyRefCountArray, out _groupRefCountArray))
            {
                DeviceService.Run();
                return;
            }

            for (int i = 0; i < DataBridge.KeyNumber; i++)
            {
                var keyCount = _keyRefCountArray[i];

                if (DataBridge.CalibrationType == "ByKey")
                {
                    if (DataBridge.EnlargeOption[i] == "x2")
                        keyCount *= 2;
                    else if (DataBridge.EnlargeOption[i] == "x4")
                        keyCount *= 4;
                }

                var newPoint = new Point(_scanTimes, keyCount);
                VerifyViewModel.OnDataSourceUpdate(i, (int)newPoint.Y, 0);
                DiagnosticScopeViewModel.OnDataSourceUpdate(i, newPoint);
            }

            // All four group slots are read whatever the key count, so the group array needs at
            // least MaxGroupNumber entries.
            for (int i = 0; i < MaxGroupNumber; i++)
            {
                var newPoint = new Point(_scanTimes, _groupRefCountArray[i]);
                _groupData[i].Add(newPoint);
            }
            // The in-key count sits at slot MaxKeyNumber (16), so the key array must have at least
            // 17 entries even when KeyNumber is smaller.
            _inKeyData.Add(_keyRefCountArray[MaxKeyNumber]);

            IsViewEnable = true;
            _scanTimes++;
            DeviceService.Run();

            // A fresh two-second watchdog; the previous one was stopped at the top. If the next
            // Done is late, ScanHangTimerTick resets and reruns the device on every tick.
            _scanHangTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2), IsEnabled = true };
            _scanHangTimer.Tick += ScanHangTimerTick;
            _scanHangTimer.Start();
        }

        /// <summary>
        /// Background loop for new-EV devices. It blocks on the gate, reads packed four-byte
        /// records for KeyNumber keys, decodes each record and routes it by channel. A successful
        /// read is followed by a 70 ms sleep; a failed read retries at once.
        /// </summary>
        protected void SimulationFunctionNewEv()
        {
            while (true)
            {
                _newEvEvent.WaitOne();

                byte[] sensorData;
                if (DeviceService.ReadSensorCount(out sensorData, (byte)DataBridge.KeyNumber))
                {
                    int offset = 0;
                    while (offset < sensorData.Length)
                    {
                        // Consumes four bytes per record and advances offset first, so each
                        // continue below moves on to the next record.
                        var sensorValue = new byte[4];
                        for (int i = 0; i < 4; i++)//Get U32 data
                            sensorValue[i] = sensorData[offset++];

                        if (sensorValue[3] == 0x5F)//PPDU SFR ID
                            continue;

                        //Channel number
                        var channelSelect = (byte)((sensorValue[0] & 0x10) | (sensorValue[0] & 0x0F));
                        if (!IsSupportPin(channelSelect))
                            continue;

                        // True when bit 5 of byte0 is set: 0x20 shifted right by 4 gives 0x02.
                        var isMCHP = ((sensorValue[0] & 0x20) >> 0x04) == 0x02;

                        //Counter
                        var counter = ((sensorValue[1] & 0xF0) >> 0x04)
                                    | ((sensorValue[1] & 0x0F) << 0x04)
                                    | ((sensorValue[2] & 0xF0) << 0x04);
                        if (isMCHP)
                        {
                            // Same as counter minus 0x1000, which always gives a negative value
                            // here. For example, 0xCBA (3258) becomes -838.
                            counter = (0x1000 - counter) * -1;
                        }

                        //Reference count
                        var referenceCount = (sensorValue[2] & 0x0F)
                                            | (sensorValue[3] & 0xF0)
                                            | ((sensorValue[3] & 0x0F) << 0x08);

                        // Records with a zero reference are dropped before the channel's scan
                        // counter advances, so they leave no gap on the X axis.
                        if (referenceCount == 0)
                            continue;
                        // The plotted value is reference minus counter. For example, reference
                        // 3125 with the flagged counter -838 gives 3963.
                        counter = referenceCount - counter;

                        var scanIndex = _keyScanIndexArray[channelSelect];
                        _keyScanIndexArray[channelSelect]++;

                        var newPoint = new Point(scanIndex, counter);
                        // Channels 0–15 are keys shown on the UI thread. Channel 20 (16 + 4)
                        // stores the in-key reference count. Channels 16–19 go to group lists 0–3.
                        if (channelSelect < MaxKeyNumber)
                        {
                            // channelSelect and newPoint are declared inside the loop, so each
                            // closure keeps its own values. Invoke blocks the thread until the UI
                            // has taken the point.
                            MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                VerifyViewModel.OnDataSourceUpdate(channelSelect, (int)newPoint.Y, referenceCount);
                                DiagnosticScopeViewModel.OnDataSourceUpdate(channelSelect, newPoint);
                            }));
                        }
                        else if (channelSelect == MaxKeyNumber + MaxGroupNumber)
                        {
                            _inKeyData.Add(referenceCount);
                        }
                        else
                        {
                            _groupData[channelSelect - MaxKeyNumber].Add(newPoint);
                        }
                    }
                    Thread.Sleep(70);
                }
            }
        }
        

        /// <summary>
        /// State for SimulationFunctionAutoGenBody. _currentCount counts passes in the current
        /// phase. _backgroundTempArray holds per-key sums, then the averaged baseline.
        /// _hangTimerHitCount counts watchdog retries since the last completed pass.
        /// </summary>
        private AutoGenBodySimulationState _currentState;
        private int _currentCount;
        private int _updateProgressValue;
        private int[] _backgroundTempArray;
        private int _backgroundUpdateCount;
        private int _inKeyBackgroundTempValue;
        private int _inKeyExtraCapValue;
        private int _hangTimerHitCount;
        /// <summary>
        /// Runs once per device halt in auto-gen mode. It stops the watchdog and clears the retry
        /// count, since a pass did complete. It then reads a RAM snapshot, advances the current
        /// phase and resumes the device. A null snapshot skips processing but still resumes the
        /// device and rearms the watchdog.
        /// </summary>
        protected void SimulationFunctionAutoGenBody()
        {
            _scanHangTimer?.Stop();
            _hangTimerHitCount = 0;
            
            if (_stopFlag)
                return;

            if (_currentState == AutoGenBodySimulationState.GET_BACKGROUND && _progressWindow == null)
            {
                if (_currentCount == 0)
                {
                    _progressVm.ProgressValue = 0;
                }
                _progressWindow = new ProgressWindow(_progressVm);
                _progressWindow.Owner = OwnerWindow;
                _progressWindow.ShowInTaskbar = false;
                _progressWindow.Topmost = true;
                _progressWindow.Show();
            }
            if (_currentCount == 0)
            {
                // Integer step that spreads the remaining progress over the averaging passes. For
                // example, at 50 with AverageTimes 8 the step is 6, ending at 98. This is
                // recomputed whenever _currentCount is 0, including at the start of SIMULATION.
                _updateProgressValue = (100 - _progressVm.ProgressValue) / DataBridge.UpdateTouchBackgroundSetting.AverageTimes;
            }

            var dataRam = DeviceService.GetRamData();
            if (dataRam != null)
            {
                int tempValue = 0;
                // The read location becomes a RAM index right away. The extra-cap location stays
                // raw, so 0xFF can still mean none, and is converted only when written.
                var inKeyCountAddress = DataBridge.InKeyBackgroundSetting.ReadCountLocation - RamStartOffset;
                var extraCapAddress = DataBridge.InKeyBackgroundSetting.ExtraCapWriteLocation;

                switch (_currentState)
                {
                    case AutoGenBodySimulationState.GET_BACKGROUND:
                        // The first background pass sizes the sums to the key count, clears
                        // NoTouchData and applies the configured in-key extra cap.
                        if (_currentCount == 0)
                        {
                            _backgroundTempArray = new int[DataBridge.ThresholdReadAddress.Count];
                            _inKeyBackgroundTempValue = 0;
                            DataBridge.NoTouchData.Clear();

                            if (extraCapAddress != 0xFF)
                                DeviceService.WriteRegister(extraCapAddress - RamStartOffset, DataBridge.InKeyBackgroundSetting.ExtraCapValue);
                        }
                        for (int i = 0; i < DataBridge.ThresholdReadAddress.Count; i++)
                        {
                            if (DataBridge.EnableStatus[i])
                            {
                                var thresholdAddress = DataBridge.ThresholdReadAddress[i] - RamStartOffset;
                                tempValue = 0;
                                // Little-endian assembly of ThresholdReadBytes[i] bytes, lowest
                                // address first. For example, bytes 0x34 and 0x12 give 0x1234.
                                for (int j = 0; j < DataBridge.ThresholdReadBytes[i]; j++)
                                    tempValue |= dataRam[thresholdAddress + j] << (j * 8);
                                _backgroundTempArray[i] += tempValue;
                            }
                        }
                        tempValue = 0;

                        for (int i = 0; i < DataBridge.InKeyBackgroundSetting.ReadCountBytes; i++)
                            tempValue |= dataRam[inKeyCountAddress + i] << (i * 8);
                        // A zero in-key reading counts as 4096 (1 << 12) in the sum.
                        if (tempValue == 0)
                            tempValue = 1 << 12;
                        _inKeyBackgroundTempValue += tempValue;

                        _currentCount++;
                        _progressVm.ProgressValue += _updateProgressValue;

                        // After AverageTimes passes each enabled key's sum is averaged, so 20000
                        // over 10 passes gives 2000. Disabled keys get 0, which keeps NoTouchData
                        // aligned by key index.
                        if (_currentCount == DataBridge.UpdateTouchBackgroundSetting.AverageTimes)
                        {
                            for (int i = 0; i < DataBridge.ThresholdReadAddress.Count; i++)
                            {
                                if (DataBridge.EnableStatus[i] == false)
                                {
                                    DataBridge.NoTouchData.Add(0);
                                    continue;
                                }
                                _backgroundTempArray[i] /= DataBridge.UpdateTouchBackgroundSetting.AverageTimes;
                                VerifyViewModel.OnDataSourceUpdate(i, _backgroundTempArray[i], _backgroundTempArray[i]);
                                DataBridge.NoTouchData.Add(_backgroundTempArray[i]);
                            }

                            _inKeyBackgroundTempValue /= DataBridge.UpdateTouchBackgroundSetting.AverageTimes;
                            // If the averaged in-key count is outside Min..Max, a missing
                            // extra-cap location or a nonzero value below Min ends in an error and
                            // Reset. What remains, a value above Max with a cap location, starts
                            // tuning at 30.
                            if (_inKeyBackgroundTempValue > DataBridge.InKeyBackgroundSetting.Max || _inKeyBackgroundTempValue < DataBridge.InKeyBackgroundSetting.Min)
                            {
                                if (extraCapAddress == 0xFF)
                                {
                                    MessageService.ShowError("Cap error!", "Q-Touch");
                                    _progressWindow.Close();
                                    _progressWindow = null;
                                    Reset();
                                    return;
                                }
                                else if (_inKeyBackgroundTempValue < DataBridge.InKeyBackgroundSetting.Min && _inKeyBackgroundTempValue != 0)
                                {
                                    MessageService.ShowError("Cap error!", "Q-Touch");
                                    _progressWindow.Close();
                                    _progressWindow = null;
                                    Reset();
                                    return;
                                }

                                _inKeyExtraCapValue = 30;
                                DeviceService.WriteRegister(extraCapAddress - RamStartOffset, _inKeyExtraCapValue);
                                // _currentCount is not cleared here, and the progress window stays
                                // open during tuning.
                                _currentState = AutoGenBodySimulationState.ADJUST_INKEY;
                            }
                            else
                            {
                                // The in-key count is in range, so tracking starts directly and
                                // extra-cap editing in the verify view is turned off.
                                _progressWindow.Close();
                                _progressWindow = null;

                                _currentCount = 0;
                                _currentState = AutoGenBodySimulationState.SIMULATION;
                                VerifyViewModel.ChangeExtraCapSetStatus(false);
                            }
                        }
                        break;
                    case AutoGenBodySimulationState.ADJUST_INKEY:
                        // One in-key reading per pass. While it stays out of range the cap steps
                        // 30, 40 … 120, then is clamped to 127. One more out-of-range pass at 127
                        // ends in an error and Reset.
                        tempValue = 0;
                        for (int i = 0; i < DataBridge.InKeyBackgroundSetting.ReadCountBytes; i++)
                            tempValue |= dataRam[inKeyCountAddress + i] << (i * 8);
                        if (tempValue > DataBridge.InKeyBackgroundSetting.Max || tempValue < DataBridge.InKeyBackgroundSetting.Min)
                        {
                            if (_inKeyExtraCapValue == 0x7F)
                            {
                                MessageService.ShowError("Cap error!", "Q-Touch");
                                _progressWindow.Close();
                                _progressWindow = null;
                                Reset();
                                return;
                            }
                            _inKeyExtraCapValue += 10;
                            if (_inKeyExtraCapValue > 0x7F)
                                _inKeyExtraCapValue = 0x7F;
                            DeviceService.WriteRegister(extraCapAddress - RamStartOffset, _inKeyExtraCapValue);
                        }
                        else
                        {
                            _currentCount = 0;
                            _currentState = AutoGenBodySimulationState.SIMULATION;
                            VerifyViewModel.ChangeExtraCapSetStatus(false);
                            // The tuned cap is saved to the bridge so later runs can start from
                            // it.
                            DataBridge.InKeyBackgroundSetting.ExtraCapValue = (byte)_inKeyExtraCapValue;
                            _progressWindow.Close();
                            _progressWindow = null;
                        }
                        break;
                    case AutoGenBodySimulationState.SIMULATION:
                        // The first tracking pass clears earlier in-key samples and the update
                        // streak; _currentCount then serves as the X coordinate.
                        if (_currentCount == 0)
                        {
                            _backgroundUpdateCount = 0;
                            _inKeyData.Clear();
                        }
                        bool thresholdExceed = false;
                        for (int i = 0; i < DataBridge.ThresholdReadAddress.Count; i++)
                        {
                            if (DataBridge.EnableStatus[i])
                            {
                                var thresholdAddress = DataBridge.ThresholdReadAddress[i] - RamStartOffset;
                                tempValue = 0;
                                for (int j = 0; j < DataBridge.ThresholdReadBytes[i]; j++)
                                    tempValue |= dataRam[thresholdAddress + j] << (j * 8);

                                VerifyViewModel.OnDataSourceUpdate(i, tempValue, _backgroundTempArray[i]);
                                DiagnosticScopeViewModel.OnDataSourceUpdate(i, new Point(_currentCount, tempValue));

                                // Absolute difference from the baseline. For example, baseline
                                // 2000, reading 1850 and threshold 100 give a delta of 150, which
                                // counts as a touch. Any one key exceeding its threshold marks the
                                // whole pass.
                                var delta = _backgroundTempArray[i] - tempValue;
                                if (delta < 0)
                                    delta *= -1;
                                if (delta > DataBridge.ThresholdData[i])
                                    thresholdExceed = true;
                            }
                        }
                        if (!thresholdExceed)
                        {
                            // After UpdateTimes consecutive untouched passes, every key's
                            // baseline, disabled ones included, is blended: old × PreviousRatio +
                            // current × CurrentRatio, truncated. For example, 2000 × 0.75 + 2040 ×
                            // 0.25 gives 2010. A touched pass restarts the streak.
                            _backgroundUpdateCount++;
                            if (_backgroundUpdateCount == DataBridge.UpdateTouchBackgroundSetting.UpdateTimes)
                            {
                                for (int i = 0; i < DataBridge.ThresholdReadAddress.Count; i++)
                                {
                                    var thresholdAddress = DataBridge.ThresholdReadAddress[i] - RamStartOffset;
                                    int realVal = 0;
                                    for (int j = 0; j < DataBridge.ThresholdReadBytes[i]; j++)
                                        realVal |= dataRam[thresholdAddress + j] << (j * 8);

                                    _backgroundTempArray[i] = (int)((_backgroundTempArray[i] * DataBridge.UpdateTouchBackgroundSetting.PreviousRatio)
                                        + (realVal * DataBridge.UpdateTouchBackgroundSetting.CurrentRatio));
                                }
                                _backgroundUpdateCount = 0;
                            }
                        }
                        else
                        {
                            _backgroundUpdateCount = 0;
                        }
                        tempValue = 0;
                        for (int i = 0; i < DataBridge.InKeyBackgroundSetting.ReadCountBytes; i++)
                            tempValue |= dataRam[inKeyCountAddress + i] << (i * 8);
                        _inKeyData.Add(tempValue);
                        _currentCount++;
                        break;
                }
            }

            // Reached by every phase except the error exits, which call Reset instead.
            // _scanHangTimer must already exist from RunOrPause.
            DeviceService.Run();
            _scanHangTimer.Start();
        }

        /// <summary>
        /// The plain-path watchdog keeps ticking every two seconds, resetting and rerunning the
        /// device, until the next SimulationFunction stops it.
        /// </summary>
        private void ScanHangTimerTick(object sender, EventArgs eventArgs)
        {
            DeviceService.Reset(false);
            DeviceService.Run();
        }

        /// <summary>
        /// Each tick without a completed pass restarts background capture with the breakpoint
        /// re-added. Ticks at about 2, 4 and 6 seconds raise the count to 3, and the fourth tick
        /// gives up. Giving up toggles the run off through RunOrPause and marks the bin for
        /// download again.
        /// </summary>
        private void ScanHangTimerAutoGenTick(object sender, EventArgs eventArgs)
        {
            if (_hangTimerHitCount >= 3)
            {
                MessageBox.Show("Device is no response. Please reconnect device and try again.", "Q-Touch", MessageBoxButton.OK, MessageBoxImage.Error);
                _scanHangTimer?.Stop();
                _progressWindow?.Close();
                _progressWindow = null;
                SetFocusAction?.Invoke();
                RunOrPause();
                NeedDownloadCalibrationBin = true;
                return;
            }

            _hangTimerHitCount++;
            _currentState = AutoGenBodySimulationState.GET_BACKGROUND;
            _currentCount = 0;

            DeviceService.Reset(false);
            DeviceService.AddBreakpoint(DataBridge.CalibrationCodeBreakAddress);
            DeviceService.Run();
        }

        /// <summary>
        /// Channels 16–20 are always accepted, along with keys below KeyNumber. For example, with
        /// KeyNumber 8, channel 5 and channel 18 pass but channel 12 does not.
        /// </summary>
        private bool IsSupportPin(byte channelSelect)
        {
            if (channelSelect >= MaxKeyNumber && channelSelect <= MaxKeyNumber + MaxGroupNumber)
                return true;
            if (channelSelect < DataBridge.KeyNumber)
                return true;
            return false;
        }

        /// <summary>
        /// Finds the first key with a matching name and ignores unknown names. The new threshold is
        /// used by the next SIMULATION pass.
        /// </summary>
        private void ThresholdValueChanged(String keyName, int value)
        {
            int keyIndex = -1;
            bool bFind = false;
            for (int i = 0; i < DataBridge.KeyNameList.Count; i++)
            {
                if (DataBridge.KeyNameList[i] == keyName)
                {
                    bFind = true;
                    keyIndex = i;
                    break;
                }
            }
            if (bFind == false)
                return;

            DataBridge.ThresholdData[keyIndex] = value;
        }

        /// <summary>
        /// Same lookup as ThresholdValueChanged. RunOrPause writes the new extra cap to the device
        /// on the next Run.
        /// </summary>
        private void ExtraCapValueChanged(String keyName, int value)
        {
            int keyIndex = -1;
            bool bFind = false;
            for (int i = 0; i < DataBridge.KeyNameList.Count; i++)
            {
                if (DataBridge.KeyNameList[i] == keyName)
                {
                    bFind = true;
                    keyIndex = i;
                    break;
                }
            }
            if (bFind == false)
                return;

            DataBridge.ExtraCapData[keyIndex] = value;
        }

        /// <summary>
        /// Passed to UARTDebugService. Setting only when false avoids repeated change
        /// notifications.
        /// </summary>
        private void EnableView() {
            if (!IsViewEnable)
                IsViewEnable = true;
        }
        #endregion

    }
}
