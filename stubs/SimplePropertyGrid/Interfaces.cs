// Stand-in for the property-grid control library that the views use, written from the views' calls.
using System.Collections;
using System.Collections.Generic;

namespace Zallevia.SimplePropertyGrid
{
    /// <summary>
    /// View model of a TextBoxEditor: the text shown and the text edited.
    /// </summary>
    public interface ITextBoxEditorVM
    {
        string DisplayText { get; }
        string EditText { get; set; }
    }

    /// <summary>
    /// View model of a CheckBoxEditor.
    /// </summary>
    public interface ICheckBoxEditorVM
    {
        string Caption { get; }
        bool Value { get; set; }
    }

    /// <summary>
    /// View model of a MultiCheckBoxEditor: one check box per item.
    /// </summary>
    public interface IMultiCheckBoxEditorVM
    {
        List<ICheckBoxEditorVM> Items { get; }
    }

    /// <summary>
    /// View model of a ComboBoxEditor.
    /// </summary>
    public interface IComboBoxEditorVM
    {
        IEnumerable Items { get; }
        object SelectedItem { get; set; }
    }

    /// <summary>
    /// View model of the check box of a CheckablePropertyViewer.
    /// </summary>
    public interface ICheckablePropertyViewerVM
    {
        bool IsActive { get; set; }
    }
}
