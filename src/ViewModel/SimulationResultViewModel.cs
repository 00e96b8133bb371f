/*
 * Builds the simulation result table, one row per scan, from the diagnostic scope traces and the
 * data bridge. The constructor decides which of the 16 key columns are enabled and names them. It
 * then fills each row with 16 key cells, 4 group cells and one InKey cell; which of these are
 * present depends on engineer, UART and demo-code-body modes. A key cell is marked touched when
 * its value moves further than its threshold from the no-touch baseline. AdjustWindowSize tells
 * the view which columns to grey out and how wide to be, and Export passes the rows to
 * ExportService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using QTouch.Command;
using QTouch.Model;
using QTouch.Servies;

namespace QTouch.ViewModel
{
    /// <summary>
    /// 模擬結果: 每次掃描一列, 各按鍵 (工程模式再加群組與 InKey) 的數值
    /// </summary>
    public class SimulationResultViewModel : ViewModelBase
    {
        private const int MaxKeyNumber = 16;

        private const int MaxGroupNumber = 4;

        private const int ColumnWidth = 52;

        private static readonly string[] PortNameMapping = { "A", "B", "C", "D" };

        private readonly CalibrationToSimulateDataBridge _dataBridge;
        private readonly bool _isEngineerMode;
        private readonly bool _isUARTMode;
        private readonly List<bool> _keyEnableList = new List<bool>();

        public SimulationResultViewModel(DiagnosticScopeViewModel dataViewModel, CalibrationToSimulateDataBridge dataBridge, List<List<Point>> groupData, List<int> inKeyData, bool isEngineerMode, bool isUARTMode)
        {
            _dataBridge = dataBridge;
            _isEngineerMode = isEngineerMode;
            _isUARTMode = isUARTMode;

            // A non-empty EnableStatus marks a demo code body. In that case each key is enabled by
            // its own flag instead of by being among the first KeyNumber keys.
            var isDemoCodeBody = dataBridge.EnableStatus.Count != 0;
            for (var i = 0; i < MaxKeyNumber; i++)
            {
                var isEnable = isDemoCodeBody ? i < dataBridge.EnableStatus.Count && dataBridge.EnableStatus[i] : i < dataBridge.KeyNumber;
                _keyEnableList.Add(isEnable && i < dataViewModel.Items.Count);
                // Keys without a trace fall back to a port-style name, four keys per port: index 5
                // gives PB1.
                KeyNameList.Add(i < dataViewModel.Items.Count ? dataViewModel.Items[i].Name : string.Format("P{0}{1}", PortNameMapping[i / 4], i % 4));
            }

            // The row count is the longest trace among the enabled keys, or zero when no key is
            // enabled.
            var times = dataViewModel.Items.Where((item, i) => _keyEnableList[i]).Select(item => item.Points.Count).DefaultIfEmpty(0).Max();
            for (var t = 0; t < times; t++)
            {
                // Layout: indexes 0-15 are keys, 16-19 are groups and 20 is InKey. Cells that are
                // never assigned stay null.
                var cellData = new CellData[MaxKeyNumber + MaxGroupNumber + 1];
                for (var i = 0; i < MaxKeyNumber; i++)
                {
                    // UART 模式與 demo code body 只有 KeyNameList 的按鍵, 與匯出的 CSV / HTML 標題一致
                    if ((isUARTMode || isDemoCodeBody) && i >= dataBridge.KeyNameList.Count)
                    {
                        continue;
                    }

                    cellData[i] = new CellData();
                    if (_keyEnableList[i] && t < dataViewModel.Items[i].Points.Count)
                    {
                        cellData[i].Data = (int)dataViewModel.Items[i].Points[t].Y;
                        cellData[i].IsTouched = IsTouched(i, cellData[i].Data);
                    }
                }

                // Group cells only appear in engineer mode for a normal body, and a group trace
                // that runs short pads with 0.
                if (isEngineerMode && !isUARTMode && !isDemoCodeBody)
                {
                    for (var g = 0; g < MaxGroupNumber && g < groupData.Count; g++)
                    {
                        cellData[MaxKeyNumber + g] = new CellData { Data = t < groupData[g].Count ? (int)groupData[g][t].Y : 0 };
                    }
                }

                if (isEngineerMode || isUARTMode)
                {
                    cellData[MaxKeyNumber + MaxGroupNumber] = new CellData { Data = t < inKeyData.Count ? inKeyData[t] : 0 };
                }

                // Row labels count from 1.
                SimulationResultModels.Add(new SimulationResultModel { TimesString = (t + 1).ToString(), CellData = cellData });
            }

            ExportCommand = new RelayCommand(Export);
            CloseCommand = new RelayCommand(() => CloseAction?.Invoke());
        }

        public ObservableCollection<SimulationResultModel> SimulationResultModels { get; } = new ObservableCollection<SimulationResultModel>();

        /// <summary>
        /// 按鍵欄位的標題
        /// </summary>
        public List<string> KeyNameList { get; } = new List<string>();

        public ICommand ExportCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        public Action CloseAction { get; set; }

        /// <summary>
        /// 各欄位 (Times, 16 個按鍵) 是否啟用; 未啟用的欄位以灰色顯示
        /// </summary>
        public Action<List<bool>> ModifiedWindowDisplayColumns { get; set; }

        public Action<double> ModifiedWindowWidthAction { get; set; }

        public void AdjustWindowSize()
        {
            var columnEnableList = new List<bool> { true };
            columnEnableList.AddRange(_keyEnableList);
            ModifiedWindowDisplayColumns?.Invoke(columnEnableList);

            // Engineer mode adds the four group columns and the InKey column. That makes 22
            // columns, giving 22*52+40 = 1184; otherwise 17 columns give 924.
            var columnCount = 1 + MaxKeyNumber + (_isEngineerMode ? MaxGroupNumber + 1 : 0);
            ModifiedWindowWidthAction?.Invoke(columnCount * ColumnWidth + 40);
        }

        /// <summary>
        /// 背景值與目前數值的差超過 Threshold 即為觸碰
        /// </summary>
        private bool IsTouched(int index, int value)
        {
            // Without a baseline, without a threshold, or with a zero threshold, a key never
            // counts as touched.
            if (index >= _dataBridge.NoTouchData.Count || index >= _dataBridge.ThresholdData.Count || _dataBridge.ThresholdData[index] == 0)
            {
                return false;
            }

            // The absolute difference counts a rise or a drop. Baseline 1000, value 940 and
            // threshold 50 give 60 > 50, so the key is touched; a difference equal to the
            // threshold is not a touch.
            return Math.Abs(_dataBridge.NoTouchData[index] - value) > _dataBridge.ThresholdData[index];
        }

        private void Export()
        {
            if (SimulationResultModels.Count == 0)
            {
                MessageService.Show("There is no simulation data to export.", false);
                return;
            }

            // Nothing is shown here when the export returns false.
            if (ExportService.Export(SimulationResultModels, _isEngineerMode, _dataBridge, _isUARTMode))
            {
                MessageService.Show("Export Successfully.", false);
            }
        }
    }
}
