/*
 * Shows the image of the ModuleInstance set as its DataContext. The image is redrawn whenever that
 * module raises ChannelChanged. When the DataContext is replaced, the subscription moves from the
 * old module to the new one.
 */
using System.Windows;
using System.Windows.Controls;
using System;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for SystemViewEntry.xaml
    /// </summary>
    public partial class SystemViewEntry : UserControl
    {
        public SystemViewEntry()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SystemViewEntry_DataContextChanged);
        }

        private void SystemViewEntry_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ModuleInstance oldModule = e.OldValue as ModuleInstance;
            if (oldModule != null)
            {
                // Detaching from the old module stops it from updating this control after it has
                // been swapped out.
                oldModule.ChannelChanged -= new EventHandler(module_ChannelChanged);
            }

            ModuleInstance module = this.DataContext as ModuleInstance;

            if (module != null)
            {
                module.ChannelChanged += new EventHandler(module_ChannelChanged);
                // Calling the handler once at once shows the image for the new module's current
                // state, without waiting for its first event; the null EventArgs are never read.
                module_ChannelChanged(this, null);
            }
        }

        void module_ChannelChanged(object sender, EventArgs e)
        {
            ModuleInstance module = this.DataContext as ModuleInstance;

            if (module != null)
            {
                moduleImage.Source = ImageManager.GetImageFromModule(module);
            }
        }
    }
}
