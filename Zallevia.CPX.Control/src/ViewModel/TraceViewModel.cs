using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.IniParser;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Zallevia.CPX.Control.ViewModel
{
    /// <summary>
    /// Trace entry view model class.
    /// </summary>
    public class TraceEntryViewModel : ViewModelBase
    {
        public TraceEntryViewModel(System.TimeSpan time, System.TimeSpan uptime, string Module, string Channel, string Error, bool first)
        {
            // Converts a device-relative time to wall clock: with uptime 10 min and entry time 2
            // min, the entry is shown as now minus 8 min.
            Time = (System.DateTime.Now - uptime + time).ToString();
            this.Module = Module;
            this.Channel = Channel;
            this.Error = Error;
            if (first)
            {
                // The first entry is marked as the system start.
                Comment = CpxStrings.Trace_SystemStart;
            }
        }

        public string Time { get; set; }
        public string Module { get; set; }
        public string Channel { get; set; }
        public string Error { get; set; }

        public string Comment { get; set; }
    }

    /// <summary>
    /// Trace window view model class.
    /// </summary>
    /// <remarks>
    /// This trace view model class handles all data related with the trace page.
    /// </remarks>
    public class TraceViewModel : ViewModelBase
    {
        #region fields

        /// <summary>
        /// Overflow indicator.
        /// </summary>
        private bool _overflow;

        /// <summary>
        /// Flag defining if the trace is stopped.
        /// </summary>
        private bool _stopped;

        /// <summary>
        /// Flag defining if the trace shall refresh automatically.
        /// </summary>
        private bool _isAutoRefresh;

        /// <summary>
        /// Auto refresh timer.
        /// </summary>
        private readonly DispatcherTimer _autoRefreshTimer;

        private Style _dataGridStyle;

        private System.Action _clear;



        private System.Action _update;
        #endregion fields

        #region constructor

        /// <summary>
        /// Trace view model constructor.
        /// </summary>
        public TraceViewModel(CPXIniParser iniParser)
        {
            if (iniParser == null)
            {
                throw new System.ArgumentNullException("iniParser");
            }

            _iniParser = iniParser;

            // Setup clear command.
            ClearTraceCommand = new DelegateCommand(() =>
            {
            }, () => false);

            // Setup refresh command.
            RefreshTraceCommand = new DelegateCommand(() =>
            {
            }, () => false);

            // Prepare logical tree.
            Entries = new ObservableCollection<TraceEntryViewModel>();

            // Create auto refresh timer.
            _autoRefreshTimer = new DispatcherTimer();
            // Polls once per second, but only while IsAutoRefresh is true.
            _autoRefreshTimer.Interval = System.TimeSpan.FromMilliseconds(1000);
            _autoRefreshTimer.Tick += OnAutoRefreshTimerTick;
        }
        #endregion constructor

        #region properties

        /// <summary>
        /// Trace list view model.
        /// </summary>
        public ObservableCollection<TraceEntryViewModel> Entries { get; private set; }

        /// <summary>
        /// System uptime.
        /// </summary>
        public string Uptime
        {
            get { return _uptime; }
            set
            {
                if (_uptime != value)
                {
                    _uptime = value;
                    OnPropertyChanged("Uptime");
                }
            }
        }

        /// <summary>
        /// Trace overflow indicator.
        /// </summary>
        public bool Overflow
        {
            get
            {
                return _overflow;
            }
            set
            {
                if (_overflow != value)
                {
                    _overflow = value;
                    OnPropertyChanged("Overflow");
                }
            }
        }

        /// <summary>
        /// Trace stopped indicator.
        /// </summary>
        public bool Stopped
        {
            get
            {
                return _stopped;
            }
            set
            {
                if (_stopped != value)
                {
                    _stopped = value;
                    OnPropertyChanged("Stopped");
                }
            }
        }

        /// <summary>
        /// Flag defining if the the trace refresh shall be triggered automatically. 
        /// </summary>
        public bool IsAutoRefresh
        {
            get { return _isAutoRefresh; }
            set
            {
                if (_isAutoRefresh != value)
                {
                    _isAutoRefresh = value;

                    // The timer runs only while auto refresh is on; it is created stopped.
                    if (_isAutoRefresh)
                    {
                        _autoRefreshTimer.Start();
                    }
                    else
                    {
                        _autoRefreshTimer.Stop();
                    }

                    OnPropertyChanged("IsAutoRefresh");
                }
            }
        }

        /// <summary>
        /// Trace data grid style.
        /// </summary>
        public Style DataGridStyle
        {
            get { return _dataGridStyle; }
            // Raises the change notification on every set, even when the value is unchanged.
            set { _dataGridStyle = value; OnPropertyChanged("DataGridStyle"); }
        }

        /// <summary>
        /// Clear trace command.
        /// </summary>
        public DelegateCommand ClearTraceCommand { get; set; }

        /// <summary>
        /// Refresh trace command.
        /// </summary>
        public DelegateCommand RefreshTraceCommand { get; set; }

        #endregion properties

        #region methods

        /// <summary>
        /// Converts error number to error message.
        /// </summary>
        /// <param name="errornumber">Error number.</param>
        /// <returns>Error message.</returns>
        public string ErrorNumberToString(int errornumber)
        {
            var error = _iniParser.ErrorCodes.FirstOrDefault(x => x.Id == errornumber);
            if (error != null)
            {
                // Formats as "number - messages", for example "130 - <message>".
                return string.Format("{0} - {1}", errornumber, error.Messages);
            }
            else
            {
                // Unknown error numbers produce an empty string, not an exception.
                return string.Empty;
            }
            
        }

        #endregion methods

        #region event handlers
    
        /// <summary>
        /// Eventhandler fo auto refresh timer tick.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        /// <remarks>Fires a delegate command if activated.</remarks>
        private void OnAutoRefreshTimerTick(object sender, System.EventArgs e)
        {
            // Trigger command directly. --> This seems like a crutch but there is no other way for doing cyclic command execution.
            if (RefreshTraceCommand.CanExecute(null))
            {
                RefreshTraceCommand.Execute(null);
            }
        }

        /// <summary>
        /// "-" is shown until an uptime has been set.
        /// </summary>
        private string _uptime = "-";

        private readonly CPXIniParser _iniParser;

        #endregion event handlers
    }
}
