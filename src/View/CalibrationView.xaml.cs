/*
 * Code-behind for the calibration screen that forwards two grid events to the calibration view
 * model reached through the data context. If the data context is not a MainViewModel, both
 * handlers do nothing.
 */
using System.Windows.Controls;
using QTouch.Model;
using QTouch.ViewModel;

namespace QTouch.View
{
    /// <summary>
    /// CalibrationView.xaml 的互動邏輯
    /// </summary>
    public partial class CalibrationView : System.Windows.Controls.UserControl
    {
        public CalibrationView()
        {
            InitializeComponent();
        }

        private void OnKeyNumberSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = DataContext as MainViewModel;
            var index = ((ComboBox)sender).SelectedIndex;
            // 只處理使用者的選擇; KeyNumIndex 改變造成的選擇已經是目前的按鍵數量
            if (vm == null || index == vm.CalibrationVm.KeyNumIndex)
                return;

            // The new key-count index is handed over as is, and the view model decides what
            // changes.
            vm.CalibrationVm.KeyNumberChangedHandler(index);
        }

        /// <summary>
        /// 工程模式手動修改背景或觸碰數值
        /// </summary>
        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var vm = DataContext as MainViewModel;
            var model = e.Row.Item as CalibrationModel;
            if (vm == null || model == null || e.EditAction != DataGridEditAction.Commit)
                return;

            // Only committed edits get here, since cancelled ones return above. The column header
            // text is passed as the identifier of the edited column, together with the key of the
            // edited row.
            vm.CalibrationVm.ModifiedManulEditStatus(e.Column.Header.ToString(), model.Key);
        }
    }
}
