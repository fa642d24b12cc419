using System.Windows.Controls;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for ModuleDetails.xaml
    /// </summary>
    public partial class ModuleDetails : UserControl
    {
        public ModuleDetails()
        {
            InitializeComponent();
        }
    }
}
