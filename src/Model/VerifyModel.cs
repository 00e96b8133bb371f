/*
 * Holds the bindable state of one key in a verification view: its live value, threshold and
 * extra-cap settings with their limits, no-touch value, status text, opacity and background
 * brushes. Setting CurrentValue compares it with ThresholdValue to set IsPressed. IsPressed and
 * IsEnable in turn pick which of three prebuilt gradient brushes back the key. Threshold and
 * extra-cap edits are reported through OnPropertyChanged and through the optional callbacks, which
 * receive KeyName so a listener can tell keys apart. The two CanSet flags are forced off when the
 * matching maximum equals its minimum.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace QTouch.Model
{
    public class VerifyModel : ModelBase
    {
        //----------- 變數 -----------
        private int _currentValue;
        private bool _isPressed;
        private bool _isEnable;
        private Brush _brush;
        private Brush _buttonPressBackground;
        /// <summary>
        /// The three brushes are built once in the constructor and reused; ChangeBackgroundBrush
        /// swaps between them by reference.
        /// </summary>
        private readonly LinearGradientBrush _enableBkBrush;
        private readonly LinearGradientBrush _disableBkBrush;
        private readonly LinearGradientBrush _pressedBkBrush;
        private string _keyStatusString;
        private int _touchPercentage;
        private double _opacity;
        private int _thresholdValue;
        private int _thresholdMax;
        private int _thresholdMin;
        private int _extraCapValue;
        private int _extraCapMax;
        private int _extraCapMin;
        private Visibility _extraCapVisibility;
        private int _noTouchValue;
        //-----------------------
        //-----------屬性委派------------
        public Action<string, int> ThresholdValueChanged { get; set; }
        /// <summary>
        /// Like ThresholdValueChanged, invoked with KeyName and the new value only after a real
        /// change; when null, no one is told.
        /// </summary>
        public Action<string, int> ExtraCapValueChanged { get; set; }
        //------------------------------
        //----------- Gui控制變數 -----------
        private bool _isExtraCapCanSet = true;
        /// <summary>
        /// Both flags start true; their setters, not these defaults, apply the rule that equal
        /// maximum and minimum turn the control off.
        /// </summary>
        private bool _isThresholdCanSet = true;
        //----------------------------------

        //----------- 建構式 -----------
        /// <summary>
        /// 建構式
        /// </summary>
        public VerifyModel()
        {
            //漸層顏色的 Stop 點
            //左至右 綠 灰 紅 白
            GradientStop gScEnable = new GradientStop(Colors.LightGreen, 1);
            GradientStop gScDisable = new GradientStop(Colors.DarkGray, 1);
            GradientStop gScPressed = new GradientStop(Colors.Red, 1);
            // Offset 0 puts white at the start of each gradient and the colour at offset 1; with
            // the brush's default end points each one runs diagonally from the top-left corner.
            GradientStop gScWhite = new GradientStop(Colors.White, 0);

            //漸層顏色的 Stop 點集合
            GradientStopCollection gSclEnable = new GradientStopCollection();
            GradientStopCollection gSclDisable = new GradientStopCollection();
            GradientStopCollection gSclPressed = new GradientStopCollection();

            //設定 Stop 點集合
            gSclEnable.Add(gScEnable);
            gSclEnable.Add(gScWhite);
            gSclDisable.Add(gScDisable);
            gSclDisable.Add(gScWhite);
            gSclPressed.Add(gScPressed);
            gSclPressed.Add(gScWhite);

            //給定漸層填滿實體
            _enableBkBrush = new LinearGradientBrush(gSclEnable);
            _disableBkBrush = new LinearGradientBrush(gSclDisable);
            _pressedBkBrush = new LinearGradientBrush(gSclPressed);

            //設定初始漸層顏色 
            _isEnable = false;
            // Assigned directly because _isEnable is already false, so going through the IsEnable
            // setter would return early and leave no brush.
            BackgroundBrush = _disableBkBrush;
        }
        //------------------------------

        //--------------屬性---------------
        public string KeyName { get; set; }
        public int CurrentValue
        {
            get { return _currentValue; }
            set
            {
                // No equality check here: every assignment raises a change notification and
                // evaluates IsPressed again, even for the same value.
                _currentValue = value;
                OnPropertyChanged("CurrentValue");
                // Strictly greater: with threshold 100, a value of 100 is not pressed and 101 is.
                // A later change to ThresholdValue does not update IsPressed until CurrentValue is
                // set again.
                IsPressed = _currentValue > ThresholdValue;
            }
        }

        public string KeyStatusString
        {
            get { return _keyStatusString; }
            set
            {
                if (value == _keyStatusString)
                    return;
                _keyStatusString = value;
                OnPropertyChanged("KeyStatusString");
            }
        }

        public int TouchPercentage
        {
            get { return _touchPercentage; }
            set
            {
                if (value == _touchPercentage)
                    return;
                _touchPercentage = value;
                OnPropertyChanged("TouchPercentage");
            }
        }
        public double Opacity
        {
            get { return _opacity; }
            set
            {
                if (_opacity == value)
                    return;
                _opacity = value;
                OnPropertyChanged("Opacity");
            }
        }
        public int ThresholdValue
        {
            get { return _thresholdValue; }
            set
            {
                if (value == _thresholdValue)
                    return;
                _thresholdValue = value;
                OnPropertyChanged("ThresholdValue");
                // Fires after the notification and is skipped for an unchanged value because of
                // the early return above.
                if (ThresholdValueChanged != null)
                    ThresholdValueChanged(KeyName, value);
            }
        }

        public int ThresholdMax
        {
            get { return _thresholdMax; }
            set
            {
                if (value == _thresholdMax)
                    return;
                _thresholdMax = value;
                OnPropertyChanged("ThresholdMax");
            }
        }

        public int ThresholdMin
        {
            get { return _thresholdMin; }
            set
            {
                if (value == _thresholdMin)
                    return;
                _thresholdMin = value;
                OnPropertyChanged("ThresholdMin");
            }
        }

        public int ExtraCapValue
        {
            get { return _extraCapValue; }
            set
            {
                if (value == _extraCapValue)
                    return;
                _extraCapValue = value;
                OnPropertyChanged("ExtraCapValue");
                if (ExtraCapValueChanged != null)
                    ExtraCapValueChanged(KeyName, value);
            }
        }

        public int ExtraCapMax
        {
            get { return _extraCapMax; }
            set
            {
                if (value == _extraCapMax)
                    return;
                _extraCapMax = value;
                OnPropertyChanged("ExtraCapMax");
            }
        }

        public int ExtraCapMin
        {
            get { return _extraCapMin; }
            set
            {
                if (value == _extraCapMin)
                    return;
                _extraCapMin = value;
                OnPropertyChanged("ExtraCapMin");
            }
        }

        public Visibility ExtraCapVisibility
        {
            get { return _extraCapVisibility; }
            set
            {
                if (value == _extraCapVisibility)
                    return;
                _extraCapVisibility = value;
                OnPropertyChanged("ExtraCapVisibility");
            }
        }

        public bool IsExtraCapCanSet
        {
            get { return _isExtraCapCanSet; }
            set
            {
                if (_isExtraCapCanSet == value)
                    return;
                //Max與Min相同的時候要關閉button
                if (_extraCapMax == _extraCapMin)
                {
                    // When the maximum equals the minimum, any request that differs from the
                    // current value ends as false with a notification; e.g. with both limits at 5,
                    // setting true while false still notifies and stays false. Limits are read
                    // only here, so set ExtraCapMax and ExtraCapMin before this flag; later limit
                    // changes do not re-evaluate it.
                    _isExtraCapCanSet = false;
                    OnPropertyChanged("IsExtraCapCanSet");
                    return;
                }

                _isExtraCapCanSet = value;
                OnPropertyChanged("IsExtraCapCanSet");
            }
        }

        public bool IsThresholdCanSet
        {
            get { return _isThresholdCanSet; }
            set
            {
                if (_isThresholdCanSet == value)
                    return;
                //Max與Min相同的時候要關閉button
                if (_thresholdMax == _thresholdMin)
                {
                    // Same rule for the threshold limits: ThresholdMax and ThresholdMin must be
                    // set before this flag for the check to see them.
                    _isThresholdCanSet = false;
                    OnPropertyChanged("IsThresholdCanSet");
                    return;
                }

                _isThresholdCanSet = value;
                OnPropertyChanged("IsThresholdCanSet");
            }
        }

        public int NoTouchValue
        {
            get { return _noTouchValue; }
            set
            {
                if (value == _noTouchValue)
                    return;
                _noTouchValue = value;
                OnPropertyChanged("NoTouchValue");
            }
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                if (_isEnable == value)
                    return;
                _isEnable = value;
                // No PropertyChanged for IsEnable or IsPressed themselves; their only visible
                // effect is the brush change.
                ChangeBackgroundBrush();
            }
        }

        public bool IsPressed
        {
            get { return _isPressed; }
            set
            {
                if (_isPressed == value)
                    return;
                _isPressed = value;
                ChangeBackgroundBrush();
            }
        }

        public Brush BackgroundBrush
        {
            get { return _brush; }
            set
            {
                // BackgroundBrush and ButtonPressBackground notify on every set, even when the
                // same brush is assigned.
                _brush = value;
                OnPropertyChanged("BackgroundBrush");
            }
        }

        public Brush ButtonPressBackground
        {
            get { return _buttonPressBackground; }
            set
            {
                _buttonPressBackground = value;
                OnPropertyChanged("ButtonPressBackground");
            }
        }
        //----------------------------------

        //---------保護函式-----------
        /// <summary>
        /// change the button background.
        /// </summary>
        protected void ChangeBackgroundBrush()
        {
            // Enabled keys get the green brush plus a red press overlay when pressed, or a null
            // overlay when not. Disabled keys get gray, and ButtonPressBackground keeps whatever
            // it held, so a red overlay can remain after disabling.
            if (_isEnable)
            {
                BackgroundBrush = _enableBkBrush;
                ButtonPressBackground = _isPressed ? _pressedBkBrush : null;
            }
            else
            {
                BackgroundBrush = _disableBkBrush;
            }
        }
        //-----------------------------
    }
}
