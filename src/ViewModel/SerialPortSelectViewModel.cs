/*
 * Holds the serial port names and the chosen index for a port picker dialog. Neither command
 * checks the selection: OK and Cancel only forward to the owner's OkAction and CancelAction,
 * leaving the owner to act on SelectedIndex, even when it falls outside SerialPorts.
 */
using System;
using System.Windows.Input;
using QTouch.Command;

namespace QTouch.ViewModel
{
    public class SerialPortSelectViewModel : ViewModelBase
    {
        private string[] _serialPorts;
        private int _selectedIndex;

        public SerialPortSelectViewModel()
        {
            OkCommand = new RelayCommand(() => OkAction?.Invoke());
            CancelCommand = new RelayCommand(() => CancelAction?.Invoke());
        }

        public string[] SerialPorts
        {
            get { return _serialPorts; }
            set
            {
                _serialPorts = value;
                OnPropertyChanged("SerialPorts");
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public Action OkAction { get; set; }

        public Action CancelAction { get; set; }
    }
}
