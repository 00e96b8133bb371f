/*
 * Gives a model an ICommand that steps through EnlargeTimes. Each press advances a press index
 * that wraps at the list length, publishes that entry as EnlargeText, then calls OnEnlargePressed,
 * which subclasses override to react. SetPressCount lets a caller set the index directly; it wraps
 * against whatever EnlargeTimes holds at call time.
 */
using System.Windows.Input;
using QTouch.Command;

namespace QTouch.Model
{
    /// <summary>
    /// 按鍵的放大倍數 (x1/x2/x4) 按鈕: 每按一次換到 EnlargeTimes 的下一個倍數
    /// </summary>
    public class EnlargeModelBase : ModelBase
    {
        private bool _enlargeEnable;
        private string[] _enlargeTimes;
        private string _enlargeText;
        private int _pressCount;

        public EnlargeModelBase()
        {
            EnlargeCommand = new RelayCommand(() =>
            {
                // With fewer than two entries there is nothing to cycle, so a press does nothing.
                if (EnlargeTimes == null || EnlargeTimes.Length < 2)
                {
                    return;
                }

                // For example, with x1, x2, x4 and index 2, the next press wraps to index 0 and
                // shows x1.
                SetPressCount(_pressCount + 1);
                EnlargeText = EnlargeTimes[_pressCount];
                OnEnlargePressed();
            });
        }

        public bool EnlargeEnable
        {
            get { return _enlargeEnable; }
            set
            {
                _enlargeEnable = value;
                OnPropertyChanged("EnlargeEnable");
            }
        }

        public string[] EnlargeTimes
        {
            get { return _enlargeTimes; }
            set
            {
                _enlargeTimes = value;
                OnPropertyChanged("EnlargeTimes");
            }
        }

        public string EnlargeText
        {
            get { return _enlargeText; }
            set
            {
                _enlargeText = value;
                OnPropertyChanged("EnlargeText");
            }
        }

        public ICommand EnlargeCommand { get; private set; }

        /// <summary>
        /// 設定放大倍數按鈕已按的次數 (EnlargeTimes 的索引)
        /// </summary>
        public void SetPressCount(int count)
        {
            // The index wraps by modulo, so three entries and count 4 give 1. A null or empty list
            // forces 0.
            _pressCount = EnlargeTimes == null || EnlargeTimes.Length == 0 ? 0 : count % EnlargeTimes.Length;
        }

        protected virtual void OnEnlargePressed()
        {
        }
    }
}
