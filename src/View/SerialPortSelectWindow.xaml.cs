/*
 * Shows a serial port selection dialog whose view model ends it through OkAction or CancelAction;
 * each sets DialogResult, then closes.
 */
using System.Windows;
using QTouch.ViewModel;

namespace QTouch.View
{
    public partial class SerialPortSelectWindow : Window
    {
        public SerialPortSelectWindow(SerialPortSelectViewModel vm)
        {
            DataContext = vm;

            vm.OkAction = () =>
            {
                // WPF allows DialogResult to be set only on a window opened with ShowDialog;
                // otherwise it throws InvalidOperationException.
                DialogResult = true;
                Close();
            };
            vm.CancelAction = () =>
            {
                DialogResult = false;
                Close();
            };

            InitializeComponent();

        }
    }
}
