/*
 * Mirrors a CPXSystem's module list as entry view models kept in the same order, and exposes
 * selection, zoom and read-only state. The selection lives on the CPXSystem; this class maps it to
 * an entry by index and re-raises the system's selection change. Commands remove the selected
 * module or step the selection forward or back with wraparound. Drops insert a module into the
 * system's list or replace the entry at the drop index, and the collection-changed handler keeps
 * the entries in step with every such edit.
 */
namespace Zallevia.CPX.Control.ViewModel
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.Linq;


  public class SystemViewGraphicViewModel : ViewModelBase
  {
    private readonly CPXSystem _cpxSystem;

    private bool _isReadOnly;

    private double _maximumZoomFactor;

    private double _minimumZoomFactor;

    private double _zoomFactor;

    private bool _showZoomSlider;

    public CPXSystem CpxSystem
    {
      get { return _cpxSystem; }
    }

    public ObservableCollection<SystemViewEntryViewModel> SystemViewEntryViewModels { get; private set; }

    public SystemViewEntryViewModel SelectedModule
    {
      get
      {
        // The lookup is by index, so it relies on the entries staying in the same order as
        // Modules; an index of -1 or one at or past the entry count gives null.
        if (_cpxSystem.SelectedModuleIndex < 0 || SystemViewEntryViewModels.Count <= _cpxSystem.SelectedModuleIndex)
        {
          return null;
        }
        return SystemViewEntryViewModels[_cpxSystem.SelectedModuleIndex];
      }
      set
      {
        // Null clears the selection and always notifies; a non-null entry whose module is already
        // selected returns without notifying.
        if (value == null)
        {
          _cpxSystem.SelectedModule = null;
        }
        else
        {
          if (_cpxSystem.SelectedModule == value.Module)
          {
            return;
          }
          _cpxSystem.SelectedModule = value.Module;
        }
        OnPropertyChanged("SelectedModule");
      }
    }

    public bool IsReadOnly
    {
      get { return _isReadOnly; }
      set
      {
        if (_isReadOnly == value)
        {
          return;
        }
        _isReadOnly = value;
        OnPropertyChanged("IsReadOnly");
      }
    }

    public double MinimumZoomFactor
    {
      get { return _minimumZoomFactor; }
      set
      {
        if (_minimumZoomFactor == value) { return; }
        _minimumZoomFactor = value;
        OnPropertyChanged("MinimumZoomFactor");
      }
    }

    public double MaximumZoomFactor
    {
      get { return _maximumZoomFactor; }
      set
      {
        if (_maximumZoomFactor == value) { return; }
        _maximumZoomFactor = value;
        OnPropertyChanged("MaximumZoomFactor");
      }
    }

    public double ZoomFactor
    {
      get { return _zoomFactor; }
      set
      {
        if (_zoomFactor == value) { return; }
        _zoomFactor = value;
        OnPropertyChanged("ZoomFactor");
      }
    }

    public bool ShowZoomSlider
    {
      get { return _showZoomSlider; }
      set
      {
        if (value == _showZoomSlider) { return; }
        _showZoomSlider = value;
        OnPropertyChanged("ShowZoomSlider");
      }
    }


    public DelegateCommand RemoveModuleCommand { get; private set; }

    public DelegateCommand SelectNextModuleCommand { get; private set; }

    public DelegateCommand SelectPreviousModuleCommand { get; private set; }

    private void OnExecuteRemoveSelectedModule()
    {
      // Removal edits the system's Modules list, and the collection-changed handler then drops the
      // matching entry.
      int index = _cpxSystem.Modules.IndexOf(_cpxSystem.SelectedModule);
      _cpxSystem.Modules.RemoveAt(index);
    }

    private bool OnCanExecuteRemoveSelectedModule()
    {
      // Removal is blocked while read-only or with nothing selected, whereas stepping the
      // selection stays allowed in read-only mode.
      return !IsReadOnly && _cpxSystem.SelectedModule != null;
    }

    private bool OnCanExecutePreviousModule()
    {
      return _cpxSystem.SelectedModule != null;
    }

    private void OnExecutePreviousModule()
    {
      int index = _cpxSystem.Modules.IndexOf(_cpxSystem.SelectedModule);
      // Steps back with wraparound: with 4 modules and the first selected, index 0 becomes -1 and
      // then 3, the last module.
      index--;
      if (index < 0)
      {
        index = _cpxSystem.Modules.Count - 1;
      }
      _cpxSystem.SelectedModule = _cpxSystem.Modules[index];
    }

    private bool OnCanExecuteNextModule()
    {
      return _cpxSystem.SelectedModule != null;
    }

    private void OnExecuteNextModule()
    {
      int index = _cpxSystem.Modules.IndexOf(_cpxSystem.SelectedModule);
      // Steps forward with wraparound: with 4 modules and the last selected, index 3 becomes 4,
      // which equals Count, so selection returns to module 0.
      index++;
      if (index >= _cpxSystem.Modules.Count)
      {
        index = 0;
      }
      _cpxSystem.SelectedModule = _cpxSystem.Modules[index];
    }

    private void ModulesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      // A reset carries no item lists, so all entries are rebuilt from the current Modules in
      // order.
      if (args.Action == NotifyCollectionChangedAction.Reset)
      {
        SystemViewEntryViewModels.Clear();
        foreach (var module in _cpxSystem.Modules)
        {
          SystemViewEntryViewModels.Add(new SystemViewEntryViewModel(module));
        }
      }
      else if (args.Action == NotifyCollectionChangedAction.Move)
      {
        if (args.NewItems != null)
        {
          // Each moved module's entry is shifted to that module's new index in Modules, keeping
          // both lists aligned.
          foreach (var module in args.NewItems.OfType<ModuleInstance>())
          {
            var vm = SystemViewEntryViewModels.FirstOrDefault(x => x.Module == module);
            SystemViewEntryViewModels.Move(SystemViewEntryViewModels.IndexOf(vm), _cpxSystem.Modules.IndexOf(module));
          }
        }
      }
      else
      {
        // New modules get entries inserted at their index in Modules before old entries are
        // removed; on a replace at index 2 the new entry goes in at 2, pushing the old one to 3
        // until it is removed by module match.
        if (args.NewItems != null)
        {
          foreach (ModuleInstance m in args.NewItems.OfType<ModuleInstance>())
          {
            SystemViewEntryViewModels.Insert(_cpxSystem.Modules.IndexOf(m), new SystemViewEntryViewModel(m));
          }
        }
        if (args.OldItems != null)
        {
          foreach (var module in args.OldItems.OfType<ModuleInstance>())
          {
            var vm = SystemViewEntryViewModels.FirstOrDefault(x => x.Module == module);
            SystemViewEntryViewModels.Remove(vm);
          }
        }
      }
    }

    public bool AllowReplaceDrop(SystemViewEntryViewModel source, SystemViewEntryViewModel target)
    {
      // A replace is allowed only onto an existing, different entry of the same master-or-not
      // kind, and only when the source is not one of this view's own entries.
      if (target == null) { return false; }
      if (source.Module.CPXIniModule.IsMasterModule != target.Module.CPXIniModule.IsMasterModule) { return false; }
      return target != source && !SystemViewEntryViewModels.Contains(source);
    }

    public void Drop(SystemViewEntryViewModel source, SystemViewEntryViewModel target, int index)
    {
      if (source == null) { return; }
      // With a replace, the module at index is removed first so the insert puts the source in its
      // place; dropping at index 2 into five modules keeps five with a replace and gives six
      // without.
      if (target != null)
      {
        if (target.SignalReplaceDrop && AllowReplaceDrop(source, target))
        {
          _cpxSystem.Modules.RemoveAt(index);
        }
      }
      _cpxSystem.Modules.Insert(index, source.Module);
    }


    private void _cpxSystem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
      // Only the system's SelectedModule change is forwarded, so bindings to SelectedModule update
      // however the selection was changed.
      if (args.PropertyName == "SelectedModule")
      {
        OnPropertyChanged("SelectedModule");
      }
    }
  }
}
