/*
 * Shows editors for a module's fail-safe outputs, rebuilt whenever the bound module raises
 * ChannelChanged. Visibility follows whether the module's channel has any outputs. A
 * ModuleInstance2CI2DO supplies its MappedFailSafeOChannels, and every other module supplies
 * ChannelSettings.FailSafeOChannels. IsActive enables or disables the editors without rebuilding
 * them.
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
    /// Interaktionslogik für FailSafeView.xaml
    /// </summary>
    public partial class FailSafeView : UserControl
    {
        ModuleInstance moduleInstance;

        public FailSafeView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(FailSafeView_DataContextChanged);
        }

        void FailSafeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (moduleInstance != null)
            {
                // Detaches from the previous module so only the current one drives updates.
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
                this.Visibility = System.Windows.Visibility.Collapsed;

            }
        }

        void Description_ChannelChanged(object sender, EventArgs e)
        {
            UpdateGrid();
        }

        private void UpdateGrid()
        {
            // OutputCount decides visibility; for example, a module with zero outputs collapses
            // this view.
            if (moduleInstance.Channel.OutputCount > 0)
            {
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Collapsed;

            }

            // The list is rebuilt from scratch on each change, so edits made in old rows have to
            // be held by the channel objects themselves.
            this.sectionOutputs.Items.Clear();
            if (!(moduleInstance is ModuleInstance2CI2DO))
            {
                foreach (IOChannel ioc in moduleInstance.ChannelSettings.FailSafeOChannels)
                {
                    this.sectionOutputs.Items.Add(PropertyEditorTools.GetIOPropertyControl(ioc));
                }
            }
            else
            {
	            // This module type exposes its own mapped list of fail-safe outputs in place of
	            // the generic channel settings.
	            foreach (IOChannel ioc in (moduleInstance as ModuleInstance2CI2DO).MappedFailSafeOChannels)
	            {
		            this.sectionOutputs.Items.Add(PropertyEditorTools.GetIOPropertyControl(ioc));
	            }

            }
        }

        public bool IsActive
        {

            get { return sectionOutputs.IsEnabled; }
            // Disabling the section blocks edits on every output row while leaving them visible.
            set { sectionOutputs.IsEnabled = value; }
        }
    }
}
