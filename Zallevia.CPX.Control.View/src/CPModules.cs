/*
 * Shows a property grid of CP module selectors, but only when the DataContext is a
 * ModuleInstanceCPI; for any other module, or none, the control collapses. A DataContext change
 * moves the ParameterListChanged subscription to the new module and rebuilds the grid. Each later
 * parameter-list change rebuilds it again, so the rows always reflect the current module. The grid
 * layout must already provide at least four sections, one per subaxis.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zallevia.CPX;
using Zallevia.CPX.Control;
using Zallevia.SimplePropertyGrid;
using Zallevia.CPX.Control.View.PropertyEditorVMs;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaktionslogik für CPModules.xaml
    /// </summary>
    public partial class CPModules : UserControl
    {
        ModuleInstance moduleInstance;

        public CPModules()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(CPIModules_DataContextChanged);
        }

        void CPIModules_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the previous module so its later changes no longer rebuild this view.
            if (moduleInstance != null)
            {
                moduleInstance.ParameterListChanged -= new EventHandler(moduleInstance_ParameterListChanged);
            }
            moduleInstance = this.DataContext as ModuleInstance;
            if (moduleInstance != null)
            {
                moduleInstance.ParameterListChanged += new EventHandler(moduleInstance_ParameterListChanged);
                updateCPModules();
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        void moduleInstance_ParameterListChanged(object sender, EventArgs e)
        {
            updateCPModules();
        }

        private void updateCPModules()
        {
            if (!(moduleInstance is ModuleInstanceCPI))
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Visible;

                // Each of the first four grid items must be a PropertyGridSection; each one is
                // cleared and then refilled, so repeated updates never stack duplicate rows.
                for (int subaxis = 0; subaxis < 4; ++subaxis)
                {
                    PropertyGridSection propertyGridSection = propertyGrid.Items[subaxis] as PropertyGridSection;
                    propertyGridSection.Items.Clear();
                    for (int moduleSetting = 0; moduleSetting < 4; ++moduleSetting)
                    {
                        // Each editor gets its own view model keyed by subaxis and setting. For
                        // example, subaxis 2 and moduleSetting 3 produce a row "CP Module 3" in
                        // the third section, bound to CPISelectorVM(…, 2, 3).
                        ComboBoxEditor comboBoxEditor = new ComboBoxEditor(new CPISelectorVM(moduleInstance.IniParser, this.DataContext as ModuleInstanceCPI, subaxis, moduleSetting));
                        propertyGridSection.Items.Add(new PropertyViewer { PropertyName = "CP Module " + moduleSetting, PropertyValue = comboBoxEditor });
                    }
                }

            }
        }
    }
}
