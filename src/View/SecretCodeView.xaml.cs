/*
 * Runs a code-entry dialog that creates its own view model, focuses the input box and lets the
 * view model close it through CloseAction. Callers read the outcome with IsPassVerify after the
 * dialog ends.
 */
using System.Windows;
using QTouch.ViewModel;

namespace QTouch.View
{
    /// <summary>
    /// Interaction logic for SecretCodeView.xaml
    /// </summary>
    public partial class SecretCodeView : Window
    {
        public SecretCodeView()
        {
            InitializeComponent();
            var vm = new SecretCodeViewModel();
            DataContext = vm;
            vm.CloseAction = Close;
            ClienTextBox.Focus();
        }

        public bool IsPassVerify()
        {
            var vm = DataContext as SecretCodeViewModel;
            // Reports failure whenever the DataContext is not a SecretCodeViewModel.
            if (vm == null)
                return false;
            return vm.IsPassVerify;
        }

    }
}
