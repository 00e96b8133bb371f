/*
 * Wraps a parameterless Action as a WPF ICommand that ignores its parameter and can always run.
 * CanExecuteChanged handlers are passed straight to CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace QTouch.Command
{
    /// <summary>
    /// 將動作包裝成 ICommand
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Always true, so controls bound to this command are never disabled by it.
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
