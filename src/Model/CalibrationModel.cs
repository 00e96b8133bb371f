/*
 * Holds one key's calibration counts and keeps ThresholdData derived from them. Changing
 * NoTouchData, TouchData, NormalSensitivity, IsByRefMode or AvgCap recalculates the threshold
 * through UpdateThresholdData. That method writes through the ThresholdData setter, so its
 * notifications fire only when the rounded value changes. The data setters also clear DiffCap,
 * then call their own callback once the threshold is already updated. Reference tables, the Big C
 * InKey value and shifted values reuse the same count/capacitance conversion, sensitivity
 * coefficient and per-level shift ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using QTouch.ViewModel;

namespace QTouch.Model
{
    /// <summary>
    /// 一個按鍵的校正資料: 背景與觸碰的 count, 靈敏度, Threshold 與 Reference 表
    /// </summary>
    /// <remarks>
    /// count 與電容成反比 (count = 9130 / 電容), 觸碰時電容變大, count 變小。
    /// Threshold = (背景 count - 觸碰 count) * 靈敏度係數 (DictionarySesitivityMapping)。
    /// </remarks>
    public class CalibrationModel : EnlargeModelBase
    {
        #region Fields

        /// <summary>
        /// GetTouchCount turns a count into capacitance as this constant over the count, adds a
        /// difference, and converts back with the same constant.
        /// </summary>
        private const double ReferenceConstant = 9130;

        /// <summary>
        /// GetBigCInKeyValue applies AvgCap this many times to the InKey count.
        /// </summary>
        private const int MaxGroupNumber = 4;

        /// <summary>
        /// Reference 表的 count 間隔與筆數 (64, 128, ... 4096)
        /// </summary>
        private const int RefTableStep = 64;

        private const int RefTableCount = 64;

        /// <summary>
        /// 每一個 shift level 降低 3.5%, 輸出表用 level 4 (Shift 14%)
        /// </summary>
        private const double ShiftRatioPerLevel = 0.035;

        /// <summary>
        /// 沒有對應靈敏度時的係數, 同 100%
        /// </summary>
        private const double DefaultSensitivityCoefficient = 0.7;

        private static readonly Brush NormalBrush = Brushes.White;

        private static readonly Brush EditableBrush = Brushes.LightYellow;

        private string _key;
        private bool _isSelected;
        private Brush _backgroundBrush = NormalBrush;
        private Brush _editableColumnBgBrush = NormalBrush;
        private int _noTouchData;
        private int _touchData;
        private int _thresholdData;
        private int _normalSensitivity = 100;
        private bool _isByRefMode;
        private bool _isEnableEditSensitivity;
        private double _toleranceData;
        private double _avgCap;

        #endregion

        #region Properties

        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        public Brush KeyColor { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public Brush BackgroundBrush
        {
            get { return _backgroundBrush; }
            set
            {
                _backgroundBrush = value;
                OnPropertyChanged("BackgroundBrush");
            }
        }

        public Brush EditableColumnBgBrush
        {
            get { return _editableColumnBgBrush; }
            set
            {
                _editableColumnBgBrush = value;
                OnPropertyChanged("EditableColumnBgBrush");
            }
        }

        /// <summary>
        /// 背景 (未觸碰) count
        /// </summary>
        public int NoTouchData
        {
            get { return _noTouchData; }
            set
            {
                // Unchanged values return early, so no notification, threshold work or callback
                // happens.
                if (_noTouchData == value) return;
                _noTouchData = value;
                OnPropertyChanged("NoTouchData");
                // DiffCap depends on both counts, so any new count marks it as not calculated (0).
                DiffCap = 0;
                // The threshold is recalculated before TouchBackgroundDataModified, so that
                // callback already sees the new ThresholdData.
                UpdateThresholdData();
                TouchBackgroundDataModified?.Invoke();
            }
        }

        /// <summary>
        /// 觸碰時的 count
        /// </summary>
        public int TouchData
        {
            get { return _touchData; }
            set
            {
                if (_touchData == value) return;
                _touchData = value;
                OnPropertyChanged("TouchData");
                DiffCap = 0;
                UpdateThresholdData();
                TouchBackgroundDataModified?.Invoke();
            }
        }

        public int ThresholdData
        {
            get { return _thresholdData; }
            set
            {
                // UpdateThresholdData assigns through here, so a recalculation giving the same
                // integer raises neither PropertyChanged nor ThresholdDataModified.
                if (_thresholdData == value) return;
                _thresholdData = value;
                OnPropertyChanged("ThresholdData");
                ThresholdDataModified?.Invoke();
            }
        }

        /// <summary>
        /// 靈敏度 (%), 50 ~ 163
        /// </summary>
        public int NormalSensitivity
        {
            get { return _normalSensitivity; }
            set
            {
                if (_normalSensitivity == value) return;
                _normalSensitivity = value;
                OnPropertyChanged("NormalSensitivity");
                // The new sensitivity changes the coefficient, so the threshold is recalculated
                // before TypicalSensitivityModified runs.
                UpdateThresholdData();
                TypicalSensitivityModified?.Invoke();
            }
        }

        /// <summary>
        /// Preset (Reference) 模式: Threshold 由所有按鍵的平均電容差算出
        /// </summary>
        public bool IsByRefMode
        {
            get { return _isByRefMode; }
            set
            {
                // No equality check or PropertyChanged here: every set recalculates the threshold.
                _isByRefMode = value;
                UpdateThresholdData();
                // Selected rows keep their current brush; other rows refresh because the editable
                // column depends on this mode.
                if (!IsSelected) UpdateBackgroundBrush();
            }
        }

        public bool IsEnableEditSensitivity
        {
            get { return _isEnableEditSensitivity; }
            set
            {
                _isEnableEditSensitivity = value;
                OnPropertyChanged("IsEnableEditSensitivity");
                if (!IsSelected) UpdateBackgroundBrush();
            }
        }

        public bool IsNY9TS02A { get; set; }

        /// <summary>
        /// Each callback is a single Action slot, so assigning one replaces the previous handler.
        /// </summary>
        public Action TypicalSensitivityModified { get; set; }

        public Action TouchBackgroundDataModified { get; set; }

        public Action ThresholdDataModified { get; set; }

        public Action<string> EnlargeModeChanged { get; set; }

        public double TouchedMax { get; set; }

        public double TouchedMin { get; set; }

        public double NoTouchedMax { get; set; }

        public double NoTouchedMin { get; set; }

        public double TouchDataSum { get; set; }

        public double NoTouchDataSum { get; set; }

        /// <summary>
        /// 與平均電容差的誤差比例; -2 表示 Custom 模式不使用
        /// </summary>
        public double ToleranceData
        {
            get { return _toleranceData; }
            set
            {
                _toleranceData = value;
                OnPropertyChanged("ToleranceData");
            }
        }

        /// <summary>
        /// 觸碰造成的電容差: K / 觸碰 count - K / 背景 count; 0 表示尚未計算
        /// </summary>
        public double DiffCap { get; set; }

        /// <summary>
        /// 所有按鍵的平均電容差
        /// </summary>
        public double AvgCap
        {
            get { return _avgCap; }
            set
            {
                _avgCap = value;
                // Recalculates even for an equal value; AvgCap only affects ThresholdData while
                // IsByRefMode is on and AvgCap is positive.
                UpdateThresholdData();
            }
        }

        #endregion

        #region Public Methods

        public void UpdateBackgroundBrush()
        {
            BackgroundBrush = NormalBrush;
            // The sensitivity column is highlighted only when editing is enabled and reference
            // mode is off.
            EditableColumnBgBrush = IsEnableEditSensitivity && !IsByRefMode ? EditableBrush : NormalBrush;
        }

        /// <summary>
        /// Preset 模式的 Reference 表: 每個背景 count 對應的 Threshold
        /// </summary>
        public Dictionary<double, double> CreateRefTable(double tableRatio)
        {
            return CreateRefTable(0, tableRatio);
        }

        public Dictionary<double, double> CreateRefTable(int shiftLevel, double tableRatio)
        {
            // The coefficient is the sensitivity factor times the caller's ratio times the shift
            // ratio. The one-argument overload passes level 0, whose ratio is 1.
            var coefficient = GetSensitivityCoefficient(NormalSensitivity) * tableRatio * GetShiftRatio(shiftLevel);
            var table = new Dictionary<double, double>();
            for (var i = 1; i <= RefTableCount; i++)
            {
                double count = i * RefTableStep;
                // Each background count maps to its drop under AvgCap, times the coefficient. For
                // example, count 1024 with AvgCap 0.1 gives a touch count of about 1012.6, so
                // coefficient 0.7 yields about 7.95. AvgCap 0 makes every entry 0.
                table.Add(count, (count - GetTouchCount(count, AvgCap)) * coefficient);
            }

            return table;
        }

        /// <summary>
        /// Big C 模式下 InKey 的 Threshold: 四個群組的電容差同時加在 InKey 上
        /// </summary>
        public int GetBigCInKeyValue(int inKeyValue, double tableRatio)
        {
            if (inKeyValue == 0)
            {
                return 0;
            }

            var delta = inKeyValue - GetTouchCount(inKeyValue, AvgCap * MaxGroupNumber);
            // Four times AvgCap is applied to the InKey count; the drop is then scaled, divided by
            // 3 and rounded half away from zero. For example, 1000 with AvgCap 0.1 drops to about
            // 958.0, and 41.97 * 0.7 * 1 / 3 ≈ 9.79, which rounds to 10.
            return (int)Math.Round(delta * GetSensitivityCoefficient(NormalSensitivity) * tableRatio / 3, MidpointRounding.AwayFromZero);
        }

        public double CalculateShiftThreshold(int shiftLevel)
        {
            // The result is not rounded; for example, ThresholdData 50 at level 4 gives 50 * 0.86
            // = 43.
            return ThresholdData * GetShiftRatio(shiftLevel);
        }

        /// <summary>
        /// 係數降低 shiftLevel 級後最接近的靈敏度
        /// </summary>
        public int GetShiftSensitivity(int sensitivity, int shiftLevel)
        {
            var coefficient = GetSensitivityCoefficient(sensitivity) * GetShiftRatio(shiftLevel);
            // Returns the mapped sensitivity whose coefficient is nearest the shifted one. Ties
            // keep the mapping's enumeration order because OrderBy is stable, and an empty mapping
            // makes First throw.
            return (int)CalibrationViewModel.DictionarySesitivityMapping.OrderBy(m => Math.Abs(m.Value - coefficient)).First().Key;
        }

        #endregion

        #region Private Methods

        protected override void OnEnlargePressed()
        {
            EnlargeModeChanged?.Invoke(EnlargeText);
        }

        private void UpdateThresholdData()
        {
            // A count of 0 means that measurement is missing, so the threshold is cleared instead
            // of calculated.
            if (NoTouchData == 0 || TouchData == 0)
            {
                ThresholdData = 0;
                return;
            }

            double touchCount = TouchData;
            // In reference mode the measured touch count is replaced by the one AvgCap would
            // produce from this key's background. Until AvgCap is positive, the measured count is
            // used.
            if (IsByRefMode && AvgCap > 0)
            {
                touchCount = GetTouchCount(NoTouchData, AvgCap);
            }

            // For example, background 1000, touch 900 and coefficient 0.7 give 70. In reference
            // mode with AvgCap 0.1, the touch count is about 989.2, giving 7.58, which rounds to
            // 8.
            var threshold = (int)Math.Round((NoTouchData - touchCount) * GetSensitivityCoefficient(NormalSensitivity), MidpointRounding.AwayFromZero);
            // A touch count above the background would give a negative value, which is clamped to
            // 0.
            ThresholdData = Math.Max(threshold, 0);
        }

        /// <summary>
        /// 背景 count 加上電容差後的 count
        /// </summary>
        private static double GetTouchCount(double backgroundCount, double diffCap)
        {
            // For example, background 1000 with difference 0.1 gives 9130 / (9.13 + 0.1) ≈ 989.2.
            return ReferenceConstant / (ReferenceConstant / backgroundCount + diffCap);
        }

        private static double GetSensitivityCoefficient(int sensitivity)
        {
            double coefficient;
            // Sensitivities missing from the shared mapping use 0.7.
            return CalibrationViewModel.DictionarySesitivityMapping.TryGetValue(sensitivity, out coefficient) ? coefficient : DefaultSensitivityCoefficient;
        }

        private static double GetShiftRatio(int shiftLevel)
        {
            // Level 0 gives 1; level 4 gives 1 - 0.035 * 4 = 0.86.
            return 1 - ShiftRatioPerLevel * shiftLevel;
        }

        #endregion
    }
}
