/*
 * On load, binds the control to the VerifyViewModel of its window's SimulationViewModel and shows
 * it only when UsingNewVerifyView is false.
 */
using System.Windows;
using System.Windows.Controls;
using QTouch.ViewModel;

namespace QTouch.View
{
    /// <summary>
    /// VerifyView.xaml 的交互逻辑
    /// </summary>
    public partial class VerifyView : System.Windows.Controls.UserControl
    {
        public VerifyView()
        {
            InitializeComponent();
        }

        private void VerifyViewOnLoaded(object sender, RoutedEventArgs e)
        {
            // Without a parent, a window, or a SimulationViewModel, setup stops and the control
            // keeps its current DataContext and Visibility.
            if (Parent == null) return;
            Window window = Window.GetWindow(this);
            if (window == null) return;
            var vm = window.DataContext as SimulationViewModel;
            if (vm == null) return;

            DataContext = vm.VerifyViewModel;
            // Collapsed rather than Hidden, so the unused view takes no layout space.
            Visibility = vm.UsingNewVerifyView ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
