/*
 * Runs the countdown window that comes before a touch-key scan. A one-second DispatcherTimer
 * lowers _count, with a short beep on each tick and a long beep at zero. On the tick after zero it
 * stops, shows "Scanning" and calls StartScanAction. In NX1 mode, StartCountDown then runs a
 * second timer that counts ScanCountNX1 down and calls ScanFinishAction at zero. Setting TickCount
 * moves on to the next key name and restarts the first timer. The owner must assign the Action
 * delegates this code calls without a guard.
 */
using System;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using QTouch.Command;
using QTouch.Model;
using Application = System.Windows.Application;
using QTouch.Servies;

namespace QTouch.ViewModel
{
    public class TimerViewModel : ViewModelBase
    {
        /// <summary>
        /// Main countdown timer; the constructor starts it, so StartScanAction must be assigned
        /// before the count runs out.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// NX1 scan-progress timer; the constructor only configures it, and StartCountDown starts
        /// it.
        /// </summary>
        private readonly DispatcherTimer _timerNX1 = new DispatcherTimer();
        /// <summary>
        /// Seconds left before scanning; it drops to -1 on the tick that starts the scan, and Pause
        /// reads that to avoid restarting a finished countdown.
        /// </summary>
        private int _count;
        private int _currentIndex;
        private int _exeTimes;
        private ScanType _scanType = ScanType.Unknown;
        private int _currentCount;
        private string _keyName;
        private string _pauseButtonText;
        private string _firstKeyString;
        private string _lastKeyString;

        private Visibility _keyPositionVisibility;
        private Visibility _scanKeyVisibility;
        private Visibility _separatorVisibility;

        private Brush _firstTipBrush;

        public int ScanCountNX1 { get; set; }
        /// <summary>
        /// Key names for the 16-key layout; the constructor and TickCount pick _keyArray9TS02 when
        /// IsNY9TS02A is set, else _keyArrayNX1 when IsNX1 is set, else this array.
        /// </summary>
        private readonly string[] _keyArray = {"PA0", "PA1", "PA2", "PA3",
                                               "PB0", "PB1", "PB2", "PB3",
                                               "PC0", "PC1", "PC2", "PC3",
                                               "PD0", "PD1", "PD2", "PD3"};

        private readonly string[] _keyArray9TS02 ={"TP1", "TP2"};

        private readonly string[] _keyArrayNX1 = {"PAD0", "PAD1", "PAD2", "PAD3",
                                                  "PAD4", "PAD5", "PAD6", "PAD7",
                                                  "PAD8", "PAD9", "PAD10","PAD11"
                                                 };

        /// <summary>
        /// Ordinal labels for ExeTimes: 1 maps to "1st" and 20 to "20th", and any other value makes
        /// GetTimesString throw IndexOutOfRangeException.
        /// </summary>
        private readonly string[] _timesString ={"1st", "2nd", "3rd",
                                                 "4th", "5th", "6th",
                                                 "7th", "8th", "9th",
                                                 "10th","11th","12th",
                                                 "13th","14th","15th",
                                                 "16th","17th","18th",
                                                 "19th","20th"
                                                };

        private static readonly Brush TimerBackgroundBrush = new LinearGradientBrush(Colors.White, Colors.LightSkyBlue, new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));
        private static Brush _normalBrush = new SolidColorBrush(Colors.Black);
        private static readonly Brush _focusBrush = new SolidColorBrush(Colors.Blue);

        /// <summary>
        /// Static, so each new instance replaces the players that the beep methods of every
        /// instance use.
        /// </summary>
        private static SoundPlayer _longBeepPlayer;
        private static SoundPlayer _shortBeepPlayer;

        /// <summary>
        /// Window sizes for each ScanType, passed to SetWindowHeightAction and SetWindowWidthAction
        /// by the ScanType setter.
        /// </summary>
        private const int BackgroundWindowHeight = 145;
        private const int ScanAllKeyWindowHeight = 210;
        private const int ScanSingleKeyWindowHeight = 145;

        private const int BackgroundWindowWidth = 300;
        private const int ScanAllKeyWindowWidth = 350;
        private const int ScanSingleKeyWindowWidth = 280;

        private bool _isDownloadState;

        /// <summary>
        /// startIndex must be a valid index into the chosen key array, or the lookup throws. With
        /// count 3, the window shows 3 at once. Later ticks show 2 and 1 with short beeps, then 0
        /// with a long beep, and the fourth tick starts the scan.
        /// </summary>
        public TimerViewModel(int count, int startIndex, bool isNY9TS02A = false, bool isNx1 = false)
        {
            _count = count;
            _currentIndex = startIndex;
            IsNY9TS02A = isNY9TS02A;
            IsNX1 = isNx1;
            var keyArray = IsNY9TS02A ? _keyArray9TS02 : isNx1 ? _keyArrayNX1 : _keyArray;
            _keyName = keyArray[startIndex];
            FirstTip = "Touch & Hold: ";
            SecondTip = "Scan will start after: ";
            TipsString = _keyName ?? "";
            CountString = string.Format("{0}", _count);
            CountUnit = "seconds";
            _pauseButtonText = "Pause";
            _firstKeyString = "PA0";
            _lastKeyString = "PD3";

            FirstTipBrush = _focusBrush;

            BreakCommand = new RelayCommand(Break);
            PauseCommand = new RelayCommand(Pause);

            var executionPath = FileService.GetExecutionPath();
            // Changes the working directory of the whole process, not just of this view model.
            Directory.SetCurrentDirectory(executionPath);
            _shortBeepPlayer = new SoundPlayer(executionPath + @"Wavs\CountDownShortBeep.wav");
            _longBeepPlayer = new SoundPlayer(executionPath + @"Wavs\CountDownLongBeep.wav");

            // Loading starts in the background; the beep methods later play these players
            // synchronously on worker threads.
            _shortBeepPlayer.LoadAsync();
            _longBeepPlayer.LoadAsync();

            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += CountDown;
            _timer.IsEnabled = true;
            _timer.Start();

            // Beeps for the starting number, since the first tick only comes a second later.
            PlayShortBeepSound();

            _timerNX1.Interval=TimeSpan.FromSeconds(1);
            _timerNX1.Tick += CountDownNX1Scan;
        }


        public int TickCount
        {
            get { return _count; }
            // Each assignment advances the key index, even when it then returns early. Past the
            // last key, the count, texts and timer stay as they were; for the 16-key array, a set
            // at index 15 changes nothing. Otherwise value becomes the new count and the countdown
            // restarts for the new key.
            set
            {
                _currentIndex++;
                var keyArray = IsNY9TS02A ? _keyArray9TS02 : IsNX1 ? _keyArrayNX1 : _keyArray;
                if (_currentIndex >= keyArray.Length)
                {
                    return;
                }
                _count = value;
                _keyName = keyArray[_currentIndex];
                FirstTip = "Touch & Hold: ";
                SecondTip = "Scan will start after ";
                CountUnit = "seconds";
                TipsString = _keyName ?? "";
                CountString = string.Format("{0}", _count);
                // These properties have private setters with no notification, so each change is
                // announced here for the bound view.
                OnPropertyChanged("FirstTip");
                OnPropertyChanged("SecondTip");
                OnPropertyChanged("CountUnit");
                OnPropertyChanged("TipsString");
                OnPropertyChanged("CountString");
                FirstTipBrush = _focusBrush;

                _timer.Start();

                PlayShortBeepSound();
            }
        }

        public int ExeTimes
        {
            get { return _exeTimes; }
            // Shows the run number as an ordinal in CountString, so value must be between 1 and
            // 20.
            set
            {
                _exeTimes = value;
                CountString = GetTimesString(value);
                OnPropertyChanged("CountString");
            }
        }
        public string FirstTip { get; private set; }
        public string SecondTip { get; private set; }
        public string TipsString { get; private set; }
        public string CountString { get; private set; }
        public string CountUnit { get; private set; }

        public bool IsNY9TS02A { get; set; }

        public bool IsNX1 { get; set; }
        /// <summary>
        /// While true, CountDown ticks append a dot to SecondTip instead of lowering the count, so
        /// the countdown holds. Setting it back to false restores the wait text and the current
        /// count. Setting the same value again is ignored.
        /// </summary>
        public bool IsDownloadState
        {
            get { return _isDownloadState; }
            set
            {
                if (_isDownloadState == value)
                {
                    return;
                }
                _isDownloadState = value;
                OnPropertyChanged("IsDownloadState");
                if (_isDownloadState)
                {
                    SecondTip = "Initialize Scan process, please wait";
                    CountUnit = string.Empty;
                    CountString = string.Empty;
                    OnPropertyChanged("SecondTip");
                    OnPropertyChanged("CountUnit");
                    OnPropertyChanged("CountString");
                }
                else
                {
                    SecondTip = "Scan will start after ";
                    CountUnit = "seconds";
                    CountString = _count.ToString();
                    OnPropertyChanged("SecondTip");
                    OnPropertyChanged("CountUnit");
                    OnPropertyChanged("CountString");
                }
            }
        }
        /// <summary>
        /// The button text doubles as the pause state, because Pause compares it with "Pause" to
        /// decide which way to toggle.
        /// </summary>
        public string PauseButtonText
        {
            get { return _pauseButtonText; }
            set
            {
                _pauseButtonText = value;
                OnPropertyChanged("PauseButtonText");
            }
        }

        public string FirstKeyString
        {
            get { return _firstKeyString; }
            set
            {
                _firstKeyString = value;
                OnPropertyChanged("FirstKeyString");
            }
        }

        public string LastKeyString
        {
            get { return _lastKeyString; }
            set
            {
                _lastKeyString = value;
                OnPropertyChanged("LastKeyString");
            }
        }

        public ScanType ScanType
        {
            get
            {
                return _scanType;
            }
            // Needs SetWindowHeightAction and SetWindowWidthAction to be assigned. Unknown and any
            // unlisted value return before storing, so _scanType keeps its previous value.
            // Background clears TipsString, and CountDown refreshes TipsString only for the other
            // types.
            set
            {
                if (_scanType == value)
                {
                    return;
                }

                switch (value)
                {
                    case ScanType.Background:
                        KeyPositionVisibility = Visibility.Collapsed;
                        ScanKeyVisibility = Visibility.Collapsed;
                        SeparatorVisibility = Visibility.Collapsed;
                        SetWindowHeightAction(BackgroundWindowHeight);
                        SetWindowWidthAction(BackgroundWindowWidth);
                        FirstTip = "Please don't touch any Touch-Key. ";
                        TipsString = string.Empty;
                        break;
                    case ScanType.AllTouchKey:
                        KeyPositionVisibility = Visibility.Visible;
                        ScanKeyVisibility = Visibility.Visible;
                        SeparatorVisibility = Visibility.Visible;
                        SetWindowHeightAction(ScanAllKeyWindowHeight);
                        SetWindowWidthAction(ScanAllKeyWindowWidth);
                        break;
                    case ScanType.SingleTouchKey:
                        KeyPositionVisibility = Visibility.Collapsed;
                        ScanKeyVisibility = Visibility.Collapsed;
                        SeparatorVisibility = Visibility.Collapsed;
                        SetWindowHeightAction(ScanSingleKeyWindowHeight);
                        SetWindowWidthAction(ScanSingleKeyWindowWidth);
                        break;
                    default:
                        return;
                }                
                _scanType = value;
                OnPropertyChanged("ScanType");
            }
        }

        public Visibility KeyPositionVisibility
        {
            get { return _keyPositionVisibility; }
            set
            {
                _keyPositionVisibility = value;
                OnPropertyChanged("KeyPositionVisibility");
            }
        }

        public Visibility ScanKeyVisibility
        {
            get { return _scanKeyVisibility; }
            set
            {
                _scanKeyVisibility = value;
                OnPropertyChanged("ScanKeyVisibility");
            }
        }

        public Visibility SeparatorVisibility
        {
            get { return _separatorVisibility; }
            set
            {
                _separatorVisibility = value;
                OnPropertyChanged("SeparatorVisibility");
            }
        }

        public Brush FirstTipBrush
        {
            get { return _firstTipBrush; }
            set
            {
                _firstTipBrush = value;
                OnPropertyChanged("FirstTipBrush");
            }
        }

        public Brush BackgroundBrush => TimerBackgroundBrush;

        public ICommand BreakCommand { get; set; }

        public ICommand PauseCommand { get; set; }

        public Action CloseAction { get; set; }

        public Action BreakAction { get; set; }

        public Action PauseAction { get; set; }

        public Action StartScanAction { get; set; }

        public Action ScanFinishAction { get; set; }

        public Action<int> SetWindowHeightAction { get; set; }

        public Action<int> SetWindowWidthAction { get; set; }

        /// <summary>
        /// If CountDown has not yet seeded _currentCount, CountDownNX1Scan loads the full
        /// ScanCountNX1 on its first tick.
        /// </summary>
        public void StartCountDown()
        {
            if (_timerNX1 != null) _timerNX1.Start();
        }
        protected void CountDown(object sender, EventArgs e)
        {
            if (IsDownloadState)
            {
                SecondTip += ".";
                OnPropertyChanged("SecondTip");
                return;
            }
            _count--;
            // The wait ends below zero, not at zero, so the zero second still gets its long beep
            // before scanning starts.
            if (_count < 0)
            {
                SecondTip = "Scanning ";
                // In NX1 mode the scan is shown as a seconds countdown seeded from ScanCountNX1,
                // which CountDownNX1Scan then continues. Otherwise the unit becomes "times" and
                // CountString is left as it was.
                CountUnit = IsNX1 ? "seconds" : "times";
                OnPropertyChanged("SecondTip");
                OnPropertyChanged("CountUnit");
                _timer.Stop();
                StartScanAction();
                if (IsNX1)
                {
                    _currentCount = ScanCountNX1;
                    CountString = ScanCountNX1.ToString();
                    OnPropertyChanged("CountString");
                }
                return;
            }
            if (_count == 0)
            {
                PlayLongBeepSound();
            }
            else
            {
                PlayShortBeepSound();
            }
            // Background scans keep TipsString empty, so the key name is written back only for the
            // other scan types.
            if (ScanType != ScanType.Background)
            {
                TipsString = _keyName ?? "";
                OnPropertyChanged("TipsString");
            }
            CountString = string.Format("{0}", _count);
            OnPropertyChanged("CountString");
        }

        /// <summary>
        /// After seeding with 3, ticks show 2, 1 and 0, then the timer stops and ScanFinishAction
        /// runs. A count already at 0 is reloaded instead of decremented, so a ScanCountNX1 of 0
        /// stops on the first tick.
        /// </summary>
        protected void CountDownNX1Scan(object sender, EventArgs e)
        {
            if (_currentCount == 0)
            {
                _currentCount = ScanCountNX1;
            }
            else
            {
                _currentCount--;
            }
            CountString = _currentCount.ToString();
            OnPropertyChanged("CountString");
            if (_currentCount == 0)
            {
                _timerNX1.Stop();
                if (ScanFinishAction != null)
                {
                    ScanFinishAction();
                }
            }
        }

        /// <summary>
        /// Stops both timers before calling CloseAction, which must be assigned, so no further tick
        /// updates the closing window.
        /// </summary>
        protected void Break()
        {
            _timer.Stop();
            _timerNX1.Stop();
            CloseAction();
        }

        protected void Pause()
        {
            // PauseAction is called on both pause and resume, before the button text toggles.
            PauseAction();
            if (_pauseButtonText == "Pause")
            {
                PauseButtonText = "Resume";
                _timer.Stop();
            }
            else
            {
                PauseButtonText = "Pause";
                // Once the scan has begun, the count is -1, so resume leaves the main timer
                // stopped; Pause never touches the NX1 timer.
                if (_count >= 0)
                {
                    _timer.Start();
                }
            }
        }

        protected string GetTimesString(int time)
        {
            return _timesString[time - 1];
        }

        /// <summary>
        /// Each beep gets its own background thread because PlaySync blocks until the sound ends.
        /// Run on the UI thread it would stall the dispatcher, and background threads do not keep
        /// the process alive.
        /// </summary>
        protected void PlayShortBeepSound()
        {
            new Thread(PlayShortBeepSoundFunc) { IsBackground = true }.Start();
        }

        protected void PlayLongBeepSound()
        {
            new Thread(PlayLongBeepSoundFunc) { IsBackground = true }.Start();
        }

        protected void PlayShortBeepSoundFunc()
        {
            _shortBeepPlayer.PlaySync();
        }

        protected void PlayLongBeepSoundFunc()
        {
            _longBeepPlayer.PlaySync();
        }
    }
}
