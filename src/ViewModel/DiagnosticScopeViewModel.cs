/*
 * Backs the simulation scope with one colored line per key. Lines are named from the bridge's key
 * names for demo code bodies, or from a fixed 16-slot scheme otherwise. Samples arrive one point
 * at a time through OnDataSourceUpdate, which appends to the line at that index and trims the
 * oldest point once MaxDataCount is passed. Setting CurrentKeyNumber wipes every line and, unless
 * UpdateScopeItemVisibility is off, shows only the first that many lines.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using QTouch.enums;

namespace QTouch.ViewModel
{
    /// <summary>
    /// 模擬視窗的示波圖: 每個按鍵一條線
    /// </summary>
    public class DiagnosticScopeViewModel : ViewModelBase
    {
        private const int MaxKeyNumber = 16;

        private static readonly string[] PortNameMapping = { "A", "B", "C", "D" };

        private int _currentKeyNumber;

        public DiagnosticScopeViewModel(bool isAutoGenerationGuiBody, CalibrationToSimulateDataBridge dataBridge)
        {
            // Demo code bodies get exactly one line per named key. Other bodies always get 16
            // lines, and CurrentKeyNumber later hides the unused ones.
            var count = isAutoGenerationGuiBody ? dataBridge.KeyNameList.Count : MaxKeyNumber;
            for (var i = 0; i < count; i++)
            {
                string name;
                if (isAutoGenerationGuiBody)
                {
                    name = dataBridge.KeyNameList[i];
                }
                else
                {
                    // NY9TS names run TP1 to TP16. Other bodies map four pins per port: i = 5
                    // gives port index 1 and pin 1, "PB1", and i = 15 gives "PD3".
                    name = dataBridge.UiDisplayMode == UiDiplayMode.NY9TS ? "TP" + (i + 1) : string.Format("P{0}{1}", PortNameMapping[i / 4], i % 4);
                }

                // Colors repeat every 16 lines, so a 17th named key shares the first key's color.
                Items.Add(new ScopeItem(name, new SolidColorBrush(MainViewModel.ColorMapping[i % MaxKeyNumber])));
            }
        }

        public ObservableCollection<ScopeItem> Items { get; } = new ObservableCollection<ScopeItem>();

        public bool IsNY9TS02A { get; set; }

        public GraphType SupportGraphType { get; set; }

        public int MaxDisplayDataCount { get; set; }

        /// <summary>
        /// 每條線最多保留的點數
        /// </summary>
        public int MaxDataCount { get; set; } = int.MaxValue;

        public int YLowerValue { get; set; }

        public int YUpperValue { get; set; }

        public int[] DisplayCountLabel { get; set; }

        public bool MultiSelectScopeItem { get; set; }

        /// <summary>
        /// 設定 CurrentKeyNumber 時是否一併更新各線的顯示
        /// </summary>
        public bool UpdateScopeItemVisibility { get; set; } = true;

        /// <summary>
        /// 按鍵數量; 設定時清除所有資料重新開始
        /// </summary>
        public int CurrentKeyNumber
        {
            get { return _currentKeyNumber; }
            set
            {
                // Every line is cleared even when the value is unchanged, so assigning the same
                // count again still restarts the scope.
                _currentKeyNumber = value;
                OnPropertyChanged("CurrentKeyNumber");
                for (var i = 0; i < Items.Count; i++)
                {
                    Items[i].Points.Clear();
                    if (UpdateScopeItemVisibility)
                    {
                        Items[i].Visibility = i < value ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }

        public void OnDataSourceUpdate(int index, Point dataSource)
        {
            // Indices outside the created lines, including negative ones, are dropped without
            // error.
            if (index < 0 || index >= Items.Count)
            {
                return;
            }

            var points = Items[index].Points;
            points.Add(dataSource);
            // Only one point is removed per sample. With the default int.MaxValue nothing is ever
            // trimmed. After the limit is lowered, a longer line shrinks by only one point per new
            // sample.
            if (points.Count > MaxDataCount)
            {
                points.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// 示波圖的一條線
    /// </summary>
    public class ScopeItem : ViewModelBase
    {
        /// <summary>
        /// New lines start visible until CurrentKeyNumber decides otherwise.
        /// </summary>
        private Visibility _visibility = Visibility.Visible;
        private bool _isSelected;

        public ScopeItem(string name, Brush lineBrush)
        {
            Name = name;
            LineBrush = lineBrush;
        }

        public string Name { get; private set; }

        public Brush LineBrush { get; private set; }

        public ObservableCollection<Point> Points { get; } = new ObservableCollection<Point>();

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
