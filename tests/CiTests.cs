using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zallevia.CPX.CI;

namespace Zallevia.CPX.Tests
{
    /// <summary>
    /// Fixture that starts the device for address 127.0.0.2. Through IClassFixture, xUnit creates
    /// it once for all of CiTests and hands the same instance to every test's constructor.
    /// </summary>
    public class CiDevice : DeviceFixture
    {
        public CiDevice() : base("127.0.0.2") { }
    }

    /// <summary>
    /// The command classes through UdpCIConnection against the device stand-in and its
    /// terminal.txt (7 modules: FB-NODE, DI-16, DO-8, AI-2, CP-IF, 2CI2DO, VI-16).
    /// </summary>
    public class CiTests : IClassFixture<CiDevice>
    {
        readonly UdpCIConnection c;

        /// <summary>
        /// Each test gets a fresh connection, but all of them talk to the same device, whose state
        /// lives in that device's memory.
        /// </summary>
        public CiTests(CiDevice device)
        {
            c = new UdpCIConnection(device.Address);
        }

        [Fact]
        public void Link_SendsRawCommandsAndReportsThem()
        {
            var sent = new List<string>();
            // Records each command with its answer. The expected list shows the answer without the
            // device's leading "=".
            c.CommandSent += (s, e) => sent.Add(e.Command + ":" + e.Answer);
            string result;
            // "MC" carries no numeric fields, so the device looks up the key "MC0" and answers
            // with the module count, 7.
            Assert.True(c.Send("MC", out result));
            Assert.Equal("7", result);
            // The device answers "?" to an unknown command, yet Send still returns true. Its
            // result only says that a reply came back, not that the command was understood.
            Assert.True(c.Send("XX", out result));
            Assert.Equal(new[] { "MC:7", "XX:?" }, sent);
        }

        [Fact]
        public void Session_LogonFirmwareAndResetRestoringTheTerminal()
        {
            string result;
            Assert.True(c.Logon(out result, 3, 10));
            Assert.Equal("V3.1 FB-NODE terminal", result);
            CIFirmwareVersion fw;
            Assert.True(c.GetFirmwareVersion(out fw));
            Assert.Equal(new[] { "2", "1A", "5", "V3.1", "FB-NODE terminal" }, new[] { fw.Protocol, fw.HexFile, fw.CBUSRevision, fw.OSVersion, fw.Name });
            byte b;
            // The written 9 is lost after the reset: the device reloads its terminal, and the
            // global byte 0 reads 0 again. The return value of CPXReset is not checked.
            Assert.True(c.SetGlobalParameterValue(0, 9));
            c.CPXReset();
            Assert.True(c.GetGlobalParameterValue(0, out b));
            Assert.Equal(0, b);
        }

        [Fact]
        public void Modules_InfosSerialRevisionLayoutAndCPModules()
        {
            int count;
            List<CIModuleInfo> infos;
            Assert.True(c.GetModuleCount(out count));
            Assert.True(c.GetModuleInfos(0, out infos));
            Assert.Equal(count, infos.Count);
            // The codes appear in module order, positions 0 to 6, each written as code/subcode.
            Assert.Equal("240/1 10/0 11/0 20/0 195/0 183/0 250/0", string.Join(" ", infos.Select(i => i.Code + "/" + i.Subcode)));
            Assert.Equal((4, "CP-IF", "CP interface"), (infos[4].Position, infos[4].ShortText, infos[4].LongText));
            byte[] serial;
            int revision;
            Assert.True(c.GetModuleSerial(1, out serial));
            Assert.Equal(new byte[] { 2, 0, 1, 34 }, serial);
            Assert.True(c.GetModuleRevision(1, out revision));
            Assert.Equal(12, revision);
            CIChannel ch;
            Assert.True(c.GetModuleInputInfo(3, out ch));
            // AI-2 has two 16-bit analog inputs: count 2, width 16, format 1. Inputs come back as
            // type E.
            Assert.Equal((CIChannelType.E, 2, 16, 1), (ch.Type, ch.Count, ch.Width, ch.Format));
            Assert.True(c.GetModuleOutputInfo(2, out ch));
            // DO-8 has eight 1-bit outputs in bit format 0, typed A for outputs.
            Assert.Equal((CIChannelType.A, 8, 1, 0), (ch.Type, ch.Count, ch.Width, ch.Format));
            CICPModuleData[] cp;
            Assert.True(c.GetWholeCPIModuleData(4, out cp));
            Assert.Equal(16, cp.Length);
            Assert.Equal((0, 1, 2), (cp[1].Line, cp[1].Slot, cp[1].TypeCode));
            Assert.Equal((3, 3, 0), (cp[15].Line, cp[15].Slot, cp[15].TypeCode));
            // "?" to a module without CP modules, or to a module that is not there
            Assert.False(c.GetWholeCPIModuleData(1, out cp));
            CIModuleInfo info;
            // Modules run from 0 to 6, so 7 is out of range and the device answers "?".
            Assert.False(c.GetModuleInfo(7, out info));
        }

        [Fact]
        public void Parameters_GlobalConfigurationAndSystem()
        {
            byte b;
            bool bit;
            // 0x81 sets bits 0 and 7. Clearing bit 7 next leaves 0x01, which is why byte 2 reads 1
            // and bit 0 reads true.
            Assert.True(c.SetGlobalParameterValue(2, 0x81));
            Assert.True(c.SetGlobalParameterValue(2, 7, false));
            Assert.True(c.GetGlobalParameterValue(2, out b));
            Assert.Equal(1, b);
            Assert.True(c.GetGlobalParameterValue(2, 0, out bit));
            Assert.True(bit);
            // These reads use the configuration image from the terminal file; they are only read,
            // never written.
            Assert.True(c.GetGlobalConfigurationDataValue(0, out b));
            Assert.Equal(7, b);
            Assert.True(c.GetGlobalConfigurationDataValue(1, 0, out bit));
            Assert.True(bit);
            int n;
            ulong v;
            CIGlobalParameterDescription d;
            Assert.True(c.GetGlobalConfigurationParameterCount(out n));
            Assert.Equal(2, n);
            Assert.True(c.GetGlobalConfigurationParameterDescription(0, out d));
            // The value is read through the address in description 0 and gives the same 7 as
            // configuration byte 0.
            Assert.True(c.GetGlobalConfigurationParameterValue(d, out v));
            Assert.Equal(7UL, v);
            Assert.True(c.GetSystemParameterCount(out n));
            Assert.Equal(3, n);
            Assert.True(c.GetSystemParameterDescription(2, out d));
            // System parameter 2 spans 8 bits from bit 0 of byte 1. 200 fits in 8 bits, so the
            // write is accepted; 256 or more would not fit.
            Assert.Equal((2, 3, 1, 0, 8), (d.ParameterNumber, d.TextNumber, d.ByteNumber, d.BitNumber, d.BitLength));
            Assert.True(c.SetSystemParameterValue(d, 200));
            Assert.True(c.GetSystemParameterValue(d, out v));
            Assert.Equal(200UL, v);
        }

        [Fact]
        public void ModuleParameters_RawDescribedAndReadOnly()
        {
            byte b;
            bool bit;
            // Raw byte 0 of module 2 becomes 3 (bits 0 and 1). Clearing bit 1 then leaves 1.
            Assert.True(c.SetModuleRawParameterValue(2, 0, 3));
            Assert.True(c.GetModuleRawParameterValue(2, 0, 1, out bit));
            Assert.True(bit);
            Assert.True(c.SetModuleRawParameterValue(2, 0, 1, false));
            Assert.True(c.GetModuleRawParameterValue(2, 0, out b));
            Assert.Equal(1, b);
            int n;
            ulong v;
            CIModuleParameterDescription d;
            Assert.True(c.GetModuleParameterCount(3, out n));
            Assert.Equal(4, n);
            Assert.True(c.GetModuleParameterDescription(3, 2, out d));
            // Module 3 parameter 2 is 16 bits wide from byte 3, bit 0. 65535 is the largest value
            // that fits.
            Assert.Equal((3, 11, 129, 3, 0, 16), (d.ModuleNumber, d.TextNumber, d.ParameterType, d.ByteNumber, d.BitNumber, d.BitLength));
            Assert.True(c.SetModuleParameterValue(d, 65535));
            Assert.True(c.GetModuleParameterValue(d, out v));
            Assert.Equal(65535UL, v);
            Assert.True(c.GetModuleParameterReadOnlyCount(1, out n));
            Assert.Equal(1, n);
            Assert.True(c.GetModuleParameterReadOnlyDescription(1, 0, out d));
            Assert.True(c.GetModuleParameterReadOnlyValue(d, out v));
            // The read-only value 0x21 comes from the module's read-only image, not from its
            // writable parameter image.
            Assert.Equal(0x21UL, v);
            // the device answers "?" to a read-only parameter asked for as writable
            Assert.False(c.GetModuleParameterValue(d, out v));
            Assert.False(c.SetModuleParameterValue(d, 1));
        }

        [Fact]
        public void Objects2CI2DO_WrittenAndReadBack()
        {
            byte[] data;
            // Writes object 10 of channel 1 on module 5, then reads it back. The four bytes must
            // survive the round trip unchanged in order.
            Assert.True(c.Set2CI2DOObject(5, 1, 10, new byte[] { 1, 2, 3, 4 }));
            Assert.True(c.Get2CI2DOObject(5, 1, 10, out data));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, data);
        }

        [Fact]
        public void IOValues_OfInputsAndOutputs()
        {
            ulong v;
            Assert.True(c.GetInputChannelValue(3, 1, out v));
            Assert.Equal(20000UL, v);
            Assert.True(c.GetOutputChannelValue(2, 1, out v));
            Assert.Equal(1UL, v);
            // AI-2 has only channels 0 and 1, so channel 2 is refused.
            Assert.False(c.GetInputChannelValue(3, 2, out v));
        }

        [Fact]
        public void Force_ModeChannelsAndClear()
        {
            CIForceMode mode;
            ulong v;
            Assert.True(c.SetForceMode(CIForceMode.Enabled));
            Assert.True(c.GetForceMode(out mode));
            Assert.Equal(CIForceMode.Enabled, mode);
            // Output 3 of module 6 is forced to 1 with width 1. Module 3's input 0 is forced with
            // width 16.
            Assert.True(c.SetOutputChannelForceValue(6, 3, 1, 1));
            // 0x12345 is wider than 16 bits, yet the call succeeds and 0x2345 is read back. The
            // value therefore reaches the device cut to its low 16 bits, which the device accepts.
            Assert.True(c.SetInputChannelForceValue(3, 0, 16, 0x12345));
            Assert.True(c.IsOutputChannelForced(6, 3));
            // These reads return the forced values, not the real ones, because force mode is
            // enabled.
            Assert.True(c.GetOutputChannelValue(6, 3, out v));
            Assert.Equal(1UL, v);
            Assert.True(c.GetInputChannelValue(3, 0, out v));
            Assert.Equal(0x2345UL, v);
            Assert.True(c.SetOutputChannelForceDisable(6, 3));
            Assert.False(c.IsOutputChannelForced(6, 3));
            // The global clear also drops the input force set above, not only channel-specific
            // ones.
            Assert.True(c.ClearForceValuesGlobal());
            Assert.False(c.IsInputChannelForced(3, 0));
            // Switches force mode off again, so tests that read channel values see the real values
            // afterwards.
            Assert.True(c.SetForceMode(CIForceMode.Disabled));
        }

        [Fact]
        public void IdleModeAndFailSafe_ModesAndOutputValues()
        {
            CIIdleMode idle;
            CIFailSafeMode safe;
            ulong v;
            bool off;
            Assert.True(c.SetIdleMode(CIIdleMode.IdleMode));
            Assert.True(c.GetIdleMode(out idle));
            Assert.Equal(CIIdleMode.IdleMode, idle);
            Assert.True(c.SetFailSafeMode(CIFailSafeMode.HoldLast));
            Assert.True(c.GetFailSafeMode(out safe));
            Assert.Equal(CIFailSafeMode.HoldLast, safe);
            // Output 4 of module 2 gets idle value 1 and has fail-safe switched off. Each read
            // then returns the value and its off flag.
            Assert.True(c.SetOutputChannelIdleModeValue(2, 4, 1));
            Assert.True(c.SetOutputChannelFailSafeModeDisable(2, 4));
            Assert.True(c.GetOutputChannelIdleModeValue(2, 4, out v, out off));
            Assert.Equal((1UL, false), (v, off));
            Assert.True(c.GetOutputChannelFailSafeModeValue(2, 4, out v, out off));
            Assert.True(off);
            // 2 does not fit the 1-bit channel
            Assert.False(c.SetOutputChannelFailSafeModeValue(2, 4, 2));
        }

        [Fact]
        public void Diagnosis_SystemModuleAndChannel()
        {
            SystemDiagnosis s;
            ModuleDiagnosis m;
            int e;
            Assert.True(c.GetSystemDiagnosis(out s));
            // Module 3 is the first module with a non-zero error, 5. Its module diagnosis gives
            // that error on input channel 1.
            Assert.Equal((1, 3, 5), (s.Status, s.ModuleNumber, s.ErrorNumber));
            Assert.True(c.GetModuleDiagnosis(3, out m));
            Assert.Equal((ModuleError.Input, 1, 5), (m.ErrorType, m.Channel, m.ErrorNumber));
            Assert.True(c.GetModuleDiagnosis(2, out m));
            // Module 2 has no error, so its diagnosis reports NoError with error number 0.
            Assert.Equal((ModuleError.NoError, 0), (m.ErrorType, m.ErrorNumber));
            Assert.True(c.GetInputChannelDiagnosis(3, 1, out e));
            Assert.Equal(5, e);
            Assert.True(c.GetOutputChannelDiagnosis(2, 0, out e));
            Assert.Equal(0, e);
        }

        [Fact]
        public void ConditionCounters_CountAndValues()
        {
            int n;
            ulong v;
            // Module 5 has two condition counters, numbered 0 and 1.
            Assert.True(c.GetConditionCounterCount(5, out n));
            Assert.Equal(2, n);
            Assert.True(c.GetConditionCounterChannelValue(5, 1, out v));
            Assert.Equal(42UL, v);
        }

        [Fact]
        public void Trace_UptimeStatusEntriesParametersAndClear()
        {
            TimeSpan uptime;
            CITraceStatus status;
            int n;
            byte[] e;
            Assert.True(c.GetSystemUptime(out uptime));
            // Uptime counts from when the device last loaded its terminal file, which is well
            // under an hour in a test run.
            Assert.InRange(uptime, TimeSpan.Zero, TimeSpan.FromHours(1));
            Assert.True(c.GetTraceStatus(out status));
            Assert.False(status.TableOverflow || status.Stopped);
            Assert.True(c.GetTraceEntryCount(out n));
            // Trace entries are numbered from 1 to the count, here 1 to 4.
            Assert.Equal(4, n);
            CITraceEntryChannel ch;
            // Entry 3 is a channel entry: output channel 3 of module 2 (code 11), 3700 seconds
            // after power-on, error 2, with one following affected channel.
            Assert.True(c.GetTraceEntry(3, out e));
            Assert.True(CITools.TryParseTraceEntryChannel(e, out ch));
            Assert.Equal((TimeSpan.FromSeconds(3700), 11, 2, 3, CIChannelType.A, 2, 1), (ch.Date, ch.ModuleCode, ch.ModuleNumber, ch.ChannelNumber, ch.ChannelType, ch.ErrorNumber, ch.FollowingAffectedChannels));
            CITraceEntryGlobal g;
            // Entry 1 is a global entry instead, with error 10 and both the power-on and
            // system-start flags set.
            Assert.True(c.GetTraceEntry(1, out e));
            Assert.True(CITools.TryParseTraceEntryGlobal(e, out g));
            Assert.Equal((10, true, true), (g.ErrorNumber, g.FirstAfterPowerOn, g.SystemStart));
            byte[] block = { 1, 0, 0, 0, 2, 3, 4, 5 };
            Assert.True(c.SetTraceParameterBlock(block));
            Assert.True(c.GetTraceParameterBlock(out e));
            Assert.Equal(block, e);
            // Clearing empties the trace until the device reloads its file. Entry 1 then no longer
            // exists and is refused.
            Assert.True(c.TraceClear());
            Assert.True(c.GetTraceEntryCount(out n));
            Assert.Equal(0, n);
            Assert.False(c.GetTraceEntry(1, out e));
        }
    }

    public class CiToolsTests
    {
        /// <summary>
        /// A fake connection whose Send always succeeds and returns whatever Answer gives for the
        /// command. Subscribing to CommandSent has no effect.
        /// </summary>
        class Replies : ICIConnection
        {
            public Func<string, string> Answer;
            event CommandSentEventHandler ICIConnection.CommandSent { add { } remove { } }
            public bool Send(string command, out string result)
            {
                result = Answer(command);
                return true;
            }
        }

        [Fact]
        public void TraceParameterBlock_RefusesATooShortTDReply()
        {
            byte[] block;
            // Every command gets "0" except "TD", whose two values are too few for the block, so
            // the whole call fails.
            Assert.False(new Replies { Answer = x => x == "TD" ? "1,2" : "0" }.GetTraceParameterBlock(out block));
        }

        [Theory]
        [InlineData("OK", true)]
        [InlineData("", false)]
        [InlineData(null, false)]
        [InlineData("?", false)]
        [InlineData("ERR 5", false)]
        public void CheckResult_AcceptsOnlyAnAcknowledge(string reply, bool accepted)
        {
            // Only the exact reply "OK" counts as success. An empty reply, null, "?" and an error
            // text all fail.
            Assert.Equal(accepted, CITools.CheckResult(reply));
        }

        [Theory]
        [InlineData(" 1", true, true)]
        [InlineData("0", true, false)]
        [InlineData("2", false, false)]
        public void TryParseBool_TakesOnlyOneAndZero(string reply, bool parsed, bool value)
        {
            // A leading space is accepted, and "2" is refused. Whenever the parse fails, the out
            // value stays false.
            bool v;
            Assert.Equal(parsed, CITools.TryParseBool(reply, out v));
            Assert.Equal(value, v);
        }

        [Theory]
        [InlineData("42", true, 42UL)]
        [InlineData("0x1F", true, 31UL)]
        [InlineData("-1", false, 0UL)]
        [InlineData("?", false, 0UL)]
        public void TryParseValue_DecimalOrHex(string reply, bool parsed, ulong value)
        {
            // Both decimal and "0x" hex are accepted. A negative number and "?" fail and leave 0.
            ulong v;
            Assert.Equal(parsed, CITools.TryParseValue(reply, out v));
            Assert.Equal(value, v);
        }

        [Theory]
        [InlineData(0x1FFUL, 8, "255")]
        [InlineData(ulong.MaxValue, 64, "18446744073709551615")]
        public void UnParseValue_CutsToTheBitLength(ulong value, int bitLength, string text)
        {
            // The value is cut to its low bitLength bits: 0x1FF with 8 bits gives 255. With 64
            // bits nothing is cut.
            Assert.Equal(text, CITools.UnParseValue(value, bitLength));
        }

        [Fact]
        public void CopyValues_ThrowsOnTooFewValues()
        {
            int a = 0, b = 0, d = 0;
            // Only two values are given for three targets, so copying the third one runs past the
            // array.
            Assert.Throws<IndexOutOfRangeException>(() => CITools.CopyValues(new[] { 1, 2 }, ref a, ref b, ref d));
        }

        [Theory]
        [InlineData(0x45, "channel")]
        [InlineData(0x80, "module")]
        [InlineData(0xC0, "global")]
        public void TraceEntry_KindBitsChooseTheOneParser(byte info, string kind)
        {
            // Bytes 0 to 3 hold time 10, byte 4 module code 20, byte 5 module number 3, byte 6 the
            // info, byte 7 error 4. The top two bits of the info pick the kind: 0x45 is 01 (an
            // output channel, number 5), 0x80 is 10 (module), 0xC0 is 11 (global).
            var e = new byte[] { 10, 0, 0, 0, 20, 3, info, 4, 0, 0 };
            CITraceEntryChannel ch;
            CITraceEntryModule m;
            CITraceEntryGlobal g;
            Assert.Equal(kind == "channel", CITools.TryParseTraceEntryChannel(e, out ch));
            Assert.Equal(kind == "module", CITools.TryParseTraceEntryModule(e, out m));
            Assert.Equal(kind == "global", CITools.TryParseTraceEntryGlobal(e, out g));
            // Only the channel parser fills ch. In the other cases ch keeps its defaults, channel
            // 0 and type E.
            Assert.Equal(kind == "channel" ? (5, CIChannelType.A) : (0, CIChannelType.E), (ch.ChannelNumber, ch.ChannelType));
            // A 9-byte entry is one byte short of the 10-byte layout, so the module parser refuses
            // it.
            Assert.False(CITools.TryParseTraceEntryModule(e.Take(9).ToArray(), out m));
        }
    }
}
