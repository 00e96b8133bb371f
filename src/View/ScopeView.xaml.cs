/*
 * Builds a display-only chart with integer axes and custom tick and label providers, and removes
 * navigation, legend and context menu. After loading, the control takes its DataContext from the
 * ScopeViewModel of the hosting window's MainViewModel. If it has no parent, no window, or the
 * window's DataContext is not a MainViewModel, the DataContext is left as inherited.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using QTouch.ViewModel;

namespace QTouch.View
{
    public partial class ScopeView : System.Windows.Controls.UserControl
    {
        public ScopeView()
        {
            InitializeComponent();

            #region 傳統模式的方格表格設定
            var hAxis = new HorizontalIntegerAxis();
            hAxis.AxisControl.IsStaticAxis = true;
            hAxis.LabelProvider = new FixedTimesLabelProvider();
            plotter.HorizontalAxis = hAxis;

            var hAxisTitle = new HorizontalAxisTitle();
            hAxisTitle.Content = "Times";
            hAxisTitle.FontSize = 12;
            hAxisTitle.HorizontalAlignment = HorizontalAlignment.Center;
            plotter.BottomPanel.Children.Add(hAxisTitle);

            var vAxix = new VerticalIntegerAxis();
            vAxix.AxisControl.TicksProvider = new RefCountTickProvider();

            vAxix.LabelProvider = new RefCountLabelProvider();
            plotter.VerticalAxis = vAxix;

            // Removing mouse and keyboard navigation, the legend and the default context menu
            // stops users from panning, zooming or changing the plot, so only the code and
            // AutoFitToView set the visible range.
            plotter.Focusable = false;
            plotter.Children.Remove(plotter.MouseNavigation);
            plotter.Children.Remove(plotter.Legend);
            plotter.Children.Remove(plotter.KeyboardNavigation);
            plotter.DefaultContextMenu.Remove();
            #endregion

            // With auto-fit on, the viewport follows the data bounds instead of a fixed range.
            plotter.Viewport.AutoFitToView = true;
        }

        private void ScopeViewOnLoaded(object sender, RoutedEventArgs e)
        {
            if (Parent == null)
                return;
            var window = Window.GetWindow(this);
            if (window == null)
                return;

            // A window whose DataContext is another type makes the cast yield null, so the control
            // keeps its inherited DataContext.
            var vm = window.DataContext as MainViewModel;
            if (vm == null)
                return;

            DataContext = vm.ScopeViewModel;

        }
    }
}
