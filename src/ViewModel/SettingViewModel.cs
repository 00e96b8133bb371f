/*
 * Edits the countdown seconds and scan count as a live preview: each setter passes the new value
 * to the owner at once through its change action. OK sets IsOk before closing. Cancel() puts back
 * the values given to the constructor through the same setters, so the owner is told about the
 * restore as well.
 */
using System;
using System.Windows.Input;
using QTouch.Command;
using QTouch.enums;

namespace QTouch.ViewModel
{
    /// <summary>
    /// 倒數秒數與掃描次數的設定; 每次變更立即交給呼叫者, 沒有按 OK 就還原
    /// </summary>
    public class SettingViewModel : ViewModelBase
    {
        private readonly int _originalCountDownValue;
        private readonly int _originalScanTimesValue;
        private int _countDownValue;
        private int _scanTimesValue;

        public SettingViewModel(int countDownValue, int scanTimesValue, UiDiplayMode uiDisplayMode)
        {
            // The fields are written directly, so no change action fires during construction; the
            // original values are kept for Cancel().
            _originalCountDownValue = _countDownValue = countDownValue;
            _originalScanTimesValue = _scanTimesValue = scanTimesValue;
            OkCommand = new RelayCommand(() =>
            {
                IsOk = true;
                CloseWindwoAction?.Invoke();
            });
            // This command only closes the window: IsOk stays false and the values are not
            // restored here.
            CancelCommand = new RelayCommand(() => CloseWindwoAction?.Invoke());
        }

        public int CountDownValue
        {
            get { return _countDownValue; }
            set
            {
                _countDownValue = value;
                OnPropertyChanged("CountDownValue");
                CountDownValueChangedAction?.Invoke(value);
            }
        }

        public int ScanTimesValue
        {
            get { return _scanTimesValue; }
            set
            {
                _scanTimesValue = value;
                OnPropertyChanged("ScanTimesValue");
                ScanTimesValueChangedAction?.Invoke(value);
            }
        }

        public bool IsOk { get; private set; }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public Action CloseWindwoAction { get; set; }

        public Action<int> CountDownValueChangedAction { get; set; }

        public Action<int> ScanTimesValueChangedAction { get; set; }

        public void Cancel()
        {
            CountDownValue = _originalCountDownValue;
            ScanTimesValue = _originalScanTimesValue;
        }
    }
}
