/*
 * Combo-box view model over a selectable string list. It forwards selection in both directions and
 * raises SelectedItem when the list reports a new selection.
 */
using Zallevia.SimplePropertyGrid;
using System.Collections;

namespace Zallevia.CPX.Control.View.PropertyEditorVMs
{
    internal class ComboBoxGenericEditorVM : ViewModelBase, IComboBoxEditorVM
    {
        private SelectableList<string> parameter;

        public ComboBoxGenericEditorVM(SelectableList<string> parameter)
        {
            this.parameter = parameter;
            this.parameter.SelectedItemChanged += parameter_SelectedItemChanged;
        }

        void parameter_SelectedItemChanged(SelectableList<string> list, string item)
        {
            FirePropertyChanged("SelectedItem");
        }

        public IEnumerable Items
        {
            get { return this.parameter; }
        }

        public object SelectedItem
        {
            get
            {
                return this.parameter.SelectedItem;
            }
            set
            {
                // A value that is not a string becomes null through the as cast.
                this.parameter.SelectedItem = value as string;
            }
        }
    }
}
