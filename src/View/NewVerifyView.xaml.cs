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
            if (Parent == null) return;
            Window w = Window.GetWindow(this);
            if (w == null) return;
            var m = w.DataContext as SimulationViewModel;
            if (m == null) return;
        
            DataContext = m.VerifyViewModel;
            Visibility = m.UsingNewVerifyView ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
