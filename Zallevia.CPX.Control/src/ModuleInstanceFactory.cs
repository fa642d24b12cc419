/*
 * Builds ModuleInstance objects from INI module descriptors. GetModuleInstance chooses the class
 * by the descriptor's Code: 183 and 195 get their own subclasses, and every other code gets the
 * base class. Each CreateInstance overload differs only in how it chooses the channel. Every
 * overload sets Channel before calling initialize, then attaches the system's image stream for
 * that descriptor, so initialize runs with the channel already set.
 */
using System.Linq;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Control
{
    public class ModuleInstanceFactory
    {
        /// <summary>
        /// Supplies the shared INI parser to new instances and hands out their image streams.
        /// </summary>
        private CPXSystem system;

        public ModuleInstanceFactory(CPXSystem system)
        {
            this.system = system;
        }

        /// <summary>
        /// Code 183 gives ModuleInstance2CI2DO, 195 gives ModuleInstanceCPI, and any other code
        /// gives a plain ModuleInstance. The descriptor is assigned through an object initializer.
        /// </summary>
        private ModuleInstance GetModuleInstance(CPXIniModule module)
        {
            if(module.Code == 183)
            {
                return new ModuleInstance2CI2DO(system.IniParser)
                {
                    CPXIniModule = module
                }; 
            }
            else if (module.Code == 195)
            {
                return new ModuleInstanceCPI(system.IniParser)
                {
                    CPXIniModule = module
                };
            }
            else
            {
                return new ModuleInstance(system.IniParser)
                {
                    CPXIniModule = module
                };
            }
        }

        /// <summary>
        /// Uses the descriptor's first channel, so Channels must not be empty.
        /// </summary>
        public ModuleInstance CreateInstance(CPXIniModule module)
        {
            ModuleInstance instance = this.GetModuleInstance(module);
            instance.Channel = module.Channels[0];
            instance.initialize();
            instance.ImageStream = system.GetImageStream(instance.CPXIniModule);
            return instance;
        }

        /// <summary>
        /// Builds a new instance for the same descriptor and carries over only its channel.
        /// Parameter values come from a fresh initialize, not from the source instance.
        /// </summary>
        public ModuleInstance CreateInstance(ModuleInstance module)
        {
            ModuleInstance instance = this.GetModuleInstance(module.CPXIniModule);
            instance.Channel = module.Channel;
            instance.initialize();
            instance.ImageStream = system.GetImageStream(instance.CPXIniModule);
            return instance;
        }

        /// <summary>
        /// channelIndex must lie within module.Channels.
        /// </summary>
        public ModuleInstance CreateInstance(CPXIniModule module, int channelIndex)
        {
            ModuleInstance instance = this.GetModuleInstance(module);
            instance.Channel = module.Channels[channelIndex];
            instance.initialize();
            instance.ImageStream = system.GetImageStream(instance.CPXIniModule);
            return instance;
        }

        /// <summary>
        /// The given channel is taken as is, without checking that it belongs to the descriptor's
        /// Channels.
        /// </summary>
        public ModuleInstance CreateInstance(CPXIniModule module, CPXIniModuleChannel channel)
        {
            ModuleInstance instance = this.GetModuleInstance(module);
            instance.Channel = channel;
            instance.initialize();
            instance.ImageStream = system.GetImageStream(instance.CPXIniModule);
            return instance;
        }

        /// <summary>
        /// inputSize and outputSize are bit counts. The first channel where count times width
        /// covers both is chosen; for example, a channel with 4 inputs of width 8 gives 32 and
        /// satisfies inputSize 16. Enumerable.First throws if no channel fits.
        /// </summary>
        public ModuleInstance CreateInstance(CPXIniModule module, int inputSize, int outputSize)
        {
            ModuleInstance instance = this.GetModuleInstance(module);
            instance.Channel = module.Channels.First(

                delegate(CPXIniModuleChannel x)
                {
                    if(x.InputCount * x.InputWidth >= inputSize && x.OutputCount * x.OutputWidth >= outputSize)
                    {
                        return true;
                    }
                    return false;
                });

            instance.initialize();
            instance.ImageStream = system.GetImageStream(instance.CPXIniModule);
            return instance;
        }
    }
}
