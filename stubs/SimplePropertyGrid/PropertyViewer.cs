// Stand-in for the property-grid control library that the views use, written from the views' calls.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Zallevia.SimplePropertyGrid
{
    /// <summary>
    /// One property row: the name on the left, the value (an editor or a text) beside it.
    /// </summary>
    public class PropertyViewer : ContentControl
    {
        protected readonly DockPanel panel = new DockPanel();
        private readonly TextBlock nameText = new TextBlock { MinWidth = 150 };
        private readonly ContentControl valueContent = new ContentControl();

        public PropertyViewer()
        {
            DockPanel.SetDock(nameText, Dock.Left);
            panel.Children.Add(nameText);
            panel.Children.Add(valueContent);
            Content = panel;
        }

        public string PropertyName
        {
            get { return nameText.Text; }
            set { nameText.Text = value; }
        }

        public object PropertyValue
        {
            get { return valueContent.Content; }
            set { valueContent.Content = value; }
        }
    }

    /// <summary>
    /// A property row with a check box in front, bound to the view model's IsActive.
    /// </summary>
    public class CheckablePropertyViewer : PropertyViewer
    {
        public CheckablePropertyViewer(ICheckablePropertyViewerVM vm)
        {
            var check = new CheckBox();
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsActive") { Source = vm, Mode = BindingMode.TwoWay });
            DockPanel.SetDock(check, Dock.Left);
            panel.Children.Insert(0, check);
        }
    }
}
