/*
 * Rebuilds a live CPXSystem from a saved SystemState, reversing what Saver produces. Each saved
 * module is matched to its INI definition by Code and Subcode, created through
 * ModuleInstanceFactory, and then filled in with parameters, channel states and type-specific
 * data. Lists are copied by position, up to the shorter of the saved list and the live list, so
 * extra saved entries are ignored and missing ones keep their defaults. The system settings are
 * rebuilt as a new SystemSettings object rather than being changed in place.
 */
using Zallevia.CPX.Control.Model;
using System.Linq;
using System.Collections.Generic;


namespace Zallevia.CPX.Control.Serialization
{
    public class Loader
    {
        private CPXSystem system;

        public Loader(CPXSystem system)
        {
            this.system = system;
        }

        public void Load(SystemState state)
        {
            // Existing modules are cleared first, so the loaded state replaces the system's
            // modules instead of merging with them.
            system.Modules.Clear();
            foreach (var ms in state.Modules)
            {
                system.Modules.Add(Load(ms));
            }

            system.SystemSettings = Load(state.SystemSettings);
        }

        public ModuleInstance Load(ModuleState ms)
        {
            var factory = new ModuleInstanceFactory(system);

            // First throws if no INI module matches the saved Code and Subcode, so a state that
            // refers to an unknown module stops the load.
            var iniModule = system.IniParser.Modules.First(x => x.Code == ms.Code && x.Subcode == ms.Subcode);

            var module = factory.CreateInstance(iniModule, ms.Channel);

            SetParameters(module.Parameters, ms.Parameters);
            SetParameters(module.ReadOnlyParameters, ms.ReadOnlyParameters);
            module.Serial = ms.Serial;
            module.Revision = ms.Revision;
            module.AdditionalInfo = ms.AdditionalInfo;

            // Only CPI and 2CI2DO modules carry extra saved data. For other module types,
            // CPModules and Objects2CI2DO are ignored.
            if (module is ModuleInstanceCPI)
            {
                SetCPModules(module as ModuleInstanceCPI, ms.CPModules);
            }

            if (module is ModuleInstance2CI2DO)
            {
                Set2CI2DOObjects(module as ModuleInstance2CI2DO, ms.Objects2CI2DO);
            }

            SetChannels(module.ChannelSettings.ForceIChannels, ms.ForceIChannels);
            SetChannels(module.ChannelSettings.ForceOChannels, ms.ForceOChannels);
            SetChannels(module.ChannelSettings.IdleOChannels, ms.IdleOChannels);
            SetChannels(module.ChannelSettings.FailSafeOChannels, ms.FailSafeOChannels);

            return module;
        }

        public SystemSettings Load(SystemSettingState ss)
        {
            var settings = new SystemSettings(system.IniParser);

            // A CBusMasterCode of -1 means no master was saved, so the master and its parameter
            // lists are skipped. Assigning CBusMaster creates SystemParameters with default
            // values, and that has to happen before SetParameters can overwrite them.
            if (ss.CBusMasterCode != -1)
            {
                settings.CBusMaster = system.IniParser.Modules.First(x => x.Code == ss.CBusMasterCode && x.Subcode == ss.CBusMasterSubcode);
                SetParameters(settings.SystemParameters, ss.SystemParameters);
                SetParameters(settings.TraceParameters, ss.TraceParameters);
            }
            
            // Assigning SelectedIndex raises the SelectableList events. The saved indexes are not
            // range-checked here.
            settings.IdleModes.SelectedIndex = ss.IdleMode;
            settings.FailSafeMode.SelectedIndex = ss.FailSafeMode;

            return settings;
        }

        private void SetChannels(IList<IOChannel> ios, List<ChannelState> states)
        {
            for (int i = 0; i < ios.Count && i < states.Count; i++)
            {
                ios[i].IsActive = states[i].IsActive;
                ios[i].Value = states[i].Value;
                ios[i].AdditionalInfo = states[i].AdditionalInfo;
            }
        }

        private void SetParameters(ParameterInstanceList list, List<ParameterState> states)
        {
            for (int i = 0; i < list.Count && i < states.Count; i++)
            {
                // Parameters are saved as ulong and cast back to long. The unchecked conversion
                // keeps the bit pattern, so -1 survives the round trip.
                list[i].Value = (long)states[i].Value;
            }
        }

        private void SetCPModules(ModuleInstanceCPI module, List<int> states)
        {
            // The CPI module has 16 slots, addressed as a 4 by 4 grid. Entry i goes to row i/4,
            // column i%4; for example, entry 9 goes to (2,1).
            for (int i = 0; i < 16 && i < states.Count; i++)
            {
                module.SetCPModule(
                    system.IniParser.CPIModules.Find(m => m.Id == states[i]),
                    i / 4,
                    i % 4);
            }
        }

        private void Set2CI2DOObjects(ModuleInstance2CI2DO module, List<byte[]> states)
        {
            for (int i = 0; i < module.ObjectsAll.Count && i < states.Count; i++)
            {
                module.ObjectsAll[i].Data = states[i];
            }
        }
    }
}
