/*
 * Exercises the Communicator against a device reached over UDP: each test scans the terminal into
 * a CPXSystem, then reads, writes or checks parameters, channels, settings, diagnosis or the
 * trace. xUnit creates one ControlDevice for the whole class through IClassFixture, but a new
 * CommunicatorTests instance per test. So conn, ini, system, com and messages start fresh in every
 * test, while the fixture and its address are shared. Every text raised through ErrorMessageEvent
 * lands in messages, so a test can assert exactly which errors were posted and in what order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zallevia.CPX.CI;
using Zallevia.CPX.Control;
using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Tests
{
    public class ControlDevice : DeviceFixture
    {
        public ControlDevice() : base("127.0.0.3") { }
    }

    /// <summary>
    /// The device and trace jobs of the control library as a host joins them: example/CPX.INI, a
    /// CPXSystem, a Communicator over UdpCIConnection against the device stand-in (terminal.txt:
    /// FB-NODE, DI-16, DO-8, AI-2, CP-IF, 2CI2DO, VI-16). Values written are checked on a system
    /// scanned anew, so they come from the device.
    /// </summary>
    public class CommunicatorTests : IClassFixture<ControlDevice>
    {
        readonly UdpCIConnection conn;
        /// <summary>
        /// Parsed anew for each test instance, so the catalogue edits some tests make with
        /// RemoveAll do not carry over to other tests.
        /// </summary>
        readonly CPXIniParser ini = Ini();
        readonly CPXSystem system;
        readonly Communicator com;
        /// <summary>
        /// Filled in posting order; tests compare it whole, so an extra or missing error fails
        /// them.
        /// </summary>
        readonly List<string> messages = new List<string>();

        public CommunicatorTests(ControlDevice device)
        {
            conn = new UdpCIConnection(device.Address);
            // The second argument is the image archive stream; none is needed here.
            system = new CPXSystem(ini, null);
            // com and system share the same parser, so scanned modules refer to the same catalogue
            // objects; the Assert.Same on CBusMaster relies on this.
            com = new Communicator(ini, conn);
            com.ErrorMessageEvent += messages.Add;
        }

        static CPXIniParser Ini()
        {
            // The path climbs four levels from the output directory. The stream is disposed as
            // soon as the parser constructor returns.
            using (var s = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/CPX.INI")))
                return new CPXIniParser(s, false);
        }

        static IEnumerable<string> Show(IEnumerable<Control.Model.IOChannel> channels)
        {
            // Renders a channel as its value, with "*" appended when it is active: value 8 active
            // gives "8*", value 3 inactive gives "3".
            return channels.Select(c => c.Value + (c.IsActive ? "*" : ""));
        }

        [Fact]
        public void Scan_BuildsTheTerminalWithChannelConfigurationAndCPModules()
        {
            Assert.True(com.CheckConnection());
            com.ScanCPXSystem(system);
            // The seven scanned modules in slot order, given by their Code texts.
            Assert.Equal("240/1 10/0 11/0 20/0 195/0 183/0 250/0", string.Join(" ", system.Modules.Select(m => m.Code)));
            // DI-16 reports 16 inputs: its second channel configuration
            Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0 }, system.Modules.Select(m => m.ChannelIndex));
            Assert.Equal(16, system.Modules[1].ChannelSettings.ForceIChannels.Count);
            var cpi = Assert.IsType<ModuleInstanceCPI>(system.Modules[4]);
            Assert.Equal(new[] { 1, 2, 0, 0 }, Enumerable.Range(0, 4).Select(i => cpi.GetCPModule(0, i).Id));
            Assert.All(Enumerable.Range(4, 12), i => Assert.Equal(0, cpi.GetCPModule(i / 4, i % 4).Id));
            Assert.IsType<ModuleInstance2CI2DO>(system.Modules[5]);
            // The master is the catalogue's own first module object, not a copy.
            Assert.Same(ini.Modules[0], system.SystemSettings.CBusMaster);
            Assert.True(com.CheckSystemIdentical(system));
            Assert.True(com.CheckModuleIdentical(1, system.Modules[1]));
            // Identity is checked by slot number: slot 2 holds DO-8, so the DI-16 model does not
            // match it.
            Assert.False(com.CheckModuleIdentical(2, system.Modules[1]));
            // A good scan and passing checks post nothing.
            Assert.Empty(messages);
        }

        [Fact]
        public void Identity_CPModulesAndModuleCountMustMatch()
        {
            com.ScanCPXSystem(system);
            var cpi = (ModuleInstanceCPI)system.Modules[4];
            cpi.SetCPModule(ini.CPIModules[0], 0, 0);
            Assert.False(com.CheckModuleIdentical(4, cpi));
            Assert.False(com.CheckSystemIdentical(system));
            system.Modules.RemoveAt(6);
            // Dropping the last module makes the module count differ as well.
            Assert.False(com.CheckSystemIdentical(system, false));
            // The failed CheckModuleIdentical posts nothing; each of the two failed system checks
            // posts one mismatch.
            Assert.Equal(new[] { CpxStrings.COM_Err_SystemMismatch, CpxStrings.COM_Err_SystemMismatch }, messages);
        }

        [Fact]
        public void Scan_UnknownModuleKeepsTheLayoutAndUnfitChannelsThrow()
        {
            com.ScanCPXSystem(system);
            var before = system.Modules.ToList();
            ini.Modules.RemoveAll(m => m.Code == 183);
            com.ScanCPXSystem(system);
            // The rescan with code 183 missing from the catalogue leaves the list equal to the one
            // before it, and reports the module by type text and code.
            Assert.Equal(before, system.Modules);
            Assert.Equal(new[] { string.Format(CpxStrings.ModuleUnknown, "2CI2DO", 183) }, messages);
            // a CP module type the catalogue lacks is posted the same way
            ini.Modules.AddRange(Ini().Modules.Where(m => m.Code == 183));
            ini.CPIModules.RemoveAll(m => m.Id == 2);
            com.ScanCPXSystem(system);
            Assert.Equal(string.Format(CpxStrings.ModuleUnknown, "CP", 2), messages.Last());
            // The unknown CP module still leaves all seven modules in place.
            Assert.Equal(7, system.Modules.Count);
            // AI-2 reports 2 x 16 input bits, more than any DI-16 configuration holds
            Assert.Throws<NotSupportedException>(() => com.ReadModuleChannelIndex(3, ini.Modules[1]));
        }

        [Fact]
        public void ModuleParameters_WrittenValuesAnd2CI2DOObjectsComeBack()
        {
            com.ScanCPXSystem(system);
            var di = system.Modules[1];
            var counter = (ModuleInstance2CI2DO)system.Modules[5];
            di.Parameters[0].Value = 3;
            di.Parameters[2].Value = 1;
            counter.Parameters[1].Value = 8;
            // Object 7 takes a 4-byte float.
            counter.ObjectsAll[7].Data = BitConverter.GetBytes(2.5f);
            // Both modules are written before the rescan, so both reads below come from the
            // device.
            com.WriteModuleParameters(1, di);
            com.WriteModuleParameters(5, counter);

            com.ScanCPXSystem(system);
            di = system.Modules[1];
            counter = (ModuleInstance2CI2DO)system.Modules[5];
            com.ReadModuleParameters(1, di);
            com.ReadModuleParameters(5, counter);
            // The middle parameter was not written and reads 0.
            Assert.Equal(new long[] { 3, 0, 1 }, di.Parameters.Select(p => p.Value));
            // Reading parameters also fills the read-only status and the serial and revision
            // texts.
            Assert.Equal(0x21, di.ReadOnlyParameters[0].Value);
            Assert.Equal(("02000122", "12"), (di.Serial, di.Revision));
            // the counter mode read shows the real-valued objects of mode 8, read from the device
            Assert.Equal(8, counter.Parameters[1].Value);
            Assert.Contains(counter.ObjectsAll[7], counter.ObjectsDisplay);
            Assert.Equal(2.5f, BitConverter.ToSingle(counter.ObjectsAll[7].Data, 0));
        }

        [Fact]
        public void SingleParameter_PairCarries2CI2DOObjectsAndFallsBackToReadOnly()
        {
            com.ScanCPXSystem(system);
            var counter = (ModuleInstance2CI2DO)system.Modules[5];
            var debounce = counter.Parameters[6];
            debounce.Value = 2;
            counter.ObjectsAll[13].Data = BitConverter.GetBytes(555);
            // A single-parameter write on the counter also sends its objects, so object 13 goes to
            // the device together with the debounce value.
            com.WriteModuleParameter(5, counter, debounce);
            debounce.Value = 0;
            // Both local values are zeroed, so the read below has to restore each of them from the
            // device.
            counter.ObjectsAll[13].Data = new byte[4];
            com.ReadModuleParameter(5, counter, debounce);
            Assert.Equal(2, debounce.Value);
            Assert.Equal(555, BitConverter.ToInt32(counter.ObjectsAll[13].Data, 0));

            // the device refuses a read-only parameter on PI; the read takes it from PJ
            var status = system.Modules[1].ReadOnlyParameters[0];
            com.ReadModuleParameter(1, system.Modules[1], status);
            Assert.Equal(0x21, status.Value);
        }

        [Fact]
        public void SystemSettings_AndTraceParametersComeBack()
        {
            com.ScanCPXSystem(system);
            var settings = system.SystemSettings;
            settings.IdleModes.SelectedIndex = 2;
            settings.FailSafeMode.SelectedIndex = 1;
            settings.SystemParameters[0].Value = 0;
            settings.SystemParameters[2].Value = 200;
            var trace = settings.TraceParameters;
            for (int i = 0; i < trace.Count; i++)
                trace[i].Value = i == 0 ? 0 : i + 6;
            Assert.True(com.WriteSystemSettings(settings));

            // Parameters return to their defaults and both mode selections are zeroed, so only the
            // device can restore them.
            settings.ResetParameters();
            settings.IdleModes.SelectedIndex = settings.FailSafeMode.SelectedIndex = 0;
            Assert.True(com.ReadSystemSettings(settings));
            Assert.Equal((2, 1), (settings.IdleModes.SelectedIndex, settings.FailSafeMode.SelectedIndex));
            // SystemParameters[1] was not written and keeps the value 1.
            Assert.Equal(new long[] { 0, 1, 200 }, settings.SystemParameters.Select(p => p.Value));
            Assert.Equal(new long[] { 0, 7, 8, 9, 10 }, trace.Select(p => p.Value));

            trace[0].Value = 1;
            // Trace parameters can be written and read on their own, without the other system
            // settings.
            Assert.True(com.WriteTraceParameters(trace));
            trace[0].Value = 0;
            Assert.True(com.ReadTraceParameters(trace));
            Assert.Equal(new long[] { 1, 7, 8, 9, 10 }, trace.Select(p => p.Value));
        }

        [Fact]
        public void SystemSettings_WithoutAMasterStillWriteModesAndTrace()
        {
            // No scan is done, so the system has no modules and therefore no bus master.
            var settings = system.SystemSettings;
            settings.FailSafeMode.SelectedIndex = 2;
            settings.TraceParameters[1].Value = 3;
            Assert.True(com.WriteSystemSettings(settings));
            settings.FailSafeMode.SelectedIndex = 0;
            settings.TraceParameters[1].Value = 0;
            Assert.True(com.ReadSystemSettings(settings));
            // 3L, because parameter values are long.
            Assert.Equal((2, 3L), (settings.FailSafeMode.SelectedIndex, settings.TraceParameters[1].Value));
        }

        [Fact]
        public void IO_ForceIdleAndFailSafeValuesComeBack()
        {
            com.ScanCPXSystem(system);
            var cs = system.Modules[4].ChannelSettings;
            foreach (var ch in cs)
            {
                ch.IsActive = true;
                // Each channel gets 7 plus its numeric IOChannelType, so each type gets its own
                // value: type 1 gives 8, type 0 gives 7.
                ch.Value = 7 + (ulong)ch.Type;
            }
            // Force mode is switched on before the write; the next test shows that nothing is
            // written without it.
            com.EnableForceMode();
            com.WriteIOModule(4, system.Modules[4]);

            // The rescan gives new module instances, so what ReadIOModule shows comes from the
            // device.
            com.ScanCPXSystem(system);
            cs = system.Modules[4].ChannelSettings;
            com.ReadIOModule(4, system.Modules[4]);
            Assert.Equal(new[] { "8*", "9*", "10*", "7*" }, Show(cs));
            // forced values are dropped with force mode; the device values show again
            com.DisableForceMode();
            com.ReadIOModule(4, system.Modules[4]);
            Assert.Equal(new[] { "3", "9*", "10*", "5" }, Show(cs));
            Assert.Empty(messages);
        }

        [Fact]
        public void IO_WithoutForceModeNothingIsWrittenAndNoChannelShowsForced()
        {
            com.ScanCPXSystem(system);
            var module = system.Modules[2];
            var force = module.ChannelSettings.ForceOChannels[2];
            var idle = module.ChannelSettings.IdleOChannels[2];
            force.IsActive = idle.IsActive = true;
            force.Value = idle.Value = 1;
            // Without force mode both writes are refused, and each posts ForceModeWarning once.
            com.WriteIOModule(2, module);
            com.WriteIdleModeFailSafe(2, module);
            Assert.Equal(new[] { CpxStrings.COM_Err_ForceModeWarning, CpxStrings.COM_Err_ForceModeWarning }, messages);
            // Asks the device directly whether output channel 2 of slot 2 is forced.
            Assert.False(conn.IsOutputChannelForced(2, 2));
            com.ReadIOModule(2, module);
            // The read clears the local values and shows the force channel inactive.
            Assert.Equal((0UL, 0UL, false), (force.Value, idle.Value, force.IsActive));

            // a channel forced on the device shows forced only while force mode is on
            com.EnableForceMode();
            Assert.True(conn.SetOutputChannelForceValue(2, 2, 1, 1));
            // The device's force mode is switched off while com still has force mode enabled.
            Assert.True(conn.SetForceMode(CIForceMode.Disabled));
            com.ReadIOModule(2, module);
            Assert.Equal("0", Show(new[] { force }).Single());
            com.DisableForceMode();
        }

        [Fact]
        public void Diagnosis_AndConditionCounters()
        {
            com.ScanCPXSystem(system);
            com.UpdateDiagnosis(system);
            // System-level diagnosis: status 1, module 3, error 5.
            Assert.Equal((1, 3, 5), (system.Diagnosis.Status, system.Diagnosis.ModuleNumber, system.Diagnosis.ErrorNumber));
            var ai = system.Modules[3];
            Assert.Equal((1, 5), (ai.Diagnosis.Channel, ai.Diagnosis.ErrorNumber));
            // Per-channel diagnosis of AI-2: only input channel 1 carries error 5.
            Assert.Equal(new[] { 0, 5 }, ai.ChannelSettings.ForceIChannels.Select(c => c.Diagnosis));
            Assert.Equal(0, system.Modules[2].Diagnosis.ErrorNumber);

            var counter = system.Modules[5];
            com.UpdateConditionCounter(5, counter);
            com.UpdateConditionCounter(5, counter);
            // After two updates, the two condition counters of slot 5 read 1500 and 42.
            Assert.Equal(new ulong[] { 1500, 42 }, counter.ConditionCounters);
        }

        [Fact]
        public void Trace_UpdateShowsCatalogueErrorTextsAndClearEmptiesIt()
        {
            // an error number the catalogue lacks is shown without text
            var bare = Ini();
            // Error 2 is removed from a separate parse, so the shared ini keeps its texts for the
            // trace below.
            bare.ErrorCodes.RemoveAll(e => e.Id == 2);
            // A Trace is built from a catalogue and a connection alone, without a Communicator or
            // a scanned system.
            var partial = new Trace(bare, conn);
            partial.Update();
            Assert.Equal("2", partial.Entries[2].Error);

            var trace = new Trace(ini, conn);
            trace.Update();
            // Each entry is shown as Module|Channel|Error|Comment. "-" marks a missing module or
            // channel, and a catalogued error reads "number - text".
            Assert.Equal(new[] { "-|-|10 - Undervoltage at power supply|" + CpxStrings.Trace_SystemStart, "3|1|5 - Upper limit exceeded|", "2|3|2 - Short circuit|", "1|-|3 - Wire break|" },
                trace.Entries.Select(e => string.Join("|", e.Module, e.Channel, e.Error, e.Comment)));
            // entry times count in 0.1 s (shown to the second, each against its own "now")
            Assert.InRange((DateTime.Parse(trace.Entries[1].Time) - DateTime.Parse(trace.Entries[0].Time)).TotalSeconds, 50, 51);
            // An uptime under one hour starts with "0 d 00:".
            Assert.StartsWith("0 d 00:", trace.Uptime);
            Assert.False(trace.Overflow || trace.Stopped);

            trace.Clear();
            Assert.Empty(trace.Entries);
            trace.Update();
            // An Update after Clear finds no entries either.
            Assert.Empty(trace.Entries);
        }

        [Fact]
        public void Unreachable_PostsNoNetworkAndLeavesTheModel()
        {
            // Nothing answers at this address, so every call on away fails.
            var away = new Communicator(ini, new UdpCIConnection("127.0.0.9"));
            away.ErrorMessageEvent += messages.Add;
            Assert.False(away.CheckConnection());
            away.ScanCPXSystem(system);
            Assert.Empty(system.Modules);
            Assert.False(away.CheckSystemIdentical(system));
            Assert.False(away.ReadSystemSettings(system.SystemSettings));
            // The four failed calls post three NoNetwork messages between them, and the model
            // stays empty.
            Assert.Equal(Enumerable.Repeat(CpxStrings.COM_Err_NoNetwork, 3), messages);
        }
    }
}
