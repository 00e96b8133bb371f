// Stand-in for the DynamicDataDisplay chart library: the renderer is not rebuilt. The plotter holds
// its axes, panels and data source so that the project's views run; it draws nothing.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class DynamicLineChartPlotter : Grid
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DynamicLineChartPlotter));

        public DynamicLineChartPlotter()
        {
            BottomPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
            MouseNavigation = new MouseNavigation();
            KeyboardNavigation = new KeyboardNavigation();
            HorizontalAxisNavigation = new AxisNavigation();
            VerticalAxisNavigation = new AxisNavigation();
            Legend = new Legend();
            DefaultContextMenu = new DefaultContextMenu(this);
            Viewport = new Viewport();
            foreach (var child in new UIElement[] { BottomPanel, MouseNavigation, KeyboardNavigation, HorizontalAxisNavigation, VerticalAxisNavigation, Legend })
            {
                Children.Add(child);
            }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public IntegerAxis HorizontalAxis { get; set; }

        public IntegerAxis VerticalAxis { get; set; }

        public StackPanel BottomPanel { get; private set; }

        public MouseNavigation MouseNavigation { get; private set; }

        public KeyboardNavigation KeyboardNavigation { get; private set; }

        public AxisNavigation HorizontalAxisNavigation { get; private set; }

        public AxisNavigation VerticalAxisNavigation { get; private set; }

        public Legend Legend { get; private set; }

        public DefaultContextMenu DefaultContextMenu { get; private set; }

        public Viewport Viewport { get; private set; }

        public void ClearItemsSource()
        {
            ClearValue(ItemsSourceProperty);
        }
    }

    public class Viewport
    {
        public bool AutoFitToView { get; set; }
    }

    public class DefaultContextMenu
    {
        private readonly FrameworkElement _owner;

        public DefaultContextMenu(FrameworkElement owner)
        {
            _owner = owner;
        }

        public void Remove()
        {
            _owner.ContextMenu = null;
        }
    }

    public class HorizontalAxisTitle : ContentControl
    {
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Navigation
{
    /// <summary>
    /// An empty element in this stub, so dragging and the mouse wheel neither pan nor zoom, unlike
    /// the chart library's MouseNavigation, which does both.
    /// </summary>
    public class MouseNavigation : FrameworkElement
    {
    }

    /// <summary>
    /// Empty here too, so the arrow keys do not move the view, whereas the chart library's
    /// KeyboardNavigation pans with them.
    /// </summary>
    public class KeyboardNavigation : FrameworkElement
    {
    }

    public class AxisNavigation : FrameworkElement
    {
    }

    public class Legend : FrameworkElement
    {
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    public abstract class LabelProviderBase<T>
    {
        public abstract string GetLabelText(T tick);
    }

    public abstract class TicksProviderBase<T>
    {
        public abstract T[] GetTicks(T min, T max);
    }

    public class AxisControl<T>
    {
        public bool IsStaticAxis { get; set; }

        public TicksProviderBase<T> TicksProvider { get; set; }
    }

    public abstract class IntegerAxis
    {
        public AxisControl<int> AxisControl { get; } = new AxisControl<int>();

        public LabelProviderBase<int> LabelProvider { get; set; }
    }

    public class HorizontalIntegerAxis : IntegerAxis
    {
    }

    public class VerticalIntegerAxis : IntegerAxis
    {
    }
}
