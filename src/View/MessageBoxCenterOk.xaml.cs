/*
 * Shows a message and caption through a MessageBoxCenterOkViewModel; its OkCommand is a
 * RelayCommand calling Close, so pressing OK dismisses the window.
 */
using QTouch.Command;
using QTouch.ViewModel;
using System.Windows;

namespace QTouch.View
{
    /// <summary>
    /// MessageBoxCenterOk.xaml 的互動邏輯
    /// </summary>
    public partial class MessageBoxCenterOk : Window
    {
        public MessageBoxCenterOk(string message, string caption)
        {
            InitializeComponent();
            MessageBoxCenterOkViewModel vm = new MessageBoxCenterOkViewModel(message, caption);
            vm.OkCommand = new RelayCommand(Close);
            DataContext = vm;
        }
    }
}
