// Stand-in for the property-grid control library that the views use, written from the views' calls.
using System.Windows.Controls;

namespace Zallevia.SimplePropertyGrid
{
    /// <summary>
    /// The grid: a list of PropertyGridSection items.
    /// </summary>
    public class PropertyGrid : ItemsControl
    {
    }

    /// <summary>
    /// A section of the grid: a list of property rows (or plain texts).
    /// </summary>
    public class PropertyGridSection : ItemsControl
    {
    }

    /// <summary>
    /// A group of property rows under a header.
    /// </summary>
    public class PropertyGroupViewer : GroupBox
    {
        private readonly ItemsControl items = new ItemsControl();

        public PropertyGroupViewer()
        {
            Content = items;
        }

        public ItemCollection Items
        {
            get { return items.Items; }
        }
    }
}
