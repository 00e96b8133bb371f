/*
 * On load, binds the control to the VerifyViewModel of its window's SimulationViewModel and shows
 * it only when UsingNewVerifyView is true.
 */
using System.Windows;
using System.Windows.Controls;
using QTouch.ViewModel;

namespace QTouch.View
{
    /// <summary>
    /// NewVerifyView.xaml 的交互逻辑
    /// </summary>
    public partial class NewVerifyView : System.Windows.Controls.UserControl
    {
        public NewVerifyView()
        {
            InitializeComponent();
        }

        private void NewVerifyViewOnLoaded(object sender, RoutedEventArgs e)
        {
            // Each failed lookup returns early, leaving DataContext and Visibility unchanged.
            if (Parent == null) return;
            Window window = Window.GetWindow(this);
            if (window == null) return;
            var vm = window.DataContext as SimulationViewModel;
            if (vm == null) return;
        
            DataContext = vm.VerifyViewModel;
            // VerifyView applies the opposite test, so the two controls show for opposite values
            // of the flag.
            Visibility = vm.UsingNewVerifyView ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
