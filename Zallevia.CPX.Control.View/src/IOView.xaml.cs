/*
 * Hosts one input and one output detail view model and rebuilds both whenever the assigned
 * system's Modules collection changes. Assigning a system does not rebuild them by itself, so they
 * first fill on the next change to that collection.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for IOView.xaml
    /// </summary>
    public partial class IOView : UserControl
    {
        private CPXSystem _CpxSystem;

        public CPXSystem CpxSystem
        {
            get { return _CpxSystem; }
            // Each assignment moves the subscription to the new system's Modules list; a null
            // value would throw.
            set
            {
                if (_CpxSystem != null)
                    _CpxSystem.Modules.CollectionChanged -= Modules_CollectionChanged;
                _CpxSystem = value;
                _CpxSystem.Modules.CollectionChanged += Modules_CollectionChanged;
            }
        }

        public IOViewDetailsVM Inputs { get; set; }
        public IOViewDetailsVM Outputs { get; set; }

        public IOView()
        {
            InitializeComponent();
            Inputs = new IOViewDetailsVM(IOViewIOType.Input);
            Outputs = new IOViewDetailsVM(IOViewIOType.Output);
            // The control is its own DataContext, so the XAML can bind to Inputs and Outputs
            // directly.
            DataContext = this;
        }


        /// <summary>
        /// Both sides are rebuilt from the whole list on every change, whatever kind of change it
        /// is.
        /// </summary>
        private void Modules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Inputs.Update(_CpxSystem.Modules);
            Outputs.Update(_CpxSystem.Modules);
        }
    }
}
