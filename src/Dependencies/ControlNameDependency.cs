/*
 * Registers ControlName, a string attached property that can be set on any DependencyObject
 * through the static SetControlName and GetControlName accessors. An object that was never set
 * reads back the empty string given as the metadata default.
 */
using System.Windows;

namespace QTouch.Dependencies
{
    public class ControlNameDependency
    {
        public static readonly DependencyProperty ControlNameProperty =
            DependencyProperty.RegisterAttached("ControlName",
                                                         typeof(string),
                                                         typeof(ControlNameDependency),
                                                         new UIPropertyMetadata(string.Empty));

        public static void SetControlName(DependencyObject obj, string value)
        {
            obj.SetValue(ControlNameProperty, value);
        }

        public static string GetControlName(DependencyObject obj)
        {
            return (string)obj.GetValue(ControlNameProperty);
        }
    }
}
