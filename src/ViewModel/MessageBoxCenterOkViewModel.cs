/*
 * Holds the title and message for a centered message box with a single OK button, raising change
 * notifications so a bound window updates.
 */
using System.Windows.Input;

namespace QTouch.ViewModel
{
    public class MessageBoxCenterOkViewModel : ViewModelBase
    {
        private string _windowTitle;
        private string _message;

        public MessageBoxCenterOkViewModel(string message, string caption)
        {
            WindowTitle = caption;
            Message = message;
        }

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                _windowTitle = value;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// OkCommand starts null; whoever shows the box must assign it before the OK button does
        /// anything.
        /// </summary>
        public ICommand OkCommand { get; set; } = null;
    }
}
