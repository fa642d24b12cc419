/*
 * Configures a two-channel counter module, showing only the parameters, custom values and IO
 * channels that fit each channel's current mode and encoder settings. After initialize flattens
 * the module's parameters and finds the mode and encoder parameters by their ids, every mode or
 * encoder change runs updateParameterList. That method rebuilds the three menu lists, the
 * displayed custom values and the mapped IO channels. Mapped IO channels are bit fields cut out of
 * the base ChannelSettings channels, and paired handlers copy values and active flags both ways
 * between each field and its base channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zallevia.CPX.Control.Model;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// Keeps the mode and encoder parameter references, the filtered lists and the mapped channels
    /// as instance state, so initialize must run before any property or handler here is used.
    /// </summary>
    public class ModuleInstance2CI2DO : ModuleInstance
    {
        #region Fields

        /// <summary>
        /// References into flatList, found by their ini ids in initialize; their values pick what
        /// is visible for channel 0 and channel 1.
        /// </summary>
        private ParameterInstance modeCh0;
        private ParameterInstance modeCh1;
        private ParameterInstance encoderCh0;
        private ParameterInstance encoderCh1;
        /// <summary>
        /// Index 0 holds module-level parameters, and indexes 1 and 2 hold channel 0 and channel 1;
        /// a setting's Menu number is used directly as the index.
        /// </summary>
        private List<ParameterInstance>[] parameters = new List<ParameterInstance>[3];
        /// <summary>
        /// Every parameter with sub-parameters is replaced by those sub-parameters, so lookups by
        /// ini id and the visibility pass see only leaf entries.
        /// </summary>
        private List<ParameterInstance> flatList;
        /// <summary>
        /// The subset of ObjectsAll that fits the current modes; each entry in it has exactly one
        /// DataChanged subscription from this instance.
        /// </summary>
        public List<CustomParameter2CI2DO> ObjectsDisplay = new List<CustomParameter2CI2DO>();
        /// <summary>
        /// Twelve entries per channel: addresses 1 to 7 hold 32-bit integers and addresses 8 to 12
        /// hold 32-bit floats, each kept as its byte image from BitConverter, with limits
        /// defaulting to the type's extremes.
        /// </summary>
        public List<CustomParameter2CI2DO> ObjectsAll = new List<CustomParameter2CI2DO>
        {
            //Channel 0
            new CustomParameter2CI2DO
            {
                // A Visibilities token is either a bare mode number such as "7" or a
                // "mode+encoder" pair such as "7+4"; see CheckVisibilities for how both forms are
                // matched.
                Channel = 0,
                Address = 1,
                Name = Resources._2CI2DOStrings.Counter,
                Data = new byte[4],
                Default = new byte[4],
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "4", "5", "6", "7+4", "7+1", "7+2", "7+3",},
                ReadOnly = true,
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 2,
                Name = Resources._2CI2DOStrings.UpperCountLimit,
                Data = BitConverter.GetBytes( Int32.MaxValue ),
                Default = BitConverter.GetBytes( Int32.MaxValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "7+4", "7+1", "7+2", "7+3",},
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 3,
                Name = Resources._2CI2DOStrings.LowerCountLimit,
                Data = BitConverter.GetBytes( Int32.MinValue ),
                Default = BitConverter.GetBytes( Int32.MinValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "7+4", "7+1", "7+2", "7+3",},
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 4,
                Name = Resources._2CI2DOStrings.UpperCompareValue,
                Data = BitConverter.GetBytes( Int32.MaxValue ),
                Default = BitConverter.GetBytes( Int32.MaxValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "4", "5", "6", "7"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 5,
                Name = Resources._2CI2DOStrings.LowerCompareValue,
                Data = BitConverter.GetBytes( Int32.MinValue ),
                Default = BitConverter.GetBytes( Int32.MinValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "4", "5", "6", "7"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 6,
                Name = Resources._2CI2DOStrings.UpperLimit,
                Data = BitConverter.GetBytes( Int32.MaxValue ),
                Default = BitConverter.GetBytes( Int32.MaxValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "4", "5", "6", "7"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 7,
                Name = Resources._2CI2DOStrings.LowerLimit,
                Data = BitConverter.GetBytes( Int32.MinValue ),
                Default = BitConverter.GetBytes( Int32.MinValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "4", "5", "6", "7"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 8,
                Name = Resources._2CI2DOStrings.UpperCompareValue,
                Data = BitConverter.GetBytes( Single.PositiveInfinity ),
                Default = BitConverter.GetBytes( Single.PositiveInfinity ),
                Type = CustomParameter2CI2DODataType.Real,
                Visibilities = new []{"8", "9"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 9,
                Name = Resources._2CI2DOStrings.LowerCompareValue,
                Data = BitConverter.GetBytes( Single.NegativeInfinity ),
                Default = BitConverter.GetBytes( Single.NegativeInfinity ),
                Type = CustomParameter2CI2DODataType.Real,
                Visibilities = new []{"8", "9"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 10,
                Name = Resources._2CI2DOStrings.UpperLimit,
                Data = BitConverter.GetBytes( Single.PositiveInfinity ),
                Default = BitConverter.GetBytes( Single.PositiveInfinity ),
                Type = CustomParameter2CI2DODataType.Real,
                Visibilities = new []{"8", "9"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 11,
                Name = Resources._2CI2DOStrings.LowerLimit,
                Data = BitConverter.GetBytes( Single.NegativeInfinity ),
                Default = BitConverter.GetBytes( Single.NegativeInfinity ),
                Type = CustomParameter2CI2DODataType.Real,
                Visibilities = new []{"8", "9"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 0,
                Address = 12,
                Name = Resources._2CI2DOStrings.UnitFactor,
                Data = BitConverter.GetBytes( 1f ),
                Default = BitConverter.GetBytes( 1f ),
                Type = CustomParameter2CI2DODataType.Real,
                Visibilities = new []{"8", "9"},
            },

            //Channel 1
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 1,
                Name = Resources._2CI2DOStrings.Counter,
                Data = new byte[4],
                Default = new byte[4],
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{ "0", "1", "2", "3", "4", "5", "6", "7+4", "7+1", "7+2", "7+3", },
                ReadOnly = true,
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 2,
                Name = Resources._2CI2DOStrings.UpperCountLimit,
                Data = BitConverter.GetBytes( Int32.MaxValue ),
                Default = BitConverter.GetBytes( Int32.MaxValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "7+4", "7+1", "7+2", "7+3",},
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 3,
                Name = Resources._2CI2DOStrings.LowerCountLimit,
                Data = BitConverter.GetBytes( Int32.MinValue ),
                Default = BitConverter.GetBytes( Int32.MinValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "7+4", "7+1", "7+2", "7+3",},
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 4,
                Name = Resources._2CI2DOStrings.UpperCompareValue,
                Data = BitConverter.GetBytes( Int32.MaxValue ),
                Default = BitConverter.GetBytes( Int32.MaxValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "4", "5", "6", "7"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 5,
                Name = Resources._2CI2DOStrings.LowerCompareValue,
                Data = BitConverter.GetBytes( Int32.MinValue ),
                Default = BitConverter.GetBytes( Int32.MinValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "4", "5", "6", "7"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 6,
                Name = Resources._2CI2DOStrings.UpperLimit,
                Data = BitConverter.GetBytes( Int32.MaxValue ),
                Default = BitConverter.GetBytes( Int32.MaxValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "4", "5", "6", "7"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 7,
                Name = Resources._2CI2DOStrings.LowerLimit,
                Data = BitConverter.GetBytes( Int32.MinValue ),
                Default = BitConverter.GetBytes( Int32.MinValue ),
                Type = CustomParameter2CI2DODataType.Integer,
                Visibilities = new []{"0", "1", "2", "3", "4", "5", "6", "7"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 8,
                Name = Resources._2CI2DOStrings.UpperCompareValue,
                Data = BitConverter.GetBytes( Single.PositiveInfinity ),
                Default = BitConverter.GetBytes( Single.PositiveInfinity ),
                Type = CustomParameter2CI2DODataType.Real,
                Visibilities = new []{"8", "9"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 9,
                Name = Resources._2CI2DOStrings.LowerCompareValue,
                Data = BitConverter.GetBytes( Single.NegativeInfinity ),
                Default = BitConverter.GetBytes( Single.NegativeInfinity ),
                Type = CustomParameter2CI2DODataType.Real,
                Visibilities = new []{"8", "9"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 10,
                Name = Resources._2CI2DOStrings.UpperLimit,
                Data = BitConverter.GetBytes( Single.PositiveInfinity ),
                Default = BitConverter.GetBytes( Single.PositiveInfinity ),
                Type = CustomParameter2CI2DODataType.Real,
                Visibilities = new []{"8", "9"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 11,
                Name = Resources._2CI2DOStrings.LowerLimit,
                Data = BitConverter.GetBytes( Single.NegativeInfinity ),
                Default = BitConverter.GetBytes( Single.NegativeInfinity ),
                Type = CustomParameter2CI2DODataType.Real,
                Visibilities = new []{"8", "9"},
            },
            new CustomParameter2CI2DO
            {
                Channel = 1,
                Address = 12,
                Name = Resources._2CI2DOStrings.UnitFactor,
                Data = BitConverter.GetBytes( 1f ),
                Default = BitConverter.GetBytes( 1f ),
                Type = CustomParameter2CI2DODataType.Real,
                Visibilities = new []{"8", "9"},
            },
        };
        #endregion

        #region ModuleInstance
        /// <summary>
        /// No setup happens here; the module is not usable until initialize runs.
        /// </summary>
        public ModuleInstance2CI2DO(CPXIniParser iniParser) : base(iniParser)
        {

        }
        #endregion

        #region events
        /// <summary>
        /// Raised with null event args after updateParameterList has rebuilt the menu lists and the
        /// displayed custom values.
        /// </summary>
        public override event EventHandler ParameterListChanged;
        /// <summary>
        /// Raised with the custom value whose data changed, before the base value-changed
        /// notification.
        /// </summary>
        public event Action<CustomParameter2CI2DO> CustomParameterChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Returns the live list, so callers see it being cleared and refilled on every update.
        /// </summary>
        public List<ParameterInstance> ParametersModule
        {
            get { return parameters[0]; }
        }

        public List<ParameterInstance> ParametersCh0
        {
            get { return parameters[1]; }
        }

        public List<ParameterInstance> ParametersCh1
        {
            get { return parameters[2]; }
        }
        #endregion

        /// <summary>
        /// Menu 1 settings follow channel 0's mode and encoder and Menu 2 settings follow channel
        /// 1's; any other nonzero Menu hides the setting.
        /// </summary>
        private bool IsVisible(ParameterSetting2CI2DO setting)
        {
            // A setting with no visibility rules, or one on the module menu (0), is always shown.
            if (setting.Visibilities == null || setting.Menu == 0)
            {
                return true;
            }

            switch (setting.Menu)
            {
                case 1:
                    return CheckVisibilities(setting.Visibilities, (UInt64)modeCh0.Value, (UInt64)encoderCh0.Value);
                case 2:
                    return CheckVisibilities(setting.Visibilities, (UInt64)modeCh1.Value, (UInt64)encoderCh1.Value);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Bare tokens are compared against the mode alone and "+" tokens against the text
        /// "mode+encoder". For example, with mode 7 and encoder 4 an entry listing "7+4" matches,
        /// while with mode 7 and encoder 0 an entry listing only "7+1" to "7+4" does not.
        /// </summary>
        private bool CheckVisibilities(string[] visibilities, ulong mode, ulong encoder)
        {
            return visibilities.Where(x => !x.Contains("+")).Any(x => x == mode.ToString()) ||
                   visibilities.Where(x => x.Contains("+")).Any(x => x == mode + "+" + encoder);
        }

        /// <summary>
        /// Forwards one custom value edit to subscribers and then to the base module's
        /// value-changed path, so the module is marked as changed as well.
        /// </summary>
        private void OnCustomParameterChanged(CustomParameter2CI2DO p)
        {
            if (CustomParameterChanged != null)
            {
                CustomParameterChanged(p);
            }

            // The base handler is passed this instance as sender and null as args.
            OnParameterValueChanged(this, null);
        }

        /// <summary>
        /// Handles a change to either channel's mode or encoder and keeps the two channels
        /// consistent before rebuilding the lists.
        /// </summary>
        private void modeOrEncoder_ValueChanged(object sender, EventArgs e)
        {
            // The handlers are detached because the mode writes below and the encoder writes in
            // updateParameterList would otherwise raise this handler again from inside itself.
            UnregisterChanges();
            // Channel 0 is checked first, so if both modes are 9, channel 1 is set to 7 and
            // channel 0 keeps 9.
            if (modeCh0.Value == 9)
            {
                modeCh1.Value = 7;
            }
            if (modeCh1.Value == 9)
            {
                modeCh0.Value = 7;
            }
            // The handlers are attached again only after the rebuild, so they stay detached while
            // updateParameterList writes the encoder values.
            updateParameterList();
            RegisterChanges();
        }

        /// <summary>
        /// Rebuilds everything that depends on the modes: the encoder text, the menu lists, the
        /// displayed custom values and the mapped IO channels, in that order. Listeners of
        /// ParameterListChanged are notified before updateIO runs.
        /// </summary>
        private void updateParameterList()
        {
            // The lists are cleared in place rather than replaced, so references handed out by the
            // Parameters properties stay valid.
            foreach (var par in parameters)
            {
                par.Clear();
            }

            // Removing the DataChanged handlers before refilling keeps each displayed entry from
            // collecting extra subscriptions over repeated updates.
            ClearObjectsDisplay();

            // In modes 0 to 6 the encoder is fixed to 4, and its text number points to the
            // one-entry text table built in initialize, so only that option can be offered.
            if (modeCh0.Value >= 0 && modeCh0.Value <= 6)
            {
                encoderCh0.IniParamDesc.TextNumber = 1830999;
                encoderCh0.Value = 4;
            }
            else
            {
                // Outside modes 0 to 6 the text number is set back to the parameter's own id.
                encoderCh0.IniParamDesc.TextNumber = encoderCh0.IniParamDesc.Id;
            }

            if (modeCh1.Value >= 0 && modeCh1.Value <= 6)
            {
                encoderCh1.IniParamDesc.TextNumber = 1830999;
                encoderCh1.Value = 4;
            }
            else
            {
                encoderCh1.IniParamDesc.TextNumber = encoderCh1.IniParamDesc.Id;
            }

            // Each visible parameter goes into exactly one list; a parameter whose id is absent
            // from iniParameterMap fails at the lookup.
            foreach (var par in flatList)
            {
                var setting = Globals2CI2DO.iniParameterMap[par.IniParamDesc.Id];
                if (IsVisible(setting))
                {
                    // When visible, the encoder parameters always go to the module list, whatever
                    // Menu their setting names.
                    if (par == encoderCh0 || par == encoderCh1)
                    {
                        parameters[0].Add(par);
                    }
                    else
                    {
                        // Because Menu is used as the index, a setting reaching here must have
                        // Menu 0, 1 or 2; any other nonzero Menu is already rejected by IsVisible.
                        parameters[setting.Menu].Add(par);
                    }
                }
            }

            // Update custom parameters
            FillObjectsDisplay(ObjectsAll.Where(x => x.Channel == 0), (UInt64)modeCh0.Value, (UInt64)encoderCh0.Value);
            // Channel 0's entries are added before channel 1's, so ObjectsDisplay lists them in
            // that order.
            FillObjectsDisplay(ObjectsAll.Where(x => x.Channel == 1), (UInt64)modeCh1.Value, (UInt64)encoderCh1.Value);

            if (ParameterListChanged != null)
            {
                ParameterListChanged(this, null);
            }

            // The mapped IO channels depend on the same mode and encoder values, so they are
            // rebuilt after the parameter lists.
            updateIO();
        }

        /// <summary>
        /// Appends to ObjectsDisplay without clearing it, so ClearObjectsDisplay must run before
        /// the first call of each update.
        /// </summary>
        private void FillObjectsDisplay(IEnumerable<CustomParameter2CI2DO> allParameters, UInt64 modeChValue, UInt64 encoderChValue)
        {
            foreach (var customParameter in allParameters.Where(c => CheckVisibilities(c.Visibilities, modeChValue, encoderChValue)))
            {
                ObjectsDisplay.Add(customParameter);
                // This subscription is paired with the removal in ClearObjectsDisplay.
                customParameter.DataChanged += CustomParameterOnDataChanged;
            }
        }

        /// <summary>
        /// Detaches this instance from every displayed entry before the list is emptied; entries in
        /// ObjectsAll that are not displayed keep no handler.
        /// </summary>
        private void ClearObjectsDisplay()
        {
            foreach (var customParameter in ObjectsDisplay)
            {
                customParameter.DataChanged -= CustomParameterOnDataChanged;
            }

            ObjectsDisplay.Clear();
        }

        /// <summary>
        /// The cast yields null if some other sender raises the event, and that null is passed on
        /// to subscribers.
        /// </summary>
        private void CustomParameterOnDataChanged(object sender, EventArgs eventArgs)
        {
            OnCustomParameterChanged(sender as CustomParameter2CI2DO);
        }

        #region IODescription

        /// <summary>
        /// These four properties each build a new list filtered by channel type on every read, so
        /// they reflect the last updateIO run.
        /// </summary>
        public List<IOChannel> MappedForceIChannels
        {
            get
            {
                return _MappedChannels.Where(x => x.Type == IOChannelType.ForceInput).ToList();
            }
        }

        public List<IOChannel> MappedForceOChannels
        {
            get
            {
                return _MappedChannels.Where(x => x.Type == IOChannelType.ForceOutput).ToList();
            }
        }

        public List<IOChannel> MappedIdleOChannels
        {
            get
            {
                return _MappedChannels.Where(x => x.Type == IOChannelType.IdleOutput).ToList();
            }
        }

        public List<IOChannel> MappedFailSafeOChannels
        {
            get
            {
                return _MappedChannels.Where(x => x.Type == IOChannelType.FailSafeOutput).ToList();
            }
        }

        /// <summary>
        /// Rebuilt by updateIO; each entry is one bit field of a base channel in ChannelSettings,
        /// holding one IOChannel per type listed in its description.
        /// </summary>
        public List<IOChannel> _MappedChannels = new List<IOChannel>();

        /// <summary>
        /// Computed again on every read from the current modes and encoders, with channel 0's
        /// descriptions first, followed by channel 1's.
        /// </summary>
        List<CustomIOChannelDescription2CI2DO> IODescriptions
        {
            get
            {
                var descriptions = Globals2CI2DO.GetChannelIODescriptions(0, (int)modeCh0.Value, (int)encoderCh0.Value).ToList();
                descriptions.AddRange(Globals2CI2DO.GetChannelIODescriptions(1, (int)modeCh1.Value, (int)encoderCh1.Value));
                return descriptions.ToList();
            }
        }

        /// <summary>
        /// Replaces all mapped channels with new IOChannel objects for the current modes, so any
        /// reference to an older mapped channel goes stale after this call.
        /// </summary>
        void updateIO()
        {
            foreach (var channel in _MappedChannels)
            {
                channel.ValueChanged -= mapped_ValueChangedHandler;
                channel.IsActiveChanged -= mapped_IsActiveChangedHandler;
            }

            // The handlers are removed before clearing, so dropped channels no longer write into
            // base channels.
            _MappedChannels.Clear();

            foreach (var desc in IODescriptions)
            {
                // A description with several types yields one mapped channel per type, all sharing
                // the same Id.
                foreach (IOChannelType type in desc.Types)
                {
                    var channel = new IOChannel(type, desc.Id, desc.Size, desc.Name, Globals2CI2DO.ioFormatMap[desc.FormatId]);
                    channel.ValueChanged += mapped_ValueChangedHandler;
                    channel.IsActiveChanged += mapped_IsActiveChangedHandler;
                    _MappedChannels.Add(channel);
                }
            }

            // Notifies the base module first, then raises property change notifications for each
            // filtered property so bound views read them again.
            OnChannelChanged();

            OnPropertyChanged("MappedForceIChannels");
            OnPropertyChanged("MappedForceOChannels");
            OnPropertyChanged("MappedIdleOChannels");
            OnPropertyChanged("MappedFailSafeOChannels");
        }

        /// <summary>
        /// Copies a base channel's active flag onto every mapped field that lies inside it. A field
        /// is matched by type and by its description's Id, so an entry for it must exist in
        /// _MappedChannels.
        /// </summary>
        void base_IsActiveChanged(IOChannel channel)
        {
            foreach (var desc in IODescriptions.Where(x => x.Types.Contains(channel.Type) && x.BaseChannelNumber == channel.ChannelNumber))
            {
                var mapped = _MappedChannels.First(x => x.Type == channel.Type && x.ChannelNumber == desc.Id);
                // Setting only on a real change prevents endless ping-pong with
                // mapped_IsActiveChangedHandler, which writes back to the base channel.
                if (mapped.IsActive != channel.IsActive)
                {
                    mapped.IsActive = channel.IsActive;
                }
            }
        }

        /// <summary>
        /// The reverse of base_IsActiveChanged: it finds the description of the mapped channel and
        /// pushes the flag onto its base channel in ChannelSettings.
        /// </summary>
        void mapped_IsActiveChangedHandler(IOChannel channel)
        {
            var desc = IODescriptions.First(x => x.Types.Contains(channel.Type) && x.Id == channel.ChannelNumber);
            var baseChannel = ChannelSettings.First(x => x.Type == channel.Type && x.ChannelNumber == desc.BaseChannelNumber);

            if (baseChannel.IsActive != channel.IsActive)
            {
                baseChannel.IsActive = channel.IsActive;
            }
        }

        /// <summary>
        /// Writes a mapped field's value into its bit range of the base channel, leaving the other
        /// bits of the base value unchanged.
        /// </summary>
        void mapped_ValueChangedHandler(IOChannel channel)
        {
            var desc = IODescriptions.First(x => x.Types.Contains(channel.Type) && x.Id == channel.ChannelNumber);
            var baseChannel = ChannelSettings.First(x => x.Type == channel.Type && x.ChannelNumber == desc.BaseChannelNumber);

            var value = baseChannel.Value;
            // The mask has Size ones, moved left by BaseBitOffset. For example, with Size 2 and
            // offset 3, ~0 << 2 ends in binary 00, inverting gives 0b11, and shifting gives
            // 0b11000, so bits 3 and 4 are cleared.
            value &= ~(~((~((ulong)0)) << desc.Size) << desc.BaseBitOffset);
            // Continuing the example, a field value of 2 becomes 0b10000 and is merged into bits 3
            // and 4.
            value |= (channel.Value << desc.BaseBitOffset);

            if (baseChannel.Value != value)
            {
                baseChannel.Value = value;
            }
        }

        /// <summary>
        /// Splits a changed base channel value into every mapped field described as lying in it;
        /// this is the reverse of mapped_ValueChangedHandler.
        /// </summary>
        void base_ValueChangedHandler(IOChannel channel)
        {
            foreach (var desc in IODescriptions.Where(x => x.Types.Contains(channel.Type) && x.BaseChannelNumber == channel.ChannelNumber))
            {
                var subChannel = _MappedChannels.First(x => x.Type == channel.Type && x.ChannelNumber == desc.Id);
                // These steps build the same mask as in mapped_ValueChangedHandler: Size ones,
                // starting at BaseBitOffset.
                var mask = (~((ulong)0)) << desc.Size;
                mask = ~mask;
                mask = mask << desc.BaseBitOffset;
                var bitValueMasked = channel.Value & mask;
                // For example, a base value of 0b10110 with Size 2 and offset 3 gives 0b10000
                // after masking, and shifting right by 3 gives 2.
                bitValueMasked = bitValueMasked >> desc.BaseBitOffset;

                // The compare-before-set stops the two value handlers from calling each other back
                // and forth without end.
                if (subChannel.Value != bitValueMasked)
                {
                    subChannel.Value = bitValueMasked;
                }
            }
        }

        #endregion

        /// <summary>
        /// Sets up all per-instance state; the order below matters, because each step uses what the
        /// step before it built.
        /// </summary>
        internal override void initialize()
        {
            // Runs before Parameters and ChannelSettings are read below.
            base.initialize();

            // Gives every menu slot an empty list so updateParameterList can clear and fill them.
            for (int i = 0; i < 3; ++i)
            {
                parameters[i] = new List<ParameterInstance>();
            }

            flatList = new List<ParameterInstance>();
            foreach (var par in Parameters)
            {
                // A parent parameter with sub-parameters is left out and only its children are
                // added.
                if (par.SubParameters.Count > 0)
                {
                    foreach (var subPar in par.SubParameters)
                    {
                        flatList.Add(subPar);
                    }
                }
                else
                {
                    flatList.Add(par);
                }
            }

            // First throws if a parameter with one of these ids is missing from flatList, so a
            // module description without all four ids cannot be initialized.
            modeCh0 = flatList.First(x => x.IniParamDesc.Id == 1831014);
            modeCh1 = flatList.First(x => x.IniParamDesc.Id == 1831015);
            encoderCh0 = flatList.First(x => x.IniParamDesc.Id == 1831076);
            encoderCh1 = flatList.First(x => x.IniParamDesc.Id == 1831077);

            // The parser's text list is shared and checked first, so the extra text with id
            // 1830999 is added only once even when several instances initialize.
            if (IniParser.Parameters.Texts.Any(x => x.Id == 1830999) == false)
            {
                // Add custom texts
                CPXIniParamText textEntry = IniParser.Parameters.Texts.First(x => x.Id == encoderCh0.IniParamDesc.TextNumber);
                CPXIniParamText encoderParamText = new CPXIniParamText();
                encoderParamText.Id = 1830999;
                encoderParamText.Items = new List<CPXIniParamTextEntry>();
                // The new text gets only the entry with index 4 from channel 0's current encoder
                // text, which is the one choice allowed in modes 0 to 6.
                encoderParamText.Items.Add(textEntry.Items.First(x => x.Index == 4));
                IniParser.Parameters.Texts.Add(encoderParamText);
            }

            // Connects the base channels to the mapped fields; these subscriptions are never
            // removed here, unlike those on the mapped channels.
            foreach (var channelIO in ChannelSettings)
            {
                channelIO.ValueChanged += new IOChannelValueChangedEventHandler(base_ValueChangedHandler);
                channelIO.IsActiveChanged += new IOChannelActiveChangedEventHandler(base_IsActiveChanged);
            }

            // Builds the initial lists and IO channels while the mode and encoder handlers are
            // still detached, so forcing the encoder to 4 does not start an update from inside an
            // update.
            updateParameterList();
            // From here on, every mode or encoder change goes through modeOrEncoder_ValueChanged.
            RegisterChanges();
        }


        #region Change registration

        /// <summary>
        /// Subscribes the same handler to all four parameters, so a change to any of them rebuilds
        /// both channels.
        /// </summary>
        private void RegisterChanges()
        {
            modeCh0.ValueChanged += modeOrEncoder_ValueChanged;
            modeCh1.ValueChanged += modeOrEncoder_ValueChanged;
            encoderCh0.ValueChanged += modeOrEncoder_ValueChanged;
            encoderCh1.ValueChanged += modeOrEncoder_ValueChanged;
        }

        /// <summary>
        /// Must mirror RegisterChanges exactly; any parameter left subscribed here would raise the
        /// handler while it is writing mode values.
        /// </summary>
        private void UnregisterChanges()
        {
            modeCh0.ValueChanged -= modeOrEncoder_ValueChanged;
            modeCh1.ValueChanged -= modeOrEncoder_ValueChanged;
            encoderCh0.ValueChanged -= modeOrEncoder_ValueChanged;
            encoderCh1.ValueChanged -= modeOrEncoder_ValueChanged;
        }

        #endregion

    }
}
