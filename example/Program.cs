using System;
using System.IO;
using Zallevia.CPX.CI;
using Zallevia.CPX.Control;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Example
{
    /// <summary>
    /// Does a host's part: loads the catalogue, scans the terminal at the address on the command
    /// line and prints what it holds.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Both files are looked up in the executable's directory, not the working directory.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            CPXIniParser ini = new CPXIniParser(File.OpenRead(Path.Combine(dir, "CPX.INI")), false);
            CPXSystem system = new CPXSystem(ini, File.OpenRead(Path.Combine(dir, "Images.zip")));
            UdpCIConnection connection = new UdpCIConnection(args.Length > 0 ? args[0] : "127.0.0.2");
            Communicator communicator = new Communicator(ini, connection);
            // The handler is attached before any call, so errors reported during the check, scan
            // and reads below are all printed.
            communicator.ErrorMessageEvent += message => Console.WriteLine("Error: " + message);

            if (!communicator.CheckConnection())
                return 1;
            // Scanning comes before the loop, which walks system.Modules by index.
            communicator.ScanCPXSystem(system, false);
            communicator.ReadSystemSettings(system.SystemSettings);
            communicator.UpdateDiagnosis(system);

            Console.WriteLine("Terminal at {0}: {1} modules", connection.Address, system.Modules.Count);
            for (int i = 0; i < system.Modules.Count; i++)
            {
                ModuleInstance module = system.Modules[i];
                // Parameters and I/O values are read for each module, using its index i and its
                // instance, before its lines are printed.
                communicator.ReadModuleParameters(i, module);
                communicator.ReadIOModule(i, module);
                Console.WriteLine("{0}: {1} ({2}), {3}, serial {4}, revision {5}", i, module.Type, module.Text,
                    module.ChannelDescription, module.Serial, module.Revision);
                foreach (ParameterInstance parameter in module.Parameters)
                    Console.WriteLine("   {0} = {1} (value {2})", parameter.Name, parameter, parameter.Value);
                foreach (var channel in module.ChannelSettings.ForceIChannels)
                    Console.WriteLine("   in  {0} = {1}", channel.Name, channel.Format.GetDisplayText(channel));
                foreach (var channel in module.ChannelSettings.ForceOChannels)
                    Console.WriteLine("   out {0} = {1}", channel.Name, channel.Format.GetDisplayText(channel));
            }
            Console.WriteLine("Validation: {0}", system.ValidationText);

            // The trace uses the same connection after all module reads are done.
            Trace trace = new Trace(ini, connection);
            trace.Update();
            Console.WriteLine("Trace (uptime {0}):", trace.Uptime);
            foreach (TraceEntry entry in trace.Entries)
                Console.WriteLine("   {0}  module {1}  channel {2}  {3} {4}", entry.Time, entry.Module, entry.Channel, entry.Error, entry.Comment);
            return 0;
        }
    }
}
