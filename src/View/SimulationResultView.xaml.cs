/*
 * Shows simulation results in a data grid, building its view model from the scope data, data
 * bridge, group points, in-key list and mode flags. The view model drives the window through
 * callbacks: it closes it, restyles the columns it marks as disabled and sets the window width.
 * The constructor also hides columns by two rules: every group column from index 17 when not in
 * engineer mode, and, when the data bridge has enable flags, each column between the key-name
 * columns and the last one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using QTouch.ViewModel;

namespace QTouch.View
{
    /// <summary>
    /// Interaction logic for SimulationResultView.xaml
    /// </summary>
    public partial class SimulationResultView : Window
    {
        /// <summary>
        /// Columns at this index and beyond are treated as group columns by HideGroupColumns.
        /// </summary>
        private const int GroupColumnStartIndex = 17;

        public SimulationResultView(DiagnosticScopeViewModel dataViewModel, CalibrationToSimulateDataBridge dataBridge, List<List<Point>> groupData, List<int> inKeyData, bool isEngineerMode, bool isUARTMode)
        {
            InitializeComponent();
            var vm = new SimulationResultViewModel(dataViewModel, dataBridge, groupData, inKeyData, isEngineerMode, isUARTMode);
            DataContext = vm;
            vm.CloseAction = Close;

            // The flag list is matched to grid columns by index; a false flag swaps in disabled
            // styles from the grid's resources, while a true flag leaves the column's current
            // style as it is, so a column once disabled is not restored by this callback.
            vm.ModifiedWindowDisplayColumns = (List<bool> columnEnableList) =>
            {
                for (var i = 0; i < columnEnableList.Count; i++)
                {
                    if (!columnEnableList[i])
                    {
                        DataGrid.Columns[i].CellStyle = DataGrid.Resources["DisabledCenterCellStyle"] as Style;
                        DataGrid.Columns[i].HeaderStyle = DataGrid.Resources["DataGridDisabledKeyTextColumnStyle"] as Style;
                    }
                }
            };

            vm.ModifiedWindowWidthAction = (width) =>
            {
                var osVersion = System.Environment.OSVersion.Version;
                // Version 5.1 is Windows XP; there the window is made 8 units narrower than
                // requested, so a request of 800 gives a width of 792.
                if (osVersion.Major == 5 && osVersion.Minor == 1)//xp
                {
                    this.Width = width - 8;
                }
                else
                {
                    this.Width = width;
                }
            };

            // Both hiding rules can apply together: columns 17 and up collapse here, then the loop
            // below may collapse more.
            if (!isEngineerMode)
                HideGroupColumns();

            // demo code body 只有 KeyNameList 的按鍵, 沒有群組; 最後一欄 In-Key 照舊
            for (var i = dataBridge.KeyNameList.Count + 1; dataBridge.EnableStatus.Count != 0 && i < DataGrid.Columns.Count - 1; i++)
            {
                // With 4 key names and 20 columns, columns 5 through 18 collapse, leaving column
                // 0, the key columns 1 to 4 and the final column 19; the loop does not run when
                // EnableStatus is empty.
                DataGrid.Columns[i].Visibility = Visibility.Collapsed;
            }
        }

        public void AdjustWindowSize()
        {
            // No-op when DataContext is not a SimulationResultViewModel.
            var vm = DataContext as SimulationResultViewModel;
            if (vm == null)
                return;
            vm.AdjustWindowSize();
        }

        private void HideGroupColumns()
        {
            for (var i = GroupColumnStartIndex; i < DataGrid.Columns.Count; i++)
            {
                DataGrid.Columns[i].Visibility = Visibility.Collapsed;
            }
        }

    }
}
