using System;
using System.Windows;
using QTouch.Servies;

namespace QTouch.ViewModel.UserControl
{
    /// <summary>
    /// 依 demo code 自動產生的選項與腳位畫面
    /// </summary>
    public class AutoGenerationViewModel : DemoCodeViewModelBase
    {
        private Visibility _autoGenerationVisibility = Visibility.Collapsed;

        public AutoGenerationViewModel(string bodyName, string demoCodePath)
            : base(bodyName, demoCodePath)
        {
        }

        public Visibility AutoGenerationVisibility
        {
            get { return _autoGenerationVisibility; }
            set
            {
                _autoGenerationVisibility = value;
                OnPropertyChanged("AutoGenerationVisibility");
            }
        }

        /// <summary>
        /// 換了 demo code, 畫面重建選項與腳位
        /// </summary>
        public Action<DemoCodeItem> DemoCodeChanged { get; set; }

        /// <summary>
        /// 腳位設定改變, 畫面重建腳位
        /// </summary>
        public Action<DemoCodeItem> IoSettingsChanged { get; set; }

        protected override void OnDemoCodeChanged(DemoCodeItem demoCode)
        {
            // When no view has set the action, the change is dropped silently.
            DemoCodeChanged?.Invoke(demoCode);
        }
    }
}
