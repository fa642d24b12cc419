using System;
using System.Collections.Generic;
using Zallevia.CPX.Control.Model;
using System.Collections.ObjectModel;
using System.Linq;
using Zallevia.CPX.IniParser;
using System.ComponentModel;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// contains a list of channel objects that can be used to create the whole force configuration of a module
    /// </summary>
    public class ChannelSettings : List<IOChannel>
    {
        private readonly CPXIniParser IniParser;

        /// <summary>
        /// Raised once at the end of Update and again on every property change of any channel held
        /// here.
        /// </summary>
        public virtual event EventHandler ChannelSettingsChanged;

        public ChannelSettings(CPXIniParser IniParser)
        {
            this.IniParser = IniParser;
        }

        /// <summary>
        /// returns only force input channels
        /// </summary>
        public ObservableCollection<IOChannel> ForceIChannels
        {
            get
            {
                return this.Where(x => x.Type == IOChannelType.ForceInput).ToObservableCollection();
            }
        }
        /// <summary>
        /// returns only force output channels
        /// </summary>
        public ObservableCollection<IOChannel> ForceOChannels
        {
            get
            {
                return this.Where(x => x.Type == IOChannelType.ForceOutput).ToObservableCollection();
            }
        }
        /// <summary>
        /// returns only idle output channels
        /// </summary>
        public ObservableCollection<IOChannel> IdleOChannels
        {
            get
            {
                return this.Where(x => x.Type == IOChannelType.IdleOutput).ToObservableCollection();
            }
        }
        /// <summary>
        /// returns only fail safe output channels
        /// </summary>
        public ObservableCollection<IOChannel> FailSafeOChannels
        {
            get
            {
                return this.Where(x => x.Type == IOChannelType.FailSafeOutput).ToObservableCollection();
            }
        }

        /// <summary>
        /// Updates only input and output sizes, leaves type untouched (i.e. keep Force/IdleState/FailSafe)
        /// </summary>
        /// <param name="module">module</param>
        public void Update(ModuleInstance module)
        {
            //remove event binding from existing channels to avoid destruction of objects
            this.ForEach(c => c.PropertyChanged -= this.IOChannel_OnPropertyChanged);
            // All channels are rebuilt from the module below, so values set on the previous
            // channel objects are not carried over.
            this.Clear(); //removes all items from the list

            //outputs
            IOChannelType[] outputTypes = new IOChannelType[3] { 
                IOChannelType.ForceOutput, 
                IOChannelType.IdleOutput, 
                IOChannelType.FailSafeOutput
            };
            // Order is all force outputs, then all idle outputs, then all fail-safe outputs, then
            // inputs. For example, 2 outputs and 1 input give 7 channels: three blocks of outputs
            // 0 and 1, then input 0.
            foreach (var outputType in outputTypes)
            {
                for (int i = 0; i < module.Channel.OutputCount; i++)
                {
                    //check channel description
                    var channelDescription = this.GetChannelDescription(i, CPXIniModuleChannelType.Output, module.CPXIniModule);
                    IOChannel item;
                    // The ini text is used only when the module lists extra info for this output
                    // number and the referenced channel has text. Otherwise the resource label is
                    // followed by the zero-based index.
                    if (channelDescription != null && channelDescription.HasText)
                    {
                        item = new IOChannel(outputType, i, module.Channel.OutputWidth, channelDescription.Text.ToString(),new IOChannelFormatUnsignedInt() );
                    }
                    else
                    {
                        item = new IOChannel(outputType, i, module.Channel.OutputWidth, String.Format("{0} {1}", Resources.CpxStrings._Channel, i), new IOChannelFormatUnsignedInt());
                    }
                    this.Add(item);                    
                    // Subscribed after Add. List.Add raises nothing, so Update reports once at the
                    // end rather than once per channel.
                    item.PropertyChanged += this.IOChannel_OnPropertyChanged;
                }
            }

            //inputs
            for (int i = 0; i < module.Channel.InputCount; i++)
            {
                //check channel description
                var channelDescription = this.GetChannelDescription(i, CPXIniModuleChannelType.Input, module.CPXIniModule);
                IOChannel item;
                if (channelDescription != null && channelDescription.HasText)
                {
                    item = new IOChannel(IOChannelType.ForceInput, i, module.Channel.InputWidth, channelDescription.Text.ToString(), new IOChannelFormatUnsignedInt());
                }
                else
                {
                    item = new IOChannel(IOChannelType.ForceInput, i, module.Channel.InputWidth, String.Format("{0} {1}", Resources.CpxStrings._Channel, i), new IOChannelFormatUnsignedInt());
                }
                this.Add(item);
                item.PropertyChanged += this.IOChannel_OnPropertyChanged;
            }

            //item Updated event
            if (this.ChannelSettingsChanged != null)
            {
                this.ChannelSettingsChanged(this, new EventArgs());
            }
        }

        private void IOChannel_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.ChannelSettingsChanged == null) 
                return;

            this.ChannelSettingsChanged(this, new EventArgs());
        }

        /// <summary>
        /// returns a <see cref="CPXIniChannel"/> object with the channel description
        /// </summary>
        /// <param name="number"></param>
        /// <param name="type"></param>
        /// <param name="cpxIniModule"></param>
        /// <returns></returns>
        private CPXIniChannel GetChannelDescription(int number, CPXIniModuleChannelType type, CPXIniModule cpxIniModule)
        {
            // Returns null when the module has no extra info for this number or its section id is
            // not among the parser's channels. With duplicates the first match wins.
            var channel = cpxIniModule.AdditionalChannelInfo.FirstOrDefault(x => x.Type == type && x.Number == number);
            if (channel == null)
            {
                return null;
            }

            return this.IniParser.Channels.FirstOrDefault(x => x.Id == channel.ChannelSection);
        }
    }
}
