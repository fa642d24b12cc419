using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Zallevia.SimplePropertyGrid;
using Zallevia.CPX.Control.View.PropertyEditorVMs;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// IO-Port type filter.
    /// </summary>
    public enum IOViewIOType
    {
        /// <summary>
        /// Module input.
        /// </summary>
        Input,
        /// <summary>
        /// Module output.
        /// </summary>
        Output,
    }

    /// <summary>
    /// Converts a dependency property to a windows point.
    /// </summary>
    /// <param name="relativeTo">Dependency property to be converted.</param>
    /// <returns>Converted windows point of the specified dependency property.</returns>
    internal delegate Point GetMousePosition(IInputElement relativeTo);
}
