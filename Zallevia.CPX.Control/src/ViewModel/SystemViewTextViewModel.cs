/*
 * Backs a tabular view of a CPXSystem's modules, exposing the system's module collection directly
 * along with column visibility flags, a grid style and a read-only switch. Add builds a new
 * instance through ModuleInstanceFactory and appends it unless the view is read-only. As the
 * collection changes, the handler subscribes to or unsubscribes from each module's property
 * changes, and any such change is reported as a change of Modules.
 */
namespace Zallevia.CPX.Control.ViewModel
{
  using System;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Windows;


  public class SystemViewTextViewModel : ViewModelBase
  {
    private bool _showModuleIndexColumn;

    private bool _showTypeColumn;

    private bool _showInputsColumn;

    private bool _showOutputsColumn;

    private bool _showDiagnosisColumn;

    private bool _showDescriptionColumn;

    private Style _dataGridStyle;

    private bool _isReadOnly;
    
    public CPXSystem CpxSystem { get; private set; }
    
    /// <summary>
    /// Returns the system's own collection rather than a copy, so any edit through it changes
    /// CpxSystem.Modules.
    /// </summary>
    public ObservableCollection<ModuleInstance> Modules
    {
      get { return CpxSystem.Modules; }
    }

    public bool IsReadOnly
    {
      get { return _isReadOnly; }
      set
      {
        if (_isReadOnly == value) { return; }
        _isReadOnly = value;
        OnPropertyChanged("IsReadOnly");
      }
    }

    public bool ShowModuleIndexColumn
    {
      get { return _showModuleIndexColumn; }
      set
      {
        if (value == _showModuleIndexColumn) { return; }
        _showModuleIndexColumn = value;
        OnPropertyChanged("ShowModuleIndexColumn");
      }
    }

    public bool ShowTypeColumn
    {
      get { return _showTypeColumn; }
      set
      {
        if (value == _showTypeColumn) { return; }
        _showTypeColumn = value;
        OnPropertyChanged("ShowTypeColumn");
      }
    }

    public bool ShowInputsColumn
    {
      get { return _showInputsColumn; }
      set
      {
        if (value == _showInputsColumn) { return; }
        _showInputsColumn = value;
        OnPropertyChanged("ShowInputsColumn");
      }
    }

    public bool ShowOutputsColumn
    {
      get { return _showOutputsColumn; }
      set
      {
        if (value == _showOutputsColumn) { return; }
        _showOutputsColumn = value;
        OnPropertyChanged("ShowOutputsColumn");
      }
    }

    public bool ShowDiagnosisColumn
    {
      get { return _showDiagnosisColumn; }
      set
      {
        if (value == _showDiagnosisColumn) { return; }
        _showDiagnosisColumn = value;
        OnPropertyChanged("ShowDiagnosisColumn");
      }
    }

    public bool ShowDescriptionColumn
    {
      get { return _showDescriptionColumn; }
      set
      {
        if (value == _showDescriptionColumn) { return; }
        _showDescriptionColumn = value;
        OnPropertyChanged("ShowDescriptionColumn");
      }
    }

    public Style DataGridStyle
    {
      get { return _dataGridStyle; }
      // Unlike the other setters, assigning the same style still raises a notification.
      set
      {
        _dataGridStyle = value;
        OnPropertyChanged("DataGridStyle");
      }
    }

    public void Add(ModuleInstance m, bool force = false)
    {
      // force lets a caller add even while IsReadOnly is set; without it, a read-only view ignores
      // the call.
      if (IsReadOnly && !force) { return; }
      // A new factory is made for each call, bound to this system, and the instance it creates
      // from m is what gets appended.
      var factory = new ModuleInstanceFactory(CpxSystem);
      CpxSystem.Modules.Add(factory.CreateInstance(m));
    }

    private void Modules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // A reset carries no item lists, so every module in the sender is subscribed again, once.
      if (e.Action == NotifyCollectionChangedAction.Reset)
      {
        // A sender of any other type is skipped, leaving subscriptions as they were.
        var source = sender as ModuleList;
        if (source != null)
        {
          foreach (var s in source)
          {
            s.PropertyChanged -= OnModulePropertyChanged;
            s.PropertyChanged += OnModulePropertyChanged;
          }
        }
      }
      else
      {
        // Handles add, remove, replace and move alike; a move lists the same module in both
        // NewItems and OldItems, so the add and then the remove leave its subscription as before.
        if (e.NewItems != null)
        {
          foreach (var o in e.NewItems)
          {
            ((ModuleInstance)o).PropertyChanged += OnModulePropertyChanged;
          }
        }
        if (e.OldItems != null)
        {
          foreach (var o in e.OldItems)
          {
            ((ModuleInstance)o).PropertyChanged -= OnModulePropertyChanged;
          }
        }
      }
    }

    private void OnModulePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Which module or property changed is dropped, and listeners only learn that Modules
      // changed.
      OnPropertyChanged("Modules");
    }
  }
}
