/*
 * Drives a custom message box with an icon, localised button texts, optional No and Cancel buttons
 * and an optional checkbox for not showing the message again today. The culture name, such as
 * en-US or zh-TW, selects the texts, and the box, button and option types select the icon and
 * which controls appear. Each button command records which button was clicked and then calls
 * CloseWindowAction, which the window must supply for the box to close. ClickedButton and
 * DateOptionChecked remain readable after the box closes.
 */
using QTouch.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using QTouch.Command;

namespace QTouch.ViewModel
{
    public class MessageBoxWithOptionViewModel : ViewModelBase
    {
        /// <summary>
        /// Texts are looked up by exact culture name; any other culture finds no entry and leaves
        /// the related text null.
        /// </summary>
        private Dictionary<string, string> _cultureDateMessageMapping = new Dictionary<string, string>()
        {
            {"en-US", "Don't show this message today." },
            {"zh-TW", "今天不再顯示此訊息" },
            {"zh-CN", "今天不再显示此信息" }
        };
        private Dictionary<string, string> _cultureOkMapping = new Dictionary<string, string>()
        {
            {"en-US", "OK" },
            {"zh-TW", "確定" },
            {"zh-CN", "确定" },
        };
        private Dictionary<string, string> _cultureYesMapping = new Dictionary<string, string>()
        {
            {"en-US", "Yes" },
            {"zh-TW", "是(Y)" },
            {"zh-CN", "是(Y)" },
        };
        private Dictionary<string, string> _cultureNoMapping = new Dictionary<string, string>()
        {
            {"en-US", "No" },
            {"zh-TW", "否(N)" },
            {"zh-CN", "否(N)" },
        };
        private Dictionary<string, string> _cultureCancelMapping = new Dictionary<string, string>()
        {
            {"en-US", "Cancel" },
            {"zh-TW", "取消" },
            {"zh-CN", "取消" },
        };
        private string _windowTitle;
        private BitmapSource _icon = null;
        private string _message;
        private string _dateOptionMessage;
        private bool _dateOptionChecked;
        private string _okText;
        private string _noText;
        private string _cancelText;
        private Visibility _dateOptionVisibility;
        private Visibility _noButtonVisibility;
        private Visibility _cancelButtonVisibility;


        /// <summary>
        /// Fields are written directly rather than through the properties, so no PropertyChanged
        /// events fire while the object is built; the commands are created last.
        /// </summary>
        public MessageBoxWithOptionViewModel(string message, string caption, string cultureString, MessageBoxType msgType, MessageBoxButtonType msgButtonType, MessageBoxOption msgOption)
        {
            InitializeIcon(msgType);
            _message = message;
            _windowTitle = caption;
            InitializeButtons(cultureString, msgButtonType);
            InitializeOption(cultureString, msgOption);
            OkCommand = new RelayCommand(Ok);
            NoCommand = new RelayCommand(No);
            CancelCommand = new RelayCommand(Cancel);
            ShowDeviceHelpCommand = new RelayCommand(ShowDeviceHelp);
        }

        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap creates, which belongs to the caller.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private void InitializeIcon(MessageBoxType msgType)
        {
            string iconName = string.Empty;
            // Types without a case leave the icon name empty, so the method returns and Icon stays
            // null.
            switch (msgType)
            {
                case MessageBoxType.Error:
                    iconName = "MsgBox_Error";
                    break;
                case MessageBoxType.Warning:
                    iconName = "MsgBox_Warning";
                    break;
                case MessageBoxType.Information:
                    iconName = "MsgBox_Info";
                    break;
                case MessageBoxType.Question:
                    iconName = "MsgBox_Question";
                    break;
            }
            if (string.IsNullOrEmpty(iconName))
                return;
            var bitmap = Resources.ResourceManager.GetObject(iconName) as Bitmap;
            var hBitmap = bitmap.GetHbitmap();
            _icon = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // The handle is released right after the WPF BitmapSource has been built from it.
            DeleteObject(hBitmap);
        }

        /// <summary>
        /// The OK button doubles as Yes for YesNo and YesNoCancel, so ClickedButton.Ok then means
        /// Yes; this class gives the OK button no visibility property of its own.
        /// </summary>
        private void InitializeButtons(string cultureString, MessageBoxButtonType msgBtnType)
        {
            string okStr;
            _cultureOkMapping.TryGetValue(cultureString, out okStr);
            string yesStr;
            _cultureYesMapping.TryGetValue(cultureString, out yesStr);
            string noStr;
            _cultureNoMapping.TryGetValue(cultureString, out noStr);
            string cancelStr;
            _cultureCancelMapping.TryGetValue(cultureString, out cancelStr);

            // Button types without a case leave both visibility fields at their default, Visible,
            // and all button texts null.
            switch (msgBtnType)
            {
                case MessageBoxButtonType.Ok:
                    _okText = okStr;
                    _noButtonVisibility = Visibility.Collapsed;
                    _cancelButtonVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButtonType.OkCancel:
                    _okText = okStr;
                    _cancelText = cancelStr;
                    _noButtonVisibility = Visibility.Collapsed;
                    _cancelButtonVisibility = Visibility.Visible;
                    break;
                case MessageBoxButtonType.YesNo:
                    _okText = yesStr;
                    _noText = noStr;
                    _noButtonVisibility = Visibility.Visible;
                    _cancelButtonVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButtonType.YesNoCancel:
                    _okText = yesStr;
                    _noText = noStr;
                    _cancelText = cancelStr;
                    _noButtonVisibility = Visibility.Visible;
                    _cancelButtonVisibility = Visibility.Visible;
                    break;
            }
        }

        private void InitializeOption(string cultureString, MessageBoxOption msgOption)
        {
            string msgStr = string.Empty;
            if (_cultureDateMessageMapping.TryGetValue(cultureString, out msgStr))
            {
                _dateOptionMessage = msgStr;
            }
            // The checkbox is shown only for DontShowToday, while its text is set whenever the
            // culture is known, even when the checkbox is hidden.
            _dateOptionVisibility = msgOption == MessageBoxOption.DontShowToday ? Visibility.Visible : Visibility.Collapsed;
        }

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                if (_windowTitle == value)
                    return;
                _windowTitle = value;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }

        public BitmapSource Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (_message == value)
                    return;
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public string DateOptionMessage
        {
            get => _dateOptionMessage;
            set
            {
                if (_dateOptionMessage == value)
                    return;
                _dateOptionMessage = value;
                OnPropertyChanged(nameof(DateOptionMessage));
            }
        }

        /// <summary>
        /// Holds the checkbox state; this class stores it but never acts on it.
        /// </summary>
        public bool DateOptionChecked
        {
            get => _dateOptionChecked;
            set
            {
                if (_dateOptionChecked == value)
                    return;
                _dateOptionChecked = value;
                OnPropertyChanged(nameof(DateOptionChecked));
            }
        }

        public string OkText
        {
            get => _okText;
            set
            {
                if (_okText == value)
                    return;
                _okText = value;
                OnPropertyChanged(nameof(OkText));
            }
        }

        public string NoText
        {
            get => _noText;
            set
            {
                if (_noText == value)
                    return;
                _noText = value;
                OnPropertyChanged(nameof(NoText));
            }
        }

        public string CancelText
        {
            get => _cancelText;
            set
            {
                if (_cancelText == value)
                    return;
                _cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }

        public Visibility DateOptionVisibility
        {
            get => _dateOptionVisibility;
            set
            {
                if (_dateOptionVisibility == value)
                    return;
                _dateOptionVisibility = value;
                OnPropertyChanged(nameof(DateOptionVisibility));
            }
        }

        public Visibility NoButtonVisibility
        {
            get => _noButtonVisibility;
            set
            {
                if (_noButtonVisibility == value)
                    return;
                _noButtonVisibility = value;
                OnPropertyChanged(nameof(NoButtonVisibility));
            }
        }

        public Visibility CancelButtonVisibility
        {
            get => _cancelButtonVisibility;
            set
            {
                if (_cancelButtonVisibility == value)
                    return;
                _cancelButtonVisibility = value;
                OnPropertyChanged(nameof(CancelButtonVisibility));
            }
        }

        public ICommand OkCommand { get; set; }
        public ICommand NoCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ShowDeviceHelpCommand { get; set; }

        /// <summary>
        /// Both actions start null and every command tolerates that: without CloseWindowAction, a
        /// click records the button but nothing closes.
        /// </summary>
        public Action CloseWindowAction { get; set; } = null;
        public Action ShowDeviceHelpAction { get; set; } = null;
        /// <summary>
        /// Set only by Ok, No and Cancel; ShowDeviceHelp leaves it unchanged.
        /// </summary>
        public ClickedButton ClickedButton { get; protected set; }

        /// <summary>
        /// Each choice is recorded before closing, so the value is already set when the window goes
        /// away.
        /// </summary>
        private void Ok()
        {
            ClickedButton = ClickedButton.Ok;
            CloseWindowAction?.Invoke();
        }

        private void No()
        {
            ClickedButton = ClickedButton.No;
            CloseWindowAction?.Invoke();
        }

        private void Cancel()
        {
            ClickedButton = ClickedButton.Cancel;
            CloseWindowAction?.Invoke();
        }

        /// <summary>
        /// The help action runs first, then the window is asked to close.
        /// </summary>
        private void ShowDeviceHelp()
        {
            ShowDeviceHelpAction?.Invoke();
            CloseWindowAction?.Invoke();
        }
    }
}
