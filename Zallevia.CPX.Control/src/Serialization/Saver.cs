/*
 * Turns a live CPXSystem into a SystemState tree of plain fields and lists that can be serialized,
 * and is the mirror of Loader. Settings are saved first, then each module in system order. Each
 * module is saved as its INI Code and Subcode, its channel index, its parameters, four
 * channel-state lists, and data specific to CPI or 2CI2DO modules. Loader restores lists by
 * position, so the order in which items are written here is what lets them be read back.
 */
using Zallevia.CPX.Control.Model;
using System.Linq;
using System.Collections.Generic;

namespace Zallevia.CPX.Control.Serialization
{
    public static class Saver
    {
        public static SystemState Save(CPXSystem system)
        {
            var state = new SystemState();

            state.SystemSettings = Save(system.SystemSettings);

            state.Modules = new List<ModuleState>();
            foreach (var module in system.Modules)
            {
                state.Modules.Add(Save(module));
            }

            return state;
        }

        public static SystemSettingState Save(SystemSettings systemSettings)
        {
            var settings = new SystemSettingState();

            // Without a master, the codes stay at their default -1 and the parameter lists stay
            // empty, and Loader uses that to skip master setup. Trace parameters are also saved
            // only when a master is set.
            if (systemSettings.CBusMaster != null)
            {
                settings.CBusMasterCode = systemSettings.CBusMaster.Code;
                settings.CBusMasterSubcode = systemSettings.CBusMaster.Subcode;
                settings.SystemParameters = GetParameters(systemSettings.SystemParameters);
                settings.TraceParameters = GetParameters(systemSettings.TraceParameters);
            }
            
            settings.FailSafeMode = systemSettings.FailSafeMode.SelectedIndex;
            settings.IdleMode = systemSettings.IdleModes.SelectedIndex;

            return settings;
        }

        public static ModuleState Save(ModuleInstance module)
        {
            ModuleState state = new ModuleState();

            state.Code = module.CPXIniModule.Code;
            state.Subcode = module.CPXIniModule.Subcode;
            state.Channel = module.ChannelIndex;
            state.Serial = module.Serial;
            state.Revision = module.Revision;

            state.AdditionalInfo = module.AdditionalInfo;

            state.Parameters = GetParameters(module.Parameters);
            state.ReadOnlyParameters = GetParameters(module.ReadOnlyParameters);

            // For other module types, CPModules and Objects2CI2DO stay as the empty lists created
            // by the ModuleState constructor.
            if (module is ModuleInstanceCPI)
            {
                state.CPModules = GetCPModules(module as ModuleInstanceCPI);
            }

            if (module is ModuleInstance2CI2DO)
            {
                state.Objects2CI2DO = Get2CI2DOObjects(module as ModuleInstance2CI2DO);
            }

            state.ForceIChannels = GetChannels(module.ChannelSettings.ForceIChannels);
            state.ForceOChannels = GetChannels(module.ChannelSettings.ForceOChannels);
            state.IdleOChannels = GetChannels(module.ChannelSettings.IdleOChannels);
            state.FailSafeOChannels = GetChannels(module.ChannelSettings.FailSafeOChannels);
            
            return state;
        }

        private static List<ChannelState> GetChannels(IList<IOChannel> list)
        {
            return list.Select(
                c => new ChannelState()
                {
                    IsActive = c.IsActive,
                    Value = c.Value,
                    AdditionalInfo = c.AdditionalInfo
                }).ToList();
        }

        private static List<ParameterState> GetParameters(ParameterInstanceList list)
        {
            // The explicit cast stores negative values as large ulong values; for example, -1
            // becomes 18446744073709551615, and Loader casts it back.
            return list.Select(p => new ParameterState() { Value = (ulong)p.Value }).ToList();
        }

        private static List<int> GetCPModules(ModuleInstanceCPI module)
        {
            List<int> list = new List<int>();
            // Walks all 16 slots in row-major order (row i/4, column i%4), matching the order
            // SetCPModules in Loader reads them back.
            for (int i = 0; i < 16; i++)
            {
                list.Add(module.GetCPModule((i / 4), (i % 4)).Id);
            }

            return list;
        }

        private static List<byte[]> Get2CI2DOObjects(ModuleInstance2CI2DO module)
        {
            List<byte[]> list = new List<byte[]>();
            for (int i = 0; i < module.ObjectsAll.Count; i++)
            {
                list.Add(module.ObjectsAll[i].Data);
            }

            return list;
        }
    }
}
