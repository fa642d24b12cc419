using System;
using System.Collections.ObjectModel;
using System.Linq;
using Zallevia.Parameter.Objects;
using Zallevia.Parameter.ViewModels;

namespace Zallevia.CPX.Control.ViewModel
{

    /// <summary>
    /// Trace parameters.
    /// </summary>
    public class TraceParametersViewModel : ViewModelBase
    {
        /// <summary>
        /// The system settings parameters
        /// </summary>
        private SystemSettings _systemSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceParametersViewModel"/> class.
        /// </summary>
        /// <param name="systemSettings">The SystemSettings object.</param>
        public TraceParametersViewModel(SystemSettings systemSettings)
        {
            if (systemSettings == null)
            {
                throw new ArgumentNullException("systemSettings");
            }
            // Created before SystemSettings is set below, because that setter adds the trace group
            // straight away.
            this.ParameterGroups = new ObservableCollection<CpxParameterGroupViewModel>();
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
                // Assigning the same instance again does nothing, so the handler is not attached
                // twice.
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
        /// Gets or sets a value indicating whether this <see cref="TraceParametersViewModel"/> displays online value info.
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
            // When TraceParameters is null the collection stays empty, so no trace group is shown.
            if (_systemSettings.TraceParameters == null)
            {
                return;
            }

            this.CreateParameterGroups();
        }

        /// <summary>
        /// Create ParameterGroups
        /// </summary>
        private void CreateParameterGroups()
        {
            var traceParamGroup = new CpxParameterGroupViewModel(Resources.CpxStrings.TraceParameters);
            // There is no null check here, so this throws when TraceParameters is null; the change
            // handler checks for null before calling, but the SystemSettings setter does not.
            foreach (var parameter in _systemSettings.TraceParameters)
            {
                traceParamGroup.AddItems(ParameterListHelper.GetParameterEditorViewModels(parameter));
            }

            // The new items show live values as the current setting says.
            foreach (var item in traceParamGroup.Items.OfType<ParameterListHelper.IOnlineValueParameterViewModel>())
            {
                item.DisplayOnlineValueInfo = _displayOnlineValueInfo;
            }

            // The trace group is added even when it has no items, and no notice is attached to it.
            this.ParameterGroups.Add(traceParamGroup);
        }
    }
}
