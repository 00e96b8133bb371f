/*
 * Wires the main window to a new MainViewModel, handing it callbacks to close, focus and resize
 * the window, and opens a file passed as the first command-line argument. On load it enlarges the
 * window slightly on two Windows versions, and closing is cancelled whenever the view model's
 * CheckClose returns false.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Animation;
using QTouch.ViewModel;
using QTouch.Command;

namespace QTouch
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            MainViewModel vm = new MainViewModel();
            DataContext = vm;
            vm.ExitCommand = new RelayCommand(Close);
            vm.SetFocusAction(() => { this.Focus(); });
            vm.SetWindowWidth = SetWindowWidth;
            // Element 0 is the executable path, so arg[1] is the first real argument; it is opened
            // only if it names an existing file.
            string[] arg = System.Environment.GetCommandLineArgs();
            if (arg.Length > 1 && File.Exists(arg[1]))
            {
                vm.Open(arg[1]);
            }
        }

        void SetWindowWidth(int width)
        {
            this.Width = width;
        }

        private void MainWindowOnLoaded(object sender, RoutedEventArgs e)
        {
            // 依作業系統版本調整視窗大小
            Version os_version = System.Environment.OSVersion.Version;
            // Version 5.1 gains 8 units of height and 6.2 gains 5 units of width; other versions
            // keep the XAML size.
            if (os_version.Major == 5 && os_version.Minor == 1) // windows xp
            {
                this.Height += 8;
            }
            else if (os_version.Major == 6 && os_version.Minor == 2) // windows 8
            {
                this.Width += 5;
            }
        }

        private void MainWindowOnClosing(object sender, CancelEventArgs e)
        {
            // If the DataContext is missing or not a MainViewModel, the close goes ahead without a
            // check.
            var vm = DataContext as MainViewModel;
            if (vm == null)
                return;

            if (!vm.CheckClose())
                e.Cancel = true;
        }
    }
}
