// Stand-in for the property-grid control library that the views use, written from the views' calls.
using System.Windows.Controls;
using System.Windows.Data;

namespace Zallevia.SimplePropertyGrid
{
    /// <summary>
    /// Text box that edits EditText; DisplayText is its tool tip.
    /// </summary>
    public class TextBoxEditor : TextBox
    {
        public TextBoxEditor(ITextBoxEditorVM vm)
        {
            DataContext = vm;
            SetBinding(TextProperty, new Binding("EditText") { Mode = BindingMode.TwoWay });
            SetBinding(ToolTipProperty, new Binding("DisplayText") { Mode = BindingMode.OneWay });
        }
    }

    /// <summary>
    /// Check box that edits Value, with Caption as its text.
    /// </summary>
    public class CheckBoxEditor : CheckBox
    {
        public CheckBoxEditor(ICheckBoxEditorVM vm)
        {
            DataContext = vm;
            SetBinding(ContentProperty, new Binding("Caption") { Mode = BindingMode.OneWay });
            SetBinding(IsCheckedProperty, new Binding("Value") { Mode = BindingMode.TwoWay });
        }
    }

    /// <summary>
    /// One CheckBoxEditor per item of the view model.
    /// </summary>
    public class MultiCheckBoxEditor : ItemsControl
    {
        public MultiCheckBoxEditor(IMultiCheckBoxEditorVM vm)
        {
            DataContext = vm;
            foreach (var item in vm.Items)
            {
                Items.Add(new CheckBoxEditor(item));
            }
        }
    }

    /// <summary>
    /// Combo box over Items that edits SelectedItem.
    /// </summary>
    public class ComboBoxEditor : ComboBox
    {
        public ComboBoxEditor(IComboBoxEditorVM vm)
        {
            DataContext = vm;
            SetBinding(ItemsSourceProperty, new Binding("Items") { Mode = BindingMode.OneWay });
            SetBinding(SelectedItemProperty, new Binding("SelectedItem") { Mode = BindingMode.TwoWay });
        }
    }
}
