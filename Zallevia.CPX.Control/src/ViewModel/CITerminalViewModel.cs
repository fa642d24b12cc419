/*
 * Holds the state of a command terminal view: the list of sent commands, the text being typed, and
 * two logging flags. Setters raise change notifications only when the value actually changes.
 * ClearCommand empties the list, while SendCommand is created with a can-execute check that
 * returns false.
 */
using System.Collections.ObjectModel;

namespace Zallevia.CPX.Control.ViewModel
{
    /// <summary>
    /// Terminal view model class.
    /// </summary>
    public class CITerminalViewModel : ViewModelBase
    {
        private bool _isLogAll;
        private System.Action _send;
        private string _input;
        private bool _logNextCommand;
        private bool _isLogAllAvailable;

        public CITerminalViewModel()
        {
            // Created once and never replaced, so views stay bound to the same instance that
            // ClearCommand empties.
            CommandsSent = new ObservableCollection<string>();

            ClearCommand = new DelegateCommand(() =>
            {
                CommandsSent.Clear();
            });

            SendCommand = new DelegateCommand(() =>
            {
            }, () => false);
        }

        public ObservableCollection<string> CommandsSent { get; private set; }

        public bool IsLogAll
        {
            get
            {
                return _isLogAll;
            }
            set
            {
                if (_isLogAll == value) return;
                _isLogAll = value;
                OnPropertyChanged("IsLogAll");
            }
        }

        public bool LogNextCommand
        {
            get
            {
                return _logNextCommand;
            }
            set
            {
                if (_logNextCommand == value) return;
                _logNextCommand = value;
                OnPropertyChanged("LogNextCommand");
            }
        }

        public string Input
        {
            get { return _input; }
            set
            {
                if (_input == value) return;
                _input = value;
                OnPropertyChanged("Input");
                // Re-evaluates SendCommand's availability on every text change, so bound controls
                // update.
                SendCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsLogAllAvailable
        {
            get
            {
                return _isLogAllAvailable;
            }
            set
            {
                if (_isLogAllAvailable == value) return;
                _isLogAllAvailable = value;
                // Turning availability off also clears IsLogAll, which raises its own notification
                // before the one for IsLogAllAvailable.
                if (!_isLogAllAvailable)
                {
                    IsLogAll = false;
                }
                OnPropertyChanged("IsLogAllAvailable");
            }
        }

        public DelegateCommand ClearCommand { get; set; }
        public DelegateCommand SendCommand { get; set; }
    }
}
