/*
 * Demo-code options for the NY8TM52D body, reading its demo codes from a fixed folder. Selection
 * changes are published as a DemoCodeChanged event carrying the item, instead of through an
 * action.
 */
using System;
using System.Windows;
using Nyquest.QFile;
using QTouch.Servies;

namespace QTouch.ViewModel.UserControl
{
    /// <summary>
    /// NY8TM52D 的簡易選項
    /// </summary>
    public class NY8TM52DOptionsViewModel : DemoCodeViewModelBase
    {
        private Visibility _ny8tm52dEasyOptionVisibility = Visibility.Collapsed;

        public NY8TM52DOptionsViewModel()
            : base("NY8TM52D", @"data\DemoCodes\NY8TM52D")
        {
        }

        public event EventHandler<DemoCodeChangedEventArgs> DemoCodeChanged;

        public Visibility NY8TM52DEasyOptionVisibility
        {
            get { return _ny8tm52dEasyOptionVisibility; }
            set
            {
                _ny8tm52dEasyOptionVisibility = value;
                OnPropertyChanged("NY8TM52DEasyOptionVisibility");
            }
        }

        /// <summary>
        /// NY8TM52D 沒有腳位設定, 只載入選項
        /// </summary>
        public void LoadGuiInfo(T8xGuiInfo guiInfo)
        {
            // Passing true keeps the current I/O settings as they are.
            LoadGuiInfo(guiInfo, true);
        }

        protected override void OnDemoCodeChanged(DemoCodeItem demoCode)
        {
            // The sender is this view model, so subscribers can tell which page changed.
            DemoCodeChanged?.Invoke(this, new DemoCodeChangedEventArgs(demoCode));
        }
    }
}
