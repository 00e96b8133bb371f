/*
 * Shows a progress window whose bindings come from the view model passed in.
 */
using System.Windows;
using QTouch.ViewModel;

namespace QTouch.View
{
    public partial class ProgressWindow
    {
        public ProgressWindow(ProgressViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
