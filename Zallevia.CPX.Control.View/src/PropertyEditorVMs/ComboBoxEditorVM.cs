/*
 * Combo-box view model for a selection parameter. Items are the parameter's text entries, and the
 * selection is the entry whose Index equals the parameter's value. Setting the selection stores
 * that entry's Index.
 */
using Zallevia.CPX.IniParser;
using Zallevia.SimplePropertyGrid;
using System;
using System.Collections;
using System.Linq;

namespace Zallevia.CPX.Control.View.PropertyEditorVMs
{
    class ComboBoxEditorVM : ViewModelBase, IComboBoxEditorVM
    {
        private ParameterInstance parameter;

        public ComboBoxEditorVM(ParameterInstance parameter)
        {
            this.parameter = parameter;
            // The subscription lets value changes made elsewhere refresh the displayed selection.
            this.parameter.ValueChanged += parameter_ValueChanged;
        }

        public IEnumerable Items
        {
            get { return this.parameter.Text.Items; }
        }

        public object SelectedItem
        {
            get
            {
                // This returns null when no entry's Index matches the stored value, and the combo
                // box then shows no selection.
                return (Items as System.Collections.Generic.List<CPXIniParamTextEntry>).FirstOrDefault(i => i.Index == this.parameter.Value);
            }
            set
            {
                this.parameter.Value = (value as CPXIniParamTextEntry).Index;
            }
        }

        private void parameter_ValueChanged(object sender, EventArgs e)
        {
            FirePropertyChanged("SelectedItem");
        }
    }
}
