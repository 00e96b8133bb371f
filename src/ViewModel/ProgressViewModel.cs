/*
 * Holds the text and integer value for a progress display. Each setter stores the new value as
 * given, with no range check, and raises a change notification under the property's own name.
 */
namespace QTouch.ViewModel
{
    public class ProgressViewModel : ViewModelBase
    {
        private string _progressText;
        private int _progressValue;

        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value;
                OnPropertyChanged("ProgressText");
            }
        }

        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }
    }
}
