/*
 * Holds one bindable object in the Data dependency property of a Freezable; CreateInstanceCore
 * returns a fresh BindingProxy whenever WPF needs a new instance to copy into.
 */
using System.Windows;

namespace QTouch.ViewModel
{
    public class BindingProxy : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));
    }
}
