/*
 * Shows the image for the module bound as DataContext, using ImageManager to pick it. A
 * DataContext that is not a ModuleInstance leaves the previous image in place.
 */
using System.Windows.Controls;
using Zallevia.CPX;
using Zallevia.CPX.Control;
using Zallevia.CPX.CI;
using System.Windows;
using Zallevia.CPX.Control.View;
using Zallevia.CPX.Control.View.PropertyEditorVMs;
using Zallevia.CPX.Control.View.Converter;


namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaktionslogik für CatalogEntry.xaml
    /// </summary>
    public partial class CatalogEntry : UserControl
    {
        public CatalogEntry()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(CatalogEntry_DataContextChanged);
        }

        void CatalogEntry_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ModuleInstance mi = this.DataContext as ModuleInstance;
            if (mi != null)
            {
                moduleImage.Source = ImageManager.GetImageFromModule(mi);
            }
        }

    }
}
