/*
 * Base for pages that pick a demo code and its options for one chip body. The list is read from a
 * folder at construction, and SaveGuiInfo gathers the current state through the view's SaveOptions
 * callback. LoadGuiInfo applies saved state and reselects the item, and Build compiles the
 * selected code. Derived classes learn of every selection made through SelectedDemoCode via
 * OnDemoCodeChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Nyquest.QFile;
using QTouch.Servies;

namespace QTouch.ViewModel.UserControl
{
    /// <summary>
    /// Demo code body 的選項: 選擇 demo code 與其選項, 存成 .t8x / .tnx 並建置
    /// </summary>
    public abstract class DemoCodeViewModelBase : ViewModelBase
    {
        private DemoCodeItem _selectedDemoCode;

        protected DemoCodeViewModelBase(string bodyName, string demoCodePath)
        {
            CurrentBodyName = bodyName;
            DemoCodeList = DemoCodeManager.GetDemoCodeList(demoCodePath);
            if (DemoCodeList.Count > 0)
            {
                // The field is set directly so the abstract OnDemoCodeChanged is not called from
                // the constructor, before derived handlers are set up.
                _selectedDemoCode = DemoCodeList[0];
            }
        }

        public string CurrentBodyName { get; set; }

        public List<DemoCodeItem> DemoCodeList { get; private set; }

        public DemoCodeItem SelectedDemoCode
        {
            get { return _selectedDemoCode; }
            set
            {
                _selectedDemoCode = value;
                OnPropertyChanged("SelectedDemoCode");
                OnDemoCodeChanged(value);
            }
        }

        public bool IsInternalEngineerMode { get; set; }

        /// <summary>
        /// 由畫面把目前的選項 (與腳位) 值寫入 T8xGuiInfo
        /// </summary>
        public Action<T8xGuiInfo> SaveOptions { get; set; }

        /// <summary>
        /// 使用者在畫面改了選項或腳位
        /// </summary>
        public Action OptionsModified { get; set; }

        public T8xGuiInfo SaveGuiInfo()
        {
            // DemoCode is null when nothing is selected.
            var info = new T8xGuiInfo { BodyName = CurrentBodyName, DemoCode = SelectedDemoCode?.Name };
            SaveOptions?.Invoke(info);
            return info;
        }

        public void LoadGuiInfo(T8xGuiInfo guiInfo, bool keepIoSettings)
        {
            var demoCode = DemoCodeList.Find(d => d.Name == guiInfo.DemoCode);
            if (demoCode == null)
            {
                // A saved name that is missing from the list leaves the current selection and
                // values untouched.
                return;
            }

            // Values are loaded into the item before it is selected, so the change handler already
            // sees the loaded values.
            DemoCodeManager.LoadGuiInfo(demoCode, guiInfo, keepIoSettings);
            SelectedDemoCode = demoCode;
        }

        public void RestoreDefaultValue()
        {
            DemoCodeList.ForEach(DemoCodeManager.RestoreDefaultValue);
            if (DemoCodeList.Count > 0)
            {
                // Reselecting the first item raises the change again even if it was already
                // selected, so the view redraws with the defaults.
                SelectedDemoCode = DemoCodeList[0];
            }
        }

        /// <summary>
        /// 在背景執行緒建置; 選項值由畫面執行緒取得
        /// </summary>
        public bool Build(string dir, string name, Action<int> progress)
        {
            if (SelectedDemoCode == null)
            {
                return false;
            }

            T8xGuiInfo info = null;
            // Dispatcher.Invoke blocks until SaveGuiInfo has run on the UI thread, where the
            // view's callback reads its controls.
            Application.Current.Dispatcher.Invoke(new Action(() => info = SaveGuiInfo()));
            progress(10);
            // Progress reports 10 once the options are captured; DemoCodeManager reports the rest.
            return DemoCodeManager.Build(SelectedDemoCode, info, dir, name, progress);
        }

        protected abstract void OnDemoCodeChanged(DemoCodeItem demoCode);
    }
}
