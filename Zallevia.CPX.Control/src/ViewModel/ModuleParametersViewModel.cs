/*
 * Keeps a list of parameter group view models for one module and rebuilds it whenever Module is
 * assigned or the module raises ParameterListChanged. Clearing and building run directly on a
 * thread that owns a Dispatcher. From any other thread they are posted to DispatcherThread, and
 * they are skipped while that is null. A build sorts the module's parameters into groups by module
 * type, parameter Id or address type. It keeps only the groups that have items, except the module
 * group, which is always first and shows an info box when empty. DisplayOnlineValueInfo is pushed
 * to existing items when it changes and to new items after each build.
 */
using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.IniParser;
using Zallevia.Parameter.Objects;
using Zallevia.Parameter.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Zallevia.CPX.Control.ViewModel
{
    /// <summary>
    /// Parameters belonging to a Module (module specific parameters and cpx parameters)
    /// </summary>
    public class ModuleParametersViewModel : ViewModelBase
    {
        /// <summary>
        /// The module instance
        /// </summary>
        private ModuleInstance _module;
        /// <summary>
        /// The info box
        /// </summary>
        private readonly InfoBoxViewModel _infoBoxViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleParametersViewModel"/> class.
        /// </summary>
        /// <param name="module">The module.</param>
        public ModuleParametersViewModel(ModuleInstance module)
        {
            // Created before Module is assigned below, because the Module setter clears and fills
            // this collection.
            ParameterGroups = new ObservableCollection<CpxParameterGroupViewModel>();

            // One info box instance is reused across rebuilds and is attached to the module group
            // whenever that group ends up empty.
            _infoBoxViewModel = new InfoBoxViewModel
                                    {
                                        Text = CpxStrings.NoModuleParameters,
                                        IsClosable = false,
                                        ViewModelInfoType = ViewModelInfoType.Info,
                                        IsCollapsed = false
                                    };
            // Assigning through the setter subscribes to ParameterListChanged and runs the first
            // build; passing null leaves the collection empty.
            this.Module = module;
        }

        /// <summary>
        /// Gets ParameterGroups which belongs to the Module (module specific parameters and cpx parameters)
        /// </summary>
        public ObservableCollection<CpxParameterGroupViewModel> ParameterGroups { get; private set; }


        /// <summary>
        /// Gets or sets the module.
        /// </summary>
        /// <value>The module.</value>
        public ModuleInstance Module
        {
            get
            {
                return _module;
            }
            set
            {
                // Assigning the instance already held does nothing: there is no rebuild, no second
                // subscription and no PropertyChanged.
                if (ReferenceEquals(_module, value))
                {
                    return;
                }

                if (_module != null)
                {
                    // Detaches from the old module so that later list changes on it no longer
                    // rebuild this view model's groups.
                    _module.ParameterListChanged -= this.OnModuleParameterListChanged;
                }

                _module = value;

                if (_module != null)
                {
                    _module.ParameterListChanged += this.OnModuleParameterListChanged;
                    // Creating only appends, so the groups of the previous module are cleared first.
                    ClearParameterGroups();
                    CreateParameterGroups();
                }
                else
                {
                    // Only clearing happens here, since a build reads moduleInstance.Parameters
                    // and needs a non-null module.
                    ClearParameterGroups();
                }
                OnPropertyChanged("Module");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ModuleParametersViewModel"/> displays online value info.
        /// </summary>
        /// <value>
        /// <c>true</c> if displaying online value info; otherwise, <c>false</c>.
        /// </value>
        private bool _displayOnlineValueInfo;
        public bool DisplayOnlineValueInfo
        {
            get { return _displayOnlineValueInfo; }
            set
            {
                // Setting the current value again returns early, so items are not touched and no
                // notification is raised.
                if (_displayOnlineValueInfo == value)
                    return;

                _displayOnlineValueInfo = value;

                // Only items implementing IOnlineValueParameterViewModel are switched; other
                // editor view models in the groups are left alone.
                var items = ParameterGroups.SelectMany(group => group.Items.OfType<ParameterListHelper.IOnlineValueParameterViewModel>());

                foreach (var item in items)
                {
                    // Only items already present are switched here; groups built later take the
                    // value when they are created.
                    item.DisplayOnlineValueInfo = _displayOnlineValueInfo;
                }

                OnPropertyChanged("DisplayOnlineValueInfo");
            }
        }


        /// <summary>
        /// Gets or sets the <see cref="Dispatcher"/> thread.
        /// </summary>
        public Dispatcher DispatcherThread
        {
            // Consulted only when clearing or building is called from a thread without a
            // Dispatcher; while it is null, such calls are silently dropped.
            get;
            set;
        }

        /// <summary>
        /// Clears the parameterGroups.
        /// </summary>
        public void ClearParameterGroups()
        {
            // Dispatcher.FromThread returns null for a thread that never created a Dispatcher, so
            // this flag is true on any thread that owns one, whatever its apartment state.
            var isSTAThread = Dispatcher.FromThread(Thread.CurrentThread) != null;
            if (!isSTAThread && DispatcherThread == null)
            {
                // With no dispatcher on this thread and none to post to, the groups are left
                // exactly as they were.
                return;
            }

            if (!isSTAThread)
            {
                // Posted asynchronously as a whole, so the collection is only read on the
                // dispatcher thread and never while a build posted earlier is adding to it.
                DispatcherThread.BeginInvoke(new Action(ClearParameterGroups));
                // Returns at once, so the caller may still see the old groups. The posted call
                // re-enters this method on the dispatcher thread, where the flag is true and the
                // clearing runs.
                return;
            }

            foreach (var group in ParameterGroups)
            {
                // Each group is emptied as well as removed, so its items are cleared too, not just
                // detached from the list.
                group.Clear();
            }

            ParameterGroups.Clear();
        }

        /// <summary>
        /// Create ParameterGroups
        /// </summary>
        private void CreateParameterGroups()
        {
            // Uses the same rule as ClearParameterGroups: run inline on a dispatcher thread, post
            // from other threads, or do nothing when DispatcherThread is null.
            var isSTAThread = Dispatcher.FromThread(Thread.CurrentThread) != null;
            if (!isSTAThread && DispatcherThread == null)
            {
                return;
            }

            // Read now, so a build posted to the dispatcher builds this module even if Module has
            // changed by the time it runs.
            var moduleInstance = Module;

            // The build is wrapped in a delegate so the same code can run inline or be posted. All
            // ten groups are created up front, and the empty ones are dropped at the end.
            Action createParamGroups = () =>
            {
                var cpxParGroup = new CpxParameterGroupViewModel(CpxStrings.ModuleParameters);
                var moduleReadonlyGroup = new CpxParameterGroupViewModel(CpxStrings.ModuleReadonlyParameters);
                var inputsGroup = new CpxParameterGroupViewModel(CpxStrings.InputParameters);
                var outputsGroup = new CpxParameterGroupViewModel(CpxStrings.OutputParameters);
                var moduleSpecificSectionLine1 = new CpxParameterGroupViewModel(CpxStrings.SectionLine1Parameters);
                var moduleSpecificSectionLine2 = new CpxParameterGroupViewModel(CpxStrings.SectionLine2Parameters);
                var moduleSpecificSectionLine3 = new CpxParameterGroupViewModel(CpxStrings.SectionLine3Parameters);
                var moduleSpecificSectionLine4 = new CpxParameterGroupViewModel(CpxStrings.SectionLine4Parameters);
                var moduleSpecificSectionChannel0 = new CpxParameterGroupViewModel(CpxStrings.SectionChannel0);
                var moduleSpecificSectionChannel1 = new CpxParameterGroupViewModel(CpxStrings.SectionChannel1);

                // 2CI2DO modules are read per channel from their own collections. Every other
                // module type goes through Parameters and ReadOnlyParameters.
                if (!(moduleInstance is ModuleInstance2CI2DO))
                {
                    foreach (var parameter in moduleInstance.Parameters)
                    {
                        if (moduleInstance is ModuleInstanceCPI)
                        {
                            #region ModuleInstanceCPI special groups
                            // For CPI modules, Ids 512 to 515 go to section line groups 1 to 4,
                            // and continue skips the address-type switch so they land in no other
                            // group. For example, Id 513 goes only to Line2, while Id 600 falls
                            // through to the switch below.
                            switch (parameter.IniParamDesc.Id)
                            {
                                case 512:
                                    moduleSpecificSectionLine1.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                                    continue;
                                case 513:
                                    moduleSpecificSectionLine2.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                                    continue;
                                case 514:
                                    moduleSpecificSectionLine3.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                                    continue;
                                case 515:
                                    moduleSpecificSectionLine4.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                                    continue;
                            }
                            #endregion
                        }
                        #region Add parameters to specific group
                        // A parameter whose address type is not Module, Input or Output is added
                        // to no group and does not appear.
                        switch (parameter.IniParamAddress.Type)
                        {
                            case CPXIniParamType.Module:
                                cpxParGroup.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                                break;
                            case CPXIniParamType.Input:
                                inputsGroup.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                                break;
                            case CPXIniParamType.Output:
                                outputsGroup.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                                break;
                        }
                        #endregion
                    }
                    moduleInstance.ReadOnlyParameters.ForEach(parameter =>
                    {
                        //As Readonly labeled parameters reside in an adapter, they aren't readonly per se. Therefore, they need to be disabled after the creation of their view models.
                        var viewModels = ParameterListHelper.GetParameterEditorViewModels(parameter, true).ToList();

                        // The list was materialised above so that the view models disabled here
                        // are the same instances handed to AddItems. Items that are not
                        // ParameterBaseViewModel are added unchanged.
                        var parameterBaseViewModels = viewModels.OfType<ParameterBaseViewModel>();
                        foreach (var parameterBaseViewModel in parameterBaseViewModels)
                        {
                            parameterBaseViewModel.IsEnabled = false;
                        }

                        moduleReadonlyGroup.AddItems(viewModels);
                    });
                }
                else
                {
                    // This cast cannot fail, because this branch is reached only when the type
                    // test above matched.
                    var module = (ModuleInstance2CI2DO)moduleInstance;

                    foreach (var parameter in module.ParametersModule)
                    {
                        cpxParGroup.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                    }

                    foreach (var parameter in module.ParametersCh0)
                    {
                        moduleSpecificSectionChannel0.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                    }

                    foreach (var parameter in module.ParametersCh1)
                    {
                        moduleSpecificSectionChannel1.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                    }

                    // Display objects are routed by Channel and wrapped by
                    // GetCustomParameter2CI2DO. Objects on any channel other than 0 or 1 are not
                    // shown.
                    foreach (var onlineValue in module.ObjectsDisplay.Where(x => x.Channel == 0))
                    {
                        var viewModel = ParameterListHelper.GetCustomParameter2CI2DO(onlineValue);
                        moduleSpecificSectionChannel0.AddItem(viewModel);
                    }

                    foreach (var onlineValue in module.ObjectsDisplay.Where(x => x.Channel == 1))
                    {
                        var viewModel = ParameterListHelper.GetCustomParameter2CI2DO(onlineValue);
                        moduleSpecificSectionChannel1.AddItem(viewModel);
                    }
                }

                // Added unconditionally, so the module group is always the first entry even when
                // it has nothing to edit.
                ParameterGroups.Add(cpxParGroup);

                if (!cpxParGroup.Items.Any())
                {
                    cpxParGroup.InfoBox = _infoBoxViewModel;
                }

                if (inputsGroup.Items.Any())
                {
                    ParameterGroups.Add(inputsGroup);
                }
                if (outputsGroup.Items.Any())
                {
                    ParameterGroups.Add(outputsGroup);
                }
                if (moduleReadonlyGroup.Items.Any())
                {
                    ParameterGroups.Add(moduleReadonlyGroup);
                }
                if (moduleSpecificSectionLine1.Items.Any())
                {
                    ParameterGroups.Add(moduleSpecificSectionLine1);
                }
                if (moduleSpecificSectionLine2.Items.Any())
                {
                    ParameterGroups.Add(moduleSpecificSectionLine2);
                }
                if (moduleSpecificSectionLine3.Items.Any())
                {
                    ParameterGroups.Add(moduleSpecificSectionLine3);
                }
                if (moduleSpecificSectionLine4.Items.Any())
                {
                    ParameterGroups.Add(moduleSpecificSectionLine4);
                }
                if (moduleSpecificSectionChannel0.Items.Any())
                {
                    ParameterGroups.Add(moduleSpecificSectionChannel0);
                }
                if (moduleSpecificSectionChannel1.Items.Any())
                {
                    ParameterGroups.Add(moduleSpecificSectionChannel1);
                }

                // The new items show live values as the current setting says.
                foreach (var item in ParameterGroups.SelectMany(group => group.Items.OfType<ParameterListHelper.IOnlineValueParameterViewModel>()))
                {
                    item.DisplayOnlineValueInfo = _displayOnlineValueInfo;
                }
            };

            // Posted at default priority, so a clear posted earlier by the same caller runs before
            // this build on the dispatcher.
            if (!isSTAThread)
            {
                DispatcherThread.BeginInvoke(
                    new Action(() =>
                    {
                        createParamGroups.Invoke();
                    }));
            }
            else
            {
                createParamGroups.Invoke();
            }
        }


        /// <summary>
        /// Called when the ModuleParameterList changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void OnModuleParameterListChanged(object sender, EventArgs eventArgs)
        {
            // Clearing comes first because a build only appends. Both calls marshal the same way,
            // so a change raised on a background thread is also cleared and then rebuilt in that
            // order.
            ClearParameterGroups();
            CreateParameterGroups();
        }
    }
}
