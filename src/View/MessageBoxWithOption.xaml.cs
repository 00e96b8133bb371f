/*
 * Hosts a message box bound to the given view model, which can close the window through
 * CloseWindowAction.
 */
using System.Windows;
using QTouch.ViewModel;

namespace QTouch.View
{
    public partial class MessageBoxWithOption : Window
    {
        public MessageBoxWithOption(MessageBoxWithOptionViewModel vm)
        {
            DataContext = vm;
            vm.CloseWindowAction = Close;

            InitializeComponent();
        }
    }
}
