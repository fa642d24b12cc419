/*
 * Shows editors for a module's idle-mode output channels. The module comes from the DataContext,
 * and the list is rebuilt each time that module raises ChannelChanged.
 */
using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.Control.View.PropertyEditorVMs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for IdleModeView.xaml
    /// </summary>
    public partial class IdleModeView : UserControl
    {
        private ModuleInstance moduleInstance;

        public IdleModeView()
        {
            InitializeComponent();
            this.DataContextChanged += IdleModeView_DataContextChanged;
        }

        void IdleModeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the previous module stops its channel events from rebuilding this
            // view after the DataContext has moved on.
            if (moduleInstance != null) { moduleInstance.ChannelChanged -= Description_ChannelChanged; }
            moduleInstance = this.DataContext as ModuleInstance;
            if (moduleInstance != null)
            {
                moduleInstance.ChannelChanged += Description_ChannelChanged;
                UpdateGrid();
            }
            else
            {
                // Any DataContext that is not a ModuleInstance hides the view and leaves no module
                // subscribed.
                this.Visibility = Visibility.Hidden;
            }
        }

        private void Description_ChannelChanged(object sender, EventArgs e)
        {
            UpdateGrid();
        }

        private void UpdateGrid()
        {
            // The view is shown only when the module has outputs. The item list below is rebuilt
            // either way.
            if (moduleInstance.Channel.OutputCount > 0)
            {
                this.Visibility = Visibility.Visible;
            }
            else
            {
                this.Visibility = Visibility.Hidden;
            }
            sectionOutputs.Items.Clear();

            // ModuleInstance2CI2DO supplies its own mapped idle output list, and that list is used
            // instead of the channel settings' list.
            if (!(moduleInstance is ModuleInstance2CI2DO))
            {
                foreach (var io in moduleInstance.ChannelSettings.IdleOChannels)
                {
                    sectionOutputs.Items.Add(PropertyEditorTools.GetIOPropertyControl(io));
                }
            }
            else
            {
                foreach (var io in (moduleInstance as ModuleInstance2CI2DO).MappedIdleOChannels)
                {
                    sectionOutputs.Items.Add(PropertyEditorTools.GetIOPropertyControl(io));
                }
            }
        }

        /// <summary>
        /// Enables or disables the whole output section without changing its contents.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return sectionOutputs.IsEnabled;
            }
            set
            {
                sectionOutputs.IsEnabled = value;
            }
        }
    }
}
