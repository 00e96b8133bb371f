/*
 * Model for the touch-key options panel and its key buttons. InitCurrentKeyList builds 16
 * TouchKeyItem buttons, named by port and bit and coloured from the mapping given to the
 * constructor. Pressing a button reports its index through KeyItemSelectionChanged. The
 * calibration type and the anti-interference switch report real changes through their own actions,
 * and TpNoScanSilenceChange can mute the anti-interference callback. The remaining properties are
 * layout values the view binds to.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Nyquest.QFile;
using QTouch.Command;

namespace QTouch.ViewModel.UserControl
{
    /// <summary>
    /// 觸控按鍵的選項: 按鍵按鈕, 校正方式 (ByRef / ByKey), 抗干擾
    /// </summary>
    public class TouchOptionsViewModel : ViewModelBase
    {
        private const int MaxKeyNumber = 16;

        /// <summary>
        /// Must hold at least 16 colours, because InitCurrentKeyList indexes it by key.
        /// </summary>
        private readonly Color[] _colorMapping;
        /// <summary>
        /// Must hold at least 4 names, one for each group of four keys.
        /// </summary>
        private readonly string[] _portNameMapping;
        private string _calibrationTypeSelection = "ByRef";
        private OptionSwitch _tpNoScan = OptionSwitch.Off;
        private bool _tpNoScanEnable;
        private bool _isSupportPresetMode = true;
        /// <summary>
        /// Defaults to Visible, the zero value of Visibility.
        /// </summary>
        private Visibility _touchOptionsVisibility;
        private double _touchKeyBorderHeight = 123;
        private Thickness _keyMargin;

        public TouchOptionsViewModel(Color[] colorMapping, string[] portNameMapping)
        {
            _colorMapping = colorMapping;
            _portNameMapping = portNameMapping;
        }

        public Action<int> KeyItemSelectionChanged { get; set; }

        public Action CalibrationTypeChanged { get; set; }

        public Action<OptionSwitch> TpNoScanChanged { get; set; }

        public ObservableCollection<TouchKeyItem> CurrentKeyList { get; } = new ObservableCollection<TouchKeyItem>();

        public string[] CalibrationTypes { get; } = { "ByRef", "ByKey" };

        public OptionSwitch[] OptionSwitches { get; } = { OptionSwitch.Off, OptionSwitch.On };

        /// <summary>
        /// "ByRef" (Preset) 或 "ByKey" (Custom)
        /// </summary>
        public string CalibrationTypeSelection
        {
            get { return _calibrationTypeSelection; }
            set
            {
                // Setting the same value returns early, so CalibrationTypeChanged fires only on a
                // real change.
                if (_calibrationTypeSelection == value) return;
                _calibrationTypeSelection = value;
                OnPropertyChanged("CalibrationTypeSelection");
                CalibrationTypeChanged?.Invoke();
            }
        }

        /// <summary>
        /// 抗干擾 (不掃描 TP) 選項; TpNoScanSilenceChange 時不通知
        /// </summary>
        public OptionSwitch TpNoScan
        {
            get { return _tpNoScan; }
            set
            {
                if (_tpNoScan == value) return;
                _tpNoScan = value;
                OnPropertyChanged("TpNoScan");
                // While the silence flag is set, the callback is skipped, but the binding
                // notification above still goes out.
                if (!TpNoScanSilenceChange)
                {
                    TpNoScanChanged?.Invoke(value);
                }
            }
        }

        public bool TpNoScanSilenceChange { get; set; }

        public bool TpNoScanEnable
        {
            get { return _tpNoScanEnable; }
            set
            {
                _tpNoScanEnable = value;
                OnPropertyChanged("TpNoScanEnable");
            }
        }

        public bool IsSupportPresetMode
        {
            get { return _isSupportPresetMode; }
            set
            {
                _isSupportPresetMode = value;
                OnPropertyChanged("IsSupportPresetMode");
            }
        }

        public Visibility TouchOptionsVisibility
        {
            get { return _touchOptionsVisibility; }
            set
            {
                _touchOptionsVisibility = value;
                OnPropertyChanged("TouchOptionsVisibility");
            }
        }

        public double TouchKeyBorderHeight
        {
            get { return _touchKeyBorderHeight; }
            set
            {
                _touchKeyBorderHeight = value;
                OnPropertyChanged("TouchKeyBorderHeight");
            }
        }

        public Thickness KeyMargin
        {
            get { return _keyMargin; }
            set
            {
                _keyMargin = value;
                OnPropertyChanged("KeyMargin");
            }
        }

        public void InitCurrentKeyList()
        {
            // Clearing first means a second call rebuilds the list instead of appending another 16
            // buttons.
            CurrentKeyList.Clear();
            for (var i = 0; i < MaxKeyNumber; i++)
            {
                // Copying i gives each command its own index; capturing the for-loop variable
                // would give every button the final value 16.
                var index = i;
                // Index 9 uses port name 9/4 = 2 and bit 9%4 = 1, with colour 9.
                CurrentKeyList.Add(new TouchKeyItem(string.Format("P{0}{1}", _portNameMapping[i / 4], i % 4), new SolidColorBrush(_colorMapping[i]),
                    new RelayCommand(() => KeyItemSelectionChanged?.Invoke(index))));
            }
        }

        public void UpdateKeyMargin(bool isNY9TS02A)
        {
            // NY9TS02A keys get 2 on every side; other keys get 3 left and right and 5 top and
            // bottom.
            KeyMargin = isNY9TS02A ? new Thickness(2) : new Thickness(3, 5, 3, 5);
        }
    }

    /// <summary>
    /// 一個按鍵按鈕
    /// </summary>
    public class TouchKeyItem : ViewModelBase
    {
        private bool _isSelected;
        private bool _isEnable = true;

        public TouchKeyItem(string name, Brush keyBrush, ICommand selectCommand)
        {
            Name = name;
            KeyBrush = keyBrush;
            SelectCommand = selectCommand;
        }

        /// <summary>
        /// Name, brush and command are fixed at construction; only the selected and enabled states
        /// change.
        /// </summary>
        public string Name { get; private set; }

        public Brush KeyBrush { get; private set; }

        public ICommand SelectCommand { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                OnPropertyChanged("IsEnable");
            }
        }
    }
}
