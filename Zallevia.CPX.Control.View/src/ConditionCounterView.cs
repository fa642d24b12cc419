/*
 * Lists a module's condition counters as name/value rows, one per counter. The control is visible
 * only while the bound module reports HasConditionCounters. It follows the DataContext by moving
 * its ListChanged subscription from the old module's ConditionCounters to the new one's. The grid
 * is rebuilt on every list change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zallevia.CPX;
using Zallevia.SimplePropertyGrid;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaktionslogik für ConditionCounterView.xaml
    /// </summary>
    public partial class ConditionCounterView : UserControl
    {
        ModuleInstance moduleInstance;

        public ConditionCounterView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ConditionCounterView_DataContextChanged);
        }

        void ConditionCounterView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (moduleInstance != null)
            {
                // Unsubscribes from the old module's list so its changes stop rebuilding this
                // view.
                moduleInstance.ConditionCounters.ListChanged -= new SelectableList<UInt64>.SelectableListChangedHandler(ConditionCounters_ListChanged);
            }
            moduleInstance = this.DataContext as ModuleInstance;
            if (moduleInstance != null)
            {
                moduleInstance.ConditionCounters.ListChanged += new SelectableList<UInt64>.SelectableListChangedHandler(ConditionCounters_ListChanged);
                UpdateGrid();

            }
            else
            {

                this.Visibility = System.Windows.Visibility.Collapsed;

            }
        }

        void ConditionCounters_ListChanged(SelectableList<UInt64> list)
        {
	        UpdateGrid();
        }

        private void UpdateGrid()
        {
	        if (moduleInstance.HasConditionCounters)
	        {
	            this.Visibility = System.Windows.Visibility.Visible;
	        }
	        else
	        {
	            this.Visibility = System.Windows.Visibility.Collapsed;

	        }

	        // Rows are cleared even when the control is about to be collapsed, so no stale
	        // counters remain.
	        this.sectionConditionCounters.Items.Clear();
	        if (moduleInstance.HasConditionCounters)
	        {
	            for (int i = 0; i < moduleInstance.ConditionCounters.Count; i++)
	            {
		            PropertyViewer pe = new PropertyViewer();

                    // Counter i is labelled with the name of ForceOChannels[i], so that list needs
                    // at least as many entries as there are counters. For example, counters [5,
                    // 12] give two rows valued "  5" and "  12".
                    pe.PropertyName = moduleInstance.ChannelSettings.ForceOChannels[i].Name;
		            pe.PropertyValue = "  " + moduleInstance.ConditionCounters[i].ToString();
		            sectionConditionCounters.Items.Add(pe);
                }
            }
        }
    }
}
