/*
 * Code-behind for the I/O details control. It only loads its XAML layout and leaves all content to
 * bindings.
 */
using Zallevia.CPX.Control.Resources;
using System.Windows;
using System.Windows.Controls;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for IOViewDetails.xaml
    /// </summary>
    public partial class IOViewDetails : UserControl
    {
        public IOViewDetails()
        {
            InitializeComponent();
        }
    }
}
