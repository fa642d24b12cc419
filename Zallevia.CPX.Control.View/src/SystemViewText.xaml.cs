/*
 * A WPF control that lists a CPXSystem's modules in a data grid and keeps the grid's selection
 * matched to the system's SelectedModule in both directions. Setting CpxSystem moves the
 * subscriptions from the old system to the new one and announces a change to Data. Each read of
 * Data builds a fresh copy of the module list. Dropping a ModuleInstance adds a factory-made
 * instance, and the Delete key removes the selected module.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for SystemViewText.xaml
    /// </summary>
    public partial class SystemViewText : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private CPXSystem _CpxSystem;

        public SystemViewText()
        {
            InitializeComponent();
            // Makes bindings in the markup resolve against this control's own properties, such as
            // Data.
            DataContext = this;
        }

        public ObservableCollection<ModuleInstance> Data {
            get
            {
                if(CpxSystem == null)
                    return null;

                // Each read returns a new copy, so the grid gets a new collection after every
                // "Data" notification, and edits to the copy never reach CpxSystem.Modules.
                return new ObservableCollection<ModuleInstance>(CpxSystem.Modules);
            }
        }

        public CPXSystem CpxSystem
        {
            get
            {
                return _CpxSystem;
            }
            set
            {
                // Detaches from the previous system first, so its later changes no longer update
                // this control.
                if (_CpxSystem != null)
                {
                    _CpxSystem.Modules.CollectionChanged -= new NotifyCollectionChangedEventHandler(Modules_CollectionChanged);
                    _CpxSystem.PropertyChanged -= new PropertyChangedEventHandler(CpxSystem_PropertyChanged);
                }
                _CpxSystem = value;
                CpxSystem.Modules.CollectionChanged += new NotifyCollectionChangedEventHandler(Modules_CollectionChanged);
                CpxSystem.PropertyChanged += new PropertyChangedEventHandler(CpxSystem_PropertyChanged);
                // The arguments are ignored by the handler, so passing null just raises the "Data"
                // change at once for the new system.
                Modules_CollectionChanged(CpxSystem.Modules, null);
            }
        }

        void CpxSystem_PropertyChanged(object sender, PropertyChangedEventArgs e){
            // Other property names are ignored.
            if (e.PropertyName == "SelectedModule")
                dataGrid.SelectedItem = CpxSystem.SelectedModule;
        }

        private void Modules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Data"));
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the update when both indices already match, so a selection pushed in from
            // CpxSystem_PropertyChanged is not sent back. An index of -1 means no row is
            // selected.
            if (CpxSystem.SelectedModuleIndex != dataGrid.SelectedIndex && dataGrid.SelectedIndex != -1 )
                CpxSystem.SelectedModule = CpxSystem.Modules[dataGrid.SelectedIndex];
        }

        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Headers use the zero-based row index, so the first row shows "0".
            e.Row.Header = e.Row.GetIndex().ToString();
        }

        private void dataGrid_Drop(object sender, DragEventArgs e)
        {
            // A drop carrying anything other than a ModuleInstance yields null and adds nothing.
            ModuleInstance mod = e.Data.GetData(typeof(ModuleInstance)) as ModuleInstance;
            if (mod != null)
            {
                ModuleInstanceFactory factory = new ModuleInstanceFactory(CpxSystem);
                // The dropped module only serves as the template: the list gets the factory's
                // result, built for this system, not the dropped object.
                CpxSystem.Modules.Add(factory.CreateInstance(mod));
            }
        }

        private void userControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
                CpxSystem.Modules.Remove(CpxSystem.SelectedModule);            
        }
    }
}
