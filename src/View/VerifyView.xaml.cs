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
            if (Parent == null) return;
            Window w = Window.GetWindow(this);
            if (w == null) return;
            var m = w.DataContext as SimulationViewModel;
            if (m == null) return;

            DataContext = m.VerifyViewModel;
            Visibility = m.UsingNewVerifyView ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
