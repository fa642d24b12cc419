using CPXControl;
using System.Collections.Generic;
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
            DataContext = this;
        }

        public ObservableCollection<ModuleInstance> Data {
            get
            {
                if(CpxSystem == null)
                    return null;

                // Each read copies Modules into a new collection, so the grid only sees changes
                // when PropertyChanged for Data is raised.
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
                _CpxSystem = value;
                CpxSystem.Modules.ListChanged += new SelectableList<ModuleInstance>.SelectableListChangedHandler(Modules_ListChanged);
                CpxSystem.Modules.SelectedItemChanged += new SelectableList<ModuleInstance>.SelectableItemChangedHandler(Modules_SelectedItemChanged);
                // Raises the Data change once so the grid rebinds to the newly assigned system.
                Modules_ListChanged(CpxSystem.Modules);
            }
        }

        void Modules_SelectedItemChanged(SelectableList<ModuleInstance> list, ModuleInstance item){
            dataGrid.SelectedItem = item;
        }

        private void Modules_ListChanged(SelectableList<ModuleInstance> list)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Data"));
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the update when both indices already match, so a selection pushed in from
            // Modules_SelectedItemChanged is not sent back. An index of -1 means no row is
            // selected.
            if (CpxSystem.Modules.SelectedIndex != dataGrid.SelectedIndex && dataGrid.SelectedIndex != -1 )
                CpxSystem.Modules.Select(CpxSystem.Modules[dataGrid.SelectedIndex]);
        }

        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row is numbered 0.
            e.Row.Header = e.Row.GetIndex().ToString();
        }

        private void dataGrid_Drop(object sender, DragEventArgs e)
        {
            ModuleInstance mod = e.Data.GetData(typeof(ModuleInstance)) as ModuleInstance;
            if (mod != null)
            {
                // The dropped module serves as a template; a new instance is added.
                ModuleInstanceFactory factory = new ModuleInstanceFactory(CpxSystem);
                CpxSystem.Modules.Add(factory.CreateInstance(mod));
            }
        }

        private void userControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
                CpxSystem.Modules.Remove(CpxSystem.Modules.SelectedItem);            
        }
    }
}
