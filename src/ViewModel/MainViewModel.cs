/*
 * Owns the calibration and scope view models and links them to the main window. The constructor
 * gives the calibration model a set of callbacks, so its state changes flow back here as title,
 * column visibility, device status and command availability; it then replays those callbacks once
 * for the startup body. File commands open, save and build projects through the calibration model.
 * The simulation window is created on demand and fed a data bridge built from the calibration or
 * demo code, and its adjusted values are written back when it closes. UpdateSimulationEnableStatus
 * recomputes command availability and reruns after body and option-mode changes and whenever the
 * calibration model requests it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using Nyquest.QFile;
using Nyquest.USBClassLibrary;
using QTouch.Command;
using QTouch.Device;
using QTouch.enums;
using QTouch.Servies;
using QTouch.View;

namespace QTouch.ViewModel
{
    /// <summary>
    /// 主視窗: 建立校正畫面, 提供檔案, 設定, 工程模式, 模擬與建置的指令, 並開啟各視窗
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Static

        /// <summary>
        /// 16 個按鍵的顏色
        /// </summary>
        public static readonly Color[] ColorMapping =
        {
            Colors.Red, Colors.Blue, Colors.Green, Colors.Orange,
            Colors.Purple, Colors.Brown, Colors.DeepPink, Colors.Teal,
            Colors.Olive, Colors.Navy, Colors.Maroon, Colors.DarkCyan,
            Colors.Goldenrod, Colors.SlateGray, Colors.DarkViolet, Colors.Chocolate
        };

        /// <summary>
        /// Maps a body to a display mode by name prefix, and the order of the tests matters. NY8TM
        /// and NY8TE are checked before the shorter NY8T prefix they also match, and NY9TS before
        /// the fallback. Any name matching none of the prefixes becomes NY9T. Only NY8TM bodies
        /// look at the auto-generation flag.
        /// </summary>
        public static UiDiplayMode ConvertUiDiplayMode(BodyInformation info)
        {
            var name = info.BodyName;
            if (name.StartsWith("NY8TM"))
            {
                return info.AutoGenerationGui ? UiDiplayMode.NY8TMAutoGeneration : UiDiplayMode.NY8TM;
            }

            if (name.StartsWith("NY8TE"))
            {
                return UiDiplayMode.NY8TE;
            }

            if (name.StartsWith("NY8T"))
            {
                return UiDiplayMode.NY8T;
            }

            return name.StartsWith("NY9TS") ? UiDiplayMode.NY9TS : UiDiplayMode.NY9T;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Caption of the download error box.
        /// </summary>
        private const string Caption = "Q-Touch";

        /// <summary>
        /// 模擬的靈敏度等級 4 為校正的 Threshold, 每一級差 2 的 1/4 次方 (同輸出表的比例)
        /// </summary>
        private const int DefaultSensitivityLevel = 4;

        /// <summary>
        /// Captured on the thread that constructs this view model. Device events and
        /// simulation-status requests are queued back onto it with BeginInvoke.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Null until SetFocusAction is called; the focus callback skips the call while it is null.
        /// </summary>
        private Action _setFocusAction;
        /// <summary>
        /// Holds the open simulation window. ShowSimulationView reuses it, and
        /// OnSimulationViewClosed sets it back to null.
        /// </summary>
        private SimulationView _simulationView;
        /// <summary>
        /// Reset to the default whenever a new simulation window opens, and changed by that
        /// window's level callback.
        /// </summary>
        private int _sensitivityLevel = DefaultSensitivityLevel;
        /// <summary>
        /// Last value passed to OnOptionModeChanged; it gates IsSimulationEnabled.
        /// </summary>
        private bool _isSimulationSupported = true;
        private string _title;
        private string _deviceStatusText;
        private int _buildProgress;
        private Visibility _toleranceColumnVisibility;
        private Visibility _scanCountColumnVisibility;
        private Visibility _scopeVisibility;
        private bool _isDataReadOnly = true;
        private bool _isSimulationEnabled;
        private bool _isTouchCountMonitorEnabled;
        private bool _isDemoCodeBody;
        private bool _isBuildEnabled;
        private bool _isQWriterEnabled;
        private ICommand _exitCommand;

        #endregion

        public MainViewModel()
        {
            CalibrationVm = new CalibrationViewModel { MainDispatcher = _dispatcher };
            ScopeViewModel = new ScopeViewModel(CalibrationVm);

            CalibrationVm.DeviceStatusChangeAction = OnCalibrationDeviceStatusChanged;
            // The title becomes the product name, a dash and the file name only. When the
            // constructor passes the path with " *" appended, the file name keeps that marker.
            CalibrationVm.T9XFiileNameChangeAction = path => Title = QuanenoAssemblyInfo.QuanenoProductName + " - " + Path.GetFileName(path);
            CalibrationVm.ShowToleranceColumnAction = () => ToleranceColumnVisibility = Visibility.Visible;
            CalibrationVm.HideToleranceColumnAction = () => ToleranceColumnVisibility = Visibility.Collapsed;
            CalibrationVm.ChangeScanCountColumnStateAction = isNY9TS02A => ScanCountColumnVisibility = isNY9TS02A ? Visibility.Collapsed : Visibility.Visible;
            // The recomputation is queued on the captured dispatcher rather than run inline, so it
            // runs on that thread after the caller returns.
            CalibrationVm.UpdateSimulationEnableStatus = () => _dispatcher.BeginInvoke(new Action(UpdateSimulationEnableStatus));
            CalibrationVm.ChangeToBigCModeAction = () => CalibrationVm.CalibrationType = CalibrationType.BigC;
            CalibrationVm.ChangeToGroupBigCModeAction = () => CalibrationVm.CalibrationType = CalibrationType.GroupBigC;
            CalibrationVm.ChangeToNormalModeAction = () => CalibrationVm.CalibrationType = CalibrationType.Normal;
            // Changing the no-scan option marks the calibration binary as needing a new download.
            CalibrationVm.TpNoScanOptionChangedAction = () => CalibrationVm.NeedDownloadCalibrationBin = true;
            CalibrationVm.ChangeScopeXRangeAction = scanTimes => ScopeViewModel.XRange = scanTimes;
            CalibrationVm.SetFocusToMainWindow = () => _setFocusAction?.Invoke();
            CalibrationVm.EnableEditData = () => IsDataReadOnly = false;
            CalibrationVm.DownloadCalibrationBin = DownloadCalibrationBinForScan;
            CalibrationVm.BodyChangedAction = OnBodyChanged;
            CalibrationVm.BuildProgressChangedAction = progress => BuildProgress = progress;
            CalibrationVm.OptionModeChangedAction = OnOptionModeChanged;

            // Connection events are queued onto the captured dispatcher before the calibration
            // buttons and status text are touched.
            DeviceService.DeviceConnectChanged += (sender, e) => _dispatcher.BeginInvoke(new Action(UpdateDeviceConnection));

            NewCommand = new RelayCommand(New);
            OpenCommand = new RelayCommand(Open);
            // The bool results of Save and SaveAs are discarded here; CheckClose is the caller
            // that uses them.
            SaveCommand = new RelayCommand(() => Save());
            SaveAsCommand = new RelayCommand(() => SaveAs());
            SettingCommand = new RelayCommand(ShowSettingWindow);
            EngineerModeCommand = new RelayCommand(ShowSecretCodeView);
            // Opens the manual edit window modal over the main window, with a fresh view model
            // every time.
            ManualEditCommand = new RelayCommand(() => new ManualEditWindow(new ManualEditViewModel()) { Owner = Application.Current.MainWindow }.ShowDialog());
            // Both commands open the same simulation window. The flag selects UART mode, and it
            // takes effect only when no window is open yet.
            SimulationCommand = new RelayCommand(() => ShowSimulationView(false));
            TouchCountMonitorCommand = new RelayCommand(() => ShowSimulationView(true));
            BuildCommand = new RelayCommand(Build);
            QWriterCommand = new RelayCommand(CalibrationVm.InvokeQWriter);
            NYIDECommand = new RelayCommand(CalibrationVm.InvokeNYIDE);
            DownloadViaQLinkCommand = new RelayCommand(CalibrationVm.DownloadViaQLink);

            // 建構 CalibrationViewModel 時已選了 body, 那時還沒有上面的 Action
            var body = CalibrationVm.IcBodyList[CalibrationVm.SelectedBodyIndex];
            // Replays the title callback for the startup file path, with an unsaved marker
            // appended.
            CalibrationVm.T9XFiileNameChangeAction(CalibrationVm.CurrentFilePath + " *");
            CalibrationVm.ChangeScanCountColumnStateAction(CalibrationVm.IsNY9TS02A);
            // The first argument is true outside Easy mode. Simulation counts as supported outside
            // Easy mode, or for an auto-generation body, or for an NY8TM52D body.
            CalibrationVm.OptionModeChangedAction(CalibrationVm.OptionMode != NY9TS02AOptionMode.Easy, CalibrationVm.OptionMode != NY9TS02AOptionMode.Easy || body.AutoGenerationGui || CalibrationVm.IsNY8TM52D);
            // Sets IsDemoCodeBody, the window width and the simulation flags for the startup body.
            OnBodyChanged(body);
            // Sets the buttons and status text for the device present at startup, without waiting
            // for a connect event.
            UpdateDeviceConnection();
        }

        #region Properties

        public CalibrationViewModel CalibrationVm { get; private set; }

        public ScopeViewModel ScopeViewModel { get; private set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string DeviceStatusText
        {
            get { return _deviceStatusText; }
            set
            {
                _deviceStatusText = value;
                OnPropertyChanged("DeviceStatusText");
            }
        }

        public int BuildProgress
        {
            get { return _buildProgress; }
            set
            {
                _buildProgress = value;
                OnPropertyChanged("BuildProgress");
            }
        }

        public Visibility ToleranceColumnVisibility
        {
            get { return _toleranceColumnVisibility; }
            set
            {
                _toleranceColumnVisibility = value;
                OnPropertyChanged("ToleranceColumnVisibility");
            }
        }

        public Visibility ScanCountColumnVisibility
        {
            get { return _scanCountColumnVisibility; }
            set
            {
                _scanCountColumnVisibility = value;
                OnPropertyChanged("ScanCountColumnVisibility");
            }
        }

        public Visibility ScopeVisibility
        {
            get { return _scopeVisibility; }
            set
            {
                _scopeVisibility = value;
                OnPropertyChanged("ScopeVisibility");
            }
        }

        /// <summary>
        /// 背景與觸碰數值只有工程模式可以編輯
        /// </summary>
        public bool IsDataReadOnly
        {
            get { return _isDataReadOnly; }
            set
            {
                _isDataReadOnly = value;
                OnPropertyChanged("IsDataReadOnly");
            }
        }

        public bool IsSimulationEnabled
        {
            get { return _isSimulationEnabled; }
            set
            {
                _isSimulationEnabled = value;
                OnPropertyChanged("IsSimulationEnabled");
            }
        }

        public bool IsTouchCountMonitorEnabled
        {
            get { return _isTouchCountMonitorEnabled; }
            set
            {
                _isTouchCountMonitorEnabled = value;
                OnPropertyChanged("IsTouchCountMonitorEnabled");
            }
        }

        /// <summary>
        /// NY8TM52D 或 demo code body: 有 Q-Writer, NYIDE 與 Q-Link 下載
        /// </summary>
        public bool IsDemoCodeBody
        {
            get { return _isDemoCodeBody; }
            set
            {
                _isDemoCodeBody = value;
                OnPropertyChanged("IsDemoCodeBody");
            }
        }

        /// <summary>
        /// 可以建置的 body: 校正完成的 NY9TS02A 與 demo code body
        /// </summary>
        public bool IsBuildEnabled
        {
            get { return _isBuildEnabled; }
            set
            {
                _isBuildEnabled = value;
                OnPropertyChanged("IsBuildEnabled");
            }
        }

        /// <summary>
        /// Q-Writer 只找得到 NY9TS02A 與 NY8TM52D 建置的 .bin
        /// </summary>
        public bool IsQWriterEnabled
        {
            get { return _isQWriterEnabled; }
            set
            {
                _isQWriterEnabled = value;
                OnPropertyChanged("IsQWriterEnabled");
            }
        }

        public ICommand NewCommand { get; private set; }

        public ICommand OpenCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand SaveAsCommand { get; private set; }

        /// <summary>
        /// 由主視窗設定 (關閉視窗)
        /// </summary>
        public ICommand ExitCommand
        {
            get { return _exitCommand; }
            set
            {
                _exitCommand = value;
                OnPropertyChanged("ExitCommand");
            }
        }

        public ICommand SettingCommand { get; private set; }

        public ICommand EngineerModeCommand { get; private set; }

        public ICommand ManualEditCommand { get; private set; }

        public ICommand SimulationCommand { get; private set; }

        public ICommand TouchCountMonitorCommand { get; private set; }

        public ICommand BuildCommand { get; private set; }

        public ICommand QWriterCommand { get; private set; }

        public ICommand NYIDECommand { get; private set; }

        public ICommand DownloadViaQLinkCommand { get; private set; }

        /// <summary>
        /// Called with the wanted window width when the body changes; it may stay null.
        /// </summary>
        public Action<int> SetWindowWidth { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stores the callback the calibration model uses to return focus to the main window; a
        /// later call replaces it.
        /// </summary>
        public void SetFocusAction(Action action)
        {
            _setFocusAction = action;
        }

        /// <summary>
        /// 開啟 .t9x, .t8x / .tnx 專案或 .bin 掃描資料
        /// </summary>
        public void Open(string path)
        {
            // IsInOpenProc stays true for the whole load, and the finally block clears it even
            // after a failure or the early return.
            CalibrationVm.IsInOpenProc = true;
            try
            {
                // Lower-casing makes the extension tests case-insensitive, so ".BIN" is also
                // treated as scan data.
                var extension = Path.GetExtension(path).ToLower();
                if (extension == ".bin")
                {
                    // Scan data is converted like a project, using the current settings that
                    // ReadScanData fills in.
                    CalibrationVm.ConvertFromGuiInfo(ReadScanData(path));
                    // Only a file name is stored: C:\data\run1.bin becomes run1.t9x. Because that
                    // path is not rooted, the next Save falls through to SaveAs.
                    CalibrationVm.CurrentFilePath = Path.GetFileName(Path.ChangeExtension(path, ".t9x"));
                    // The imported data exists only in memory, so it counts as unsaved.
                    CalibrationVm.IsProjectModified = true;
                    return;
                }

                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    T8xGuiInfo t8xGuiInfo = null;
                    // A .t9x file goes straight to the t9x reader, and every other extension is
                    // tried as t8x first.
                    if (extension != ".t9x")
                    {
                        // Manual Edit 的 T8X File 是 .t9x 的內容: 不是 .t8x / .tnx 就當 .t9x 讀
                        try
                        {
                            t8xGuiInfo = new T8xFileReader(stream).GuiInfo;
                        }
                        catch (InvalidDataException)
                        {
                            // The failed t8x parse has moved the stream, so it is rewound before
                            // the t9x reader starts from the beginning. Other exception types are
                            // not caught here and end in the outer catch.
                            stream.Position = 0;
                        }
                    }

                    if (t8xGuiInfo == null)
                    {
                        var reader = new T9xFileReader(stream);
                        CalibrationVm.ConvertFromGuiInfo(reader.GuiInfo);
                        // The reference table is loaded only for t9x content; the t8x branch
                        // converts the GUI info alone.
                        CalibrationVm.LoadRefTable(reader.TableData);
                    }
                    else
                    {
                        CalibrationVm.ConvertFromT8xGuiInfo(t8xGuiInfo);
                    }
                }

                // The full path is kept, so later saves go straight back to this file.
                CalibrationVm.CurrentFilePath = path;
                CalibrationVm.IsProjectModified = false;
            }
            catch (Exception ex)
            {
                // Any failure, including scan data with no keys, is reported in a message box
                // instead of propagating.
                MessageService.Show("Open " + path + " failed.\n" + ex.Message, false);
            }
            finally
            {
                CalibrationVm.IsInOpenProc = false;
            }
        }

        /// <summary>
        /// 專案有修改時詢問是否存檔; 回傳是否可以關閉
        /// </summary>
        public bool CheckClose()
        {
            if (!CalibrationVm.IsProjectModified)
            {
                return true;
            }

            // Yes closes only if the save succeeds, and No closes without saving. Any other
            // result, such as Cancel, returns false and keeps the project open.
            var result = MessageService.ShowYesNoCancelBox("Do you want to save the changes to " + Path.GetFileName(CalibrationVm.CurrentFilePath) + "?", MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Returns false when the Save As dialog is cancelled or the project is still
                // marked modified after saving.
                return Save();
            }

            return result == MessageBoxResult.No;
        }

        #endregion

        #region Private Methods

        private void New()
        {
            // The current project is replaced only after the user has saved or discarded pending
            // changes.
            if (CheckClose())
            {
                CalibrationVm.New();
            }
        }

        private void Open()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Q-Touch Project (*.t9x;*.t8x;*.tnx)|*.t9x;*.t8x;*.tnx|Scan Data (*.bin)|*.bin"
            };
            // A file is picked first, and the unsaved-changes prompt comes only afterwards.
            // Cancelling either step keeps the current project.
            if (dialog.ShowDialog() == true && CheckClose())
            {
                Open(dialog.FileName);
            }
        }

        /// <summary>
        /// .bin 掃描資料只有按鍵數值, 其餘沿用目前的設定
        /// </summary>
        private T9xGuiInfo ReadScanData(string path)
        {
            var info = FileService.ReadBinFile(path);
            // The key count is the run of leading keys with a nonzero background. Backgrounds 300,
            // 280, 0, 250 give 2, and the key after the first zero is dropped as well.
            info.TouchKeyNumber = info.KeyInfoList.TakeWhile(k => k.Background != 0).Count();
            info.KeyInfoList = info.KeyInfoList.Take(info.TouchKeyNumber).ToList();
            // A zero background on the first key means no usable key, and the exception ends in
            // Open's message box.
            if (info.TouchKeyNumber == 0)
            {
                throw new InvalidDataException("The file has no Touch-Key data.");
            }

            // Body, scan mode, count-down and scan times come from the current settings, since
            // only the key values are taken from the file.
            info.BodyName = CalibrationVm.IcBodyList[CalibrationVm.SelectedBodyIndex].BodyName;
            info.ScanMode = CalibrationVm.TouchOptionsVm.CalibrationTypeSelection == "ByRef" ? ScanMode.ByRef : ScanMode.ByKey;
            info.CountDownNumber = CalibrationVm.CountDownValue;
            info.ScanTimes = CalibrationVm.ScanTimesValue;
            foreach (var keyInfo in info.KeyInfoList)
            {
                // Every imported key gets a typical sensitivity of 100.
                keyInfo.TypicalSensitivity = 100;
            }

            return info;
        }

        private bool Save()
        {
            // Untitled projects and imported scan data have unrooted paths and are routed to
            // SaveAs.
            if (!Path.IsPathRooted(CalibrationVm.CurrentFilePath))
            {
                return SaveAs();
            }

            CalibrationVm.Save();
            // Success is judged by whether the calibration model cleared its modified flag.
            return !CalibrationVm.IsProjectModified;
        }

        private bool SaveAs()
        {
            // The dialog filter offers only the project's current extension.
            var extension = Path.GetExtension(CalibrationVm.CurrentFilePath);
            var dialog = new SaveFileDialog
            {
                Filter = string.Format("Q-Touch Project (*{0})|*{0}", extension),
                FileName = Path.GetFileName(CalibrationVm.CurrentFilePath)
            };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            // The new path is assigned before saving so the calibration model writes there. It
            // stays assigned even if the save then fails.
            CalibrationVm.CurrentFilePath = dialog.FileName;
            CalibrationVm.Save();
            return !CalibrationVm.IsProjectModified;
        }

        private void Build()
        {
            // Building needs a rooted project path, so an unsaved project goes through SaveAs
            // first, and cancelling that dialog cancels the build.
            if (!Path.IsPathRooted(CalibrationVm.CurrentFilePath) && !SaveAs())
            {
                return;
            }

            CalibrationVm.Build();
        }

        private void ShowSettingWindow()
        {
            var body = CalibrationVm.IcBodyList[CalibrationVm.SelectedBodyIndex];
            // The settings window starts from the current count-down value, scan times and the
            // body's display mode. Each change is written back to the calibration model through
            // the two callbacks below.
            var window = new SettingWindow(CalibrationVm.CountDownValue, CalibrationVm.ScanTimesValue, ConvertUiDiplayMode(body))
            {
                Owner = Application.Current.MainWindow
            };
            window.SetCountDownValueChangedAction(value => CalibrationVm.CountDownValue = value);
            window.SetScanTimesValueChangedAction(value => CalibrationVm.ScanTimesValue = value);
            window.ShowDialog();
        }

        private void ShowSecretCodeView()
        {
            var view = new SecretCodeView { Owner = Application.Current.MainWindow };
            view.ShowDialog();
            // The dialog is modal, so the verification result is read after it closes.
            if (!view.IsPassVerify())
            {
                return;
            }

            CalibrationVm.EngineerModeEnable();
            // Internal engineer mode is added on top of normal engineer mode, never instead of it.
            if (((SecretCodeViewModel)view.DataContext).IsInternalEngineer)
            {
                CalibrationVm.InternalEngineerModeEnable();
            }

            // An already open simulation window is switched to engineer mode as well.
            _simulationView?.SetIsEngineerMode(true);
        }

        /// <summary>
        /// Turns a device status into status bar text; any status without its own case clears the
        /// text.
        /// </summary>
        private void OnCalibrationDeviceStatusChanged(ViewModel.DeviceStatus status)
        {
            switch (status)
            {
                case ViewModel.DeviceStatus.Connected:
                    DeviceStatusText = DeviceService.DeviceName() + " is connected.";
                    break;
                case ViewModel.DeviceStatus.Disconnect:
                    DeviceStatusText = "Device is disconnected.";
                    break;
                case ViewModel.DeviceStatus.Scanning:
                    DeviceStatusText = "Scanning...";
                    break;
                default:
                    DeviceStatusText = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// 有裝置才能掃描
        /// </summary>
        private void UpdateDeviceConnection()
        {
            // With a device present the buttons are enabled and the text shows the device name;
            // otherwise the buttons are disabled.
            if (DeviceService.DeviceExist())
            {
                CalibrationVm.EnableButtons();
                OnCalibrationDeviceStatusChanged(ViewModel.DeviceStatus.Connected);
            }
            else
            {
                CalibrationVm.DisableButtons();
                OnCalibrationDeviceStatusChanged(ViewModel.DeviceStatus.Disconnect);
            }
        }

        private void OnBodyChanged(BodyInformation body)
        {
            // IsDemoCodeBody covers NY8TM52D and auto-generation bodies, while IsQWriterEnabled
            // follows the NY8TM52D and NY9TS02A flags.
            IsDemoCodeBody = CalibrationVm.IsNY8TM52D || body.AutoGenerationGui;
            IsQWriterEnabled = CalibrationVm.IsNY8TM52D || CalibrationVm.IsNY9TS02A;
            // Every body change marks the calibration binary as needing a new download.
            CalibrationVm.NeedDownloadCalibrationBin = true;
            // Auto-generation bodies get a wider window: 1200 instead of 1000.
            SetWindowWidth?.Invoke(body.AutoGenerationGui ? 1200 : 1000);
            // Must come after the IsDemoCodeBody assignment, because the recomputation reads it
            // for IsBuildEnabled.
            UpdateSimulationEnableStatus();
        }

        private void OnOptionModeChanged(bool isCalibrationMode, bool isSimulationSupported)
        {
            // The scope shows only in calibration mode. The support flag is stored here and
            // applied by the recomputation below.
            ScopeVisibility = isCalibrationMode ? Visibility.Visible : Visibility.Collapsed;
            _isSimulationSupported = isSimulationSupported;
            UpdateSimulationEnableStatus();
        }

        private void UpdateSimulationEnableStatus()
        {
            var demoCode = CalibrationVm.AutoGenerationVm.SelectedDemoCode;
            // A null demo code selection counts as no simulation support.
            var isDemoCodeSimulation = CalibrationVm.IsAutoGenerationGuiBody && demoCode != null && demoCode.SupportSimulation;
            IsTouchCountMonitorEnabled = isDemoCodeSimulation;
            // && binds tighter than ||. Build is enabled for any demo code body, or for NY9TS02A
            // when it is in Easy mode or the threshold is enabled.
            IsBuildEnabled = IsDemoCodeBody || CalibrationVm.IsNY9TS02A && (CalibrationVm.OptionMode == NY9TS02AOptionMode.Easy || CalibrationVm.ThresholdEnable);
            // Auto-generation bodies need a demo code that supports simulation. Other bodies need
            // the threshold enabled and must not be NY8TM52D. Nothing is enabled while simulation
            // is unsupported.
            IsSimulationEnabled = _isSimulationSupported && (CalibrationVm.IsAutoGenerationGuiBody ? isDemoCodeSimulation : !CalibrationVm.IsNY8TM52D && CalibrationVm.ThresholdEnable);

            // An open simulation window for a normal body receives fresh calibration values
            // whenever the status is recomputed and simulation is still enabled.
            if (_simulationView != null && !CalibrationVm.IsAutoGenerationGuiBody && IsSimulationEnabled)
            {
                _simulationView.UpdateDataBridge(CreateDataBridge());
            }
        }

        private string GetCalibrationBinPath()
        {
            if (CalibrationVm.IsAutoGenerationGuiBody)
            {
                // Auto-generation bodies use the binary path stored in the selected demo code,
                // which must not be null here.
                return CalibrationVm.AutoGenerationVm.SelectedDemoCode.CalibrationBinSettings.Path;
            }

            // Other bodies use a file named after the body in the CalibrationBin folder under the
            // execution path: body X gives <execution path>CalibrationBin\X.bin.
            return FileService.GetExecutionPath() + @"CalibrationBin\" + CalibrationVm.IcBodyList[CalibrationVm.SelectedBodyIndex].BodyName + ".bin";
        }

        private IDeviceResult DownloadCalibrationBin()
        {
            var result = DeviceService.Download(GetCalibrationBinPath());
            // Both flags are set from the result on success and on failure, so a failed download
            // leaves NeedDownloadCalibrationBin true for the next try.
            CalibrationVm.DownloadSuccessful = result.Success;
            CalibrationVm.NeedDownloadCalibrationBin = !result.Success;
            return result;
        }

        private IDeviceResult DownloadCalibrationBinForScan()
        {
            // Passed to the calibration model as its download callback. On failure it shows the
            // messages and re-enables the buttons before returning the failed result.
            var result = DownloadCalibrationBin();
            if (!result.Success)
            {
                MessageService.ShowError("Download Failed.\n" + result.Messages, Caption);
                CalibrationVm.EnableButtons();
            }

            return result;
        }

        /// <summary>
        /// 模擬用的資料: 一般 body 取校正結果, demo code body 取 demo code 的腳位與模擬設定
        /// </summary>
        private CalibrationToSimulateDataBridge CreateDataBridge()
        {
            var body = CalibrationVm.IcBodyList[CalibrationVm.SelectedBodyIndex];
            // Both kinds of body share the display mode and the calibration type selection.
            var bridge = new CalibrationToSimulateDataBridge
            {
                UiDisplayMode = ConvertUiDiplayMode(body),
                CalibrationType = CalibrationVm.TouchOptionsVm.CalibrationTypeSelection
            };

            if (!CalibrationVm.IsAutoGenerationGuiBody)
            {
                // Normal bodies copy one entry per calibration row into NoTouchData, ThresholdData
                // and EnlargeOption. The demo code fields stay null and the per-pin lists stay
                // empty.
                bridge.KeyNumber = CalibrationVm.CurrentKeyNumber;
                // Level 4 gives ratio 1. Level 6 gives 2^(2/4) ≈ 1.414, so threshold 100 becomes
                // 141. Level 0 gives 0.5, so 75 becomes 37.5 and rounds away from zero to 38.
                // Dividing by 4.0 keeps the exponent fractional.
                var ratio = Math.Pow(2, (_sensitivityLevel - DefaultSensitivityLevel) / 4.0);
                foreach (var model in CalibrationVm.CalibrationModels)
                {
                    bridge.NoTouchData.Add(model.NoTouchData);
                    bridge.ThresholdData.Add((int)Math.Round(model.ThresholdData * ratio, MidpointRounding.AwayFromZero));
                    bridge.EnlargeOption.Add(model.EnlargeText);
                }

                return bridge;
            }

            var demoCode = CalibrationVm.AutoGenerationVm.SelectedDemoCode;
            bridge.DataScopeSettings = demoCode.DataScopeSettings;
            bridge.UpdateTouchBackgroundSetting = demoCode.UpdateTouchBackgroundSettings;
            bridge.InKeyBackgroundSetting = demoCode.IoSettings.InkeySettings;
            bridge.CalibrationCodeBreakAddress = demoCode.CalibrationBinSettings.BreakAddress;
            // Pins are flattened in group order, and OnSimulationViewClosed writes results back in
            // the same order, so index i means the same pin in both places.
            foreach (var pin in demoCode.IoSettings.Groups.SelectMany(g => g.Pins))
            {
                // 觸控按鍵類型的前兩個選項是 Threshold 與 Extra Cap
                var touchOptions = pin.PinTypes.First(t => t.IsTouchKey).Options;
                bridge.KeyNameList.Add(pin.Name);
                bridge.EnableStatus.Add(pin.CurrentPinType.IsTouchKey);
                bridge.ThresholdData.Add(touchOptions[0].CurrentValue);
                bridge.ThresholdMaxData.Add(touchOptions[0].MaxValue);
                bridge.ThresholdMinData.Add(touchOptions[0].MinValue);
                bridge.ExtraCapData.Add(touchOptions[1].CurrentValue);
                bridge.ExtraCapMaxData.Add(touchOptions[1].MaxValue);
                bridge.ExtraCapMinData.Add(touchOptions[1].MinValue);
                bridge.ThresholdReadAddress.Add(pin.ThresholdReadAddress);
                bridge.ThresholdReadBytes.Add(pin.ThresholdReadBytes);
                bridge.TouchEnableWriteAddress.Add(pin.TouchEnableWriteAddress);
                bridge.ExtraCapWriteAddress.Add(pin.ExtraCapWriteAddress);
            }

            // KeyNumber counts every pin, whether or not it is enabled as a touch key.
            bridge.KeyNumber = bridge.KeyNameList.Count;
            return bridge;
        }

        private void ShowSimulationView(bool isUARTMode)
        {
            // Only one simulation window exists at a time. A second request just activates it, and
            // its UART flag is ignored.
            if (_simulationView != null)
            {
                _simulationView.Activate();
                return;
            }

            // Each new window starts from the default level, where the ratio is 1 and thresholds
            // equal the calibration values.
            _sensitivityLevel = DefaultSensitivityLevel;
            _simulationView = new SimulationView(CreateDataBridge(), CalibrationVm.IsEngineerMode, isUARTMode)
            {
                Owner = Application.Current.MainWindow
            };
            _simulationView.SetDownloadCalibrationBin(DownloadCalibrationBin);
            // Auto-generation bodies always start out needing a download; normal bodies inherit
            // the calibration model's flag.
            _simulationView.SetNeedDownloadCalibrationBin(CalibrationVm.IsAutoGenerationGuiBody || CalibrationVm.NeedDownloadCalibrationBin);
            // The level control applies only to normal bodies, whose thresholds CreateDataBridge
            // scales.
            _simulationView.SetSensitivityLevelEnable(!CalibrationVm.IsAutoGenerationGuiBody);
            // Each level change rebuilds the bridge with the new ratio and pushes it to the open
            // window.
            _simulationView.SetLevelChangedAction(level =>
            {
                _sensitivityLevel = level;
                _simulationView.UpdateDataBridge(CreateDataBridge());
            });
            _simulationView.SetAfterCloseAction(OnSimulationViewClosed);
            // Show is non-modal, so the main window stays usable while the simulation window is
            // open.
            _simulationView.Show();
        }

        /// <summary>
        /// 模擬時調整的 Threshold 與 Extra Cap 存回 demo code 的腳位選項
        /// </summary>
        private void OnSimulationViewClosed()
        {
            // Read while the window reference is still held, before it is cleared at the end.
            var bridge = _simulationView.LoadUpdatedDataBridge();
            if (CalibrationVm.IsAutoGenerationGuiBody)
            {
                var demoCode = CalibrationVm.AutoGenerationVm.SelectedDemoCode;
                var pins = demoCode.IoSettings.Groups.SelectMany(g => g.Pins).ToList();
                // Values are copied by position, stopping at the shorter of the pin list and the
                // returned threshold list; ExtraCapData is indexed the same way.
                for (var i = 0; i < pins.Count && i < bridge.ThresholdData.Count; i++)
                {
                    var touchOptions = pins[i].PinTypes.First(t => t.IsTouchKey).Options;
                    // The project is marked modified only when at least one value differs, but the
                    // values are written either way.
                    if (touchOptions[0].CurrentValue != bridge.ThresholdData[i] || touchOptions[1].CurrentValue != bridge.ExtraCapData[i])
                    {
                        CalibrationVm.IsProjectModified = true;
                    }

                    touchOptions[0].CurrentValue = bridge.ThresholdData[i];
                    touchOptions[1].CurrentValue = bridge.ExtraCapData[i];
                }

                // Reports the updated pin options to the IoSettingsChanged callback, if one is
                // set.
                CalibrationVm.AutoGenerationVm.IoSettingsChanged?.Invoke(demoCode);
            }
            else
            {
                // For normal bodies only the download flag is copied back here.
                CalibrationVm.NeedDownloadCalibrationBin = _simulationView.GetNeedDownloadCalibrationBin();
            }

            // Clearing the field lets the next command open a fresh window.
            _simulationView = null;
        }

        #endregion
    }
}
