/*
 * Sets up a DynamicDataDisplay chart with integer axes and custom label providers, then removes
 * its navigation, legend and context menu so it only displays data and auto-fits the view. When
 * loaded inside a window whose DataContext is a SimulationViewModel, it binds to that model's
 * DiagnosticScopeViewModel and, depending on its display limit, rebuilds the vertical axis.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using QTouch.ViewModel;
using Microsoft.Research.DynamicDataDisplay;

namespace QTouch.View
{
    /// <summary>
    /// DiagnosticScopeView.xaml 的互動邏輯
    /// </summary>
    public partial class DiagnosticScopeView : System.Windows.Controls.UserControl
    {
        public DiagnosticScopeView()
        {
            InitializeComponent();

            HorizontalIntegerAxis bottomAxis = new HorizontalIntegerAxis();
            bottomAxis.LabelProvider = new TimesLabelProvider();
            this.plotter.HorizontalAxis = bottomAxis;

            // The axis title is added collapsed, so it takes no space unless its Visibility is
            // changed later.
            this.plotter.BottomPanel.Children.Add(
                new HorizontalAxisTitle()
                {
                    Content = "Times",
                    FontSize = 12,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Visibility = Visibility.Collapsed
                });

            VerticalIntegerAxis leftAxis = new VerticalIntegerAxis();
            leftAxis.LabelProvider = new RefCountLabelProvider();
            this.plotter.VerticalAxis = leftAxis;

            this.plotter.Focusable = false;
            // Removing these children turns off mouse and keyboard panning and zooming, so the
            // visible range follows AutoFitToView instead of user input.
            this.plotter.Children.Remove(this.plotter.MouseNavigation);
            this.plotter.Children.Remove(this.plotter.Legend);
            this.plotter.Children.Remove(this.plotter.KeyboardNavigation);
            this.plotter.Children.Remove(this.plotter.HorizontalAxisNavigation);
            this.plotter.Children.Remove(this.plotter.VerticalAxisNavigation);
            this.plotter.DefaultContextMenu.Remove();
            this.plotter.Viewport.AutoFitToView = true;
        }

        private void DiagnosticScopeViewOnLoaded(object sender, RoutedEventArgs e)
        {
            // If there is no parent, no host window, or a window whose DataContext is not a
            // SimulationViewModel, the handler returns and keeps the current DataContext.
            if (Parent == null)
                return;

            Window window = Window.GetWindow(this);
            if (window == null)
                return;

            SimulationViewModel vm = window.DataContext as SimulationViewModel;
            if (vm == null)
                return;

            DataContext = vm.DiagnosticScopeViewModel;

            // Unless MaxDisplayDataCount is Int32.MaxValue, the vertical axis is replaced by a new
            // VerticalIntegerAxis set up as in the constructor.
            if (vm.DiagnosticScopeViewModel.MaxDisplayDataCount != Int32.MaxValue)
            {
                VerticalIntegerAxis leftAxis = new VerticalIntegerAxis();
                leftAxis.LabelProvider = new RefCountLabelProvider();
                this.plotter.VerticalAxis = leftAxis;
            }
        }
    }
}
