/*
 * Shows the program's dialogs under a fixed Q-Touch caption. Standard message boxes cover
 * information, errors and yes/no questions. Custom windows owned by the main window handle
 * centered messages and a warning with a don't-show-today option.
 */
using System.Windows;
using QTouch.View;
using QTouch.ViewModel;

namespace QTouch.Servies
{
    public static class MessageService
    {
        private const string Caption = "Q-Touch";


        public static void Show(string message, bool forceCenter = false)
        {
            // Messages containing Scan All, or any shown with forceCenter, use a centered modal
            // dialog owned by the main window.
            if (message.Contains("Scan All") | forceCenter)
            {
                var dialog = new MessageBoxCenterOk(message, Caption);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
            }
            else
                MessageBox.Show(message, Caption);
        }

        public static void ShowError(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static MessageBoxResult ShowYesNoBox(string message, MessageBoxImage icon = MessageBoxImage.None)
        {
            return MessageBox.Show(message, Caption, MessageBoxButton.YesNo, icon);
        }

        public static MessageBoxResult ShowYesNoCancelBox(string message, MessageBoxImage icon = MessageBoxImage.None)
        {
            return MessageBox.Show(message, Caption, MessageBoxButton.YesNoCancel, icon);
        }

        /// <summary>
        /// Blocks until the window closes, then reports the checkbox state through dontShowToday;
        /// the view model receives the en-US culture name.
        /// </summary>
        public static void ShowWarningMessageWithDateOption(string message, out bool dontShowToday)
        {
            var viewModel = new MessageBoxWithOptionViewModel(message, Caption, "en-US",
                MessageBoxType.Warning, MessageBoxButtonType.Ok, MessageBoxOption.DontShowToday);

            var window = new MessageBoxWithOption(viewModel);
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();

            dontShowToday = viewModel.DateOptionChecked;
        }
    }
}
