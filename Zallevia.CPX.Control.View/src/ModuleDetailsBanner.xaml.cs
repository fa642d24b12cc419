/*
 * Shows the image of the module in the DataContext each time the DataContext changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for ModuleDetailsBanner.xaml
    /// </summary>
    public partial class ModuleDetailsBanner : UserControl
    {
        public ModuleDetailsBanner()
        {
            InitializeComponent();
            this.DataContextChanged += ModuleDetailsBanner_DataContextChanged;
        }

        void ModuleDetailsBanner_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var module = this.DataContext as ModuleInstance;
            // A DataContext that is not a module leaves the previously shown image in place.
            if (module != null)
            {
                moduleImage.Source = ImageManager.GetImageFromModule(module);
            }
        }
    }
}
