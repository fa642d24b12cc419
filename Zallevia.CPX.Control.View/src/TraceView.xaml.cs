using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for TraceView.xaml
    /// </summary>
    public partial class TraceView : UserControl
    {
        /// <summary>
        /// Trace log.
        /// </summary>
        private Trace _Trace;
        /// <summary>
        /// Trace log.
        /// </summary>
        public Trace Trace
        {
            get { return _Trace; }
            set {
                _Trace = value;
                // Setting DataContext as well lets the data grid bind to the trace without a
                // separate binding source.
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Timer for automatic update of trace window.
        /// </summary>
        DispatcherTimer refreshTimer;

        /// <summary>
        /// Creates a new TraceView.
        /// </summary>
        public TraceView()
        {
            InitializeComponent();

            // The timer is created stopped; it only runs while the AutoRefresh box is checked, so
            // the trace is not polled unless asked for.
            refreshTimer = new DispatcherTimer();
            // One tick per second, so with auto refresh on the grid is at most one second behind
            // the trace.
            refreshTimer.Interval = TimeSpan.FromMilliseconds(1000);
            refreshTimer.Tick += new EventHandler(refreshTimer_Tick);
        }

        /// <summary>
        /// Calls Update() assigned with trace after the timer interval.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void refreshTimer_Tick(object sender, EventArgs e)
        {
            // A DispatcherTimer ticks on the UI thread, so the update can touch bound data
            // directly; this assumes Trace has been set before auto refresh is switched on.
            _Trace.Update();
        }

        /// <summary>
        /// Calls Trace.Update() assigned with trace. This updates the data displayed in the data grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Button_Click(object sender, RoutedEventArgs e)
        {
            _Trace.Update();
        }

        /// <summary>
        /// Switches on automatic trace update.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AutoRefresh_Checked(object sender, RoutedEventArgs e)
        {
            // The box is two-state here, so IsChecked always has a value; the same handler serves
            // both checking and unchecking.
            if (AutoRefresh.IsChecked.Value)
            {
                refreshTimer.Start();
            }
            else
            {
                refreshTimer.Stop();
            }
        }

        /// <summary>
        /// Uncheck and disable automatic trace update.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unchecking first keeps the box in step with the stopped timer, so a reloaded view
            // does not show auto refresh as on while nothing ticks.
            AutoRefresh.IsChecked = false;
            refreshTimer.Stop();
        }

        /// <summary>
        /// Calls Trace.Clear() to clear the collection of all trace messages.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Button_Click_1(object sender, RoutedEventArgs e)
        {
            _Trace.Clear();
        }
    }
}
