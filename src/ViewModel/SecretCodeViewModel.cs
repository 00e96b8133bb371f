/*
 * Backs the engineering-mode password dialog: OK sends the client name and code to
 * SecretCode.Verify, and Cancel only closes. The caller reads IsPassVerify and IsInternalEngineer
 * once CloseAction has run; both stay false unless a verification succeeds.
 */
using System;
using System.Windows.Input;
using Nyquest.Core;
using QTouch.Command;
using QTouch.Servies;

namespace QTouch.ViewModel
{
    /// <summary>
    /// 工程模式的密碼; 由 SDK 驗證
    /// </summary>
    public class SecretCodeViewModel : ViewModelBase
    {
        private string _clientName = string.Empty;
        private string _code = string.Empty;

        public SecretCodeViewModel()
        {
            OkCommand = new RelayCommand(Verify);
            CancelCommand = new RelayCommand(() => CloseAction?.Invoke());
        }

        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                OnPropertyChanged("ClientName");
            }
        }

        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                OnPropertyChanged("Code");
            }
        }

        public bool IsPassVerify { get; private set; }

        public bool IsInternalEngineer { get; private set; }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public Action CloseAction { get; set; }

        private void Verify()
        {
            var level = SecretCode.Verify(ClientName, Code);
            if (level == SecretCodeLevel.None)
            {
                // A wrong code keeps the dialog open and leaves both flags unchanged, so the user
                // can try again.
                MessageService.Show("The code is not correct.", false);
                return;
            }

            IsPassVerify = true;
            // Any level other than None passes; only InternalEngineer also sets the engineer flag.
            IsInternalEngineer = level == SecretCodeLevel.InternalEngineer;
            CloseAction?.Invoke();
        }
    }
}
