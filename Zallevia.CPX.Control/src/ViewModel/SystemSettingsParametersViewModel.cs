using System;
using System.Collections.ObjectModel;
using System.Linq;
using Zallevia.CPX.Control.Resources;
using Zallevia.Parameter.Objects;
using Zallevia.Parameter.ViewModels;

namespace Zallevia.CPX.Control.ViewModel
{

    /// <summary>
    /// Parameters belonging to the parameter management (system parameters, master module parameters)
    /// </summary>
    public class SystemSettingsParametersViewModel : ViewModelBase
    {
        /// <summary>
        /// The system settings parameters
        /// </summary>
        private SystemSettings _systemSettings;
        /// <summary>
        /// The info box
        /// </summary>
        private readonly InfoBoxViewModel _infoBoxViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSettingsParametersViewModel"/> class.
        /// </summary>
        /// <param name="systemSettings">The SystemSettings object.</param>
        public SystemSettingsParametersViewModel(SystemSettings systemSettings)
        {
            // Null is rejected here only; the SystemSettings setter itself still accepts null and
            // then just clears the groups.
            if (systemSettings == null)
            {
                throw new ArgumentNullException("systemSettings");
            }
            ParameterGroups = new ObservableCollection<CpxParameterGroupViewModel>();

            // This notice is shown in the system parameter group whenever there are no system
            // parameters to list.
            _infoBoxViewModel = new InfoBoxViewModel
                                    {
                                        Text = CpxStrings.NoMasterModuleLoaded,
                                        IsClosable = false,
                                        ViewModelInfoType = ViewModelInfoType.Info,
                                        IsCollapsed = false
                                        
                                    };
            // Assigning through the property subscribes to master changes and builds the groups
            // right away.
            this.SystemSettings = systemSettings;
        }

        /// <summary>
        /// Gets or sets the parameter groups.
        /// </summary>
        /// <value>The parameter groups.</value>
        public ObservableCollection<CpxParameterGroupViewModel> ParameterGroups { get; private set; }


        /// <summary>
        /// Gets the CPX system settings which belong to these parameters.
        /// </summary>
        public SystemSettings SystemSettings
        {
            get
            {
                return _systemSettings;
            }
            set
            {
                // Assigning the same instance again does nothing, so the handler is never
                // subscribed twice.
                if (ReferenceEquals(_systemSettings, value))
                {
                    return;
                }

                if (_systemSettings != null)
                {
                    // Unsubscribe from the old settings first, otherwise their master changes
                    // would still rebuild this view.
                    _systemSettings.CBusMasterChanged -= this.SystemSettingsOnCBusMasterChanged;
                }

                _systemSettings = value;

                if (_systemSettings != null)
                {
                    _systemSettings.CBusMasterChanged += this.SystemSettingsOnCBusMasterChanged;
                    this.ClearParameterGroups();
                    this.CreateParameterGroups();
                }
                else
                {
                    this.ClearParameterGroups();
                }

                OnPropertyChanged("SystemSettings");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SystemSettingsParametersViewModel"/> displays online value info.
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
                if (_displayOnlineValueInfo == value)
                    return;

                _displayOnlineValueInfo = value;

                var items = ParameterGroups.SelectMany(group => group.Items.OfType<ParameterListHelper.IOnlineValueParameterViewModel>());

                foreach (var item in items)
                {
                    item.DisplayOnlineValueInfo = _displayOnlineValueInfo;
                }

                OnPropertyChanged("DisplayOnlineValueInfo");
            }
        }

        /// <summary>
        /// Clears the parameterGroups.
        /// </summary>
        public void ClearParameterGroups()
        {
            // Every group is cleared before the collection itself is emptied, and all of this runs
            // on the calling thread with no dispatcher step.
            foreach (var group in this.ParameterGroups)
            {
                group.Clear();
            }
            this.ParameterGroups.Clear();
        }

        /// <summary>
        /// Called when [system settings changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void SystemSettingsOnCBusMasterChanged(object sender, EventArgs eventArgs)
        {
            this.ClearParameterGroups();
            // When SystemParameters is null the group is still created, carrying the no-master
            // notice.
            this.CreateParameterGroups();
        }

        /// <summary>
        /// Create ParameterGroups
        /// </summary>
        private void CreateParameterGroups()
        {
            // Even with no parameters the group is still added, holding the notice instead of
            // items, so the section never disappears.
            var systemParamGroup = new CpxParameterGroupViewModel(CpxStrings.SystemParameters);
            if (this.SystemSettings != null && this.SystemSettings.SystemParameters != null)
            {
                foreach (var parameter in this.SystemSettings.SystemParameters)
                {
                    systemParamGroup.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
                }
            }
            else
            {
                systemParamGroup.InfoBox = _infoBoxViewModel;
            }

            // The new items show live values as the current setting says.
            foreach (var item in systemParamGroup.Items.OfType<ParameterListHelper.IOnlineValueParameterViewModel>())
            {
                item.DisplayOnlineValueInfo = _displayOnlineValueInfo;
            }

            this.ParameterGroups.Add(systemParamGroup);
        }
    }
}
