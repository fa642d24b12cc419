/*
 * Adapts a ParameterInstance for a text-box editor. The edit text is parsed by the parameter, and
 * a parse failure is shown as a warning. The parameter's ValueChanged event refreshes the bound
 * texts.
 */
using System;
using Zallevia.SimplePropertyGrid;
using System.Windows;
using Zallevia.CPX.Control.Resources;

namespace Zallevia.CPX.Control.View.PropertyEditorVMs
{
    class TextBoxParameterEditorVM : ViewModelBase, ITextBoxEditorVM
    {
        private ParameterInstance parameter;

        public TextBoxParameterEditorVM(ParameterInstance parameter)
        {
            this.parameter = parameter;
            this.parameter.ValueChanged += new EventHandler(parameter_ValueChanged);
        }

        public string DisplayText
        {
            get
            {
                // The read-only display and the edit field show the same string.
                return EditText;
            }
        }

        public string EditText
        {
            get
            {
                return parameter.ToString();
            }
            set
            {
                string errorMessage;
                // The setter raises no change notification itself; any refresh of the text comes
                // through parameter_ValueChanged.
                if (parameter.TryParse(value, out errorMessage) == false)
                {
                    MessageBox.Show(errorMessage, CpxStrings._InvalidValue, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        void parameter_ValueChanged(object sender, EventArgs e)
        {
            FirePropertyChanged("DisplayText");
            FirePropertyChanged("EditText");
        }
    }
}
