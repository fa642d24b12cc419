/*
 * Represents one module built from a parsed ini definition. It offers the definition's type,
 * texts, codes and channels as bindable properties, together with live state such as diagnosis,
 * serial, revision and condition counters. Most read-only properties forward to CPXIniModule,
 * which must be set before they are read. Choosing a channel updates the ChannelSettings object
 * and raises several notifications in a fixed order. Both parameter lists are created lazily from
 * the definition's addresses, and a value change in either list is passed on as ParameterChanged
 * with the changed ParameterInstance.
 */
using Zallevia.CPX.IniParser;
using System;
using System.IO;
using System.Collections.Generic;
using Zallevia.CPX.Control.ViewModel;
using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.CI;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// Describes a particular module instance that is defined by module definition ini file 'CPXIniModule'
    /// with some family specific parameters.
    /// 
    /// </summary>
    public class ModuleInstance : ViewModelBase
    {
        public virtual event EventHandler ParameterListChanged;
        public virtual event EventHandler ChannelChanged;
        /// <summary>
        /// Raised for changes in both the writable and the read-only parameter list.
        /// </summary>
        public virtual event EventHandler<ParameterInstance> ParameterChanged;

        CPXIniParser _iniParser;
        CPXIniModuleChannel _channel;
        ChannelSettings _channelSettings;
        ParameterInstanceList _parameters;
        ParameterInstanceList _readOnlyParameters;
        ModuleDiagnosis _diagnosis;
        string _additionalInfo;
        /// <summary>
        /// Serial and revision show "-" until they are set.
        /// </summary>
        string _serial = "-";
        string _revision = "-";

        public ModuleInstance(CPXIniParser IniParser)
        {
            _iniParser = IniParser;
            // Starts with a diagnosis of (0, 0) so Diagnosis is not null before its first update.
            _diagnosis = new ModuleDiagnosis(0, 0);
            // Assigns through the private setter so the handler that passes on settings changes is
            // attached.
            this.ChannelSettings = new ChannelSettings(IniParser);
        }

        public CPXIniParser IniParser
        {
            get
            {
                return _iniParser;
            }
            set
            {
                if (_iniParser == value)
                {
                    return;
                }
                _iniParser = value;
                OnPropertyChanged("IniParser");
            }
        }

        public CPXIniModuleChannel Channel
        {
            get
            {
                return _channel;
            }
            set
            {
                // Only a different channel starts the sequence: ChannelDescription is announced,
                // the settings are updated, and then ChannelSettings, ChannelChanged and Channel
                // follow, so handlers of the later notifications see the updated settings.
                if (_channel != value)
                {
                    _channel = value;
                    OnPropertyChanged("ChannelDescription");
                    // _channel is assigned first, so Update sees the new channel through this
                    // instance.
                    _channelSettings.Update(this);
                    OnPropertyChanged("ChannelSettings");
                    OnChannelChanged();
                    OnPropertyChanged("Channel");
                }
            }
        }

        /// <summary>
        /// Raises ChannelChanged; subclasses call this, as they cannot raise the event themselves.
        /// </summary>
        protected void OnChannelChanged()
        {
            if (ChannelChanged != null)
            {
                ChannelChanged(this, new EventArgs());
            }
        }

        public ChannelSettings ChannelSettings
        {
            get
            {
                return _channelSettings;
            }
            private set
            {
                if (_channelSettings == value)
                {
                    return;
                }
                _channelSettings = value;
                OnPropertyChanged("ChannelSettings");
                // Any change reported by the settings object is passed on as a ChannelSettings
                // property change of the module.
                _channelSettings.ChannelSettingsChanged += (s, e) =>
                { 
                    OnPropertyChanged("ChannelSettings");
                };
            }
        }

        /// <summary>
        /// Created only by initialize, so HasConditionCounters needs initialize to have run first.
        /// </summary>
        public SelectableList<ulong> ConditionCounters { get; set; }

        public CPXIniModule CPXIniModule { get; set; }

        /// <summary>
        /// The image for the module.
        /// </summary>
        public Stream ImageStream { get; set; }

        public ParameterInstanceList Parameters
        {
            get
            {
                // Built on first read from the definition's parameter addresses and filled with
                // its defaults, so CPXIniModule must be set before this is first read.
                if (_parameters == null)
                {
                    _parameters = new ParameterInstanceList(this.IniParser, CPXIniModule.ParamAddresses, null);
                    _parameters.SetDefaultValues(CPXIniModule.ParamDefaults);
                    _parameters.ValueChanged += ParameterOnValueChanged;
                }

                return _parameters;
            }
        }

        public ParameterInstanceList ReadOnlyParameters
        {
            get
            {
                if (_readOnlyParameters == null)
                {
                    // Unlike Parameters, this list gets no default values, and ResetParameters
                    // leaves it alone.
                    _readOnlyParameters = new ParameterInstanceList(this.IniParser, CPXIniModule.ReadOnlyParamAddresses, null);
                    _readOnlyParameters.ValueChanged += ParameterOnValueChanged;
                }

                return _readOnlyParameters;

            }
        }

        public string Type
        {
            get
            {
                return CPXIniModule.Type.ToString();
            }
        }

        public string Text
        {
            get
            {
                return CPXIniModule.Text.ToString();
            }
        }

        public string Description
        {
            get
            {
                return CPXIniModule.Description.ToString();
            }
        }

        public string PartNumber
        {
            get
            {
                return CPXIniModule.PartNumber;
            }
        }

        public string Code
        {
            get
            {
                // Example: Code 4 and Subcode 2 give "4/2".
                return CPXIniModule.Code.ToString() + "/" + CPXIniModule.Subcode.ToString();
            }
        }

        public IEnumerable<string> AllTypes
        {
            get
            {
                return CPXIniModule.Type.Values;
            }
        }

        public string ChannelDescription
        {
            get
            {
                // A description of "-" is replaced by one built from the input and output counts
                // and widths, joined by a comma; with neither count, the result stays "-".
                if(Channel.Description.ToString() == "-")
                {
                    string desc = "";
                    if (Channel.InputCount > 0)
                    {
                        desc += string.Format(CpxStrings._CustomIChannelDescription, Channel.InputCount, Channel.InputWidth);
                    }
                    if (Channel.OutputCount > 0)
                    {
                        if (desc.Length > 0)
                        {
                            desc += ", ";
                        }
                        desc += string.Format(CpxStrings._CustomOChannelDescription, Channel.OutputCount, Channel.OutputWidth);
                    }
                    if (desc.Length == 0) desc = "-";
                    return desc;
                }
                return Channel.Description.ToString();
            }
        }

        public int ChannelIndex
        {
            get
            {
                return CPXIniModule.Channels.IndexOf(Channel);
            }

            set
            {
                // Going through Channel raises the same notifications as assigning the channel
                // directly.
                Channel = CPXIniModule.Channels[value];
            }
        }

        public ModuleDiagnosis Diagnosis
        {
            get
            {
                return _diagnosis;
            }

            set
            {
                if (value != _diagnosis)
                {
                    _diagnosis = value;
                    OnPropertyChanged("Diagnosis");
                }
            }
        }

        public string Serial
        {
            get
            {
                return _serial;
            }
            set
            {
                // Raises the notification even when the value is unchanged, unlike AdditionalInfo.
                _serial = value;
                OnPropertyChanged("Serial");
            }
        }

        public string Revision
        {
            get
            {
                return _revision;
            }
            set
            {
                _revision = value;
                OnPropertyChanged("Revision");
            }
        }

        public bool HasConditionCounters
        {
            get
            {
                return (ConditionCounters.Count > 0);
            }
        }

        public string AdditionalInfo
        {
            get
            {
                return _additionalInfo;
            }
            set
            {
                if (_additionalInfo != value)
                {
                    _additionalInfo = value;
                    OnPropertyChanged("AdditionalInfo");
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can extend the setup; it creates the condition counter list.
        /// </summary>
        internal virtual void initialize()
        {
            ConditionCounters = new SelectableList<ulong>();
        }

        public void ResetParameters()
        {
            if (_parameters != null)
            {
                // Resets only the writable list, and only once it exists; a list not yet built
                // gets its defaults when first read.
                _parameters.SetDefaultValues(CPXIniModule.ParamDefaults);
            }
        }

        private void ParameterOnValueChanged(object sender, EventArgs eventArgs)
        {
            // The sender is passed on when it is a ParameterInstance; otherwise the parameter is
            // null.
            OnParameterValueChanged(this, sender as ParameterInstance);
        }

        /// <summary>
        /// Call this if the Parameterdata has been changed from outside of this class.
        /// </summary>
        protected virtual void OnParameterValueChanged(Object module, ParameterInstance parameter)
        {
            // Sends this as the sender rather than the module argument.
            ParameterChanged?.Invoke(this, parameter);
        }
    }
}
