/*
 * Hosts a ManualEditViewModel, giving it the window's Close as CloseAction, and selects all text
 * when a grid cell enters edit mode so typing replaces the value.
 */
using System.Windows;
using System.Windows.Controls;
using QTouch.ViewModel;

namespace QTouch.View
{
    /// <summary>
    /// ManualEditWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ManualEditWindow : Window
    {
        public ManualEditWindow(ManualEditViewModel vm)
        {
            DataContext = vm;
            vm.CloseAction = Close;
            InitializeComponent();
        }

        private void OnIcBodySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void DataGridBeginningEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // Editors other than a TextBox are left as they are.
            var tb = e.EditingElement as TextBox;
            if (tb == null)
                return;

            tb.SelectAll();
        }
    }
}
