/*
 * Holds the NY9TS02A option values the view binds to. These cover which touch pad is being edited,
 * whether TP2 is on, the difference count, auto-calibration time, output type and level, and LVR
 * voltage. The enum arrays supply the combo-box choices. Picking a pad through either command sets
 * CurrentTouchKey, which tells the owner through KeyItemSelectionChanged. Choosing a DiffCntLevel
 * also derives the numeric DiffCntInt, so the two stay matched as long as they are set through
 * DiffCntLevel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Nyquest.QFile;
using QTouch.Command;

namespace QTouch.ViewModel.UserControl
{
    /// <summary>
    /// NY9TS02A 的選項: TP1/TP2, 差分碼流, 自動校正, 輸出方式與準位, LVR
    /// </summary>
    public class NY9TS02AOptionsViewModel : ViewModelBase
    {
        private NY9TS02AKey _currentTouchKey = NY9TS02AKey.TP1;
        private bool _isTP2Enable = true;
        /// <summary>
        /// Both panels start hidden until the owner shows them.
        /// </summary>
        private Visibility _ny9ts02aVisibility = Visibility.Collapsed;
        private Visibility _ny9ts02aEasyOptionVisibility = Visibility.Collapsed;
        private string _differenceCount = string.Empty;
        private NY9TS02ADiffCntLevel _diffCntLevel = NY9TS02ADiffCntLevel.Cnt8;
        /// <summary>
        /// Matches the Cnt8 default of the level above, so change both together.
        /// </summary>
        private int _diffCntInt = 8;
        /// <summary>
        /// Fields without an initializer start at their enum's zero value.
        /// </summary>
        private AutoCalibrationTime _autoCalibrationTime;
        private OutputType _outputType;
        private OutputActiveType _outputActive;
        private LvrVoltage _lvrVoltage;

        public NY9TS02AOptionsViewModel()
        {
            // Both commands go through the CurrentTouchKey setter, so each click notifies the
            // owner, even when the same pad is picked again.
            SelectTP1Command = new RelayCommand(() => CurrentTouchKey = NY9TS02AKey.TP1);
            SelectTP2Command = new RelayCommand(() => CurrentTouchKey = NY9TS02AKey.TP2);
        }

        public Action<int> KeyItemSelectionChanged { get; set; }

        public ICommand SelectTP1Command { get; private set; }

        public ICommand SelectTP2Command { get; private set; }

        /// <summary>
        /// Unknown is left out of the choices, so the user can only pick levels that map to a
        /// number.
        /// </summary>
        public NY9TS02ADiffCntLevel[] DiffCntLevels { get; } = Enum.GetValues(typeof(NY9TS02ADiffCntLevel)).Cast<NY9TS02ADiffCntLevel>().Where(l => l != NY9TS02ADiffCntLevel.Unknown).ToArray();

        /// <summary>
        /// Unlike DiffCntLevels, these lists include every member of their enum.
        /// </summary>
        public AutoCalibrationTime[] AutoCalibrationTimes { get; } = (AutoCalibrationTime[])Enum.GetValues(typeof(AutoCalibrationTime));

        public OutputType[] OutputTypes { get; } = (OutputType[])Enum.GetValues(typeof(OutputType));

        public OutputActiveType[] OutputActiveTypes { get; } = (OutputActiveType[])Enum.GetValues(typeof(OutputActiveType));

        public LvrVoltage[] LvrVoltages { get; } = (LvrVoltage[])Enum.GetValues(typeof(LvrVoltage));

        public NY9TS02AKey CurrentTouchKey
        {
            get { return _currentTouchKey; }
            set
            {
                _currentTouchKey = value;
                OnPropertyChanged("CurrentTouchKey");
                // The owner receives the enum's numeric value, not the enum itself.
                KeyItemSelectionChanged?.Invoke((int)value);
            }
        }

        public bool IsTP2Enable
        {
            get { return _isTP2Enable; }
            set
            {
                _isTP2Enable = value;
                OnPropertyChanged("IsTP2Enable");
            }
        }

        public Visibility NY9TS02AVisibility
        {
            get { return _ny9ts02aVisibility; }
            set
            {
                _ny9ts02aVisibility = value;
                OnPropertyChanged("NY9TS02AVisibility");
            }
        }

        public Visibility NY9TS02AEasyOptionVisibility
        {
            get { return _ny9ts02aEasyOptionVisibility; }
            set
            {
                _ny9ts02aEasyOptionVisibility = value;
                OnPropertyChanged("NY9TS02AEasyOptionVisibility");
            }
        }

        /// <summary>
        /// 校正模式下由 Threshold 算出的差分碼流 (最小 Threshold 取偶數)
        /// </summary>
        public string DifferenceCount
        {
            get { return _differenceCount; }
            set
            {
                _differenceCount = value;
                OnPropertyChanged("DifferenceCount");
            }
        }

        /// <summary>
        /// 簡易模式選擇的差分碼流程度; 同時設定 DiffCntInt
        /// </summary>
        public NY9TS02ADiffCntLevel DiffCntLevel
        {
            get { return _diffCntLevel; }
            set
            {
                _diffCntLevel = value;
                OnPropertyChanged("DiffCntLevel");
                if (value != NY9TS02ADiffCntLevel.Unknown)
                {
                    // Takes the digits after the Cnt prefix, so Cnt8 gives 8. Every member other
                    // than Unknown must be named Cnt followed by a number, or int.Parse throws.
                    // Unknown leaves DiffCntInt as it was.
                    DiffCntInt = int.Parse(value.ToString().Substring("Cnt".Length));
                }
            }
        }

        public int DiffCntInt
        {
            get { return _diffCntInt; }
            set
            {
                // Setting DiffCntInt directly does not change DiffCntLevel.
                _diffCntInt = value;
                OnPropertyChanged("DiffCntInt");
            }
        }

        public AutoCalibrationTime AutoCalibrationTime
        {
            get { return _autoCalibrationTime; }
            set
            {
                _autoCalibrationTime = value;
                OnPropertyChanged("AutoCalibrationTime");
            }
        }

        public OutputType OutputType
        {
            get { return _outputType; }
            set
            {
                _outputType = value;
                OnPropertyChanged("OutputType");
            }
        }

        public OutputActiveType OutputActive
        {
            get { return _outputActive; }
            set
            {
                _outputActive = value;
                OnPropertyChanged("OutputActive");
            }
        }

        public LvrVoltage LvrVoltage
        {
            get { return _lvrVoltage; }
            set
            {
                _lvrVoltage = value;
                OnPropertyChanged("LvrVoltage");
            }
        }
    }
}
