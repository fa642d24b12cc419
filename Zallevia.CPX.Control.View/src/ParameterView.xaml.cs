/*
 * Fills the sections of a property grid with editor controls for the parameters of the
 * ModuleInstance set as DataContext. The grid is rebuilt whenever the DataContext changes or the
 * module raises ParameterListChanged. The moduleInstance field remembers which module the handler
 * is attached to, so the handler can be moved when the DataContext changes. The rebuild first
 * empties every section and then sorts parameters into sections. A ModuleInstance2CI2DO uses its
 * own module and per-channel lists plus extra display objects, while other modules are sorted by
 * parameter address type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zallevia.SimplePropertyGrid;
using Zallevia.CPX.Control.View.PropertyEditorVMs;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for ParameterView.xaml
    /// </summary>
    public partial class ParameterView : UserControl
    {        
        /// <summary>
        /// Assigned module instance.
        /// </summary>
        ModuleInstance moduleInstance;

        /// <summary>
        /// Creates a new ParameterView.
        /// </summary>
        public ParameterView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ParameterView_DataContextChanged);
        }

        /// <summary>
        /// Loads the data display according to the assigned module instance.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParameterView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach from the previous module before replacing the field; otherwise the old module
            // would still trigger reloads of this view. Removing a freshly built delegate works
            // because delegates compare equal by target and method.
            if (moduleInstance != null)
                moduleInstance.ParameterListChanged -= new EventHandler(moduleInstance_ParameterListChanged);
            // The as-cast yields null for any DataContext that is not a ModuleInstance, which
            // sends control to the clearing branch.
            moduleInstance = this.DataContext as ModuleInstance;
            if (moduleInstance != null)
            {
                moduleInstance.ParameterListChanged += new EventHandler(moduleInstance_ParameterListChanged);
                loadPropertyList();
            }
            else
            {
                // With no module, the sections are emptied but no handler stays attached, so the
                // grid stays blank until a new module is assigned.
                foreach (PropertyGridSection section in propertyGridParameter.Items)
                {
                    section.Items.Clear();
                }
            }
        }

        /// <summary>
        /// Changes the parameter categorisation according to the assigned module and updates the data display.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void moduleInstance_ParameterListChanged(object sender, EventArgs e)
        {
            loadPropertyList();
        }

        /// <summary>
        /// Changes the parameter categorisation according to the assigned module and updates the data display.
        /// </summary>
        private void loadPropertyList()
        {
            // Every section is emptied first because each reload appends controls; without this,
            // each ParameterListChanged would duplicate all entries.
            foreach (PropertyGridSection section in propertyGridParameter.Items)
            {
                section.Items.Clear();
            }

            if (moduleInstance == null)
            {
                return;
            }

            // Modules other than ModuleInstance2CI2DO are sorted by their flat Parameters list,
            // and the 2CI2DO module by its own grouped lists in the else branch.
            if (!(moduleInstance is ModuleInstance2CI2DO))
            {
                // module input, output and input/output register
                foreach (var parameter in moduleInstance.Parameters)
                {
                    // For a ModuleInstanceCPI, the ids 0x200 to 0x203 each go to their own line
                    // section and skip the type switch via continue. Any other id falls through to
                    // the address-type switch below.
                    if (moduleInstance is ModuleInstanceCPI)
                    {
                        switch (parameter.IniParamDesc.Id)
                        {
                            case 0x200:
                                sectionLine1.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                                continue;
                            case 0x201:
                                sectionLine2.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                                continue;
                            case 0x202:
                                sectionLine3.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                                continue;
                            case 0x203:
                                sectionLine4.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                                continue;
                        }
                    }
                    // A parameter whose address type is none of Input, Output or Module gets no
                    // control and is not shown.
                    switch (parameter.IniParamAddress.Type)
                    {
                        case CPXIniParamType.Input:
                            {
                                sectionInputs.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                            }
                            break;
                        case CPXIniParamType.Output:
                            {
                                sectionOutputs.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                            }
                            break;
                        case CPXIniParamType.Module:
                            {
                                sectionModule.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                            }
                            break;
                    }
                }
            }
            else
            {
                // Sections are filled in a fixed order: module parameters first, then channel 0
                // and channel 1 parameters, then the custom display objects appended after each
                // channel's configurable parameters.
                foreach (var parameter in ((ModuleInstance2CI2DO)moduleInstance).ParametersModule)
                {
                    sectionModule.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                }
                // channel 0
                foreach (var parameter in ((ModuleInstance2CI2DO)moduleInstance).ParametersCh0)
                {
                    sectionCh0.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                }
                // channel 1
                foreach (var parameter in ((ModuleInstance2CI2DO)moduleInstance).ParametersCh1)
                {
                    sectionCh1.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                }
                // custom parameters, not configurable
                foreach (var param in ((ModuleInstance2CI2DO)moduleInstance).ObjectsDisplay.Where(x => x.Channel == 0))
                {
                    // Custom display objects get a plain text editor and are disabled when
                    // ReadOnly. Only objects with Channel 0 or 1 are shown, so any other channel
                    // value is dropped.
                    sectionCh0.Items.Add(new PropertyViewer()
                    {
                        PropertyName = param.Name.ToString(),
                        PropertyValue = new TextBoxEditor(new TextBoxCustom2CI2DOEditorVM(param)),
                        IsEnabled = !param.ReadOnly,
                    });
                }
                foreach (var param in ((ModuleInstance2CI2DO)moduleInstance).ObjectsDisplay.Where(x => x.Channel == 1))
                {
                    sectionCh1.Items.Add(new PropertyViewer()
                    {
                        PropertyName = param.Name.ToString(),
                        PropertyValue = new TextBoxEditor(new TextBoxCustom2CI2DOEditorVM(param)),
                        IsEnabled = !param.ReadOnly,
                    });
                }
            }
        }
    }
}
