/*
 * Shows the force settings of the module given as DataContext, as an input section and an output
 * section of channel editors. When the DataContext changes, the view unhooks ChannelChanged from
 * the previous module and hooks it on the new one. Each ChannelChanged then rebuilds both sections
 * from scratch. A DataContext that is not a ModuleInstance collapses the view and leaves it
 * without a module.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zallevia.CPX;
using Zallevia.CPX.Control.Model;
using Zallevia.CPX.Control.View.PropertyEditorVMs;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaktionslogik für ForceView.xaml
    /// </summary>
    public partial class ForceView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The module whose ChannelChanged is currently subscribed; it is null until a
        /// ModuleInstance is set, and every rebuild reads from it.
        /// </summary>
        ModuleInstance moduleInstance;

        public ForceView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ForceView_DataContextChanged);
        }

        /// <summary>
        /// Moves the ChannelChanged subscription from the old module to the new one, then rebuilds
        /// the grid.
        /// </summary>
        void ForceView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (moduleInstance != null)
            {
                // Removing with a new delegate works because delegates with the same target and
                // method compare equal; without it the old module would keep rebuilding this grid.
                moduleInstance.ChannelChanged -= new EventHandler(Description_ChannelChanged);
            }
            moduleInstance = this.DataContext as ModuleInstance;
            if (moduleInstance != null)
            {
                moduleInstance.ChannelChanged += new EventHandler(Description_ChannelChanged);
                UpdateGrid();

            }
            else
            {
                // Collapses without clearing the sections, so their previous items stay but are
                // hidden.
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        void Description_ChannelChanged(object sender, EventArgs e)
        {
            UpdateGrid();
        }

        /// <summary>
        /// Shown when the module has any input or output. Both sections are cleared and refilled,
        /// with 2CI2DO modules taking their mapped force channel lists instead of the plain
        /// settings.
        /// </summary>
        private void UpdateGrid()
        {
            // With 0 inputs and 2 outputs the sum is 2 and the view shows; with 0 and 0 it
            // collapses, yet both sections are still cleared and refilled below.
            if ((moduleInstance.Channel.OutputCount + moduleInstance.Channel.InputCount) > 0)
            {
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Collapsed;

            }

            this.sectionInputs.Items.Clear();
            this.sectionOutputs.Items.Clear();
            if (!(moduleInstance is ModuleInstance2CI2DO))
            {
                foreach (IOChannel ioc in moduleInstance.ChannelSettings.ForceIChannels)
                {
                    this.sectionInputs.Items.Add(PropertyEditorTools.GetIOPropertyControl(ioc));
                }
                foreach (IOChannel ioc in moduleInstance.ChannelSettings.ForceOChannels)
                {
                    this.sectionOutputs.Items.Add(PropertyEditorTools.GetIOPropertyControl(ioc));
                }
            }
            else
            {
                // This cast cannot give null, because the is check above sends every other type to
                // the first branch.
                foreach (IOChannel ioc in (moduleInstance as ModuleInstance2CI2DO).MappedForceIChannels)
                {
                    this.sectionInputs.Items.Add(PropertyEditorTools.GetIOPropertyControl(ioc));
                }
                foreach (IOChannel ioc in (moduleInstance as ModuleInstance2CI2DO).MappedForceOChannels)
                {
                    this.sectionOutputs.Items.Add(PropertyEditorTools.GetIOPropertyControl(ioc));
                }

            }
        }
    }
}
