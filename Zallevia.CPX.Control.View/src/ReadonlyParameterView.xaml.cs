/*
 * Lists a module's read-only parameters as disabled editors, built with the same factory as the
 * editable views. The list is rebuilt on every DataContext change.
 */
using System.Windows;
using System.Windows.Controls;
using Zallevia.CPX.Control.View.PropertyEditorVMs;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for ReadonlyParameterView.xaml
    /// </summary>
    public partial class ReadonlyParameterView : UserControl
    {
        private ModuleInstance moduleInstance;

        public ReadonlyParameterView()
        {
            InitializeComponent();
            this.DataContextChanged += ModuleParameterView_DataContextChanged;
        }

        void ModuleParameterView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            moduleInstance = this.DataContext as ModuleInstance;
            if (moduleInstance != null)
            {
                // Items are cleared only when a new module arrives. A non-module DataContext hides
                // the view but keeps the old items.
                sectionReadOnly.Items.Clear();

                foreach (var param in moduleInstance.ReadOnlyParameters)
                {
                    var c = param.GetParameterPropertyControl();
                    // Disabling the returned element also disables any nested editors, because WPF
                    // passes IsEnabled down to child elements.
                    c.IsEnabled = false;
                    sectionReadOnly.Items.Add(c);
                }
                this.Visibility = Visibility.Visible;
            }
            else
            {
                this.Visibility = Visibility.Hidden;
            }

        }
    }
}
