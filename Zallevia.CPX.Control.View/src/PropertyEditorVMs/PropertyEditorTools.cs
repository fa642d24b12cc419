/*
 * Builds property-grid controls. Parameters get an editor chosen by their INI format, I/O channels
 * get a checkable editor chosen by bit size, and a helper matches INI modules to CI module info.
 */
using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.Control.Model;
using Zallevia.CPX.IniParser;
using Zallevia.SimplePropertyGrid;
using System.Windows;
using System.Windows.Controls;

namespace Zallevia.CPX.Control.View.PropertyEditorVMs
{
    public static class PropertyEditorTools
    {

        public static UIElement GetParameterPropertyControl(this ParameterInstance param)
        {
            System.Windows.Controls.Control editor = null;

            // Selection and Bitmask get a labelled combo box or multi-checkbox, and every other
            // format falls through to a labelled text box.
            switch (param.IniParamDesc.Format)
            {
                case CPXIniParamFormat.Selection:
                    editor = new ComboBoxEditor(new ComboBoxEditorVM(param));
                    return new PropertyViewer() { PropertyName = param.Name, PropertyValue = editor };

                case CPXIniParamFormat.Bitmask:
                    editor = new MultiCheckBoxEditor(new CheckBoxEditorVM(param));
                    return new PropertyViewer() { PropertyName = param.Name, PropertyValue = editor };
                // A mask of bitmasks becomes a group headed by the parameter name. Each
                // sub-parameter goes through this same method, so nested formats are handled
                // recursively.
                case CPXIniParamFormat.MaskOfBitmask:
                    var propGroupViewer = new PropertyGroupViewer { Header = param.Name };
                    foreach (var subParam in param.SubParameters)
                    {
                        propGroupViewer.Items.Add(subParam.GetParameterPropertyControl());
                    }
                    return propGroupViewer;
                // A table of bitmasks stacks its sub-parameter controls with no header or label of
                // its own.
                case CPXIniParamFormat.TableOfBitmask:
                    var sp = new StackPanel();
                    foreach (var subParam in param.SubParameters)
                    {
                        sp.Children.Add(subParam.GetParameterPropertyControl());
                    }

                    return sp;

                default:
                    editor = new TextBoxEditor(new TextBoxParameterEditorVM(param));
                    return new PropertyViewer() { PropertyName = param.Name, PropertyValue = editor };
            }

        }

        public static UIElement GetIOPropertyControl(IOChannel io)
        {
            // A single-bit channel is edited with a checkbox, and any other size with a text box.
            // Both are wrapped in a checkable viewer that shares the editor's view model.
            if (io.Size == 1)
            {
                var vm = new CheckBoxIOEditorVM(io);
                return new CheckablePropertyViewer(vm) { PropertyName = io.Name, PropertyValue = new CheckBoxEditor(vm) };

            }
            else
            {
                var vm = new TextBoxIOEditorVM(io);
                return new CheckablePropertyViewer(vm) { PropertyName = io.Name, PropertyValue = new TextBoxEditor(vm) };
            }
        }

        public static bool Compare(this CPXIniModule iniModule, CI.CIModuleInfo ciModule)
        {
            // Modules match only when both Code and Subcode are equal.
            return iniModule.Code == ciModule.Code && iniModule.Subcode == ciModule.Subcode;
        }
    }
}
