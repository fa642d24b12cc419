/*
 * Tests the offline model built from example/CPX.INI, with no device: it builds lineups through
 * ModuleInstanceFactory into system.Modules and validates them. It also covers parsing and showing
 * parameters, CP-interface and 2CI2DO behaviour, system settings that follow the bus master,
 * saving and loading through Saver, Loader and XML, order codes, and the range and reentrancy
 * rules of AdvancedObservableCollection. Each test gets a new instance, and with it a new system
 * and a factory bound to it. Tests may therefore change catalogue entries in place through
 * Ini(code) without affecting other tests.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Xunit;
using Zallevia.CPX.Control;
using Zallevia.CPX.Control.Model;
using Zallevia.CPX.Control.OrderCode;
using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.Control.Serialization;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Tests
{
    /// <summary>
    /// The offline model of the control library on example/CPX.INI: lineup, validation,
    /// parameters, system settings, save and load, order code.
    /// </summary>
    public class ControlTests
    {
        readonly CPXSystem system;
        readonly ModuleInstanceFactory factory;

        public ControlTests()
        {
            // Fixes number texts such as "-3.50 bar" and "-3.5 bar" to a decimal point, whatever
            // the machine culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            system = NewSystem(true);
            // The factory creates instances for this system, so the modules it makes match this
            // system's catalogue.
            factory = new ModuleInstanceFactory(system);
        }

        static string Example(string name)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs from the output directory to the first ancestor that holds example/name.
            while (!File.Exists(Path.Combine(dir.FullName, "example", name)))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "example", name);
        }

        static CPXSystem NewSystem(bool images)
        {
            // Without images, a null stream is passed; a using statement accepts null and simply
            // skips disposal.
            using (var ini = File.OpenRead(Example("CPX.INI")))
            using (var zip = images ? File.OpenRead(Example("Images.zip")) : null)
                return new CPXSystem(new CPXIniParser(ini, false), zip);
        }

        /// <summary>
        /// Returns the system's own catalogue entry for a code, so edits through it (MaxInputs,
        /// SVG, CPX-E flags) apply to this system. First throws if the code is absent.
        /// </summary>
        CPXIniModule Ini(int code) => system.IniParser.Modules.First(m => m.Code == code);

        ModuleInstance Add(int code, int channel = 0)
        {
            // channel selects the module's channel configuration; the validation and master
            // tracking of system.Modules run when the module is added.
            var module = factory.CreateInstance(Ini(code), channel);
            system.Modules.Add(module);
            return module;
        }

        // Node, DI-16, DO-8, AI-2, CP interface, 2CI2DO, valve interface.
        void AddLineup()
        {
            foreach (int code in new[] { 240, 10, 11, 20, 195, 183, 250 })
                Add(code);
        }

        [Fact]
        public void BuildsALineupFromTheCatalogue()
        {
            var catalog = new Catalog(system);
            // Categories come back with the "all" filter first.
            Assert.Equal(new[] { CpxStrings.CatalogCategoryFilterAll, "I/O modules", "Pneumatics", "Bus nodes", "Technology modules" }, catalog.ModulLists.Keys);
            Assert.Equal(new[] { "2CI2DO", "CP-IF" }, catalog.ModulLists["Technology modules"].Select(m => m.Type));
            Assert.IsType<ModuleInstance2CI2DO>(catalog.ModulLists["Technology modules"][0]);
            Assert.IsType<ModuleInstanceCPI>(catalog.ModulLists["Technology modules"][1]);

            var modules = system.Modules;
            // Trace of the list: [10], then [10, 250], then [240, 10, 250], then [240, 10, 11,
            // 250]. Move(1, 2) gives [240, 11, 10, 250], and RemoveAt(2) gives [240, 11, 250].
            modules.Add(factory.CreateInstance(Ini(10)));
            modules.Add(factory.CreateInstance(Ini(250)));
            modules.Insert(0, factory.CreateInstance(Ini(240)));
            modules.Insert(2, factory.CreateInstance(Ini(11)));
            modules.Move(1, 2);
            modules.RemoveAt(2);
            Assert.Equal(new[] { 240, 11, 250 }, modules.Select(m => m.CPXIniModule.Code));
            // The master follows the list: node 240 becomes CBusMaster after the inserts.
            Assert.Same(Ini(240), system.SystemSettings.CBusMaster);
            Assert.Equal(24, modules[1].ChannelSettings.Count);
            // Built with Images.zip, so the node gets an image.
            Assert.NotNull(modules[0].ImageStream);
        }

        [Fact]
        public void AValidationHandlerCanDenyAChange()
        {
            ModuleListValidationUpdatedEventArgs seen = null;
            system.Modules.ModuleListValidationUpdated += e =>
            {
                seen = e;
                // A handler sees every change along with its validation result, and setting Deny
                // rejects that change.
                e.Deny = e.Error.HasFlag(CpxValidationError.MoreThanOneMaster);
            };
            Add(240);
            var second = Add(240);
            // Denying the second master keeps it out of the list.
            Assert.Single(system.Modules);
            Assert.Same(second, seen.NewItem);
            Add(10);
            // Removing the master is not denied. The DI-16 alone yields NoMaster, and the settings
            // lose the master and its system parameters.
            system.Modules.RemoveAt(0);
            Assert.Equal(CpxValidationError.NoMaster, seen.Error);
            Assert.Null(system.SystemSettings.CBusMaster);
            Assert.Null(system.SystemSettings.SystemParameters);
        }

        [Fact]
        public void ImagesFallBackToTheMissingImage()
        {
            var node = system.GetImageStream(Ini(240));
            var unknown = Ini(10);
            unknown.SVG = "none";
            // An SVG name the archive does not hold gets the missing image, a stream different
            // from the node's.
            var missing = system.GetImageStream(unknown);
            Assert.NotSame(node, missing);
            missing.ReadByte();
            // The missing image is one shared stream, rewound to position 0 on each request.
            Assert.Same(missing, system.GetImageStream(unknown));
            Assert.Equal(0, missing.Position);
            // A system without an image archive has no images at all.
            Assert.Null(NewSystem(false).GetImageStream(unknown));
        }

        [Fact]
        public void AGoodLineupIsValid()
        {
            // An empty system counts as valid, although Validate reports NoModules | NoMaster for
            // it.
            Assert.True(system.IsValid);
            AddLineup();
            Assert.Equal(CpxValidationError.None, Validation.Validate(system.Modules));
            Assert.True(system.IsValid);
            Assert.Equal(CpxStrings.Validation_Ok, system.ValidationText);
        }

        // Codes with "E" are CPX-E modules, all others CPX; texts are the resource names, one per line.
        [Theory]
        [InlineData("", CpxValidationError.NoModules | CpxValidationError.NoMaster, "Validation_Empty|Validation_NoMaster")]
        [InlineData("240,240", CpxValidationError.MoreThanOneMaster, "Validation_TooManyMasters")]
        [InlineData("240,250,10", CpxValidationError.ModulesAfterPneumaticInterface, "Validation_PbeforeE")]
        [InlineData("10E,240E", CpxValidationError.CpxEMasterIsNotFirstModule, "Validation_CpxEMasterNotFirstModule")]
        [InlineData("240E,10,250,250", CpxValidationError.MixedCpxAndCpxE | CpxValidationError.MoreThanOnePneumaticInterface, "Validation_TooManyPneumatics")]
        public void BrokenRulesAreReported(string lineup, CpxValidationError expected, string texts)
        {
            foreach (var code in lineup.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // "10E" gives code 10 flagged as CPX-E. The flags are set on the catalogue entry
                // before Add, so validation sees them.
                var ini = Ini(int.Parse(code.TrimEnd('E')));
                ini.IsCPXEModule = code.EndsWith("E");
                ini.IsCPXModule = !ini.IsCPXEModule;
                Add(ini.Code);
            }
            Assert.Equal(expected, Validation.Validate(system.Modules));
            // Only the empty lineup stays valid.
            Assert.Equal(lineup == "", system.IsValid);
            // ValidationText holds one line per reported text. The last case has two flags but
            // only one text.
            Assert.Equal(texts.Split('|').Select(CpxStrings.ResourceManager.GetString), system.ValidationText.Split('\n'));
        }

        [Fact]
        public void TheMastersCapacityLimitsInputsAndOutputs()
        {
            // Input capacity of the master is cut to 4, so AI-2, DI-16 in configuration 1 and the
            // CP interface exceed it.
            Ini(240).MaxInputs = 4;
            Add(240);
            Add(20);
            Add(10, 1);
            Add(11);
            Add(195);
            Assert.Equal(CpxValidationError.MaximumInputRangeExceeded | CpxValidationError.MaximumOutputRangeExceeded, Validation.Validate(system.Modules));
            Assert.Equal(new[] { CpxStrings.Validation_InputRangeExceeded, CpxStrings.Validation_OutputRangeExceeded }, system.ValidationText.Split('\n'));
        }

        [Fact]
        public void ParametersParseShowUnitsAndReset()
        {
            var ai = Add(20);
            var unit = ai.Parameters[0];
            var limit = ai.Parameters[1];
            var hysteresis = ai.Parameters[3];
            Assert.Equal("Input 0: Lower limit", limit.Name);
            string error;
            // The lower limit is stored in hundredths: "-3.5 bar" becomes -350, and the range
            // check uses display units, -10 to 10.
            Assert.True(limit.TryParse("-3.5 bar", out error));
            Assert.Equal(-350, limit.Value);
            Assert.Equal("-3.50 bar", limit.ToString());
            Assert.False(limit.TryParse("11", out error));
            Assert.Equal(string.Format(CpxStrings.Param_Err_Range, "-10", "10"), error);
            unit.Value = 1;
            // Switching the unit parameter to 1 keeps the raw -350 but shows it in psi with one
            // decimal.
            Assert.Equal("-35.0 psi", limit.ToString());
            Assert.Equal("10 %", hysteresis.ToString());
            // Hysteresis is a percentage: 101 is refused and 20 accepted.
            Assert.False(hysteresis.TryParse("101", out error));
            Assert.True(hysteresis.TryParse("20", out error));
            ai.ResetParameters();
            // Reset restores the defaults of all four parameters, including the hysteresis of 10.
            Assert.Equal(new long[] { 0, 0, 0, 10 }, ai.Parameters.Select(p => p.Value));
        }

        [Theory]
        [InlineData(CPXIniParamFormat.binary, "101", "101 b", null)]
        [InlineData(CPXIniParamFormat.binary, "100000000", null, "0|11111111")]
        [InlineData(CPXIniParamFormat.octal, "17 o", "17 o", null)]
        [InlineData(CPXIniParamFormat.hexadecimal, "fe", "FE h", null)]
        [InlineData(CPXIniParamFormat.hexadecimal, "1FF", null, "0|FF")]
        [InlineData(CPXIniParamFormat.hexadecimal, "xy", null, "Param_Err_HexInput")]
        [InlineData(CPXIniParamFormat.ipAddress, "10.0.0.1", "10.0.0.1", null)]
        [InlineData(CPXIniParamFormat.ipAddress, "10.0.1", null, "Param_Err_IpInput2")]
        [InlineData(CPXIniParamFormat.ipAddress, "10.0.0.300", null, "Param_Err_IpInput3")]
        [InlineData(CPXIniParamFormat.macAddress, "00:1A:02:03:04:05", "00:1A:02:03:04:05", null)]
        [InlineData(CPXIniParamFormat.macAddress, "00:1A", null, "Param_Err_MacInput2")]
        [InlineData(CPXIniParamFormat.unsignedValue, "x", null, "0|255")]
        [InlineData(CPXIniParamFormat.signedValue, "-100", "-100", null)]
        [InlineData(CPXIniParamFormat.signedValue, "128", null, "-128|127")]
        [InlineData(CPXIniParamFormat.Selection, "1", null, "Param_Err_Format")]
        public void EachFormatParsesAndShowsItsText(CPXIniParamFormat format, string input, string text, string error)
        {
            // DI-16's read-only status: 8 bits, no range of its own.
            system.IniParser.Parameters.Items.First(d => d.Id == 4).Format = format;
            // The status parameter is 8 bits wide, so range errors read 0 to 255 in the chosen
            // format (binary 100000000 is 256, hex 1FF is 511). For signed formats the range is
            // -128 to 127. Selection refuses typed text with Param_Err_Format.
            var p = Add(10).ReadOnlyParameters[0];
            string message;
            Assert.Equal(text != null, p.TryParse(input, out message));
            // A null text means parsing must fail; the error either names a range "low|high" or is
            // a resource name.
            if (text != null)
                Assert.Equal(text, p.ToString());
            else if (error.Contains("|"))
                Assert.Equal(string.Format(CpxStrings.Param_Err_Range, error.Split('|')), message);
            else
                Assert.Equal(CpxStrings.ResourceManager.GetString(error), message);
        }

        [Fact]
        public void TheMemoryBlockKeepsSignsAndMayBeEmpty()
        {
            system.IniParser.Parameters.Items.First(d => d.Id == 4).Format = CPXIniParamFormat.signedValue_2;
            var parameters = Add(10).ReadOnlyParameters;
            // The single byte 0xFE read as signed 8 bits gives -2.
            parameters.SetMemoryBlock(new byte[] { 0xFE });
            Assert.Equal("-2", parameters[0].ToString());
            // A list with no parameters yields an empty memory block.
            Assert.Empty(new ParameterInstanceList(system.IniParser, null, null).GetMemoryBlock());
        }

        [Fact]
        public void A64BitUnsignedChannelTakesItsWholeRange()
        {
            var channel = new IOChannel(IOChannelType.ForceOutput, 0, 64, "64 bit", new IOChannelFormatUnsignedInt());
            // The 20-digit maximum of ulong fits a 64-bit channel.
            channel.Format.SetEditText(channel, "18446744073709551615");
            Assert.Equal(ulong.MaxValue, channel.Value);
            channel.Size = 8;
            // With 8 bits the largest value is 255, so 256 throws.
            Assert.Throws<InvalidValueException>(() => channel.Format.SetEditText(channel, "256"));
        }

        [Fact]
        public void CPModulesSetLineParametersAndChannel()
        {
            var cpi = (ModuleInstanceCPI)Add(195);
            int changed = 0;
            cpi.ParameterListChanged += (s, e) => changed++;
            var line = cpi.Parameters[1];
            // CP line parameter 1 holds four positions as sub-parameters.
            Assert.Equal(4, line.SubParameters.Count);
            cpi.SetCPModule(system.IniParser.CPIModules.First(m => m.Id == 2), 1, 2);
            // Setting the module raises ParameterListChanged once, renames the position's
            // sub-parameter and sets ChannelIndex to 1.
            Assert.Equal(1, changed);
            Assert.Equal("Module 2: CP-DO-8", line.SubParameters[2].Name);
            Assert.Equal(2, cpi.GetCPModule(1, 2).Id);
            Assert.Equal(1, cpi.ChannelIndex);
            line.SubParameters[2].SubParameters[0].Value = 3;
            // A sub-value of the module at position 2 appears in the line value shifted by 16
            // bits: 3 << 16 = 196608.
            Assert.Equal(3L << 16, line.Value);
        }

        [Fact]
        public void CounterModesShowTheirParametersAndMappedChannels()
        {
            var module = (ModuleInstance2CI2DO)Add(183);
            int channelChanged = 0;
            module.ChannelChanged += (s, e) => channelChanged++;
            Assert.Equal(new[] { 1831000, 1831076, 1831077 }, module.ParametersModule.Select(p => p.IniParamDesc.Id));
            Assert.Equal(new[] { 1831014, 1831020 }, module.ParametersCh0.Select(p => p.IniParamDesc.Id));
            Assert.Equal(14, module.ObjectsDisplay.Count);
            Assert.Equal(new[] { "Counter Ch0", "Input A Ch0", "Direction Ch0", "Counter Ch1", "Input A Ch1", "Direction Ch1" }, module.MappedForceIChannels.Select(c => c.Name));

            module.ChannelSettings.ForceIChannels[0].Value = (1UL << 24) | 1234;
            // The raw input (1 << 24) | 1234 splits into counter 1234, Input A 1 and Direction 0.
            Assert.Equal(new ulong[] { 1234, 1, 0 }, module.MappedForceIChannels.Take(3).Select(c => c.Value));
            var output = module.MappedForceOChannels[0];
            output.Value = 1;
            output.IsActive = true;
            // Writing a mapped output writes through to the raw force channel, both its value and
            // its active flag.
            Assert.Equal(1UL, module.ChannelSettings.ForceOChannels[0].Value);
            Assert.True(module.ChannelSettings.ForceOChannels[0].IsActive);

            // Mode 9 on channel 0 puts channel 1 into encoder mode 7.
            module.ParametersCh0[0].Value = 9;
            Assert.Equal(7, module.ParametersCh1[0].Value);
            Assert.Equal(new[] { 1831014 }, module.ParametersCh0.Select(p => p.IniParamDesc.Id));
            // Mode 9 leaves five display objects on channel 0.
            Assert.Equal(5, module.ObjectsDisplay.Count(o => o.Channel == 0));
            Assert.Equal(new[] { 1831015, 1831021 }, module.ParametersCh1.Select(p => p.IniParamDesc.Id));
            module.ParametersModule[2].Value = 1;
            // Module parameter 2 set to 1 drops 1831021 from channel 1, and mapped input 5 turns
            // into "Input B Ch1".
            Assert.Equal(new[] { 1831015 }, module.ParametersCh1.Select(p => p.IniParamDesc.Id));
            Assert.Equal("Input B Ch1", module.MappedForceIChannels[5].Name);
            Assert.Equal(2, channelChanged);

            module.ParametersCh0[0].Value = 4;
            var frequency = module.MappedForceIChannels.First(c => c.Name == "Frequency Ch0");
            frequency.Value = 500;
            // Mode 4 maps a frequency channel whose format shows Hz.
            Assert.Equal("500 Hz", frequency.Format.GetDisplayText(frequency));
            module.Channel = new CPXIniModuleChannel(module.Channel.Description, 2, 32, 2, 16);
            // After the mode 4 change and the new channel configuration, ChannelChanged has fired
            // four times.
            Assert.Equal(4, channelChanged);
        }

        [Fact]
        public void SystemSettingsFollowTheMaster()
        {
            var settings = system.SystemSettings;
            // Without a master, both mode lists still offer three fixed choices.
            Assert.Equal(new[] { CpxStrings.Mode_ResetOutputs, CpxStrings.Mode_HoldOutputs, CpxStrings.Mode_UseIdleMode }, settings.IdleModes);
            Assert.Equal(new[] { CpxStrings.Mode_ResetOutputs, CpxStrings.Mode_HoldLastState, CpxStrings.Mode_FaultMode }, settings.FailSafeMode);
            Assert.Null(settings.SystemParameters);
            int changed = 0;
            settings.CBusMasterChanged += (s, e) => changed++;
            Add(240);
            // Adding the node raises CBusMasterChanged once and fills in the defaults 1, 1, 10 and
            // 1, 0, 0, 0, 0.
            Assert.Equal(1, changed);
            Assert.Equal(new long[] { 1, 1, 10 }, settings.SystemParameters.Select(p => p.Value));
            Assert.Equal(new long[] { 1, 0, 0, 0, 0 }, settings.TraceParameters.Select(p => p.Value));
            settings.SystemParameters[2].Value = 99;
            settings.TraceParameters[1].Value = 2;
            // Reset returns both the system and the trace parameters to these defaults.
            settings.ResetParameters();
            Assert.Equal(10, settings.SystemParameters[2].Value);
            Assert.Equal(0, settings.TraceParameters[1].Value);
        }

        [Fact]
        public void SavedLineupLoadsBackIntoANewSystem()
        {
            AddLineup();
            system.Modules[1].ChannelIndex = 1;
            system.Modules[2].ChannelSettings.FailSafeOChannels[3].Value = 1;
            system.Modules[2].ChannelSettings.ForceOChannels[0].IsActive = true;
            system.Modules[3].Parameters[1].Value = -200;
            ((ModuleInstanceCPI)system.Modules[4]).SetCPModule(system.IniParser.CPIModules.First(m => m.Id == 1), 3, 0);
            var counter = (ModuleInstance2CI2DO)system.Modules[5];
            counter.ParametersCh1[0].Value = 8;
            // Mode 8 on channel 1 makes object 20 a 4-byte float.
            counter.ObjectsAll[20].Data = BitConverter.GetBytes(2.5f);
            system.SystemSettings.IdleModes.SelectedIndex = 2;
            system.SystemSettings.FailSafeMode.SelectedIndex = 1;
            system.SystemSettings.SystemParameters[0].Value = 0;
            system.SystemSettings.TraceParameters[2].Value = 5;

            var state = Saver.Save(system);
            var loaded = NewSystem(false);
            // Loaded into a system without images; saving it again must give a state equal to the
            // first.
            new Loader(loaded).Load(state);
            Assert.True(state.Equals(Saver.Save(loaded)));
            Assert.Equal(-200, loaded.Modules[3].Parameters[1].Value);
            Assert.Equal(1, ((ModuleInstanceCPI)loaded.Modules[4]).GetCPModule(3, 0).Id);
            Assert.Equal(2.5f, BitConverter.ToSingle(((ModuleInstance2CI2DO)loaded.Modules[5]).ObjectsAll[20].Data, 0));
            Assert.Equal(2, loaded.SystemSettings.IdleModes.SelectedIndex);
        }

        [Fact]
        public void AStateReadBackFromXmlEqualsTheSavedOne()
        {
            Add(183);
            var state = Saver.Save(system);
            var xml = new XmlSerializer(typeof(SystemState));
            var text = new StringWriter();
            xml.Serialize(text, state);
            // The state survives an XmlSerializer round trip, the 2CI2DO objects included.
            Assert.True(state.Equals((SystemState)xml.Deserialize(new StringReader(text.ToString()))));
        }

        [Fact]
        public void OrderCodeGivesCatalogueModules()
        {
            var ordercode = new Ordercode(system.IniParser);
            var modules = ordercode.Parse("50E-F37DLET11T20-V", "");
            // The order code resolves to the same seven-module lineup as AddLineup.
            Assert.Equal(new[] { 240, 10, 11, 20, 195, 183, 250 }, modules.Select(m => m.Code));
            // An order code that does not resolve throws InvalidValueException.
            Assert.Throws<InvalidValueException>(() => ordercode.Parse("50E-T03T05D-Z", ""));
        }

        [Fact]
        public void RangeChangesReportWhatHappenedAndKeepEventsOn()
        {
            var items = new AdvancedObservableCollection<int>(new[] { 1, 2, 3 });
            NotifyCollectionChangedEventArgs seen = null;
            items.CollectionChanged += (s, e) =>
            {
                seen = e;
                // a range add from a handler is refused while another handler listens
                if (e.Action == NotifyCollectionChangedAction.Add && items.Count == 3)
                    Assert.Throws<InvalidOperationException>(() => items.Add(new[] { 9 }));
            };
            // This second handler makes two listeners, the case in which a nested change is
            // refused.
            items.CollectionChanged += (s, e) => { };
            items.Remove(new[] { 2, 5 });
            // Items absent from the list are skipped, so OldItems holds only 2.
            Assert.Equal(new[] { 2 }, seen.OldItems.Cast<int>());
            items.Add(4);
            items.Add(5);
            Assert.Equal(new[] { 5 }, seen.NewItems.Cast<int>());
        }

        [Fact]
        public void HandlersCanSubscribeWhileANotificationRuns()
        {
            var items = new AdvancedObservableCollection<int>();
            NotifyCollectionChangedEventHandler once = null;
            // A handler that unsubscribes itself during the notification must not break Add.
            once = (s, e) => items.CollectionChanged -= once;
            items.CollectionChanged += once;
            items.Add(1);

            // a handler waits for another thread (as Dispatcher.Invoke waits for the UI thread)
            // while that thread subscribes
            items.CollectionChanged += (s, e) =>
            {
                var ui = new Thread(() => items.CollectionChanged += (s2, e2) => { });
                ui.Start();
                // Join returning true within 5 s shows the other thread could subscribe while the
                // notification was still running.
                Assert.True(ui.Join(5000));
            };
            items.Add(2);
        }
    }
}
