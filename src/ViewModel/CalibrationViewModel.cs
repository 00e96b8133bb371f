/*
 * Drives a touch-key calibration screen. It keeps one CalibrationModel row per active key, runs
 * background (no-touch), single-key and all-key scans against the connected device on background
 * threads, and turns the averaged counts into sensitivity, tolerance and threshold data. Device
 * samples arrive through DeviceService.DeviceStatusChanged; each DataReceived event reads one
 * count per key into the graph and running averages, and the event after the last sample trims,
 * averages and chooses Big C, group Big C or enlarge modes. Scan threads coordinate with the
 * TimerWindow through shared flags and send every UI-facing change through MainDispatcher.
 * Choosing a chip body reconfigures key count, enlarge support, option panels and file extension,
 * while the save, build and tool paths serialize the rows, fill token templates and invoke
 * external tools.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Nyquest.Bin.Html;
using Nyquest.Core;
using Nyquest.QFile;
using Nyquest.Tools;
using Nyquest.Tools.Nyasm;
using Nyquest.Tools.QWriter;
using Nyquest.USBClassLibrary;
using QTouch.Command;
using QTouch.Device;
using QTouch.enums;
using QTouch.Model;
using QTouch.Servies;
using QTouch.View;
using QTouch.ViewModel.UserControl;

namespace QTouch.ViewModel
{
	/// <summary>
	/// Bound setters in this class share one pattern: return when unchanged, store the backing
	/// field, then call OnPropertyChanged with the property name as a string literal. Renaming a
	/// property therefore also means renaming that literal.
	/// </summary>
	public class CalibrationViewModel : ViewModelBase
	{
		/// <summary>
		/// Set only in OnBodySelectedChanged from the body name. When true, keys are named TP1, TP2
		/// and the NY9TS02A device type and option panel are used.
		/// </summary>
		public bool IsNY9TS02A { get; private set; }

		public bool IsNY8TM52D { get; private set; }

		/// <summary>
		/// True for any body whose name starts with NY8T; InitializeWindowText uses it to pick the
		/// .t8x extension over .t9x.
		/// </summary>
		public bool IsNY8TBody { get; private set; }

		/// <summary>
		/// Copied from the body's AutoGenerationGui flag; when true, save, build, download and IDE
		/// launch go through AutoGenerationVm instead of the NY9T paths.
		/// </summary>
		public bool IsAutoGenerationGuiBody { get; private set; }

		/// <summary>
		/// Receives the same static color and port-letter tables that
		/// InitCalibrationModelCollection and GenerateKeyNameByIndex use, so the option panel's key
		/// list and the grid rows agree on colors and names.
		/// </summary>
		public TouchOptionsViewModel TouchOptionsVm { get; } = new TouchOptionsViewModel(_colorMapping, _portNameMapping);

		public NY9TS02AOptionsViewModel NY9TS02AOptionsVm { get; } = new NY9TS02AOptionsViewModel();

		public NY8TM52DOptionsViewModel NY8TM52DOptionsVm { get; } = new NY8TM52DOptionsViewModel();

		/// <summary>
		/// A default instance keeps AutoGenerationVm non-null before any body is chosen;
		/// OnBodySelectedChanged replaces it for auto-generation bodies and then raises its change
		/// notification.
		/// </summary>
		public AutoGenerationViewModel AutoGenerationVm { get; private set; } = new AutoGenerationViewModel("NY8TE64A", "data\\DemoCodes\\NY8TE64A");

		/// <summary>
		/// Grid rows, one per active key, rebuilt by InitCalibrationModelCollection. Most loops
		/// index it from 0 to CurrentKeyNumber - 1, so its count has to stay equal to
		/// CurrentKeyNumber.
		/// </summary>
		public ObservableCollection<CalibrationModel> CalibrationModels { get; } = new ObservableCollection<CalibrationModel>();

		public event EventHandler ThresholdChanged;

		public event EventHandler KeyNumberChanged;

		public event EventHandler<KeyDataChangedEventArgs> KeyDataChanged;

		public event EventHandler<KeySelectedChangedEventArgs> KeySelectedChanged;

		public CalibrationViewModel()
		{
			KeyNameList = new ObservableCollection<string>();
			KeyNumberList = new ObservableCollection<string>();
			IcBodyList = new ObservableCollection<BodyInformation>();
			IsFirstScan = true;
			AlreadySecondScan = false;

			// The body list is filled before SelectedBodyIndex is set below, because that setter
			// indexes IcBodyList and runs the whole body-change path.
			if (IcBodyManager.GetIcBodyList())
			{
				foreach (var bodyInfo in IcBodyManager.BodyInfoList)
				{
					IcBodyList.Add(bodyInfo);
				}
			}

			// Creates MaxKeyNumber rows up front so the first body change has rows to resize; the
			// 16 group models are created regardless of key count.
			InitCalibrationModelCollection(MaxKeyNumber);
			InitGroupCalibrationModel();

			// Callbacks are wired before InitCurrentKeyList and the body selection so the
			// selection and option changes they trigger reach this view model.
			TouchOptionsVm.KeyItemSelectionChanged = OnKeyItemSelectedChanged;
			TouchOptionsVm.CalibrationTypeChanged = OnCalibrationTypeChanged;
			TouchOptionsVm.TpNoScanChanged = OnTpNoScanChanged;
			TouchOptionsVm.InitCurrentKeyList();
			NY9TS02AOptionsVm.KeyItemSelectionChanged = OnKeyItemSelectedChanged;
			NY8TM52DOptionsVm.OptionsModified = () => IsProjectModified = true;

			// Runs OnBodySelectedChanged, which sets key count, enlarge support, option visibility
			// and the file name; it needs at least two entries in IcBodyList.
			SelectedBodyIndex = 1;
			// Assigns the field directly, so none of the SelectedItem setter's highlight or
			// key-list side effects run here.
			_selectedItem = CalibrationModels[0];
			CountDownValue = 3;
			ScanTimesValue = 10;
			// Cleared last because the body change and the two setters just above each mark the
			// project as modified.
			IsProjectModified = false;

			// Background and single-key scans run on background threads because they poll flags
			// with Thread.Sleep until the timer window is started and the scan ends; ScanAll
			// starts its own thread.
			ScanNoTouchCommand = new RelayCommand(() =>
			{
				new Thread(ScanNoTouch) { IsBackground = true }.Start();
			});
			ScanAllCommand = new RelayCommand(ScanAll);
			ScanSingleKeyCommand = new RelayCommand(() =>
			{
				new Thread(ScanSingleKey) { IsBackground = true }.Start();
			});

			RegisterForDeviceStatusEvent();
			ClearManualEditStatus();

			// Making the execution folder the current directory lets relative paths used later
			// resolve there. The two beep sounds load asynchronously so construction does not wait
			// on file reads.
			var executionPath = FileService.GetExecutionPath();
			Directory.SetCurrentDirectory(executionPath);
			_shortBeepPlayer = new SoundPlayer(executionPath + "Wavs\\Short_Beep.wav");
			_longBeepPlayer = new SoundPlayer(executionPath + "Wavs\\Long_Beep.wav");
			_shortBeepPlayer.LoadAsync();
			_longBeepPlayer.LoadAsync();

			NeedDownloadCalibrationBin = true;
			DownloadSuccessful = false;
			OptionsEnable = true;
			TouchScanEnable = true;
			KeyNumberCmbEnable = true;
		}

		public ObservableCollection<string> KeyNumberList { get; }

		public ObservableCollection<string> KeyNameList { get; }

		public ObservableCollection<BodyInformation> IcBodyList { get; }

		public bool IsInOpenProc { get; set; }

		public bool IsFirstScan { get; set; }

		public bool AlreadySecondScan { get; set; }

		public Visibility TouchKeyNumberVisibility
		{
			get { return _touchKeyNumberVisibility; }
			set
			{
				if (_touchKeyNumberVisibility == value) return;
				_touchKeyNumberVisibility = value;
				OnPropertyChanged("TouchKeyNumberVisibility");
			}
		}

		/// <summary>
		/// Selecting a row highlights it, restores the previous row's brush and mirrors the choice
		/// into the option panel's key list and the NY9TS02A current key.
		/// </summary>
		public CalibrationModel SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				// Null and same-reference assignments are ignored, so callers that must re-run
				// these side effects clear _selectedItem first, as CurrentKeyNumber and New do.
				if (value == null) return;
				if (ReferenceEquals(_selectedItem, value)) return;

				var previousItem = _selectedItem;
				if (_selectedItem != null)
				{
					_selectedItem.IsSelected = false;
				}

				_selectedItem = value;
				_selectedItem.IsSelected = true;
				_selectedItem.BackgroundBrush = SelectedBrush;
				_selectedItem.EditableColumnBgBrush = SelectedBrush;

				// The previous row recomputes its own brush only after the new row is highlighted.
				previousItem?.UpdateBackgroundBrush();

				// When the option panel's key list is shorter than the active key count, the grid
				// highlight is applied but the key list is left unsynchronized.
				if (TouchOptionsVm.CurrentKeyList.Count < _currentKeyNumber) return;

				// Clears every key-list flag and sets the one whose row Key matches. In ByKey mode
				// the matching row's x1 text maps _enlargeMode to x1 and any other text to x2x4;
				// the field is written directly so the EnlargeMode setter does not clear data.
				for (var i = 0; i < _currentKeyNumber; i++)
				{
					TouchOptionsVm.CurrentKeyList[i].IsSelected = false;
					if (i >= CalibrationModels.Count) break;

					if (_selectedItem.Key != CalibrationModels[i].Key) continue;

					TouchOptionsVm.CurrentKeyList[i].IsSelected = true;
					NY9TS02AOptionsVm.CurrentTouchKey = (NY9TS02AKey)i;
					OnPropertyChanged("TouchedMax");
					OnPropertyChanged("TouchedMin");
					OnPropertyChanged("TouchedAverage");
					OnPropertyChanged("TouchedThreshold");

					if (TouchOptionsVm.CalibrationTypeSelection == "ByKey")
					{
						_enlargeMode = CalibrationModels[i].EnlargeText == "x1" ? EnlargeMode.x1 : EnlargeMode.x2x4;
						OnPropertyChanged("EnlargeMode");
					}
				}
			}
		}

		/// <summary>
		/// Changing the key count rebuilds or resizes the rows and resets selection, enlarge mode,
		/// tolerances, threshold enable, the graph and manual-edit flags.
		/// </summary>
		public int CurrentKeyNumber
		{
			get { return _currentKeyNumber; }
			set
			{
				// Setting the same count only resyncs the combo index and selects row 0; none of
				// the rebuild below runs. Callers that need the full refresh set a different count
				// first, as OnBodySelectedChanged and OnTpNoScanChanged do.
				if (_currentKeyNumber == value)
				{
					if (KeyNumIndex != _currentKeyNumber - 1)
					{
						KeyNumIndex = _currentKeyNumber - 1;
					}

					if (!ReferenceEquals(SelectedItem, CalibrationModels[0]))
					{
						SelectedItem = CalibrationModels[0];
					}

					return;
				}

				var originalKeyNumber = _currentKeyNumber;
				_currentKeyNumber = value;
				KeyNumIndex = value - 1;

				// Outside a body change the rows are resized and kept: going from 4 to 6 keys
				// keeps rows 0 to 3 and appends two empty rows. During a body change
				// _keepCurrentData holds the user's answer and decides between resizing and a full
				// rebuild.
				if (!_keepDataSet)
				{
					_keepCurrentData = true;
					InitCalibrationModelCollection(_currentKeyNumber);
					_keepCurrentData = false;
				}
				else
				{
					InitCalibrationModelCollection(_currentKeyNumber);
				}

				SetCurrentKeyListEnableStatus(_currentKeyNumber);
				OnPropertyChanged("CurrentKeyNumber");

				// Growing the key count returns the view to normal mode through
				// ChangeToNormalModeAction.
				if (originalKeyNumber < _currentKeyNumber)
				{
					ChangeToNormalModeAction?.Invoke();
				}

				// A body without enlarge support is pinned to x1; otherwise the global mode
				// becomes x2x4, which recomputes per-key enlarge options through the EnlargeMode
				// setter.
				if (!_isSupportEnlarge)
				{
					EnlargeModeEnable = false;
					EnlargeMode = EnlargeMode.x1;
				}
				else
				{
					EnlargeModeEnable = true;
					EnlargeMode = EnlargeMode.x2x4;
				}

				// Clearing the field forces the SelectedItem setter to run even when row 0 is
				// already the selected object.
				_selectedItem = null;
				if (CalibrationModels.Count != 0)
				{
					SelectedItem = CalibrationModels[0];
				}

				if (TouchOptionsVm.CalibrationTypeSelection != "ByRef")
				{
					SetCustomModeTolerance();
				}

				// In NormalMcuMode the threshold editor is enabled only when every key has
				// background, touch and threshold data; other option modes always enable it.
				ThresholdEnable = _optionMode == NY9TS02AOptionMode.NormalMcuMode ? IsCalibrationComplete(true) : true;
				OnPropertyChanged("ThresholdEnable");
				UpdateSimulationEnableStatus?.Invoke();

				OnKeyDataChanged(-1, new Point(-1, -1));
				ClearManualEditStatus();
				AlreadySecondScan = false;

				if (IsNY9TS02A)
				{
					// The TP2 option applies only with exactly two keys; ThresholdDataChanged then
					// recomputes the difference count shown for the remaining rows.
					NY9TS02AOptionsVm.IsTP2Enable = _currentKeyNumber == 2;
					ThresholdDataChanged();
				}
			}
		}

		public int KeyNumIndex
		{
			get { return _keyNumIndex; }
			set
			{
				_keyNumIndex = value;
				OnPropertyChanged("KeyNumIndex");
			}
		}

		/// <summary>
		/// Index into CalibrationModels used by the Touched* properties, single-key scans and the
		/// EnlargeMode setter. Setting it raises KeySelectedChanged even when the value is
		/// unchanged.
		/// </summary>
		public int CurrentSelectedKeyIndex
		{
			get { return _currentSelectedKeyIndex; }
			set
			{
				_currentSelectedKeyIndex = value;
				OnKeySelectedChanged();
			}
		}

		/// <summary>
		/// Every assignment runs the full body change, even when the index is the same.
		/// </summary>
		public int SelectedBodyIndex
		{
			get { return _selectedBodyIndex; }
			set
			{
				_selectedBodyIndex = value;
				OnPropertyChanged("SelectedBodyIndex");
				OnBodySelectedChanged();
			}
		}

		/// <summary>
		/// Countdown seconds handed to each TimerWindow and used to restart its countdown between
		/// keys during Scan All.
		/// </summary>
		public int CountDownValue
		{
			get { return _countDownValue; }
			set
			{
				if (value == _countDownValue) return;
				_countDownValue = value;
				OnPropertyChanged("CountDownValue");
				IsProjectModified = true;
			}
		}

		/// <summary>
		/// Samples per scan and the graph's x range. Final averaging drops the largest and smallest
		/// sample when this is above 2.
		/// </summary>
		public int ScanTimesValue
		{
			get { return _scanTimesValue; }
			set
			{
				if (value == _scanTimesValue) return;
				_scanTimesValue = value;
				OnPropertyChanged("ScanTimesValue");
				ChangeScopeXRangeAction?.Invoke(value);
				OnKeyDataChanged(-1, new Point(-1, -1));
				IsProjectModified = true;
			}
		}

		/// <summary>
		/// Does not raise PropertyChanged; the window title follows it through
		/// T9XFiileNameChangeAction instead.
		/// </summary>
		public string CurrentFilePath
		{
			get { return _currentFilePath; }
			set
			{
				if (_currentFilePath == value) return;
				_currentFilePath = value;
				T9XFiileNameChangeAction?.Invoke(_currentFilePath);
			}
		}

		/// <summary>
		/// The global enlarge choice. ByRef mode reapplies it to every key; ByKey mode applies it
		/// only to the selected key.
		/// </summary>
		public EnlargeMode EnlargeMode
		{
			get { return _enlargeMode; }
			set
			{
				if (_enlargeMode == value) return;
				_enlargeMode = value;
				OnPropertyChanged("EnlargeMode");

				if (TouchOptionsVm.CalibrationTypeSelection == "ByRef")
				{
					ResetEnlargeOption(true);
					return;
				}

				// The factor is computed before any data is cleared, so the x2 or x4 choice still
				// reflects the old background count.
				var factor = _enlargeMode == EnlargeMode.x1
					? TouchKeyScanTimeFactor.Normal
					: GetScanTimeFactor(CurrentSelectedKeyIndex);

				// A key with data taken at another scale is cleared. For example, switching to x1
				// while the key reads x2 clears it, and switching to x2x4 clears it when the
				// background is below 768 (Times2Count), so the key must be rescanned.
				if ((_enlargeMode == EnlargeMode.x1 && CalibrationModels[CurrentSelectedKeyIndex].EnlargeText != "x1") ||
					(_enlargeMode == EnlargeMode.x2x4 && CalibrationModels[CurrentSelectedKeyIndex].NoTouchData < Times2Count))
				{
					CalibrationModels[CurrentSelectedKeyIndex].NoTouchData = 0;
					CalibrationModels[CurrentSelectedKeyIndex].TouchData = 0;
					ThresholdEnable = IsCalibrationComplete(true);
				}

				SetupCustomEnlargeMode(factor, CalibrationModels[CurrentSelectedKeyIndex].NoTouchData, CurrentSelectedKeyIndex);
			}
		}

		public bool EnlargeModeEnable
		{
			get { return _enlargeModeEnable; }
			set
			{
				if (_enlargeModeEnable == value) return;
				_enlargeModeEnable = value;
				OnPropertyChanged("EnlargeModeEnable");
			}
		}

		/// <summary>
		/// The Touched* values all read the selected row; TouchedAverage is that row's TouchData.
		/// </summary>
		public double TouchedMax
		{
			get { return CalibrationModels[_currentSelectedKeyIndex].TouchedMax; }
		}

		public double TouchedMin
		{
			get { return CalibrationModels[_currentSelectedKeyIndex].TouchedMin; }
		}

		public double TouchedAverage
		{
			get { return CalibrationModels[_currentSelectedKeyIndex].TouchData; }
		}

		/// <summary>
		/// Reads the selected row's sensitivity. Writing it snaps and clamps the slider value and
		/// stores it on every key in ByRef mode, or on the selected key in ByKey mode.
		/// </summary>
		public int TouchedThreshold
		{
			get { return CalibrationModels[_currentSelectedKeyIndex].NormalSensitivity; }
			set
			{
				int convertedLevel;
				// Slider values are snapped through DictionaryLevelConvertMapping first; for
				// example 98 becomes 100 and 152 becomes 153.
				var isMapped = DictionaryLevelConvertMapping.TryGetValue(value, out convertedLevel);
				IsProjectModified = true;

				// ByRef applies one sensitivity to all keys. Unmapped values are clamped to
				// 50..150, and 0 is kept only while New is resetting (_isCreateNewFile).
				if (TouchOptionsVm.CalibrationTypeSelection == "ByRef")
				{
					if (isMapped)
					{
						SetNormalSensitivity(convertedLevel);
						OnThresholdChanged();
						return;
					}

					if (value >= 150)
					{
						SetNormalSensitivity(150);
					}
					else if (value <= 50)
					{
						if (value == 0 && _isCreateNewFile)
						{
							SetNormalSensitivity(0);
						}
						else
						{
							SetNormalSensitivity(50);
						}
					}
					else
					{
						SetNormalSensitivity(value);
					}
				}
				else
				{
					// ByKey stores the value on the selected key only. The snapped value wins over
					// the clamped one: 45 becomes 50, 200 becomes 150, and 151 becomes 150 through
					// the map.
					var sensitivity = Convert.ToInt32(value);
					if (sensitivity >= 150)
					{
						sensitivity = 150;
					}
					else if (sensitivity <= 50)
					{
						sensitivity = sensitivity == 0 && _isCreateNewFile ? 0 : 50;
					}

					CalibrationModels[_currentSelectedKeyIndex].NormalSensitivity = isMapped ? convertedLevel : sensitivity;
				}

				OnThresholdChanged();
			}
		}

		/// <summary>
		/// The slider limits default to 50..150 in steps of 3 from the field initializers.
		/// </summary>
		public double ThresholdMax
		{
			get { return _thresholdMax; }
			set
			{
				_thresholdMax = value;
				OnPropertyChanged("ThresholdMax");
			}
		}

		public double ThresholdMin
		{
			get { return _thresholdMin; }
			set
			{
				_thresholdMin = value;
				OnPropertyChanged("ThresholdMin");
			}
		}

		public double ThresholdIncrement
		{
			get { return _thresholdIncrement; }
			set
			{
				_thresholdIncrement = value;
				OnPropertyChanged("ThresholdIncrement");
			}
		}

		/// <summary>
		/// Raises UpdateSimulationEnableStatus on every assignment, even when the value is
		/// unchanged.
		/// </summary>
		public bool ThresholdEnable
		{
			get { return _thretholdEnableFlag; }
			set
			{
				_thretholdEnableFlag = value;
				OnPropertyChanged("ThresholdEnable");
				UpdateSimulationEnableStatus?.Invoke();
			}
		}

		/// <summary>
		/// While modified, the title shows the path followed by " *"; Save sets this back to false,
		/// which restores the plain path.
		/// </summary>
		public bool IsProjectModified
		{
			get { return _isProjectModified; }
			set
			{
				if (value == _isProjectModified) return;
				_isProjectModified = value;
				OnPropertyChanged("IsProjectModified");

				if (T9XFiileNameChangeAction == null) return;

				if (_isProjectModified)
				{
					// Skips the marker when the path already ends with "*", so it never appears
					// twice.
					if (!_currentFilePath.EndsWith("*"))
					{
						T9XFiileNameChangeAction(_currentFilePath + " *");
					}
				}
				else
				{
					T9XFiileNameChangeAction(_currentFilePath);
				}
			}
		}

		/// <summary>
		/// When set, the final background pass never switches to Big C or group Big C, and
		/// ScanNoTouch does not rescan for those modes.
		/// </summary>
		public bool ForceBigCMode { get; set; }

		public CalibrationType CalibrationType
		{
			get { return _currentCalibrationType; }
			set
			{
				_currentCalibrationType = value;
				OnPropertyChanged("CalibrationType");
			}
		}

		public Visibility EnlargeVisibility
		{
			get { return _enlargeVisibility; }
			set
			{
				if (_enlargeVisibility == value) return;
				_enlargeVisibility = value;
				OnPropertyChanged("EnlargeVisibility");
			}
		}

		public string EnlargeOptions
		{
			get { return _enlargeOptions; }
			set
			{
				if (_enlargeOptions == value) return;
				_enlargeOptions = value;
				OnPropertyChanged("EnlargeOptions");
			}
		}

		public bool OptionsEnable
		{
			get { return _optionsEnable; }
			set
			{
				if (_optionsEnable == value) return;
				_optionsEnable = value;
				OnPropertyChanged("OptionsEnable");
			}
		}

		public bool TouchScanEnable
		{
			get { return _touchScanEnable; }
			set
			{
				if (_touchScanEnable == value) return;
				_touchScanEnable = value;
				OnPropertyChanged("TouchScanEnable");
			}
		}

		public bool ScanBackgroundBtnEnable
		{
			get { return _scanBackgroundBtnEnable; }
			set
			{
				if (_scanBackgroundBtnEnable == value) return;
				_scanBackgroundBtnEnable = value;
				OnPropertyChanged("ScanBackgroundBtnEnable");
			}
		}

		public bool ScanAllBtnEnable
		{
			get { return _scanAllBtnEnable; }
			set
			{
				if (_scanAllBtnEnable == value) return;
				_scanAllBtnEnable = value;
				OnPropertyChanged("ScanAllBtnEnable");
			}
		}

		public bool ScanSingleBtnEnable
		{
			get { return _scanSingleBtnEnable; }
			set
			{
				if (_scanSingleBtnEnable == value) return;
				_scanSingleBtnEnable = value;
				OnPropertyChanged("ScanSingleBtnEnable");
			}
		}

		public bool KeyNumberCmbEnable
		{
			get { return _keyNumberCmbEnable; }
			set
			{
				if (_keyNumberCmbEnable == value) return;
				_keyNumberCmbEnable = value;
				OnPropertyChanged("KeyNumberCmbEnable");
			}
		}

		public Thickness ScanBackgroundMargin
		{
			get { return _scanBackgroundMargin; }
			set
			{
				if (_scanBackgroundMargin == value) return;
				_scanBackgroundMargin = value;
				OnPropertyChanged("ScanBackgroundMargin");
			}
		}

		public Thickness ScanAllMargin
		{
			get { return _scanAllMargin; }
			set
			{
				if (_scanAllMargin == value) return;
				_scanAllMargin = value;
				OnPropertyChanged("ScanAllMargin");
			}
		}

		public Thickness TouchValueMargin
		{
			get { return _touchValueMargin; }
			set
			{
				if (_touchValueMargin == value) return;
				_touchValueMargin = value;
				OnPropertyChanged("TouchValueMargin");
			}
		}

		public double TouchTextBoxHeight
		{
			get { return _touchTextBoxHeight; }
			set
			{
				if (_touchTextBoxHeight == value) return;
				_touchTextBoxHeight = value;
				OnPropertyChanged("TouchTextBoxHeight");
			}
		}

		/// <summary>
		/// Receives the combo's zero-based index, where -1 means no selection and is ignored; index
		/// 7 sets 8 keys. Row 0 is then assigned to the field without highlight side effects,
		/// before KeyNumberChanged fires.
		/// </summary>
		public void KeyNumberChangedHandler(int selectedIndex)
		{
			if (-1 == selectedIndex) return;

			var keyNumber = selectedIndex + 1;

			CurrentKeyNumber = keyNumber;

			KeyNumIndex = selectedIndex;

			_selectedItem = CalibrationModels[0];

			OnKeyNumberChanged();
		}

		public void IcBodyChangedHandler(int selectedIndex)
		{
		}

		/// <summary>
		/// Disconnect closes the timer window and sets _scanAllStartFlag, so scan threads polling
		/// for the start action wake up and then exit on !_deviceConnected. Resetting the touch
		/// type to Unknown makes later data events be ignored.
		/// </summary>
		protected void OnDeviceStatusChanged(object sender, StatusChangedEventArgs e)
		{
			switch (e.NewStatus)
			{
				case Nyquest.USBClassLibrary.DeviceStatus.Connected:
					_deviceConnected = true;
					break;
				case Nyquest.USBClassLibrary.DeviceStatus.DataReceived:
					UpdateDataFromIce(null, EventArgs.Empty);
					break;
				case Nyquest.USBClassLibrary.DeviceStatus.Disconnected:
					_timerWindow?.Close();
					_deviceConnected = false;
					_scanAllStartFlag = true;
					_currenTouchType = TouchType.Unknown;
					break;
			}
		}

		/// <summary>
		/// Runs for each DataReceived event. While fewer than ScanTimesValue samples are taken, it
		/// reads one count per key and hands it to UpdateDataToWindow, which increments _scanTimes
		/// and restarts the device. The event after the last sample finalizes instead: with
		/// ScanTimesValue 10, ten events sample and the eleventh averages.
		/// </summary>
		protected void UpdateDataFromIce(object sender, EventArgs e)
		{
			if (_currenTouchType == TouchType.Unknown)
			{
				return;
			}

			// Data arrived, so the previous sample's hang timer is stopped before it can reset the
			// device.
			_scanHangTimer?.Stop();

			// Allocated lazily; every index into it is taken modulo MaxGroupNumber.
			if (_groupMultipleArray == null)
			{
				_groupMultipleArray = new int[MaxKeyNumber];
			}

			var bodyInfo = IcBodyList[SelectedBodyIndex];

			#region 確認最後資料是否正常

			if (_scanTimes == ScanTimesValue)
			{
				InvokeInMainThread(delegate
				{
					int normalBigC = 0;
					var sizeGroupBigC = 0;
					for (var i = 0; i < CurrentKeyNumber; i++)
					{
						if (_currenTouchType == TouchType.NoTouch)
						{
							// Sum總時間，除以N，四捨五入到小數點第2位
							var avaTimes = ScanTimesValue;
							// Background扣除最大值及最小值
							if (ScanTimesValue > 2)
							{
								// With more than two samples the largest and smallest are removed
								// before dividing. For example, 10 samples summing 5000 with max
								// 520 and min 480 give (5000 - 1000) / 8 = 500.
								CalibrationModels[i].NoTouchDataSum -= CalibrationModels[i].NoTouchedMax + CalibrationModels[i].NoTouchedMin;
								avaTimes = ScanTimesValue - 2;
							}
							// Math.Round keeps two decimals, then Convert.ToInt32 rounds to the
							// nearest integer with ties to even.
							CalibrationModels[i].NoTouchData = Convert.ToInt32(Math.Round(CalibrationModels[i].NoTouchDataSum / avaTimes, 2, MidpointRounding.AwayFromZero));
							// The group average uses all samples, with no trimming.
							var groupValue = Convert.ToInt32(Math.Round((double)_groupDataSum[i] / ScanTimesValue, 0, MidpointRounding.AwayFromZero));
							// Counts keys with a background average below 448 and, on
							// group-capable bodies, keys with a group average below 384. When
							// every key qualifies, the mode switch below picks Big C or group Big
							// C.
							if (CalibrationModels[i].NoTouchData < 448)
							{
								normalBigC++;
							}

							if (bodyInfo.IsSupportGroup && (groupValue < 384))
							{
								sizeGroupBigC++;
							}

							// A finished background scan replaces manually edited values, so the
							// background manual-edit flag is dropped.
							if (_isBackgroundManualEdit)
							{
								_isBackgroundManualEdit = false;
							}
						}
						else if (i == _currentSelectedKeyIndex)
						{
							var avaTimes = ScanTimesValue;
							// Background扣除最大值及最小值
							if (ScanTimesValue > 2)
							{
								CalibrationModels[i].TouchDataSum -= CalibrationModels[i].TouchedMax + CalibrationModels[i].TouchedMin;
								avaTimes = ScanTimesValue - 2;
							}
							CalibrationModels[i].TouchData = Convert.ToInt32(Math.Round(CalibrationModels[i].TouchDataSum / avaTimes, 2, MidpointRounding.AwayFromZero));
							OnPropertyChanged("TouchedAverage");
							OnPropertyChanged("TouchedThreshold");
							// A finished touch scan replaces this key's manually edited difference
							// count, so its flag is dropped.
							_isDiffCountManualEdit[i] = false;
						}
					}

					// Group models are updated only when at least one key is not below the group
					// limit.
					if (sizeGroupBigC != CurrentKeyNumber)
					{
						for (var i = 0; i < CurrentKeyNumber; i++)
						{
							if (_currenTouchType == TouchType.NoTouch)
							{
								var groupValue =
									Convert.ToInt32(Math.Round((double)_groupDataSum[i] / ScanTimesValue, 0,
										MidpointRounding.AwayFromZero));
								// GetIsGroupEnlarge decides x2 per group. In ByKey mode on
								// hardware where IsNewEv is false, the stored group background is
								// doubled to match the scaled key counts, and later touch values
								// reuse the factor recorded here.
								var isGroupEnlarge = GetIsGroupEnlarge(i, groupValue);

								_groupModels[i].NoTouchData = groupValue;
								_groupModels[i].EnlargeEnable = isGroupEnlarge;
								_groupMultipleArray[i % MaxGroupNumber] = isGroupEnlarge ? 2 : 1;
								if (!DeviceService.IsNewEv && (TouchOptionsVm.CalibrationTypeSelection == "ByKey"))
								{
									_groupModels[i].NoTouchData *= isGroupEnlarge ? 2 : 1;
								}
							}
							else if (i == _currentSelectedKeyIndex)
							{
								var groupValue =
									Convert.ToInt32(Math.Round((double)_groupDataSum[i] / ScanTimesValue, 0,
										MidpointRounding.AwayFromZero));
								_groupModels[i].TouchData = groupValue;
								if (!DeviceService.IsNewEv && (TouchOptionsVm.CalibrationTypeSelection == "ByKey"))
								{
									_groupModels[i].TouchData *= _groupMultipleArray[i % MaxGroupNumber];
								}
							}
						}
					}

					// Big C takes priority over group Big C. ScanNoTouch reads these flags after
					// this pass to decide whether to scan the background again in the new mode.
					if (!ForceBigCMode)
					{
						_isChangeToBigC = false;
						_isChangeToGroupBigC = false;
						if (normalBigC == CurrentKeyNumber && ChangeToBigCModeAction != null)
						{
							ChangeToBigCModeAction();
							_isChangeToBigC = true;
						}
						else if (sizeGroupBigC == CurrentKeyNumber && ChangeToGroupBigCModeAction != null)
						{
							ChangeToGroupBigCModeAction();
							_isChangeToGroupBigC = true;
						}
					}

					// For a normal background scan, ResetEnlargeOption re-derives each key's x1,
					// x2 or x4 choice; custom-mode options are rebuilt only on the first scan.
					if (!_isChangeToBigC && !_isChangeToGroupBigC && _currenTouchType == TouchType.NoTouch)
					{
						ResetEnlargeOption(IsFirstScan);

						// In ByKey mode, a key marked x2 with background below 768, or x4 below
						// 512, needs a rescan at the enlarged scale. _isChangeToEnlarge asks
						// ScanNoTouch for one more pass, and AlreadySecondScan, which ScanNoTouch
						// sets afterwards, prevents a third.
						if (TouchOptionsVm.CalibrationTypeSelection == "ByKey" && !AlreadySecondScan)
						{
							_isChangeToEnlarge = false;
							for (var i = 0; i < CurrentKeyNumber; i++)
							{
								if (CalibrationModels[i].EnlargeText == "x1") continue;

								if ((CalibrationModels[i].NoTouchData < Times2Count && CalibrationModels[i].EnlargeText == "x2") ||
									(CalibrationModels[i].NoTouchData < Times4Count && CalibrationModels[i].EnlargeText == "x4"))
								{
									_isChangeToEnlarge = true;
									AlreadySecondScan = false;
									break;
								}
							}
						}
						else
						{
							_isChangeToEnlarge = false;
						}
					}

					// A single scan closes the timer window and re-enables the buttons here.
					// During Scan All the window stays open and its countdown restarts for the
					// next key.
					if (!_scanAllFlag)
					{
						// 非連續掃瞄時，最後一次資料處理完才關閉視窗，Disable相關按鈕，以保證User上看到的BG和Threshold是一致的。
						InvokeInMainThread(delegate
						{
							_timerWindow?.Close();
						});

						EnableAllButtons();

						SetFocusToMain();

						// 當任一Touch Key已完成掃瞄，Reference Mode的Sensitivity及Tolerance相應地即時更新
						if (IsCalibrationComplete() && TouchOptionsVm.CalibrationTypeSelection == "ByRef")
						{
							SetNormalSensitivity(CalibrationModels[0].NormalSensitivity);
							SetRefModeTolerance();
						}
					}
					else
					{
						// CreateTimerWindow sets _scanAllLastTimeFlag before the final key, so the
						// countdown is not restarted after the last one.
						if (!_scanAllLastTimeFlag)
						{
							InvokeInMainThread(delegate
							{
								// Sleeps 300 ms on the UI thread before restarting the countdown.
								Thread.Sleep(300);
								_timerWindow.SetTickCount(CountDownValue);
							});
						}
					}

					ThresholdEnable = IsCalibrationComplete(true);
					// Expects DeviceStatusChangeAction to be assigned, since it is called without
					// a null check.
					DeviceStatusChangeAction(DeviceStatus.Connected);
					// Clearing _isScanFlag releases the scan thread waiting in ScanNoTouch,
					// ScanSingleKey or CreateTimerWindow.
					_isScanFlag = false;
					_scanTimes = 0;
					// IsFirstScan stays true when this pass switched to a Big C mode, so the
					// rescan in that mode still counts as the first.
					if (!_isChangeToBigC && !_isChangeToGroupBigC)
					{
						IsFirstScan = false;
					}

					OnPropertyChanged("CalibrationModels");
				});

				// Back to Unknown, so further data events are ignored until the next scan sets a
				// touch type.
				_currenTouchType = TouchType.Unknown;
				return;
			}

			#endregion

			// If the device cannot supply counts, it is restarted and the same sample is retried
			// on the next event; _scanTimes does not advance.
			if (!GetAllRefCount())
			{
				DeviceService.Run();
				return;
			}

			InvokeInMainThread(delegate
			{
				_timerWindow?.SetTimes(_scanTimes + 1);
			});

			// The last sample plays the long beep; every earlier sample plays the short one.
			if (_scanTimes == ScanTimesValue - 1)
			{
				PlayLongBeepSound();
			}
			else
			{
				PlayShortBeepSound();
			}

			// Per-sample processing runs on its own thread and waits on the UI thread once per
			// key.
			new Thread(UpdateDataToWindow) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Processes one sample for every active key, then advances _scanTimes, restarts the device
		/// and arms a two-second hang timer.
		/// </summary>
		private void UpdateDataToWindow()
		{
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				// Waits in a loop while the timer window's pause is on. A break request re-enables
				// the buttons and abandons this sample without advancing _scanTimes.
				while (true)
				{
					if (_scanAllBreakFlag)
					{
						_isScanFlag = false;
						InvokeInMainThread(delegate
						{
							EnableAllButtons();
						});

						DeviceStatusChangeAction(DeviceStatus.Connected);
						ThresholdEnable = IsCalibrationComplete(true);
						return;
					}
					if (!_scanAllPauseFlag)
					{
						break;
					}
				}

				var refcount = _keyRefCountArray[i];

				// Enlarge scaling when IsNewEv is false, shown for ByKey mode: an x4 key reading
				// 400 plots 1600; an x4 key reading 600 plots 1200 and drops to x2; reading 900 it
				// becomes x1 and stays 900. In ByRef the text still changes but counts are not
				// multiplied.
				if (!DeviceService.IsNewEv)
				{
					if (CalibrationModels[i].EnlargeText == "x4")
					{
						if (refcount < Times4Count)
						{
							if (TouchOptionsVm.CalibrationTypeSelection == "ByKey")
							{
								refcount *= 4;
							}
						}
						else if (refcount < Times2Count)
						{
							if (TouchOptionsVm.CalibrationTypeSelection == "ByKey")
							{
								refcount *= 2;
							}
							CalibrationModels[i].EnlargeText = "x2";
						}
						else
						{
							CalibrationModels[i].EnlargeText = "x1";
						}
					}
					else if (CalibrationModels[i].EnlargeText == "x2")
					{
						if (refcount < Times2Count)
						{
							if (TouchOptionsVm.CalibrationTypeSelection == "ByKey")
							{
								refcount *= 2;
							}
						}
						else
						{
							CalibrationModels[i].EnlargeText = "x1";
						}
					}
				}

				// Each point's x is the sample index and its y the scaled count. The index and
				// point are copied to locals so the UI-thread delegate sees this iteration's
				// values.
				var dataPoint = new Point(_scanTimes, refcount);
				var tempKeyItemIndex = i;
				InvokeInMainThread(delegate
				{
					OnKeyDataChanged(tempKeyItemIndex, dataPoint);
					if (!IsProjectModified)
					{
						IsProjectModified = true;
					}

					var touchValue = dataPoint.Y;
					// Background samples update every key's min, max, sum and running average;
					// touch samples update only the selected key. The running average divides by
					// the samples so far, so on the third sample _scanTimes + 1 is 3.
					if (_currenTouchType == TouchType.NoTouch)
					{
						if (touchValue > CalibrationModels[tempKeyItemIndex].NoTouchedMax)
						{
							CalibrationModels[tempKeyItemIndex].NoTouchedMax = touchValue;
						}

						if (touchValue < CalibrationModels[tempKeyItemIndex].NoTouchedMin)
						{
							CalibrationModels[tempKeyItemIndex].NoTouchedMin = touchValue;
						}

						CalibrationModels[tempKeyItemIndex].NoTouchDataSum += touchValue;

						CalibrationModels[tempKeyItemIndex].NoTouchData =
						Convert.ToInt32(Math.Round(CalibrationModels[tempKeyItemIndex].NoTouchDataSum / (_scanTimes + 1), 2, MidpointRounding.AwayFromZero));

						// Each key adds its group's count, with the group being the key index
						// modulo 4; key 5 adds group 1.
						var groupIndex = tempKeyItemIndex % MaxGroupNumber;
						_groupDataSum[tempKeyItemIndex] += _groupRefCountArray[groupIndex];
					}
					else if (tempKeyItemIndex == _currentSelectedKeyIndex)
					{
						if (touchValue > CalibrationModels[tempKeyItemIndex].TouchedMax)
						{
							CalibrationModels[tempKeyItemIndex].TouchedMax = touchValue;
							OnPropertyChanged("TouchedMax");
						}

						if (touchValue < CalibrationModels[tempKeyItemIndex].TouchedMin)
						{
							CalibrationModels[tempKeyItemIndex].TouchedMin = touchValue;
							OnPropertyChanged("TouchedMin");
						}

						CalibrationModels[tempKeyItemIndex].TouchDataSum += touchValue;

						CalibrationModels[tempKeyItemIndex].TouchData =
							Convert.ToInt32(Math.Round(CalibrationModels[tempKeyItemIndex].TouchDataSum / (_scanTimes + 1), 2, MidpointRounding.AwayFromZero));
						OnPropertyChanged("TouchedAverage");
						OnPropertyChanged("TouchedThreshold");

						var groupIndex = tempKeyItemIndex % MaxGroupNumber;
						_groupDataSum[tempKeyItemIndex] += _groupRefCountArray[groupIndex];
					}
				});
			}

			// The element after the 16 key counts holds the in-key value used when the output
			// tables are built.
			_inKeyValue = _keyRefCountArray[MaxKeyNumber];

			_scanTimes++;

			DeviceService.Run();

			// A new timer is made for each sample. If no data event arrives within two seconds,
			// ScanHangTimerTick resets and reruns the device; UpdateDataFromIce stops the timer
			// when data arrives.
			_scanHangTimer = new DispatcherTimer(DispatcherPriority.Normal, MainDispatcher)
			{
				Interval = TimeSpan.FromSeconds(2),
				IsEnabled = true
			};
			_scanHangTimer.Tick += ScanHangTimerTick;
			_scanHangTimer.Start();
		}

		/// <summary>
		/// Keeps firing every two seconds until UpdateDataFromIce stops the timer.
		/// </summary>
		private void ScanHangTimerTick(object sender, EventArgs eventArgs)
		{
			DeviceService.Reset(false);
			DeviceService.Run();
		}

		protected void OnKeyNumberChanged()
		{
			KeyNumberChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void OnKeyDataChanged(int index, Point dataSource)
		{
			KeyDataChanged?.Invoke(this, new KeyDataChangedEventArgs(index, dataSource));
		}

		protected void OnKeySelectedChanged()
		{
			KeySelectedChanged?.Invoke(this, new KeySelectedChangedEventArgs(_currentSelectedKeyIndex));
		}

		protected void OnCalibrationTypeChanged()
		{
			var isByRefMode = TouchOptionsVm.CalibrationTypeSelection == "ByRef";
			// Enlarge texts are captured before ResetEnlargeOption rewrites them. ByKey counts are
			// multiplied by the enlarge factor and ByRef counts are not, so keys that were
			// enlarged under the old mode hold data on a different scale and are cleared below.
			var originalEnlarges = new string[CurrentKeyNumber];
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				originalEnlarges[i] = CalibrationModels[i].EnlargeText;
			}

			ResetEnlargeOption(true);

			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				CalibrationModels[i].IsByRefMode = isByRefMode;
			}

			// Restores the previous sensitivity snapshot, or 100 when none exists; this does
			// nothing until every key has both scans.
			ResetNormalSensitivity();

			// ByRef shows the tolerance column and checks tolerances against the shared
			// sensitivity; custom mode hides the column and stores -2 tolerances.
			if (isByRefMode)
			{
				ShowToleranceColumnAction?.Invoke();

				SetNormalSensitivity(CalibrationModels[0].NormalSensitivity);
				SetRefModeTolerance();
			}
			else
			{
				HideToleranceColumnAction?.Invoke();
				SetCustomModeTolerance();
			}

			for (int i = 0; i < CurrentKeyNumber; i++)
			{
				if (originalEnlarges[i] != "x1")
				{
					CalibrationModels[i].NoTouchData = 0;
					CalibrationModels[i].TouchData = 0;
				}
			}

			ThresholdEnable = IsCalibrationComplete(true);

			IsProjectModified = true;

			OnPropertyChanged("TouchedThreshold");
			OnThresholdChanged();
		}

		protected void OnTpNoScanChanged(OptionSwitch value)
		{
			// BUG 12341
			var ret = MessageService.ShowYesNoBox("All Touch-Keys must be scanned again after changing this option.\n\nThis will clear all data. Do you want to continue?", MessageBoxImage.Question);

			// 如果是No則停留在原來的OPTION設定上
			if (ret == MessageBoxResult.No)
			{
				// Declining reverts the option with TpNoScanSilenceChange set, so the revert does
				// not prompt again.
				TouchOptionsVm.TpNoScanSilenceChange = true;
				TouchOptionsVm.TpNoScan = TouchOptionsVm.TpNoScan == OptionSwitch.On ? OptionSwitch.Off : OptionSwitch.On;
				TouchOptionsVm.TpNoScanSilenceChange = false;
				return;
			}

			var originalKeyNumber = CurrentKeyNumber;

			IsProjectModified = true;
			_keepCurrentData = false;

			// BUG 12472 使背景重掃
			CurrentKeyNumber = CurrentKeyNumber == MaxKeyNumber ? 1 : MaxKeyNumber;
			CurrentKeyNumber = originalKeyNumber;

			// Dropping the snapshot makes the next ResetNormalSensitivity fall back to 100.
			// TpNoScanOptionChangedAction must be assigned, since it is called without a null
			// check.
			_prevSensitivityArray = null;

			TpNoScanOptionChangedAction();
		}

		/// <summary>
		/// Reconfigures everything for the chosen body: flags, device type, key-count list, enlarge
		/// support, kept or rebuilt rows, option panels, layout, default file name and calibration
		/// type. It ends by marking the project modified.
		/// </summary>
		protected void OnBodySelectedChanged()
		{
			var curBody = IcBodyList[_selectedBodyIndex];
			var uiDiplayMode = GetUiDiplayMode(curBody);

			_prevIsNY9TS02A = IsNY9TS02A;
			IsNY9TS02A = curBody.BodyName == "NY9TS02A";
			IsNY8TM52D = curBody.BodyName == "NY8TM52D";
			IsNY8TBody = curBody.BodyName.StartsWith("NY8T");
			IsAutoGenerationGuiBody = curBody.AutoGenerationGui;

			ScanCountColumnWidth = IsNY9TS02A ? 80 : 90;
			// NY8TM52D and auto-generation bodies talk to the NY8TM52I device type; every other
			// body uses NY9TS02A.
			DeviceService.ChangeCurrentDevice(IsNY8TM52D || IsAutoGenerationGuiBody ? DeviceType.NY8TM52I : DeviceType.NY9TS02A);

			if (IsAutoGenerationGuiBody)
			{
				AutoGenerationVm = new AutoGenerationViewModel(curBody.BodyName, curBody.DemoCodePath)
				{
					CurrentBodyName = curBody.BodyName,
					OptionsModified = () => IsProjectModified = true
				};
				OnPropertyChanged("AutoGenerationVm");
			}

			var originalKeyNumber = CurrentKeyNumber;

			KeyNumberList.Clear();
			for (var i = 0; i < curBody.MaxTouchKeyNumber; i++)
			{
				KeyNumberList.Add($"{i + 1}");
			}

			_maxEnlargeTimes = curBody.MaxEnlargeTimes;
			_isSupportEnlarge = curBody.IsSupportEnlargeOption;
			_isSupportGroupEnlarge = curBody.IsSupportGroupEnlarge;
			EnlargeVisibility = _isSupportEnlarge ? Visibility.Visible : Visibility.Hidden;
			EnlargeOptions = curBody.EnlargeOptions;

			// The user is asked whether to keep data only when every key has both scans and no
			// project is being opened; otherwise the data is discarded.
			if (IsCalibrationComplete() && !IsInOpenProc)
			{
				var result = MessageService.ShowYesNoBox("Do you want to keep current scan data?", MessageBoxImage.None);
				_keepCurrentData = result == MessageBoxResult.Yes;
			}
			else
			{
				_keepCurrentData = false;
			}

			// 避免觸發選擇KeyNumber時重複呼叫CurrentKeyNumber，而導致判斷式內對應的式子重複執行
			_keepDataSet = true;
			if (!_keepCurrentData)
			{
				_refModeErrorKeyIndexList.Clear();
			}

			// Without kept data, NY9TS02A starts with 2 keys and other bodies with their maximum.
			// A kept count is clamped, so 12 kept keys on an 8-key body become 8.
			var newKeyNumber = _keepCurrentData ? originalKeyNumber : IsNY9TS02A ? 2 : curBody.MaxTouchKeyNumber;

			if (newKeyNumber > curBody.MaxTouchKeyNumber)
			{
				newKeyNumber = curBody.MaxTouchKeyNumber;
			}

			if (originalKeyNumber < newKeyNumber)
			{
				ChangeToNormalModeAction?.Invoke();
			}

			// If the count would not change, the setter would skip its rebuild, so it first moves
			// one step away: 16 goes through 15, and 1 goes through 2.
			if ((CurrentKeyNumber == newKeyNumber) && !_keepCurrentData)
			{
				CurrentKeyNumber = newKeyNumber == 1 ? 2 : newKeyNumber - 1;
			}

			CurrentKeyNumber = newKeyNumber;

			// Without enlarge support every key is forced to x1 with no choices. On a body limited
			// to x2, keys marked x4 drop to x2.
			if (!curBody.IsSupportEnlargeOption)
			{
				EnlargeMode = EnlargeMode.x1;
				EnlargeModeEnable = false;

				for (var i = 0; i < CurrentKeyNumber; i++)
				{
					CalibrationModels[i].EnlargeText = "x1";
					CalibrationModels[i].EnlargeTimes = null;
					CalibrationModels[i].EnlargeEnable = false;
				}
			}
			else
			{
				EnlargeModeEnable = true;
				for (var i = 0; i < CurrentKeyNumber; i++)
				{
					if (curBody.MaxEnlargeTimes == 2 && CalibrationModels[i].EnlargeText == "x4")
					{
						CalibrationModels[i].EnlargeText = "x2";
						CalibrationModels[i].EnlargeTimes = Enlarge1Time2TimesText;
					}
					CalibrationModels[i].EnlargeEnable = true;
				}
			}

			// BUG 14035，如果body被指定為支援Anti-Interferenc Option則開啟，否則關閉
			if (!curBody.IsSupportAntiInterference)
			{
				// Bodies without anti-interference have TpNoScan forced off silently, so
				// OnTpNoScanChanged's prompt does not appear.
				TouchOptionsVm.TpNoScanSilenceChange = true;
				TouchOptionsVm.TpNoScan = OptionSwitch.Off;
				TouchOptionsVm.TpNoScanSilenceChange = false;
				TouchOptionsVm.TpNoScanEnable = false;
			}
			else
			{
				TouchOptionsVm.TpNoScanEnable = true;
			}

			ScanCountVisibility = IsNY9TS02A ? Visibility.Collapsed : Visibility.Visible;
			NY9TS02AOptionsVm.NY9TS02AVisibility = IsNY9TS02A && OptionMode == NY9TS02AOptionMode.NormalMcuMode
				? Visibility.Visible
				: Visibility.Collapsed;
			NY9TS02AOptionsVm.NY9TS02AEasyOptionVisibility = IsNY9TS02A && OptionMode == NY9TS02AOptionMode.Easy ? Visibility.Visible : Visibility.Collapsed;

			NY8TM52DOptionsVm.NY8TM52DEasyOptionVisibility = IsNY8TM52D ? Visibility.Visible : Visibility.Collapsed;

			AutoGenerationVm.AutoGenerationVisibility = IsAutoGenerationGuiBody ? Visibility.Visible : Visibility.Collapsed;

			TouchOptionsVm.TouchOptionsVisibility = IsNY9TS02A || IsNY8TM52D || IsAutoGenerationGuiBody ? Visibility.Collapsed : Visibility.Visible;
			TouchOptionsVm.TouchKeyBorderHeight = IsNY9TS02A ? 95 : 123;
			TouchOptionsVm.UpdateKeyMargin(IsNY9TS02A);

			UpdateMarginByBody(IsNY9TS02A);
			ChangeScanCountColumnStateAction?.Invoke(IsNY9TS02A);

			// NY8T and NY8TE display modes use .t8x, NY8TM and its auto-generation mode use .tnx,
			// and everything else uses .t9x. With _currentNewFileIndex at 1 the name ends in _001
			// plus the extension.
			var extension = ".t9x";
			if (uiDiplayMode == UiDiplayMode.NY8T || uiDiplayMode == UiDiplayMode.NY8TE)
			{
				extension = ".t8x";
			}
			if (uiDiplayMode == UiDiplayMode.NY8TM || uiDiplayMode == UiDiplayMode.NY8TMAutoGeneration)
			{
				extension = ".tnx";
			}

			CurrentFilePath = $"QTouch_{_currentNewFileIndex:000}{extension}";
			if (!_currentFilePath.EndsWith("*"))
			{
				T9XFiileNameChangeAction?.Invoke(_currentFilePath + " *");
			}
			TouchKeyNumberVisibility = IsNY8TM52D || IsAutoGenerationGuiBody ? Visibility.Collapsed : Visibility.Visible;

			// NY9TS02A and NY8TM52D force ByKey and show the option-mode selector, and NY8TM52D
			// also forces Easy mode. Other bodies use ByRef, with NormalMcuMode or, for
			// auto-generation bodies, Easy.
			if (IsNY9TS02A || IsNY8TM52D)
			{
				TouchOptionsVm.IsSupportPresetMode = false;
				TouchOptionsVm.CalibrationTypeSelection = "ByKey";
				OptionModeVisibility = Visibility.Visible;
				IsCalibrationModeEnabled = IsNY9TS02A;

				if (IsNY8TM52D)
				{
					this.OptionMode = NY9TS02AOptionMode.Easy;
				}
			}
			else
			{
				TouchOptionsVm.IsSupportPresetMode = true;
				TouchOptionsVm.CalibrationTypeSelection = "ByRef";
				this.OptionMode = IsAutoGenerationGuiBody ? NY9TS02AOptionMode.Easy : NY9TS02AOptionMode.NormalMcuMode;
				OptionModeVisibility = Visibility.Collapsed;
			}

			BodyChangedAction?.Invoke(curBody);
			OptionModeChangedAction?.Invoke(_optionMode != NY9TS02AOptionMode.Easy, _optionMode != NY9TS02AOptionMode.Easy || IsAutoGenerationGuiBody || IsNY8TM52D);

			IsProjectModified = true;
			_keepDataSet = false;
		}

		private UiDiplayMode GetUiDiplayMode(BodyInformation info)
		{
			return MainViewModel.ConvertUiDiplayMode(info);
		}

		/// <summary>
		/// Called when a key is picked in the option panel. It updates the selected index, selects
		/// the matching row and refreshes the Touched* values.
		/// </summary>
		protected void OnKeyItemSelectedChanged(int index)
		{
			CurrentSelectedKeyIndex = index;
			if (SelectedItem != CalibrationModels[_currentSelectedKeyIndex])
			{
				SelectedItem = CalibrationModels[_currentSelectedKeyIndex];

				OnPropertyChanged("TouchedMax");
				OnPropertyChanged("TouchedMin");
				OnPropertyChanged("TouchedAverage");
				OnPropertyChanged("TouchedThreshold");
			}
		}

		protected void OnThresholdChanged()
		{
			ThresholdChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Called by a row when its typical sensitivity changes, so the slider value and threshold
		/// listeners refresh.
		/// </summary>
		protected void OnTypicalSensitivityChanged()
		{
			OnPropertyChanged("TouchedThreshold");

			OnThresholdChanged();
		}

		public void RegisterForDeviceStatusEvent()
		{
			DeviceService.DeviceStatusChanged += OnDeviceStatusChanged;
		}

		/// <summary>
		/// The constructor registers; this must be called to stop device events from reaching this
		/// instance.
		/// </summary>
		public void UnregisterForDeviceStatusEvent()
		{
			DeviceService.DeviceStatusChanged -= OnDeviceStatusChanged;
		}

		public void InitializeWindowText()
		{
			var extension = IsNY8TBody ? ".t8x" : ".t9x";
			CurrentFilePath = $"QTouch_{_currentNewFileIndex:000}{extension}";
			IsProjectModified = true;
		}

		/// <summary>
		/// Sizes the rows to count. With _keepCurrentData set, rows are trimmed from the end or
		/// appended; otherwise all rows are rebuilt empty.
		/// </summary>
		protected void InitCalibrationModelCollection(int count)
		{
			if (CalibrationModels == null)
			{
				return;
			}

			if (CalibrationModels.Count != 0)
			{
				// Row 0 is selected before any rows are removed, so the selection never points at
				// a removed row.
				SelectedItem = CalibrationModels[0];
			}

			// An unchanged count leaves every row and its data untouched.
			if (count == CalibrationModels.Count) return;

			//Bug 13526 應該只能清除DATA, 並保留原來UI數值
			if (_keepCurrentData)
			{
				while (count != CalibrationModels.Count)
				{
					if (count < CalibrationModels.Count)
					{
						CalibrationModels.RemoveAt(count);
					}
					else
					{
						// Appended rows start at x1, take the body's enlarge support and the
						// current ByRef flag, and get their key name and color from the new row's
						// index.
						var m = new CalibrationModel
						{
							Key = GenerateKeyNameByIndex(CalibrationModels.Count),
							KeyColor = new SolidColorBrush(_colorMapping[CalibrationModels.Count]),
							NoTouchData = 0,
							TouchData = 0,
							ThresholdData = 0,
							IsByRefMode = TouchOptionsVm.CalibrationTypeSelection == "ByRef",
							IsEnableEditSensitivity = false,
							TypicalSensitivityModified = OnTypicalSensitivityChanged,
							TouchBackgroundDataModified = TouchBackgroundDataChanged,
							ThresholdDataModified = ThresholdDataChanged,
							EnlargeModeChanged = EnlargeModeChanged,
							EnlargeEnable = _isSupportEnlarge,
							EnlargeText = "x1",
							IsNY9TS02A = IsNY9TS02A
						};
						CalibrationModels.Add(m);
					}
				}

				return;
			}

			// A full rebuild loses all data. Enlarge choices are enabled only when
			// EnlargeModeEnable is on and the body supports them.
			CalibrationModels.Clear();
			for (var i = 0; i < count; i++)
			{
				var m = new CalibrationModel
				{
					Key = GenerateKeyNameByIndex(i),
					KeyColor = new SolidColorBrush(_colorMapping[i]),
					NoTouchData = 0,
					TouchData = 0,
					ThresholdData = 0,
					IsByRefMode = TouchOptionsVm.CalibrationTypeSelection == "ByRef",
					IsEnableEditSensitivity = false,
					TypicalSensitivityModified = OnTypicalSensitivityChanged,
					TouchBackgroundDataModified = TouchBackgroundDataChanged,
					ThresholdDataModified = ThresholdDataChanged,
					EnlargeModeChanged = EnlargeModeChanged,
					IsNY9TS02A = IsNY9TS02A
				};

				if (EnlargeModeEnable)
				{
					m.EnlargeEnable = _isSupportEnlarge;
					m.EnlargeText = "x1";
				}
				else
				{
					m.EnlargeEnable = false;
					m.EnlargeText = "x1";
				}

				CalibrationModels.Add(m);
			}
		}

		/// <summary>
		/// Always creates 16 group models. GetGroupThresholdData combines models g, g+4, g+8 and
		/// g+12 for group g.
		/// </summary>
		protected void InitGroupCalibrationModel()
		{
			_groupModels.Clear();

			for (var i = 0; i < MaxKeyNumber; i++)
			{
				var m = new CalibrationModel
				{
					Key = $"Key{i + 1}",
					NoTouchData = 0,
					TouchData = 0,
					ThresholdData = 0,
					IsByRefMode = TouchOptionsVm.CalibrationTypeSelection == "ByRef"
				};

				_groupModels.Add(m);
			}

			ClearGroupDataSum();
		}

		/// <summary>
		/// Expects the option panel's key list to hold MaxKeyNumber entries: keys below count are
		/// enabled and the rest disabled.
		/// </summary>
		protected void SetCurrentKeyListEnableStatus(int count)
		{
			for (var i = 0; i < count; i++)
			{
				TouchOptionsVm.CurrentKeyList[i].IsEnable = true;
			}

			for (var i = count; i < MaxKeyNumber; i++)
			{
				TouchOptionsVm.CurrentKeyList[i].IsEnable = false;
			}
		}

		/// <summary>
		/// NY9TS02A keys are TP1, TP2 and so on. Other bodies use a port letter and bit, so index 6
		/// gives "PB2"; valid indices are 0 to 15.
		/// </summary>
		protected string GenerateKeyNameByIndex(int index)
		{
			if (IsNY9TS02A)
			{
				return "TP" + (index + 1);
			}

			return string.Format("P{0}{1}", _portNameMapping[index / 4], index % 4);
		}

		/// <summary>
		/// Opens the countdown window on the UI thread, wires its break, pause and start buttons to
		/// the shared scan flags, and starts the calibration binary download.
		/// </summary>
		protected void ShowTimerWindow(ScanType scanType)
		{
			InvokeInMainThread(delegate
			{
				// The flags are reset before the window shows, so scan threads polling
				// _scanAllStartFlag wait for its start action.
				_scanAllStartFlag = false;
				_scanAllBreakFlag = false;
				_scanAllPauseFlag = false;
				_timerWindow = new TimerWindow(CountDownValue, _currentSelectedKeyIndex, IsNY9TS02A, false);

				_timerWindow.SetBreakAction(delegate
				{
					_scanAllBreakFlag = true;
					_isScanFlag = false;
				});

				_timerWindow.SetPauseAction(delegate
				{
					_scanAllPauseFlag = !_scanAllPauseFlag;
				});

				_timerWindow.SetStartScanAction(delegate
				{
					_scanAllStartFlag = true;
				});

				// The scan range runs from the selected key through the last active key.
				_timerWindow.SetScanRange(CalibrationModels[_currentSelectedKeyIndex].Key, CalibrationModels[CurrentKeyNumber - 1].Key);

				_timerWindow.SetScanType(scanType);

				_timerWindow.SetIsDownloadState(NeedDownloadCalibrationBin);

				_timerWindow.Closed += delegate (object sender, EventArgs e)
				{
					_timerWindow = null;
				};

				_timerWindow.Owner = Application.Current.MainWindow;
				_timerWindow.Show();

				// The download starts as soon as the window opens, in parallel with the countdown;
				// scan threads join it before they start.
				DownloadBinFile();
			});
		}

		/// <summary>
		/// Starts a new project under the next default file index, re-runs the body change for the
		/// body three entries from the end of IcBodyList, and restores option panels to defaults.
		/// </summary>
		public void New()
		{
			// Bug 13454 把開啟新檔的檔名設為Next Available Project Name
			_currentNewFileIndex++;
			CurrentFilePath = $"QTouch_{_currentNewFileIndex:000}.t9x";

			IsProjectModified = true;

			SelectedBodyIndex = IcBodyList.Count - 3;

			_prevSensitivityArray = null;

			_prevEnlargeArray = null;
			// _keepCurrentData may have been set by the body-change prompt just above; only when
			// data is not kept does the type revert to ByRef.
			if (!_keepCurrentData)
			{
				TouchOptionsVm.CalibrationTypeSelection = "ByRef";
			}

			OnKeyDataChanged(-1, new Point());

			// While this flag is set, the TouchedThreshold setter accepts 0 instead of raising it
			// to 50.
			_isCreateNewFile = true;
			_selectedItem = null;
			SelectedItem = CalibrationModels[0];
			_isCreateNewFile = false;

			OnPropertyChanged("CountDownValue");

			NY8TM52DOptionsVm.RestoreDefaultValue();
			AutoGenerationVm.RestoreDefaultValue();
		}

		public void Save(bool showFinishUi = true)
		{
			SaveProc(showFinishUi);
		}

		/// <summary>
		/// The modified flag is cleared and the finish message shown only on success; each save
		/// path already reports its own failure.
		/// </summary>
		protected void SaveProc(bool showFinishUi = true)
		{
			bool resultFlag;

			if (IsNY8TM52D)
			{
				resultFlag = SaveNY8TFile();
			}
			else if (IsAutoGenerationGuiBody)
			{
				resultFlag = SaveAutoGenerationFile();
			}
			else
			{
				resultFlag = SaveNY9TFile();
			}

			if (!resultFlag)
			{
				return;
			}

			IsProjectModified = false;

			if (showFinishUi)
			{
				var message = "Save Finished.";
				MessageService.Show(message, false);
			}
		}

		private bool SaveNY8TFile()
		{
			var info = NY8TM52DOptionsVm.SaveGuiInfo();

			var path = _currentFilePath;
			var resultFlag = SaveT8XFile(path, info);

			if (!resultFlag)
			{
				var message = "Save to " + path + " failed.";
				MessageService.Show(message, false);
			}

			return resultFlag;
		}

		private bool SaveAutoGenerationFile()
		{
			var info = AutoGenerationVm.SaveGuiInfo();

			var path = _currentFilePath;
			var resultFlag = SaveT8XFile(path, info);

			if (!resultFlag)
			{
				var message = "Save to " + path + " failed.";
				MessageService.Show(message, false);
			}

			return resultFlag;
		}

		/// <summary>
		/// Writes the NY9T project file and, in internal engineer mode, a text dump of the tables.
		/// It returns false after showing a message on any failure.
		/// </summary>
		private bool SaveNY9TFile()
		{
			try
			{
				// Scan Reference count fail
				if (_refModeErrorKeyIndexList.Count != 0)
				{
					ShowRefModeFailMessage();
					return false;
				}

				var info = ConvertToGuiInfo();

				byte[] tableData;
				byte[] evData;
				// GetOutputData builds 256 bytes: four 64-byte blocks, one per ratio.
				if (!GetOutputData(info.IsBigCMode, out tableData, out evData))
				{
					var message = "Save to " + _currentFilePath + " failed.";
					MessageService.Show(message, false);
					return false;
				}

				evData = new byte[OutputDataLength];
				Array.Copy(tableData, evData, OutputDataLength);

				var path = _currentFilePath;

				// Table
				using (var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
				{
					new T9xFileWriter(fs, tableData, evData, tableData, info).Close();
				}

				// Debug data
				if (IsInternalEngineerMode)
				{
					using (var fs = new FileStream(path.Replace(Path.GetExtension(path), "") + "_pal.dat",
						FileMode.Create, FileAccess.Write))
					{
						var sw = new StreamWriter(fs, Encoding.Default);

						var evIndex = 0;
						sw.WriteLine("Original Data:");
						for (var i = 0; i < 8; i++)
						{
							const string tablePattern = "DW\t";
							var tableLine = tablePattern;
							for (var j = 0; j < MaxKeyNumber; j++)
							{
								tableLine += j == 0 ? ("0x" + evData[evIndex + 1].ToString("X2") + evData[evIndex].ToString("X2")) : (", 0x" + evData[evIndex + 1].ToString("X2") + evData[evIndex].ToString("X2"));
								evIndex += 2;
							}

							sw.WriteLine(tableLine);
						}

						evIndex = 0;
						sw.WriteLine("\nShift 14% Data:");
						for (var i = 0; i < 8; i++)
						{
							const string tablePattern = "DW\t";
							var tableLine = tablePattern;
							for (var j = 0; j < MaxKeyNumber; j++)
							{
								tableLine += j == 0 ? ("0x" + tableData[evIndex + 1].ToString("X2") + tableData[evIndex].ToString("X2")) : (", 0x" + tableData[evIndex + 1].ToString("X2") + tableData[evIndex].ToString("X2"));
								evIndex += 2;
							}

							sw.WriteLine(tableLine);
						}

						var antiInterferenceEnable = info.IsTpNoScanEnable ? "ON" : "OFF";

						var activeMode = "Normal";
						if (info.IsBigCMode)
						{
							activeMode = "All BigC";
						}
						else if (info.IsGroupBigCMode)
						{
							activeMode = "Group BigC";
						}

						var scanMode = "Preset";
						if (TouchOptionsVm.CalibrationTypeSelection == "ByKey")
						{
							scanMode = "Custom";
						}

						var contextOption =
							string.Format("Anti-Interference is {0}, Big C mode is {1}, Scan Mode is {2}\n" +
										  "Enlarge Option:",
								antiInterferenceEnable,
								activeMode,
								scanMode);
						sw.WriteLine("\nOptions:");
						sw.WriteLine(contextOption);
						for (var i = 0; i < CurrentKeyNumber; i++)
						{
							sw.WriteLine(CalibrationModels[i].Key + " " + CalibrationModels[i].EnlargeText);
						}

						// Group factors are listed only after a background scan or a load has
						// created the array.
						if (_groupMultipleArray != null)
						{
							for (var i = 0; i < MaxGroupNumber; i++)
							{
								sw.WriteLine(string.Format("Group{0} {1}", i + 1, _groupMultipleArray[i] == 1 ? "x1" : "x2"));
							}
						}

						if (TouchOptionsVm.CalibrationTypeSelection == "ByRef")
						{
							sw.WriteLine("Scan Count = " + (EnlargeMode == EnlargeMode.x1 ? "x1" : "x2/x4"));
							sw.WriteLine(string.Format("Sensitivity = {0}%", CalibrationModels[0].NormalSensitivity));
						}
						else
						{
							sw.WriteLine("");
							sw.WriteLine("Sensitivity:");
							for (var i = 0; i < CurrentKeyNumber; i++)
							{
								sw.WriteLine(string.Format("{0} = {1}%", CalibrationModels[i].Key,
									CalibrationModels[i].NormalSensitivity));
							}
						}

						sw.Close();
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				MessageService.Show(ex.Message, false);
				return false;
			}
		}

		/// <summary>
		/// Any exception becomes false; callers turn that into a "Save to ... failed." message.
		/// </summary>
		private bool SaveT8XFile(string path, T8xGuiInfo info)
		{
			try
			{
				using (var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
				{
					new T8xFileWriter(fs, info).Close();
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Turns on engineer mode and lets the view enable data editing through EnableEditData.
		/// </summary>
		public void EngineerModeEnable()
		{
			IsEngineerMode = true;
			EnableEditData?.Invoke();
		}

		public void InternalEngineerModeEnable()
		{
			IsInternalEngineerMode = true;
			AutoGenerationVm.IsInternalEngineerMode = true;
			NY8TM52DOptionsVm.IsInternalEngineerMode = true;
		}

		/// <summary>
		/// Builds on a background thread; SetBuildProgress sends progress to the UI thread.
		/// </summary>
		public void Build()
		{
			var task = new Thread(BuildInternal) { IsBackground = true };
			task.Start();
		}

		/// <summary>
		/// NY8TM52D and auto-generation bodies delegate to their own view models. NY9TS02A derives
		/// option words, fills the source templates in a temporary folder, assembles them and
		/// copies the outputs beside the project.
		/// </summary>
		private void BuildInternal()
		{
			if (IsNY8TM52D)
			{
				if (!NY8TM52DOptionsVm.Build(Path.GetDirectoryName(_currentFilePath),
					Path.GetFileNameWithoutExtension(_currentFilePath), SetBuildProgress))
				{
					MessageService.Show("Build Failed.", false);
				}
				else
				{
					MessageService.Show("Build Successfully.", false);
				}
				return;
			}

			if (IsAutoGenerationGuiBody)
			{
				if (!AutoGenerationVm.Build(Path.GetDirectoryName(_currentFilePath),
					Path.GetFileNameWithoutExtension(_currentFilePath), SetBuildProgress))
				{
					MessageService.Show("Build Failed.", false);
				}
				else
				{
					MessageService.Show("Build Successfully.", false);
				}
				return;
			}

			// In NormalMcuMode the difference count is half the smallest key threshold, which is
			// capped at 127 first, with a floor of 2. Thresholds 40 and 57 give 20; all thresholds
			// above 127 give 63. Easy mode halves DiffCntInt.
			var minValue = 65535;
			if (OptionMode == NY9TS02AOptionMode.NormalMcuMode)
			{
				for (var i = 0; i < _currentKeyNumber; i++)
				{
					if (CalibrationModels[i].ThresholdData < minValue)
					{
						minValue = CalibrationModels[i].ThresholdData;
					}
				}

				if (minValue > 127)
				{
					minValue = 127;
				}
			}
			else
			{
				minValue = NY9TS02AOptionsVm.DiffCntInt;
			}

			var diffCnt = minValue / 2;

			if (diffCnt < 2)
			{
				diffCnt = 2;
			}

			// 更新選項值
			var acCalib = NY9TS02AOptionsVm.AutoCalibrationTime == AutoCalibrationTime.Manual ? 0 : 1;
			var keyNumber = _currentKeyNumber == 1 ? 0 : 1;
			var action = GetActionOptionValue(NY9TS02AOptionsVm.OutputType);
			var active = NY9TS02AOptionsVm.OutputActive == OutputActiveType.High ? 0 : 1;
			var lvr = 0;
			// ^ binds tighter than |, so this is (diffCnt ^ 0x20) | acCalib << 6 | keyNumber << 7,
			// masked to a byte. For diffCnt 10, acCalib 1 and keyNumber 1: 0x2A | 0x40 | 0x80 =
			// 0xEA.
			var lowEnableWord = (diffCnt ^ (0x20) | (acCalib << 6) | (keyNumber << 7)) & 0xff;
			var highOptionWord = ((action) | (active << 2) | (lvr << 3)) & 0xf;

			SetBuildProgress(10);
			var tempPath = TempFileManager.GetTempDirectory();
			Directory.CreateDirectory(tempPath);
			// The array order must match TokenReplaceProccessor: DiffCnt, AtCalib, KFS, Action,
			// Active, LVR, LowOptionWord, HighOptionWord.
			if (!GenerateSourceFiles(tempPath, new[] { diffCnt, acCalib, keyNumber, action, active, lvr, lowEnableWord, highOptionWord }))
			{
				MessageService.Show("Build Failed.", false);
				// Each exit path cleans the temp manager and deletes the temporary folder, then
				// resets progress to 0 on failure.
				TempFileManager.Cleanup();
				Directory.Delete(tempPath, true);
				SetBuildProgress(0);
				return;
			}
			if (!BuildProc(tempPath, System.IO.Path.GetDirectoryName(_currentFilePath), System.IO.Path.GetFileNameWithoutExtension(_currentFilePath)))
			{
				MessageService.Show("Build Failed.", false);
				TempFileManager.Cleanup();
				Directory.Delete(tempPath, true);
				SetBuildProgress(0);
				return;
			}
			SetBuildProgress(100);
			TempFileManager.Cleanup();
			Directory.Delete(tempPath, true);

			MessageService.Show("Build Successfully.", false);
			SetBuildProgress(0);
		}

		/// <summary>
		/// ExtInt0 gives 2, ExtInt1 gives 1, Port30 gives 0, and any other output type gives 3. The
		/// value fills the low two bits of highOptionWord.
		/// </summary>
		private int GetActionOptionValue(OutputType outputType)
		{
			switch (outputType)
			{
				case OutputType.ExtInt0:
					return 2;
				case OutputType.ExtInt1:
					return 1;
				case OutputType.Port30:
					return 0;
				default:
					return 3;
			}
		}

		/// <summary>
		/// Copies the fixed NY9TS02A sources into targetPath, then writes the template files with
		/// every %%token%% replaced by its option value.
		/// </summary>
		private bool GenerateSourceFiles(string targetPath, int[] options)
		{
			var appRoot = FileService.GetExecutionPath();
			if (!Directory.Exists(appRoot))
			{
				return false;
			}

			var ny9tPath = $@"{appRoot}\CalibrationBin\NY9TS02A\";
			// Plain support files are copied unchanged, overwriting earlier copies.
			foreach (var sourceFile in _buildFiles)
			{
				var sourcePath = Path.Combine(ny9tPath, sourceFile);
				var targetFilePath = Path.Combine(targetPath, sourceFile);
				File.Copy(sourcePath, targetFilePath, true);
			}

			SetBuildProgress(20);

			// A missing template makes the build fail. Each line containing "%%" goes through
			// ReplaceToken.
			foreach (var sourceFile in _needGenBuildFiles)
			{
				var sourcePath = Path.Combine(ny9tPath, sourceFile);
				if (!File.Exists(sourcePath))
				{
					return false;
				}

				var stringBuilder = new StringBuilder();
				using (var fs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
				{
					using (var sr = new StreamReader(fs, Encoding.Default))
					{
						while (!sr.EndOfStream)
						{
							var line = sr.ReadLine();
							if (line == null)
							{
								continue;
							}

							if (line.Contains(_tokenPattern))
							{
								line = ReplaceToken(line, options);
								if (line == null)
								{
									continue;
								}
							}

							stringBuilder.AppendLine(line);
						}
					}
				}

				// Write errors are ignored here; BuildProc later returns false if main.asm is
				// missing.
				try
				{
					using (var fs = new FileStream(Path.Combine(targetPath, sourceFile), FileMode.Create, FileAccess.Write))
					{
						using (var sw = new StreamWriter(fs, Encoding.Default))
						{
							sw.BaseStream.Position = 0;
							sw.Write(stringBuilder);
						}
					}
				}
				catch
				{
				}
			}

			SetBuildProgress(30);

			return true;
		}

		/// <summary>
		/// Replaces each %%name%% pair in the line, left to right. For example "MOVIA %%DiffCnt%%"
		/// with diffCnt 20 becomes "MOVIA 0x14". Any unknown or unfilled token turns the whole line
		/// into an empty string.
		/// </summary>
		private string ReplaceToken(string lineText, int[] options)
		{
			var result = lineText;

			// indexA is the start of the token name after the first "%%", and indexB its length up
			// to the next "%%". The loop runs only when both markers are found.
			var indexA = lineText.IndexOf(_tokenPattern, 0, StringComparison.OrdinalIgnoreCase) + 2;
			var indexB = lineText.IndexOf(_tokenPattern, indexA, StringComparison.OrdinalIgnoreCase) - indexA;

			while (indexA >= 2 && indexB >= 0)
			{
				var token = result.Substring(indexA, indexB);
				var value = TokenReplaceProccessor(token, options);
				if (string.IsNullOrEmpty(value))
				{
					return string.Empty;
				}

				var keyword = $"{_tokenPattern}{token}{_tokenPattern}";
				result = result.Replace(keyword, value);

				indexA = result.IndexOf(_tokenPattern, 0, StringComparison.OrdinalIgnoreCase) + 2;
				indexB = result.IndexOf(_tokenPattern, indexA, StringComparison.OrdinalIgnoreCase) - indexA;
			}

			return result;
		}

		/// <summary>
		/// Maps a token name to its options slot. DiffCnt is written as hexadecimal and the rest in
		/// decimal; an unknown name or a short array gives an empty string.
		/// </summary>
		private string TokenReplaceProccessor(string token, int[] options)
		{
			switch (token)
			{
				case "DiffCnt":
					if (options.Length == 0)
					{
						return string.Empty;
					}
					return "0x" + options[0].ToString("X");
				case "AtCalib":
					if (options.Length <= 1)
					{
						return string.Empty;
					}
					return options[1].ToString();
				case "KFS":
					if (options.Length <= 2)
					{
						return string.Empty;
					}
					return options[2].ToString();
				case "Action":
					if (options.Length <= 3)
					{
						return string.Empty;
					}
					return options[3].ToString();
				case "Active":
					if (options.Length <= 4)
					{
						return string.Empty;
					}
					return options[4].ToString();
				case "LVR":
					if (options.Length <= 5)
					{
						return string.Empty;
					}
					return options[5].ToString();
				case "LowOptionWord":
					if (options.Length <= 6)
					{
						return string.Empty;
					}
					return options[6].ToString();
				case "HighOptionWord":
					if (options.Length <= 7)
					{
						return string.Empty;
					}
					return options[7].ToString();
			}

			return string.Empty;
		}

		/// <summary>
		/// Assembles main.asm with the tool registered as ToolId.Nyasm, copies main.bin and
		/// main.fpga beside the project, and writes a checklist .htm for the binary. Every failure
		/// returns false.
		/// </summary>
		private bool BuildProc(string targetPath, string currentPath, string currentFileName)
		{
			IToolInfo info;
			if (!ToolInfoManager.TryGetInfo(ToolId.Nyasm, out info))
			{
				MessageService.Show("Please install NYASM first.", false);
				return false;
			}

			if (!Directory.Exists(info.InstallDir))
			{
				return false;
			}

			SetBuildProgress(40);

			// Nyasm 2.14 Ready
			if (info.Version.MajorNumber < 2 || (info.Version.MajorNumber == 2 && info.Version.MinorNumber < 14))
			{
				MessageService.Show("Please update NYASM to 2.14 or newer.", false);
				return false;
			}

			var filePath = Path.Combine(targetPath, "main.asm");
			if (!File.Exists(filePath))
			{
				return false;
			}

			var invokeParameter = new NyasmInvokeParameter(filePath, "Nyquest")
			{
				IcBody = MaskRomId.NY9TS02A,
				GenerateHtml = false,
				OutputRiff = true
			};

			SetBuildProgress(50);

			try
			{
				info.Invoke(invokeParameter);
				info.WaitForExit();
			}
			catch
			{
				return false;
			}

			SetBuildProgress(80);

			// Outputs are renamed after the project: project X.t9x gives X.bin and X.fpga in the
			// project folder. The .fpga copy is optional.
			var sourceBinFile = Path.Combine(targetPath, "main.bin");
			var sourceRiffBinFile = Path.Combine(targetPath, "main.fpga");

			var targetBinFile = Path.Combine(currentPath, currentFileName + ".bin");
			var targetRiffBinFile = Path.Combine(currentPath, currentFileName + ".fpga");
			try
			{
				if (!File.Exists(sourceBinFile))
				{
					return false;
				}

				// main.bin -> *.bin
				File.Copy(sourceBinFile, targetBinFile, true);

				// main.fpga -> *.fpga
				if (File.Exists(sourceRiffBinFile))
				{
					File.Copy(sourceRiffBinFile, targetRiffBinFile, true);
				}

				// For default checklist html
				if (File.Exists(targetBinFile))
				{
					var targetHtmlFile = targetBinFile.Replace(".bin", ".htm");
					var checkListConfig = new CheckListConfig(null, ToolId.Invalidator)
					{
						ForceClientName = "Nyquest"
					};

					try
					{
						HtmlManager.GenerateHtml(targetBinFile, targetHtmlFile, checkListConfig);
					}
					catch
					{
						MessageService.Show("Generate check list failed.", false);
						return false;
					}
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Opens the writer tool on the built binary: "&lt;name&gt;.bin" beside the project, or
		/// "&lt;name&gt;\&lt;demo&gt;.bin" for NY8TM52D with a demo code selected.
		/// </summary>
		public void InvokeQWriter()
		{
			IToolInfo info;
			if (!ToolInfoManager.TryGetInfo(ToolId.Writer, out info))
			{
				MessageService.Show("Please install Q-Writer first.", false);
				return;
			}

			var currentPath = Path.GetDirectoryName(_currentFilePath);
			var folder = Path.GetFileNameWithoutExtension(_currentFilePath);
			var targetPath = Path.Combine(currentPath, folder + ".bin");
			if (IsNY8TM52D && NY8TM52DOptionsVm.SelectedDemoCode != null)
			{
				targetPath = Path.Combine(currentPath, folder, NY8TM52DOptionsVm.SelectedDemoCode.Name + ".bin");
			}

			if (!File.Exists(targetPath))
			{
				MessageService.Show($"File \"{targetPath}\" doesn't exist. Please execute \"Build\" first.", false);
				return;
			}

			var invokeParameter = new QWriterInvokeParameter(targetPath);
			info.Invoke(invokeParameter);
		}

		/// <summary>
		/// Only NY8TM52D and auto-generation bodies with a selected demo code produce a solution
		/// path. For any other body the path stays empty and the "doesn't exist" message is shown.
		/// </summary>
		public void InvokeNYIDE()
		{
			IToolInfo info;
			if (!ToolInfoManager.TryGetInfo(ToolId.NYIDE, out info))
			{
				MessageService.Show("Please install NYIDE first.", false);
				return;
			}

			var currentPath = Path.GetDirectoryName(_currentFilePath);
			var folder = Path.GetFileNameWithoutExtension(_currentFilePath);
			var targetPath = string.Empty;
			if (IsNY8TM52D && NY8TM52DOptionsVm.SelectedDemoCode != null)
			{
				targetPath = Path.Combine(currentPath, folder, NY8TM52DOptionsVm.SelectedDemoCode.Name + ".NySln");
			}
			if (IsAutoGenerationGuiBody && AutoGenerationVm.SelectedDemoCode != null)
			{
				targetPath = Path.Combine(currentPath, folder, AutoGenerationVm.SelectedDemoCode.Name + ".NySln");
			}

			if (!File.Exists(targetPath))
			{
				MessageService.Show($"File \"{targetPath}\" doesn't exist. Please execute \"Build\" first.", false);
				return;
			}

			var invokeParameter = new DefaultInvokeParameter(new[] { targetPath });
			info.Invoke(invokeParameter);
		}

		/// <summary>
		/// Downloads "&lt;project folder&gt;\&lt;project name&gt;\&lt;demo code&gt;.bin" through
		/// DeviceService. It applies only to NY8TM52D and auto-generation bodies with a demo code
		/// selected.
		/// </summary>
		public void DownloadViaQLink()
		{
			if (!DeviceService.DeviceExist())
			{
				MessageService.Show("Q-Link is not ready to download.", false);
				return;
			}

			if (!IsNY8TM52D && !IsAutoGenerationGuiBody)
			{
				return;
			}

			var demoCode = string.Empty;
			if (IsNY8TM52D)
			{
				if (NY8TM52DOptionsVm.SelectedDemoCode == null)
				{
					return;
				}
				demoCode = NY8TM52DOptionsVm.SelectedDemoCode.Name;
			}
			if (IsAutoGenerationGuiBody)
			{
				if (AutoGenerationVm.SelectedDemoCode == null)
				{
					return;
				}
				demoCode = AutoGenerationVm.SelectedDemoCode.Name;
			}

			var currentPath = Path.GetDirectoryName(_currentFilePath);
			var folder = Path.GetFileNameWithoutExtension(_currentFilePath);
			var targetPath = Path.Combine(currentPath, folder, demoCode + ".bin");
			if (!File.Exists(targetPath))
			{
				MessageService.Show($"File \"{targetPath}\" doesn't exist. Please execute \"Build\" first.", false);
				return;
			}

			var result = DeviceService.Download(targetPath);
			if (result.Success)
			{
				MessageService.Show("Download Successfully.", false);
			}
			else
			{
				MessageService.Show(string.Format("Download Failed.\n" + result.Messages), false);
			}
		}

		/// <summary>
		/// Runs one background scan on a worker thread: reset statistics, show the countdown, wait
		/// for start and download, run the device, then wait for UpdateDataFromIce to finalize. It
		/// may call itself again for a mode change.
		/// </summary>
		protected void ScanNoTouch()
		{
			_scanTimes = 0;
			for (var i = 0; i < _currentKeyNumber; i++)
			{
				CalibrationModels[i].NoTouchDataSum = 0;
				CalibrationModels[i].NoTouchedMax = 0;
				// Max starts at 0 and min at 4096, so the first sample replaces both.
				CalibrationModels[i].NoTouchedMin = 4096;
			}

			// Statistic reset and window creation run synchronously on the UI thread before the
			// poll below, so the start flag has already been cleared.
			InvokeInMainThread(delegate
			{
				OnKeyDataChanged(-1, new Point(-1, -1));
				ClearGroupDataSum();

				DisableAllButtons(true);

				ShowTimerWindow(ScanType.Background);
			});

			while (!_scanAllStartFlag)
			{
				Thread.Sleep(100);
			}

			if (!_deviceConnected)
			{
				return;
			}

			if (_scanAllBreakFlag)
			{
				ScanAllFinish();
				return;
			}

			// Waits for the calibration download started by ShowTimerWindow.
			if (_downloadThread != null)
			{
				_downloadThread.Join();
			}

			if (!DownloadSuccessful)
			{
				return;
			}

			_currenTouchType = TouchType.NoTouch;
			_isScanFlag = true;
			DeviceStatusChangeAction(DeviceStatus.Scanning);

			var bReset = false;

			// Reset and run are retried until they succeed or a break clears _isScanFlag.
			do
			{
				bReset = DeviceService.Reset(false);
			} while (!bReset && _isScanFlag);

			bool bRun;

			do
			{
				bRun = DeviceService.Run();
			} while (!bRun && _isScanFlag);

			while (_isScanFlag)
			{
				Thread.Sleep(100);
			}

			// BUG 9724, 12777, normal mode下掃背景值，用BigC模式判定，若本來不是BigC就會再掃一次背景值
			if (!ForceBigCMode)
			{
				if (_isChangeToBigC || _isChangeToGroupBigC)
				{
					ScanNoTouch();
				}
			}

			// Set before the enlarge check, so the rescan's final pass leaves _isChangeToEnlarge
			// false and no third pass follows.
			AlreadySecondScan = true;
			if (_isChangeToEnlarge)
			{
				ScanNoTouch();
			}

			SetFocusToMain();

			if (_scanAllBreakFlag)
			{
				EnableAllButtons(!_deviceConnected);
				DeviceStatusChangeAction(_deviceConnected ? DeviceStatus.Connected : DeviceStatus.Disconnect);
			}
		}

		/// <summary>
		/// Runs on the UI thread: disables controls, then hands the per-key loop to a background
		/// thread.
		/// </summary>
		protected void ScanAll()
		{
			_scanAllFlag = true;
			DisableAllButtons(true);
			new Thread(CreateTimerWindow) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Scans the selected key's touch values. Inside Scan All, the window, countdown and start
		/// wait are handled by CreateTimerWindow, so this only resets, runs and waits.
		/// </summary>
		protected void ScanSingleKey()
		{
			_scanTimes = 0;
			CalibrationModels[_currentSelectedKeyIndex].TouchDataSum = 0;
			CalibrationModels[_currentSelectedKeyIndex].TouchedMax = 0;
			CalibrationModels[_currentSelectedKeyIndex].TouchedMin = 4096;

			InvokeInMainThread(delegate
			{
				OnKeyDataChanged(-1, new Point(-1, -1));

				ClearGroupDataSum();

				if (!_scanAllFlag)
				{
					DisableAllButtons(true);
				}
			});

			if (!_scanAllFlag)
			{
				ShowTimerWindow(ScanType.SingleTouchKey);

				while (!_scanAllStartFlag)
				{
					Thread.Sleep(100);
				}

				if (!_deviceConnected)
				{
					return;
				}
			}

			if (_scanAllBreakFlag)
			{
				ScanAllFinish();
				return;
			}

			_downloadThread?.Join();

			if (!DownloadSuccessful)
			{
				return;
			}

			DeviceService.Reset(false);
			_currenTouchType = TouchType.Touch;
			_isScanFlag = true;
			DeviceStatusChangeAction(DeviceStatus.Scanning);
			DeviceService.Run();

			while (_isScanFlag)
			{
				Thread.Sleep(100);
			}

			if (_scanAllBreakFlag)
			{
				EnableAllButtons(!_deviceConnected);
			}
		}

		/// <summary>
		/// Scan All loop: for each key from the selected one to the last, select its row, wait for
		/// the countdown, run ScanSingleKey and wait for its final pass.
		/// </summary>
		protected void CreateTimerWindow()
		{
			ShowTimerWindow(ScanType.AllTouchKey);
			// True when the selected key is already the last. With 4 keys starting at index 0, it
			// becomes true after index 2, so the countdown is not restarted after key 3.
			_scanAllLastTimeFlag = _currentKeyNumber - _currentSelectedKeyIndex == 1;

			for (var i = _currentSelectedKeyIndex; i < _currentKeyNumber; i++)
			{
				_scanAllStartFlag = false;

				if (_scanAllBreakFlag)
				{
					ScanAllFinish();
					return;
				}

				InvokeInMainThread(delegate
				{
					// The row is selected before the countdown, so the window and grid show the
					// key about to be scanned.
					SelectedItem = CalibrationModels[i];
				});

				while (!_scanAllStartFlag)
				{
					Thread.Sleep(100);
				}

				if (!_deviceConnected)
				{
					return;
				}

				ScanSingleKey();

				while (_isScanFlag)
				{
					Thread.Sleep(100);
				}

				if (i == _currentKeyNumber - 2)
				{
					_scanAllLastTimeFlag = true;
				}
			}

			if (_scanAllBreakFlag)
			{
				ScanAllFinish();
				return;
			}

			// 當Reference模式下完成掃描，自動設好全部Slider Bar
			if (TouchOptionsVm.CalibrationTypeSelection == "ByRef")
			{
				// After a full ByRef scan, the first key's sensitivity is applied to every key and
				// tolerances are recomputed.
				SetNormalSensitivity(CalibrationModels[0].NormalSensitivity);
				SetRefModeTolerance();
			}

			if (_timerWindow != null)
			{
				InvokeInMainThread(() =>
				{
					_timerWindow.Close();
				});
			}

			InvokeInMainThread(delegate
			{
				MessageService.Show("Scan All Touch-Keys is finished.", false);
			});

			ScanAllFinish();

			InvokeInMainThread(delegate
			{
				SelectedItem = CalibrationModels[0];
			});
		}

		/// <summary>
		/// ByRef only. Each key's tolerance is its relative distance from the average capacitance
		/// difference, and any key beyond ±0.3 is listed as an error. Example: average 2.0 and key
		/// 2.8 give 0.4, which is out of range.
		/// </summary>
		protected void SetRefModeTolerance()
		{
			if (TouchOptionsVm.CalibrationTypeSelection != "ByRef")
			{
				return;
			}

			_refModeErrorKeyIndexList.Clear();

			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				var diffCap = CalibrationModels[i].DiffCap;
				// NaN gives 0; a zero average or zero key difference gives 1, which also counts as
				// out of range.
				if (double.IsNaN(diffCap))
				{
					CalibrationModels[i].ToleranceData = 0;
				}
				else if (_averageCap.Equals(0) || diffCap.Equals(0))
				{
					CalibrationModels[i].ToleranceData = 1;
				}
				else
				{
					CalibrationModels[i].ToleranceData = (diffCap - _averageCap) / _averageCap;
				}

				if (Math.Abs(CalibrationModels[i].ToleranceData) > 0.3)
				{
					_refModeErrorKeyIndexList.Add(i);
				}
			}

			ShowRefModeFailMessage();
		}

		/// <summary>
		/// Lists every out-of-range key by name and disables threshold editing; with no errors it
		/// does nothing.
		/// </summary>
		protected void ShowRefModeFailMessage()
		{
			if (_refModeErrorKeyIndexList.Count == 0)
			{
				return;
			}

			var targetKeyName = GenerateKeyNameByIndex(_refModeErrorKeyIndexList[0]);

			for (var i = 1; i < _refModeErrorKeyIndexList.Count; i++)
			{
				targetKeyName += ", " + GenerateKeyNameByIndex(_refModeErrorKeyIndexList[i]);
			}

			MessageService.Show("The tolerance value of " + targetKeyName + " is out of range.\n\n" + "Preset mode is not suitable for current enviroment.\n\n" + "Please scan error Touch-Key again or using Custom mode.", false);
			ThresholdEnable = false;
		}

		/// <summary>
		/// Custom mode stores -2 for every key, the same value ConvertFromGuiInfo assigns when
		/// loading a custom project.
		/// </summary>
		protected void SetCustomModeTolerance()
		{
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				CalibrationModels[i].ToleranceData = -2;
			}
		}

		/// <summary>
		/// Fills missing capacitance differences, then stores their mean on _averageCap and on each
		/// row. A NaN sum is treated as 0.
		/// </summary>
		protected void CalculateAverageDiffCap()
		{
			double average = 0;
			CheckAndCalculateDiffCap();
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				var diffCap = CalibrationModels[i].DiffCap;
				average += diffCap;
			}

			if (double.IsNaN(average))
			{
				average = 0;
			}

			_averageCap = average / CurrentKeyNumber;
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				CalibrationModels[i].AvgCap = _averageCap;
			}
		}

		/// <summary>
		/// Only rows whose DiffCap is 0 are computed; others keep their value. In ByKey mode,
		/// enlarged counts are divided back first. Example: touch 400 and background 500 give
		/// 9130/400 - 9130/500 = 22.825 - 18.26 = 4.565.
		/// </summary>
		protected void CheckAndCalculateDiffCap()
		{
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				if (!CalibrationModels[i].DiffCap.Equals(0)) continue;

				var touchValue = CalibrationModels[i].TouchData;
				var backgroundValue = CalibrationModels[i].NoTouchData;
				if (TouchOptionsVm.CalibrationTypeSelection == "ByKey")
				{
					if (CalibrationModels[i].EnlargeText == "x2")
					{
						touchValue = touchValue / 2;
						backgroundValue = backgroundValue / 2;
					}
					else if (CalibrationModels[i].EnlargeText == "x4")
					{
						touchValue = touchValue / 4;
						backgroundValue = backgroundValue / 4;
					}
				}
				CalibrationModels[i].DiffCap = ReferenceConstant / touchValue - ReferenceConstant / backgroundValue;
			}
		}

		/// <summary>
		/// Recomputes the average difference first, then sets one key's sensitivity, or every key's
		/// when index is -1.
		/// </summary>
		protected void SetNormalSensitivity(int value, int index = -1)
		{
			CalculateAverageDiffCap();

			if (index == -1)
			{
				// Set all
				for (var i = 0; i < CurrentKeyNumber; i++)
				{
					CalibrationModels[i].NormalSensitivity = value;
				}

				OnPropertyChanged("TouchedThreshold");
			}
			else
			{
				CalibrationModels[index].NormalSensitivity = value;

				OnPropertyChanged("TouchedThreshold");
			}
		}

		/// <summary>
		/// Returns a copy of the previous snapshot, or null on the first call, and stores the
		/// current sensitivities as the new snapshot.
		/// </summary>
		protected void StoreSensitivity(out int[] sensitivityArray)
		{
			sensitivityArray = null;
			if (_prevSensitivityArray != null)
			{
				sensitivityArray = new int[_prevSensitivityArray.Length];
				for (var i = 0; i < _prevSensitivityArray.Length; i++)
				{
					sensitivityArray[i] = _prevSensitivityArray[i];
				}
			}

			_prevSensitivityArray = new int[CurrentKeyNumber];
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				_prevSensitivityArray[i] = CalibrationModels[i].NormalSensitivity;
			}
		}

		/// <summary>
		/// Same two-step pattern as StoreSensitivity, for the per-key enlarge texts.
		/// </summary>
		protected void StoreEnlarge(out string[] enlargeArray)
		{
			enlargeArray = null;
			if (_prevEnlargeArray != null)
			{
				enlargeArray = new string[_prevEnlargeArray.Length];
				for (var i = 0; i < _prevEnlargeArray.Length; i++)
				{
					enlargeArray[i] = _prevEnlargeArray[i];
				}
			}

			_prevEnlargeArray = new string[CurrentKeyNumber];
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				_prevEnlargeArray[i] = CalibrationModels[i].EnlargeText;
			}
		}

		/// <summary>
		/// Once every key has both scans, restores sensitivities from the earlier snapshot: ByRef
		/// uses its first value for all keys, ByKey sets each key. With no snapshot every key gets
		/// 100. The tolerance error list is then cleared.
		/// </summary>
		protected void ResetNormalSensitivity()
		{
			if (!IsCalibrationComplete(false))
			{
				return;
			}

			int[] sensitivityArray;
			StoreSensitivity(out sensitivityArray);
			if (sensitivityArray == null || sensitivityArray.Length == 0)
			{
				SetNormalSensitivity(100);
			}
			else
			{
				if (TouchOptionsVm.CalibrationTypeSelection == "ByRef")
				{
					SetNormalSensitivity(sensitivityArray[0]);
				}
				else
				{
					for (var i = 0; i < sensitivityArray.Length; i++)
					{
						SetNormalSensitivity(sensitivityArray[i], i);
					}
				}
			}

			_refModeErrorKeyIndexList.Clear();
		}

		/// <summary>
		/// Recomputes each row's enlarge text. ByRef derives it from the global mode and the
		/// background count. Custom mode rebuilds choices only when needChangeCustomOption is true,
		/// and while opening a project it keeps the loaded x1, x2 or x4 text.
		/// </summary>
		protected void ResetEnlargeOption(bool needChangeCustomOption)
		{
			if (!_isSupportEnlarge) return;

			for (var i = 0; i < CalibrationModels.Count; i++)
			{
				var model = CalibrationModels[i];
				if (TouchOptionsVm.CalibrationTypeSelection == "ByRef")
				{
					model.EnlargeEnable = _isSupportEnlarge;
					model.EnlargeTimes = null;
					if (EnlargeMode == EnlargeMode.x1)
					{
						model.EnlargeText = "x1";
					}
					else
					{
						var factor = GetScanTimeFactor(i);
						if (factor == TouchKeyScanTimeFactor.Normal)
						{
							model.EnlargeText = "x1";
						}
						else if (factor == TouchKeyScanTimeFactor.Times2)
						{
							model.EnlargeText = "x2";
						}
						else if (factor == TouchKeyScanTimeFactor.Times4)
						{
							model.EnlargeText = "x4";
						}
					}
				}
				else
				{
					model.EnlargeEnable = _isSupportEnlarge;

					if (needChangeCustomOption)
					{
						if (EnlargeMode == EnlargeMode.x1)
						{
							SetupCustomEnlargeMode(TouchKeyScanTimeFactor.Normal, model.NoTouchData, i);
						}
						else
						{
							TouchKeyScanTimeFactor factor;
							if (IsInOpenProc)
							{
								factor = TouchKeyScanTimeFactor.Normal;
								if (model.EnlargeText == "x2")
								{
									factor = TouchKeyScanTimeFactor.Times2;
								}
								else if (model.EnlargeText == "x4")
								{
									factor = TouchKeyScanTimeFactor.Times4;
								}
								SetupCustomEnlargeMode(factor, model.NoTouchData, i);
								continue;
							}

							factor = GetScanTimeFactor(i);
							SetupCustomEnlargeMode(factor, model.NoTouchData, i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Called when a row's background is edited. Once all keys are complete and no scan is
		/// running, the shared sensitivity and tolerances are reapplied; while opening, this
		/// happens only in ByRef.
		/// </summary>
		protected void TouchBackgroundDataChanged()
		{
			IsProjectModified = true;

			ThresholdEnable = IsCalibrationComplete();

			if (ThresholdEnable && !_isScanFlag && (!IsInOpenProc || TouchOptionsVm.CalibrationTypeSelection == "ByRef"))
			{
				SetNormalSensitivity(CalibrationModels[0].NormalSensitivity);
				SetRefModeTolerance();
			}
		}

		/// <summary>
		/// Shows the smallest positive threshold among all rows, rounded down to even, as the
		/// difference count, so 37 shows as 36. With no positive threshold the field is blanked.
		/// </summary>
		protected void ThresholdDataChanged()
		{
			var minThreshold = 65535;

			for (var i = 0; i < CalibrationModels.Count; i++)
			{
				if (CalibrationModels[i].ThresholdData > 0 && CalibrationModels[i].ThresholdData < minThreshold)
				{
					minThreshold = CalibrationModels[i].ThresholdData;
				}
			}

			if (minThreshold == 65535)
			{
				NY9TS02AOptionsVm.DifferenceCount = string.Empty;
				return;
			}

			// 大D如果剛好是奇數，要變為偶數
			if (minThreshold % 2 != 0)
			{
				minThreshold--;
			}

			NY9TS02AOptionsVm.DifferenceCount = minThreshold.ToString();
		}

		protected void PlayLongBeepSound()
		{
			var playLongBeepSoundThread = new Thread(PlayLongBeepSoundFunc) { IsBackground = true };
			playLongBeepSoundThread.Start();
		}

		protected void PlayShortBeepSound()
		{
			var playShortBeepSoundThread = new Thread(PlayShortBeepSoundFunc) { IsBackground = true };
			playShortBeepSoundThread.Start();
		}

		/// <summary>
		/// PlaySync runs on its own background thread, so the caller is not held for the sound's
		/// length.
		/// </summary>
		protected void PlayLongBeepSoundFunc()
		{
			_longBeepPlayer.PlaySync();
		}

		protected void PlayShortBeepSoundFunc()
		{
			_shortBeepPlayer.PlaySync();
		}

		/// <summary>
		/// Public wrappers that let other threads change the button state through the UI thread.
		/// </summary>
		public void EnableButtons()
		{
			InvokeInMainThread(() => EnableAllButtons());
		}

		public void DisableButtons()
		{
			InvokeInMainThread(() => DisableAllButtons(false));
		}

		public void EnableKeyNumberCombo()
		{
			InvokeInMainThread(() => EnableKeyNumberComboBox());
		}

		public void DisableKeyNumberCombo()
		{
			InvokeInMainThread(() => DisableKeyNumberComboBox());
		}

		protected void EnableKeyNumberComboBox()
		{
			KeyNumberCmbEnable = true;
		}

		protected void DisableKeyNumberComboBox()
		{
			KeyNumberCmbEnable = false;
		}

		/// <summary>
		/// Disables the three scan buttons, and also the options and touch-scan panels when
		/// isDisableOptions is true.
		/// </summary>
		protected void DisableAllButtons(bool isDisableOptions)
		{
			ScanBackgroundBtnEnable = false;
			ScanAllBtnEnable = false;
			ScanSingleBtnEnable = false;

			if (isDisableOptions)
			{
				OptionsEnable = false;
				TouchScanEnable = false;
			}
		}

		/// <summary>
		/// With optionOnly, the scan buttons keep their state and only the options are re-enabled;
		/// this is used when the device is disconnected.
		/// </summary>
		protected void EnableAllButtons(bool optionOnly = false)
		{
			if (!optionOnly)
			{
				ScanBackgroundBtnEnable = true;
				ScanAllBtnEnable = true;
				ScanSingleBtnEnable = true;
			}
			OptionsEnable = true;
			TouchScanEnable = true;
		}

		public bool IsEngineerMode { get; private set; }

		public bool IsInternalEngineerMode { get; private set; }

		public bool NeedDownloadCalibrationBin { get; set; }

		public bool DownloadSuccessful { get; set; }

		/// <summary>
		/// Captures the project state for saving: header options, one KeyInfo and one GroupInfo per
		/// active key, the in-key value and, for NY9TS02A, its panel options.
		/// </summary>
		protected T9xGuiInfo ConvertToGuiInfo()
		{
			var info = new T9xGuiInfo
			{
				BodyName = IcBodyList[_selectedBodyIndex].BodyName,
				TouchKeyNumber = CurrentKeyNumber,
				ScanMode = TouchOptionsVm.CalibrationTypeSelection == "ByRef" ? Nyquest.QFile.ScanMode.ByRef : Nyquest.QFile.ScanMode.ByKey,
				CountDownNumber = CountDownValue,
				ScanTimes = ScanTimesValue,
				AverageCapacitance = _averageCap,

				IsTpNoScanEnable = TouchOptionsVm.TpNoScan == OptionSwitch.On,
				IsBigCMode = _currentCalibrationType == CalibrationType.BigC,
				IsGroupBigCMode = _currentCalibrationType == CalibrationType.GroupBigC,
				IsManualEditBackground = _isBackgroundManualEdit,
				IsManualEditDiffCount = _isDiffCountManualEdit,

				EnlargeEnable = EnlargeMode == QTouch.ViewModel.EnlargeMode.x2x4
			};

			var keyInfoList = new List<KeyInfo>();
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				var keyInfo = new KeyInfo
				{
					Background = CalibrationModels[i].NoTouchData,
					TouchValue = CalibrationModels[i].TouchData,
					Threshold = CalibrationModels[i].ThresholdData,
					TypicalSensitivity = CalibrationModels[i].NormalSensitivity,
					Tolerance = CalibrationModels[i].ToleranceData,
					EnlargeMode = TouchKeyScanTimeFactor.Normal,
				};
				if (CalibrationModels[i].EnlargeText == "x4")
				{
					keyInfo.EnlargeMode = TouchKeyScanTimeFactor.Times4;
				}
				else if (CalibrationModels[i].EnlargeText == "x2")
				{
					keyInfo.EnlargeMode = TouchKeyScanTimeFactor.Times2;
				}

				keyInfoList.Add(keyInfo);
			}
			info.KeyInfoList = keyInfoList;

			// Group entries come from the first CurrentKeyNumber group models. Their enlarge flag
			// reads the group factor at index modulo 4 and is false when no factor array exists.
			var groupInfoList = new List<GroupInfo>();
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				var groupInfo = new GroupInfo
				{
					Background = _groupModels[i].NoTouchData,
					TouchValue = _groupModels[i].TouchData,
					IsEnlargeMode = (_groupMultipleArray != null) && (_groupMultipleArray[i % MaxGroupNumber] == 2)
				};
				groupInfoList.Add(groupInfo);
			}
			info.GroupInfoList = groupInfoList;

			info.InKeyValue = _inKeyValue;
			if (info.BodyName == "NY9TS02A")
			{
				info.AutoCalibrationTime = NY9TS02AOptionsVm.AutoCalibrationTime;
				info.OutputType = NY9TS02AOptionsVm.OutputType;
				info.OutputActiveType = NY9TS02AOptionsVm.OutputActive;
				info.LvrVoltage = NY9TS02AOptionsVm.LvrVoltage;
				info.IsEasyMode = OptionMode == NY9TS02AOptionMode.Easy;
				info.EasyModeDiffCntLevel = (int)NY9TS02AOptionsVm.DiffCntLevel;
				info.EasyModeDiffCntValue = NY9TS02AOptionsVm.DiffCntInt;
			}

			return info;
		}

		/// <summary>
		/// Loads a saved project. Unknown body names fall back to the last body, and the key count,
		/// scan options, Big C mode, per-key data, enlarge modes, groups and NY9TS02A options are
		/// restored in that order.
		/// </summary>
		public void ConvertFromGuiInfo(T9xGuiInfo guiInfo)
		{
			if (guiInfo == null)
			{
				return;
			}

			var curBodyIndex = IcBodyList.Count - 1;
			for (var i = 0; i < IcBodyList.Count; i++)
			{
				if (IcBodyList[i].BodyName == guiInfo.BodyName)
				{
					curBodyIndex = i;
					break;
				}
			}

			SelectedBodyIndex = curBodyIndex;

			// With an unchanged count the setter would keep the old rows' data, so background and
			// touch data are zeroed first.
			if (CurrentKeyNumber == guiInfo.TouchKeyNumber)
			{
				// fix 13445, reset all data
				for (var i = 0; i < CurrentKeyNumber; i++)
				{
					CalibrationModels[i].NoTouchData = 0;
					CalibrationModels[i].TouchData = 0;
				}
			}
			else
			{
				CurrentKeyNumber = guiInfo.TouchKeyNumber;
			}

			TouchOptionsVm.CalibrationTypeSelection = guiInfo.ScanMode == Nyquest.QFile.ScanMode.ByRef ? "ByRef" : "ByKey";
			CountDownValue = guiInfo.CountDownNumber;
			ScanTimesValue = guiInfo.ScanTimes;
			_averageCap = guiInfo.AverageCapacitance;
			if (double.IsNaN(_averageCap))
			{
				_averageCap = 0;
			}

			TouchOptionsVm.TpNoScanSilenceChange = true;
			TouchOptionsVm.TpNoScan = guiInfo.IsTpNoScanEnable ? OptionSwitch.On : OptionSwitch.Off;
			TouchOptionsVm.TpNoScanSilenceChange = false;

			if (guiInfo.IsBigCMode)
			{
				ChangeToBigCModeAction?.Invoke();
			}
			if (guiInfo.IsGroupBigCMode)
			{
				ChangeToGroupBigCModeAction?.Invoke();
			}

			if (!guiInfo.IsBigCMode && !guiInfo.IsGroupBigCMode)
			{
				ChangeToNormalModeAction?.Invoke();
			}

			OnPropertyChanged("CountDownValue");

			_isBackgroundManualEdit = guiInfo.IsManualEditBackground;
			if (guiInfo.IsManualEditDiffCount != null)
			{
				_isDiffCountManualEdit = guiInfo.IsManualEditDiffCount;
			}

			// Expects KeyInfoList to have no more entries than the rows just sized to
			// TouchKeyNumber.
			for (var i = 0; i < guiInfo.KeyInfoList.Count; i++)
			{
				var keyInfo = guiInfo.KeyInfoList[i];
				CalibrationModels[i].ToleranceData = TouchOptionsVm.CalibrationTypeSelection == "ByRef" ? keyInfo.Tolerance : -2d;
				CalibrationModels[i].AvgCap = _averageCap;
				CalibrationModels[i].ThresholdData = keyInfo.Threshold;
				CalibrationModels[i].NoTouchData = keyInfo.Background;
				CalibrationModels[i].TouchData = keyInfo.TouchValue;
				CalibrationModels[i].NormalSensitivity = keyInfo.TypicalSensitivity;
				if (keyInfo.EnlargeMode == TouchKeyScanTimeFactor.Times2)
				{
					CalibrationModels[i].EnlargeText = "x2";
				}
				else if (keyInfo.EnlargeMode == TouchKeyScanTimeFactor.Times4)
				{
					CalibrationModels[i].EnlargeText = "x4";
				}
				else
				{
					CalibrationModels[i].EnlargeText = "x1";
				}
			}

			// The field is set directly so the EnlargeMode setter does not clear data.
			// ResetEnlargeOption(true) then rebuilds the options and keeps loaded texts while
			// IsInOpenProc is set.
			_enlargeMode = guiInfo.EnlargeEnable ? EnlargeMode.x2x4 : EnlargeMode.x1;
			OnPropertyChanged("EnlargeMode");
			ResetEnlargeOption(true);

			if (_groupMultipleArray == null)
			{
				_groupMultipleArray = new int[MaxGroupNumber];
			}
			for (var i = 0; i < guiInfo.GroupInfoList.Count; i++)
			{
				var groupInfo = guiInfo.GroupInfoList[i];
				_groupModels[i].NoTouchData = groupInfo.Background;
				_groupModels[i].TouchData = groupInfo.TouchValue;
				if (i < MaxGroupNumber)
				{
					_groupMultipleArray[i] = groupInfo.IsEnlargeMode ? 2 : 1;
				}
			}

			_inKeyValue = guiInfo.InKeyValue;
			ThresholdEnable = IsCalibrationComplete(true);

			NY9TS02AOptionsVm.AutoCalibrationTime = guiInfo.AutoCalibrationTime;
			NY9TS02AOptionsVm.OutputType = guiInfo.OutputType;
			NY9TS02AOptionsVm.OutputActive = guiInfo.OutputActiveType;
			NY9TS02AOptionsVm.LvrVoltage = guiInfo.LvrVoltage;
			NY9TS02AOptionsVm.DiffCntLevel = (NY9TS02ADiffCntLevel)guiInfo.EasyModeDiffCntLevel;
			NY9TS02AOptionsVm.DiffCntInt = guiInfo.EasyModeDiffCntValue;
			// OptionMode is set last; when it changes, its setter recomputes ThresholdEnable from
			// the loaded data.
			OptionMode = guiInfo.IsEasyMode ? NY9TS02AOptionMode.Easy : NY9TS02AOptionMode.NormalMcuMode;

			OnPropertyChanged("TouchedAverage");
			OnPropertyChanged("TouchedThreshold");

			ThresholdDataChanged();
		}

		/// <summary>
		/// Loads NY8T or auto-generation project data. An empty body name is treated as NY8TM52D,
		/// and any other name goes to AutoGenerationVm.
		/// </summary>
		public void ConvertFromT8xGuiInfo(T8xGuiInfo guiInfo)
		{
			if (guiInfo == null)
			{
				return;
			}

			var bodyName = guiInfo.BodyName;
			if (string.IsNullOrEmpty(bodyName))
			{
				bodyName = "NY8TM52D";
			}

			var curBodyIndex = IcBodyList.Count - 1;
			for (var i = 0; i < IcBodyList.Count; i++)
			{
				if (IcBodyList[i].BodyName == bodyName)
				{
					curBodyIndex = i;
					break;
				}
			}

			SelectedBodyIndex = curBodyIndex;

			if (bodyName == "NY8TM52D")
			{
				NY8TM52DOptionsVm.LoadGuiInfo(guiInfo);
			}
			else
			{
				AutoGenerationVm.LoadGuiInfo(guiInfo, false);
			}
		}

		/// <summary>
		/// Fills output and evData with four 64-byte blocks, one per ratio in tableRatios. Easy
		/// mode returns all-zero arrays as success, and any missing or unequal table returns false.
		/// </summary>
		protected bool GetOutputData(bool isBigCMode, out byte[] output, out byte[] evData)
		{
			output = new byte[OutputDataLength];
			evData = new byte[OutputDataLength];
			if (OptionMode == NY9TS02AOptionMode.Easy)
			{
				return true;
			}

			double[] tableRatios = { 0.5, 0.5943, 0.7072, 0.8415 };
			var index = 0;
			if (TouchOptionsVm.CalibrationTypeSelection == "ByRef")
			{
				foreach (var tableRatio in tableRatios)
				{
					_refTable = CalibrationModels[0].CreateRefTable(tableRatio);
					var refEvDataTable = CalibrationModels[0].CreateRefTable(4, tableRatio);
					if (_refTable.Count == 0 || refEvDataTable.Count == 0 ||
						_refTable.Count != refEvDataTable.Count)
					{
						return false;
					}

					byte[] refTableData;
					byte[] evRefTableData;

					// Big C uses the unshifted table for both arrays. Otherwise the file table
					// uses the shift-level-4 variant and evData the unshifted one.
					if (isBigCMode)
					{
						refTableData = GetTableData(_refTable, tableRatio, isBigCMode);
						evRefTableData = GetTableData(_refTable, tableRatio, isBigCMode);
					}
					else
					{
						refTableData = GetTableData(refEvDataTable, tableRatio, isBigCMode);
						evRefTableData = GetTableData(_refTable, tableRatio, isBigCMode);
					}

					if (refTableData == null || evRefTableData == null)
					{
						return false;
					}

					// Even bytes are kept and odd bytes keep only their low two bits, so a 0xff
					// pad byte becomes 0x03.
					for (var i = 0; i < refTableData.Length; i++)
					{
						var tempPaddingData = i % 2 != 0 ? 3 : 0xff;

						output[index] = (byte)(refTableData[i] & tempPaddingData);
						evData[index++] = (byte)(evRefTableData[i] & tempPaddingData);
					}
				}
			}
			else
			{
				foreach (var tableRatio in tableRatios)
				{
					byte[] customTableData;
					byte[] evCustomTableData;

					if (isBigCMode)
					{
						customTableData = GetCustomTableData(tableRatio, isBigCMode);
						evCustomTableData = GetCustomTableData(tableRatio, isBigCMode);
					}
					else
					{
						customTableData = GetCustomTableData(tableRatio, isBigCMode, 4);
						evCustomTableData = GetCustomTableData(tableRatio, isBigCMode);
					}

					if (customTableData == null || evCustomTableData == null)
					{
						return false;
					}

					for (var i = 0; i < customTableData.Length; i++)
					{
						var tempPaddingData = i % 2 != 0 ? 3 : 0xff;

						output[index] = (byte)(customTableData[i] & tempPaddingData);
						evData[index++] = (byte)(evCustomTableData[i] & tempPaddingData);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Turns a reference table into byte pairs (value, round-down flag) keyed by _indexTable.
		/// Missing keys give 0xff, 0xff, and the first pair is replaced by an in-key value.
		/// </summary>
		protected byte[] GetTableData(Dictionary<double, double> refTable, double tableRatio, bool isBigCMode)
		{
			var outputArray = new byte[refTable.Count];
			var tableIndex = 0;

			for (var i = 0; i < (refTable.Count / 2); i++)
			{
				double refVlaue;
				if (!refTable.TryGetValue(_indexTable[i], out refVlaue))
				{
					// 不足的數量位置補0xff
					outputArray[tableIndex++] = 0xff;
					outputArray[tableIndex++] = 0xff;
				}
				else
				{
					var roundValue = (int)Math.Round(refVlaue, 0, MidpointRounding.AwayFromZero);
					var imcomplete = (int)refVlaue;

					//bug 12256, 若數值介於0~127間, 小數點大於0.5,需將小數點捨去, 如1.599999,最終結果按照1寫入
					var isRoundDown = ((refVlaue < 128) && (refVlaue < roundValue)) || imcomplete == 0;

					// Values of 256 or more are stored as 255.
					if (imcomplete >= MaxThreasholdValue)
					{
						imcomplete = 255;
					}

					// bug 10446
					if (i == 0 && _inKeyValue < 64)
					{
						imcomplete = 64;
					}
					else if (i == 0)
					{
						if (!isBigCMode)
						{
							for (var j = 0; j < _indexTable.Length - 1; j++)
							{
								if ((_indexTable[j] < _inKeyValue && _indexTable[j + 1] > _inKeyValue) || _indexTable[j] == _inKeyValue)
								{
									var tempIndex = j;
									double tempRefValue;

									if (!refTable.TryGetValue(_indexTable[tempIndex], out tempRefValue))
									{
										return null;
									}

									imcomplete = (int)Math.Round(tempRefValue / 3, 0, MidpointRounding.AwayFromZero);

									isRoundDown = false;
									break;
								}
							}
						}
						else
						{
							imcomplete = CalibrationModels[0].GetBigCInKeyValue(_inKeyValue, tableRatio);
						}
					}

					outputArray[tableIndex++] = (byte)imcomplete;
					outputArray[tableIndex++] = (byte)(isRoundDown ? 1 : 0);
				}
			}

			return outputArray;
		}

		/// <summary>
		/// Builds one 64-byte block: 16 key threshold pairs (unused keys 0xff), 4 group threshold
		/// pairs, one in-key sensitivity pair, then 0xff padding. That is 32 + 8 + 2 = 42 bytes
		/// plus 22 pad bytes.
		/// </summary>
		protected byte[] GetCustomTableData(double tableRatio, bool isBigCMode, int shiftLevel = 0)
		{
			var outputArray = new byte[64];
			var tableIndex = 0;

			// 16 Key Thershold
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				// Each key's shifted threshold is scaled by the ratio, truncated and flagged with
				// the same round-down rule as GetTableData.
				var shiftThreshold = CalibrationModels[i].CalculateShiftThreshold(shiftLevel) * tableRatio;
				var roundValue = (int)Math.Round(shiftThreshold, 0, MidpointRounding.AwayFromZero);
				var imcomplete = (int)shiftThreshold;

				var isRoundDown = ((shiftThreshold < 128) && (shiftThreshold < roundValue)) || (imcomplete == 0);

				if (imcomplete >= MaxThreasholdValue)
				{
					imcomplete = 255;
				}

				outputArray[tableIndex++] = (byte)imcomplete;
				outputArray[tableIndex++] = (byte)(isRoundDown ? 1 : 0);
			}

			for (var i = CurrentKeyNumber; i < MaxKeyNumber; i++)
			{
				outputArray[tableIndex++] = 0xff;
				outputArray[tableIndex++] = 0xff;
			}

			// Group Threshold
			for (var i = 0; i < MaxGroupNumber; i++)
			{
				var groupThreshold = GetGroupThresholdData(i, tableRatio);
				if (groupThreshold >= MaxThreasholdValue)
				{
					groupThreshold = 255;
				}
				outputArray[tableIndex++] = (byte)groupThreshold;
				outputArray[tableIndex++] = 0;
			}

			// Sensitivity
			var sensitivity = 0;
			// The largest key sensitivity is shifted and looked up in DictionarySesitivityMapping,
			// with 0.7 when there is no entry.
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				if (CalibrationModels[i].NormalSensitivity <= sensitivity) continue;

				sensitivity = CalibrationModels[i].NormalSensitivity;
			}

			sensitivity = CalibrationModels[0].GetShiftSensitivity(sensitivity, shiftLevel);

			double sensitivityCoefficient;
			if (!DictionarySesitivityMapping.TryGetValue(sensitivity, out sensitivityCoefficient))
			{
				sensitivityCoefficient = 0.7;
			}

			// Example: in-key 1000 gives 9130 / 1000 = 9.13. With an average of 1 outside Big C
			// the threshold is 9130 / 10.13 ≈ 901.3, so with coefficient 0.7 and ratio 0.5 the
			// byte is 98.7 × 0.7 × 0.5 / 3 ≈ 11. Big C multiplies the average by 4.
			CalculateAverageDiffCap();
			var value = ReferenceConstant / _inKeyValue;
			var threshold = ReferenceConstant / (value + CalibrationModels[0].AvgCap * (isBigCMode ? MaxGroupNumber : 1));
			outputArray[tableIndex++] = (byte)((_inKeyValue - threshold) * sensitivityCoefficient * tableRatio / 3);
			outputArray[tableIndex++] = 0;

			while (tableIndex % 64 != 0)
			{
				outputArray[tableIndex++] = 0xff;
				outputArray[tableIndex++] = 0xff;
			}

			return outputArray;
		}

		/// <summary>
		/// Rebuilds the reference table from the even bytes 128 to 190 of a loaded block: 32
		/// entries, with data[128] under index 64 and data[130] under 128.
		/// </summary>
		public void LoadRefTable(byte[] data)
		{
			_refTable = new Dictionary<double, double>();

			for (var i = 128; i < 192; i += 2)
			{
				_refTable.Add(_indexTable[(i - 128) / 2], Convert.ToDouble(data[i]));
			}
		}

		/// <summary>
		/// The Background column sets the single background flag; any other column marks the
		/// difference count of the key named like "PB2" (index 6). Unknown names are ignored.
		/// </summary>
		public void ModifiedManulEditStatus(string modifiedHeader, string modifiedKey)
		{
			if (modifiedHeader == "Background")
			{
				_isBackgroundManualEdit = true;
				return;
			}

			int index;
			if (KeyStringIndexMapping.TryGetValue(modifiedKey, out index))
			{
				_isDiffCountManualEdit[index] = true;
			}
		}

		/// <summary>
		/// Fills both count arrays from the device; the key array also carries the in-key value
		/// after the 16 key counts.
		/// </summary>
		protected bool GetAllRefCount()
		{
			return DeviceService.GetRefCountData(CurrentKeyNumber, out _keyRefCountArray, out _groupRefCountArray);
		}

		/// <summary>
		/// A group's threshold starts from model g and takes any smaller nonzero threshold among
		/// models g+4, g+8 and g+12; group 1 uses models 1, 5, 9 and 13. An index of 4 or more
		/// gives -1.
		/// </summary>
		protected int GetGroupThresholdData(int groupIndex, double ratio)
		{
			if (groupIndex >= MaxGroupNumber)
			{
				return -1;
			}

			var threshold = CalculateGroupThreshold(_groupModels[groupIndex], ratio);
			for (var i = 1; i < MaxGroupNumber; i++)
			{
				var otherThreshold = CalculateGroupThreshold(_groupModels[groupIndex + MaxGroupNumber * i], ratio);
				if (otherThreshold != 0 && otherThreshold < threshold)
				{
					threshold = otherThreshold;
				}
			}

			return threshold;
		}

		/// <summary>
		/// Background minus touch, scaled and rounded half away from zero: (600 - 500) × 0.5943 =
		/// 59.43 gives 59.
		/// </summary>
		protected int CalculateGroupThreshold(CalibrationModel groupModel, double ratio)
		{
			return (int)Math.Round((groupModel.NoTouchData - groupModel.TouchData) * ratio, MidpointRounding.AwayFromZero);
		}

		protected void ClearGroupDataSum()
		{
			if (_groupDataSum == null)
			{
				_groupDataSum = new int[MaxKeyNumber];
			}

			for (var i = 0; i < MaxKeyNumber; i++)
			{
				_groupDataSum[i] = 0;
			}
		}

		/// <summary>
		/// True when every active key has nonzero background and touch data, and with
		/// checkThreshold a nonzero threshold as well. It also enables or disables sensitivity
		/// editing on all rows and clears _keepCurrentData on success.
		/// </summary>
		public bool IsCalibrationComplete(bool checkThreshold = false)
		{
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				if (CalibrationModels[i].NoTouchData.Equals(0))
				{
					SetAllModelEnableEditState(false);
					return false;
				}

				if (CalibrationModels[i].TouchData.Equals(0))
				{
					SetAllModelEnableEditState(false);
					return false;
				}

				if (checkThreshold)
				{
					if (CalibrationModels[i].ThresholdData.Equals(0))
					{
						SetAllModelEnableEditState(false);
						return false;
					}
				}
			}

			SetAllModelEnableEditState(true);
			_keepCurrentData = false;

			return true;
		}

		protected void SetAllModelEnableEditState(bool state)
		{
			for (var i = 0; i < CurrentKeyNumber; i++)
			{
				CalibrationModels[i].IsEnableEditSensitivity = state;
			}
		}

		/// <summary>
		/// Runs on the UI thread: ends Scan All, re-enables controls according to the connection,
		/// and recomputes ThresholdEnable.
		/// </summary>
		protected void ScanAllFinish()
		{
			InvokeInMainThread(delegate
			{
				_scanAllFlag = false;
				if (_deviceConnected)
				{
					EnableAllButtons();
					DeviceStatusChangeAction(DeviceStatus.Connected);
				}
				else
				{
					EnableAllButtons(true);
					DeviceStatusChangeAction(DeviceStatus.Disconnect);
				}
				ThresholdEnable = IsCalibrationComplete(true);
				SetFocusToMain();

			});
		}

		/// <summary>
		/// Runs synchronously through MainDispatcher, which must be assigned before any scan or
		/// build starts. On the UI thread itself the action runs at once.
		/// </summary>
		protected void InvokeInMainThread(Action action)
		{
			MainDispatcher.Invoke(DispatcherPriority.Normal, action);
		}

		protected void InvokeInMainThread(Action<int> action, int parameter)
		{
			MainDispatcher.Invoke(DispatcherPriority.Normal, action, parameter);
		}

		protected void SetFocusToMain()
		{
			if (SetFocusToMainWindow != null)
			{
				InvokeInMainThread(SetFocusToMainWindow);
			}
		}

		protected void SetBuildProgress(int progress)
		{
			if (BuildProgressChangedAction != null)
			{
				InvokeInMainThread(BuildProgressChangedAction, progress);
			}
		}

		/// <summary>
		/// Clears the background flag and all 16 per-key difference-count flags.
		/// </summary>
		protected void ClearManualEditStatus()
		{
			_isBackgroundManualEdit = false;
			for (var i = 0; i < MaxKeyNumber; i++)
			{
				_isDiffCountManualEdit[i] = false;
			}
		}

		/// <summary>
		/// Called when a row's enlarge choice changes. ByKey only updates the displayed global mode
		/// without clearing data; ByRef goes through the EnlargeMode setter and reapplies it to
		/// every key.
		/// </summary>
		protected void EnlargeModeChanged(string option)
		{
			if (TouchOptionsVm.CalibrationTypeSelection == "ByKey")
			{
				_enlargeMode = option == "x1" ? EnlargeMode.x1 : EnlargeMode.x2x4;
				OnPropertyChanged("EnlargeMode");
			}
			else
			{
				EnlargeMode = option == "x1" ? EnlargeMode.x1 : EnlargeMode.x2x4;
			}
		}

		/// <summary>
		/// Sets a key's enlarge text and choice list. x1 offers an enlarge choice only when a
		/// background exists and its count would qualify for x2 or x4.
		/// </summary>
		protected void SetupCustomEnlargeMode(TouchKeyScanTimeFactor factor, int backgroundCount, int keyIndex)
		{
			if (factor == TouchKeyScanTimeFactor.Normal)
			{
				CalibrationModels[keyIndex].EnlargeText = "x1";
				if (backgroundCount == 0) return;

				var backupFactor = GetScanTimeFactor(keyIndex);
				if (backupFactor == TouchKeyScanTimeFactor.Times4)
				{
					CalibrationModels[keyIndex].EnlargeTimes = Enlarge1Time4TimesText;
					CalibrationModels[keyIndex].SetPressCount(0);
				}
				else if (backupFactor == TouchKeyScanTimeFactor.Times2)
				{
					CalibrationModels[keyIndex].EnlargeTimes = Enlarge1Time2TimesText;
					CalibrationModels[keyIndex].SetPressCount(0);
				}
			}
			else if (factor == TouchKeyScanTimeFactor.Times2)
			{
				CalibrationModels[keyIndex].EnlargeText = "x2";
				CalibrationModels[keyIndex].EnlargeTimes = Enlarge1Time2TimesText;
				CalibrationModels[keyIndex].SetPressCount(1);
			}
			else if (factor == TouchKeyScanTimeFactor.Times4)
			{
				CalibrationModels[keyIndex].EnlargeText = "x4";
				CalibrationModels[keyIndex].EnlargeTimes = Enlarge1Time4TimesText;
				CalibrationModels[keyIndex].SetPressCount(1);
			}
		}

		/// <summary>
		/// Picks a key's enlarge factor from its background on enlarge-capable bodies, with zero
		/// background giving Normal. With x4 support: 450 gives Times4, 600 gives Times2, 1200
		/// already marked x2 gives Times2 because 600 &lt; 768, and 1800 marked x4 gives Times4
		/// because 450 &lt; 512.
		/// </summary>
		protected TouchKeyScanTimeFactor GetScanTimeFactor(int index)
		{
			if (!_isSupportEnlarge)
			{
				return TouchKeyScanTimeFactor.Normal;
			}

			var refModel = CalibrationModels[index];
			if (refModel.NoTouchData == 0)
			{
				return TouchKeyScanTimeFactor.Normal;
			}

			if (_maxEnlargeTimes == 4)
			{
				if (refModel.NoTouchData < Times4Count)
				{
					return TouchKeyScanTimeFactor.Times4;
				}

				if (refModel.NoTouchData < Times2Count)
				{
					return TouchKeyScanTimeFactor.Times2;
				}

				if (refModel.EnlargeText == "x2" && refModel.NoTouchData / 2 < Times2Count)
				{
					return TouchKeyScanTimeFactor.Times2;
				}

				if (refModel.EnlargeText == "x4" && refModel.NoTouchData / 4 < Times4Count)
				{
					return TouchKeyScanTimeFactor.Times4;
				}

				return TouchKeyScanTimeFactor.Normal;
			}

			if (refModel.NoTouchData < Times2Count)
			{
				return TouchKeyScanTimeFactor.Times2;
			}

			if (refModel.EnlargeText == "x2" && refModel.NoTouchData / 2 < Times2Count)
			{
				return TouchKeyScanTimeFactor.Times2;
			}

			return TouchKeyScanTimeFactor.Normal;
		}

		/// <summary>
		/// Group enlarge is chosen when the group average is nonzero and at most 512. Bodies
		/// without group enlarge reset every factor to 1 and return false.
		/// </summary>
		protected bool GetIsGroupEnlarge(int index, int groupValue)
		{
			if (_groupMultipleArray == null)
			{
				_groupMultipleArray = new int[MaxGroupNumber];
			}

			if (!_isSupportGroupEnlarge)
			{
				for (var i = 0; i < MaxGroupNumber; i++)
				{
					_groupMultipleArray[i] = 1;
				}

				return false;
			}

			return groupValue != 0 && (groupValue <= Times4Count);
		}

		/// <summary>
		/// Starts the download thread only when a download is needed and a handler exists.
		/// DownloadSuccessful is cleared here, and scans go ahead only once it reads true.
		/// </summary>
		protected void DownloadBinFile()
		{
			if (NeedDownloadCalibrationBin)
			{
				if (DownloadCalibrationBin != null)
				{
					DownloadSuccessful = false;
					_downloadThread = new Thread(Download) { IsBackground = true };
					_downloadThread.Start();
				}
			}
		}

		/// <summary>
		/// Runs on the download thread and clears the window's downloading state when done.
		/// </summary>
		protected void Download()
		{
			DownloadCalibrationBin?.Invoke();

			if (_timerWindow != null)
			{
				InvokeInMainThread(delegate
				{
					_timerWindow.SetIsDownloadState(false);
				});
			}
		}

		private void UpdateMarginByBody(bool isNY9TS02A)
		{
			if (isNY9TS02A)
			{
				ScanBackgroundMargin = new Thickness(7, 5, 6, 0);
				ScanAllMargin = new Thickness(7, 0, 6, 0);
				TouchValueMargin = new Thickness(7, 0, 5, 0);
				TouchTextBoxHeight = 20d;
			}
			else
			{
				ScanBackgroundMargin = new Thickness(7, 10, 6, 5);
				ScanAllMargin = new Thickness(7, 5, 6, 0);
				TouchValueMargin = new Thickness(7, 1, 5, 1);
				TouchTextBoxHeight = 25d;
			}
		}

		public bool IsCalibrationModeEnabled
		{
			get { return _isCalibrationModeEnabled; }
			set
			{
				if (_isCalibrationModeEnabled == value) return;
				_isCalibrationModeEnabled = value;
				OnPropertyChanged("IsCalibrationModeEnabled");
			}
		}

		/// <summary>
		/// Switching option mode updates which NY9TS02A panel shows and hides the touch-scan and
		/// grid areas outside NormalMcuMode, NY8TM52D and auto-generation bodies. ThresholdEnable
		/// is then recomputed.
		/// </summary>
		public NY9TS02AOptionMode OptionMode
		{
			get { return _optionMode; }
			set
			{
				if (_optionMode == value) return;
				_optionMode = value;
				OnPropertyChanged("OptionMode");
				NY9TS02AOptionsVm.NY9TS02AVisibility = IsNY9TS02A && (_optionMode == NY9TS02AOptionMode.NormalMcuMode)
					? Visibility.Visible
					: Visibility.Collapsed;
				NY9TS02AOptionsVm.NY9TS02AEasyOptionVisibility = IsNY9TS02A && (_optionMode == NY9TS02AOptionMode.Easy)
					? Visibility.Visible
					: Visibility.Collapsed;

				TouchScanVisibility = _optionMode == NY9TS02AOptionMode.NormalMcuMode && !IsNY8TM52D && !IsAutoGenerationGuiBody
					? Visibility.Visible
					: Visibility.Collapsed;
				DataGridVisibility = _optionMode == NY9TS02AOptionMode.NormalMcuMode && !IsNY8TM52D && !IsAutoGenerationGuiBody
					? Visibility.Visible
					: Visibility.Collapsed;
				OptionModeChangedAction?.Invoke(_optionMode != NY9TS02AOptionMode.Easy, _optionMode != NY9TS02AOptionMode.Easy || IsAutoGenerationGuiBody || IsNY8TM52D);

				ThresholdEnable = _optionMode == NY9TS02AOptionMode.NormalMcuMode ? IsCalibrationComplete(true) : true;
			}
		}

		public Visibility OptionModeVisibility
		{
			get { return _optionModeVisibility; }
			set
			{
				if (_optionModeVisibility == value) return;
				_optionModeVisibility = value;
				OnPropertyChanged("OptionModeVisibility");
			}
		}

		public Visibility TouchScanVisibility
		{
			get { return _touchScanVisibility; }
			set
			{
				if (_touchScanVisibility == value) return;
				_touchScanVisibility = value;
				OnPropertyChanged("TouchScanVisibility");
			}
		}

		public Visibility DataGridVisibility
		{
			get { return _dataGridVisibility; }
			set
			{
				if (_dataGridVisibility == value) return;
				_dataGridVisibility = value;
				OnPropertyChanged("DataGridVisibility");
			}
		}

		/// <summary>
		/// Dispatcher that owns the bound UI; InvokeInMainThread and the hang timer depend on it.
		/// </summary>
		public Dispatcher MainDispatcher { get; set; }

		public Visibility ScanCountVisibility
		{
			get { return _scanCountVisibility; }
			set
			{
				if (_scanCountVisibility == value) return;
				_scanCountVisibility = value;
				OnPropertyChanged("ScanCountVisibility");
			}
		}

		public int ScanCountColumnWidth
		{
			get { return _scanCountColumnWidth; }
			set
			{
				if (_scanCountColumnWidth == value) return;
				_scanCountColumnWidth = value;
				OnPropertyChanged("ScanCountColumnWidth");
			}
		}

		public ICommand ScanNoTouchCommand { get; set; }

		public ICommand ScanAllCommand { get; set; }

		public ICommand ScanSingleKeyCommand { get; set; }

		/// <summary>
		/// Hooks the view assigns to react to status, title, columns, mode changes, focus and build
		/// progress. Most calls check for null first.
		/// </summary>
		public Action<DeviceStatus> DeviceStatusChangeAction { get; set; }

		public Action<string> T9XFiileNameChangeAction { get; set; }

		public Action ShowToleranceColumnAction { get; set; }

		public Action HideToleranceColumnAction { get; set; }

		public Action<bool> ChangeScanCountColumnStateAction { get; set; }

		public Action UpdateSimulationEnableStatus { get; set; }

		public Action ChangeToBigCModeAction { get; set; }

		public Action ChangeToNormalModeAction { get; set; }

		public Action ChangeToGroupBigCModeAction { get; set; }

		public Action TpNoScanOptionChangedAction { get; set; }

		public Action<int> ChangeScopeXRangeAction { get; set; }

		public Action SetFocusToMainWindow { get; set; }

		public Action EnableEditData { get; set; }

		public Func<IDeviceResult> DownloadCalibrationBin { get; set; }

		public Action ShowSettingWindowAction { get; set; }

		public Action<BodyInformation> BodyChangedAction { get; set; }

		public Action<int> BuildProgressChangedAction { get; set; }

		public Action<bool, bool> OptionModeChangedAction { get; set; }

		/// <summary>
		/// Snaps slider values onto neighboring levels, so 152 becomes 153, 149 becomes 150 and 51
		/// becomes 50. Values without an entry pass through.
		/// </summary>
		private static readonly Dictionary<int, int> DictionaryLevelConvertMapping = new Dictionary<int, int>
		{
			{ 151, 150 }, { 152, 153 }, { 154, 153 }, { 155, 156 }, { 157, 156 }, { 158, 160 }, { 159, 160 }, { 161, 160 }, { 162, 163 }, { 164, 163 },
			{ 149, 150 }, { 148, 147 }, { 146, 147 }, { 145, 147 }, { 144, 143 },
			{ 142, 143 }, { 141, 140 }, { 139, 140 }, { 138, 137 }, { 136, 137 }, { 135, 134 }, { 133, 134 }, { 132, 134 }, { 131, 130 }, { 129, 130 },
			{ 128, 127 }, { 126, 127 }, { 125, 124 }, { 123, 124 }, { 122, 124 }, { 121, 120 }, { 119, 120 }, { 118, 117 }, { 116, 117 }, { 115, 114 },
			{ 113, 114 }, { 112, 114 }, { 111, 110 }, { 109, 110 }, { 108, 107 }, { 106, 107 }, { 105, 104 }, { 103, 104 }, { 102, 104 }, { 101, 100 },
			{ 99, 100 }, { 98, 100 }, { 97, 96 }, { 95, 96 }, { 94, 93 }, { 92, 93 }, { 91, 90 }, { 89, 90 }, { 88, 90 }, { 87, 86 }, { 85, 86 }, { 84, 83 },
			{ 82, 83 }, { 81, 80 }, { 79, 80 }, { 78, 80 }, { 77, 76 }, { 75, 76 }, { 74, 73 }, { 72, 73 }, { 71, 70 }, { 69, 70 }, { 68, 67 }, { 66, 67 },
			{ 65, 67 }, { 64, 63 }, { 62, 63 }, { 61, 60 }, { 59, 60 }, { 58, 57 }, { 56, 57 }, { 55, 57 }, { 54, 53 }, { 52, 53 }, { 51, 50 }
		};

		/// <summary>
		/// Sensitivity level to coefficient used by GetCustomTableData: 100 gives 0.7 and 150 gives
		/// 0.55.
		/// </summary>
		internal static readonly Dictionary<double, double> DictionarySesitivityMapping = new Dictionary<double, double>
		{
			{ 50, 0.85 }, { 53, 0.84 }, { 57, 0.83 }, { 60, 0.82 }, { 63, 0.81 }, { 67, 0.8 }, { 70, 0.79 }, { 73, 0.78 }, { 76, 0.77 }, { 80, 0.76 },
			{ 83, 0.75 }, { 86, 0.74 }, { 90, 0.73 }, { 93, 0.72 }, { 96, 0.71 }, { 100, 0.7 }, { 104, 0.69 }, { 107, 0.68 }, { 110, 0.67 }, { 114, 0.66 },
			{ 117, 0.65 }, { 120, 0.64 }, { 124, 0.63 }, { 127, 0.62 }, { 130, 0.61 }, { 134, 0.6 }, { 137, 0.59 }, { 140, 0.58 }, { 143, 0.57 },
			{ 147, 0.56 }, { 150, 0.55 }, { 153, 0.54 }, { 156, 0.53 }, { 160, 0.52 }, { 163, 0.51 }
		};

		private static readonly Color[] _colorMapping = MainViewModel.ColorMapping;

		/// <summary>
		/// Port letters for key names: index / 4 selects the letter and index % 4 the bit.
		/// </summary>
		private static readonly string[] _portNameMapping = { "A", "B", "C", "D" };

		private static readonly Brush SelectedBrush = new SolidColorBrush(Colors.LightBlue);

		/// <summary>
		/// Copied unchanged into the build folder, while _needGenBuildFiles are filled from
		/// %%token%% templates first.
		/// </summary>
		private static string[] _buildFiles = {
			"_NY9T.asm",
			"_NY9T_CALL.asm",
			"_NY9T_COMMAND.m",
			"_NY9T_FUNCTION.m",
			"_NY9T_RAM.h",
			"_NY9T_REG.h"
		};

		private static string[] _needGenBuildFiles = { "_NY9TS02A.h", "main.asm" };

		private const string _tokenPattern = "%%";

		/// <summary>
		/// 64 keys from 64 to 4096 in steps of 64; reference tables are keyed by these values.
		/// </summary>
		private readonly double[] _indexTable =
		{
			64, 128, 192, 256, 320, 384, 448, 512, 576, 640, 704, 768, 832, 896, 960, 1024,
			1088, 1152, 1216, 1280, 1344, 1408, 1472, 1536, 1600, 1664, 1728, 1792, 1856, 1920, 1984, 2048,
			2112, 2176, 2240, 2304, 2368, 2432, 2496, 2560, 2624, 2688, 2752, 2816, 2880, 2944, 3008, 3072,
			3136, 3200, 3264, 3328, 3392, 3456, 3520, 3584, 3648, 3712, 3776, 3840, 3904, 3968, 4032, 4096
		};

		private readonly string[] Enlarge1Time2TimesText = { "x1", "x2" };

		private readonly string[] Enlarge1Time4TimesText = { "x1", "x4" };

		/// <summary>
		/// Start at 16 keys, with the combo index one lower.
		/// </summary>
		private int _currentKeyNumber = 16;

		private int _keyNumIndex = 15;

		private readonly ObservableCollection<CalibrationModel> _normalCCalibrationModels = new ObservableCollection<CalibrationModel>();

		private readonly ObservableCollection<CalibrationModel> _groupModels = new ObservableCollection<CalibrationModel>();

		private int _inKeyValue;

		private readonly List<int> _refModeErrorKeyIndexList = new List<int>();

		private CalibrationModel _selectedItem;

		private Dictionary<double, double> _refTable;

		/// <summary>
		/// Samples processed in the current scan; scan starts reset it to 0 and the final pass
		/// resets it again.
		/// </summary>
		private int _scanTimes = 1;

		private const int MaxKeyNumber = 16;

		private const int MaxGroupNumber = 4;

		private const double ReferenceConstant = 9130;

		private const int OutputDataLength = 256;

		private const int MaxThreasholdValue = 256;

		/// <summary>
		/// Background counts below 768 qualify for x2 and below 512 for x4.
		/// </summary>
		private const int Times2Count = 768;

		private const int Times4Count = 512;

		private static SoundPlayer _longBeepPlayer;

		private static SoundPlayer _shortBeepPlayer;

		/// <summary>
		/// Per-key counts for the current sample, followed by the in-key value.
		/// </summary>
		private int[] _keyRefCountArray;

		private int[] _groupRefCountArray;

		/// <summary>
		/// Per-key sums of group counts over a scan, cleared by ClearGroupDataSum.
		/// </summary>
		private int[] _groupDataSum;

		/// <summary>
		/// Grid key name to row index, used by ModifiedManulEditStatus.
		/// </summary>
		private readonly Dictionary<string, int> KeyStringIndexMapping = new Dictionary<string, int>
		{
			{ "PA0", 0 }, { "PA1", 1 }, { "PA2", 2 }, { "PA3", 3 }, { "PB0", 4 }, { "PB1", 5 }, { "PB2", 6 }, { "PB3", 7 }, { "PC0", 8 }, { "PC1", 9 },
			{ "PC2", 10 }, { "PC3", 11 }, { "PD0", 12 }, { "PD1", 13 }, { "PD2", 14 }, { "PD3", 15 }
		};

		private int[] _prevSensitivityArray;

		/// <summary>
		/// Per-group factor, 1 or 2, set by the background scan or on load.
		/// </summary>
		private int[] _groupMultipleArray;

		private string[] _prevEnlargeArray;

		private int _currentSelectedKeyIndex;

		private int _selectedBodyIndex;

		private int _countDownValue;

		private int _scanTimesValue;

		private int _maxEnlargeTimes;

		private double _averageCap;

		private CalibrationType _currentCalibrationType;

		/// <summary>
		/// Shared between the UI and scan threads: Scan All in progress, scan running, and the
		/// window's break, pause and start requests.
		/// </summary>
		private bool _scanAllFlag;

		private bool _isScanFlag;

		private bool _thretholdEnableFlag;

		private bool _scanAllBreakFlag;

		private bool _scanAllPauseFlag;

		private bool _scanAllStartFlag;

		private bool _scanAllLastTimeFlag;

		private bool _isProjectModified;

		private bool _deviceConnected;

		private bool _isCreateNewFile;

		private bool _isChangeToBigC;

		private bool _isChangeToGroupBigC;

		private bool _isChangeToEnlarge;

		private bool _isBackgroundManualEdit;

		private bool[] _isDiffCountManualEdit = new bool[MaxKeyNumber];

		private bool _isSupportEnlarge;

		private bool _isSupportGroupEnlarge;

		/// <summary>
		/// True while rows should be resized rather than rebuilt; set by the body-change prompt and
		/// cleared once calibration is complete.
		/// </summary>
		private bool _keepCurrentData;

		private bool _prevIsNY9TS02A;

		private TimerWindow _timerWindow;

		private DispatcherTimer _scanHangTimer;

		private Visibility _touchKeyNumberVisibility;

		private string _currentFilePath = string.Empty;

		private EnlargeMode _enlargeMode;

		private bool _enlargeModeEnable;

		private Visibility _enlargeVisibility;

		private string _enlargeOptions;

		private bool _optionsEnable;

		private bool _touchScanEnable;

		private bool _scanBackgroundBtnEnable;

		private bool _scanAllBtnEnable;

		private bool _scanSingleBtnEnable;

		private bool _keyNumberCmbEnable;

		private Thickness _scanBackgroundMargin;

		private Thickness _scanAllMargin;

		private Thickness _touchValueMargin;

		private double _touchTextBoxHeight;

		private bool _isCalibrationModeEnabled;

		private NY9TS02AOptionMode _optionMode;

		private Visibility _optionModeVisibility;

		private Visibility _touchScanVisibility;

		private Visibility _dataGridVisibility;

		private Visibility _scanCountVisibility;

		private int _scanCountColumnWidth = 90;

		private int _currentNewFileIndex = 1;

		private TouchType _currenTouchType = TouchType.Unknown;

		/// <summary>
		/// True only during OnBodySelectedChanged, telling CurrentKeyNumber to use _keepCurrentData
		/// as the user chose.
		/// </summary>
		private bool _keepDataSet;

		private double _thresholdMax = 150;

		private double _thresholdMin = 50;

		private double _thresholdIncrement = 3;

		private Thread _downloadThread;
	}
}
