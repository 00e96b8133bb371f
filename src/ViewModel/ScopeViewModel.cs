/*
 * Feeds the main window's scope plot from the calibration view model. The constructor makes one
 * fixed-colour trace for each entry in MainViewModel.ColorMapping and subscribes to four
 * calibration events. Key data adds or clears trace points, and key selection marks one trace and
 * recomputes the threshold. The key count relabels and hides traces, and a threshold change
 * recomputes ThresholdCount. Items keeps the same count after construction, so every event index
 * must stay below ColorMapping.Length.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace QTouch.ViewModel
{
    /// <summary>
    /// 主視窗的示波圖: 校正掃描時每個按鍵的 count
    /// </summary>
    public class ScopeViewModel : ViewModelBase
    {
        private readonly CalibrationViewModel _calibrationViewModel;
        private int _xRange;
        private int _thresholdCount;

        public ScopeViewModel(CalibrationViewModel calibrationViewModel)
        {
            _calibrationViewModel = calibrationViewModel;
            for (var i = 0; i < MainViewModel.ColorMapping.Length; i++)
            {
                Items.Add(new ScopeItem(string.Empty, new SolidColorBrush(MainViewModel.ColorMapping[i])));
            }

            calibrationViewModel.KeyDataChanged += OnKeyDataChanged;
            calibrationViewModel.KeySelectedChanged += OnKeySelectedChanged;
            calibrationViewModel.KeyNumberChanged += OnKeyNumberChanged;
            calibrationViewModel.ThresholdChanged += OnThresholdChanged;
            XRange = calibrationViewModel.ScanTimesValue;
            // Runs the key-count handler once so traces get names and visibility before the first
            // event arrives.
            OnKeyNumberChanged(this, EventArgs.Empty);
        }

        public ObservableCollection<ScopeItem> Items { get; } = new ObservableCollection<ScopeItem>();

        /// <summary>
        /// 橫軸的掃描次數
        /// </summary>
        public int XRange
        {
            get { return _xRange; }
            set
            {
                _xRange = value;
                OnPropertyChanged("XRange");
            }
        }

        /// <summary>
        /// 選擇的按鍵觸發的 count (背景 - Threshold)
        /// </summary>
        public int ThresholdCount
        {
            get { return _thresholdCount; }
            set
            {
                _thresholdCount = value;
                OnPropertyChanged("ThresholdCount");
            }
        }

        private void OnKeyDataChanged(object sender, KeyDataChangedEventArgs e)
        {
            // An index of -1 means a new scan is starting, so every trace is emptied instead of
            // one point being added.
            if (e.Index == -1)
            {
                foreach (var item in Items)
                {
                    item.Points.Clear();
                }

                return;
            }

            Items[e.Index].Points.Add(e.DataSource);
        }

        private void OnKeySelectedChanged(object sender, KeySelectedChangedEventArgs e)
        {
            for (var i = 0; i < Items.Count; i++)
            {
                // Only the trace at e.Index is selected; an index outside Items leaves none
                // selected.
                Items[i].IsSelected = i == e.Index;
            }

            // Selecting another key changes which threshold applies, so the count is recalculated
            // here.
            OnThresholdChanged(sender, e);
        }

        private void OnKeyNumberChanged(object sender, EventArgs e)
        {
            var models = _calibrationViewModel.CalibrationModels;
            for (var i = 0; i < Items.Count; i++)
            {
                // Each item is replaced rather than edited, keeping its brush. Slots past the
                // model count get an empty name, and slots at or past CurrentKeyNumber are
                // collapsed.
                Items[i] = new ScopeItem(i < models.Count ? models[i].Key : string.Empty, Items[i].LineBrush)
                {
                    Visibility = i < _calibrationViewModel.CurrentKeyNumber ? Visibility.Visible : Visibility.Collapsed
                };
            }
        }

        private void OnThresholdChanged(object sender, EventArgs e)
        {
            var models = _calibrationViewModel.CalibrationModels;
            var index = _calibrationViewModel.CurrentSelectedKeyIndex;
            // For example, NoTouchData 1200 and ThresholdData 1150 give 50; an index past the
            // models gives 0.
            ThresholdCount = index < models.Count ? models[index].NoTouchData - models[index].ThresholdData : 0;
        }
    }
}
