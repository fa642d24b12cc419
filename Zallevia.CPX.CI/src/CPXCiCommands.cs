/*
 * Extension methods on ICIConnection that turn typed requests into short command strings such as
 * "M3" or "FE1.2=44", pass them to Send and parse the reply. Failed sends and unparsable replies
 * give false. The readers that split comma lists catch only the exceptions CITools.IsParseError
 * accepts, so any other exception passes through. Every setter goes through CommandsForce.Write,
 * which also requires CITools.CheckResult to accept the reply. The idle mode and fail-safe getters
 * share CommandsForce.ReadValueDisable. Out values are given defaults before the send, so callers
 * always receive a defined value, even when false is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.CPX.CI
{
    public static class CommandsModules
    {
        /// <summary>
        /// Reads the number of modules in the CPX system.
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public static bool GetModuleCount(this ICIConnection c, out int count)
        {
            // count stays 0 when Send fails, and Int32.TryParse sets it to 0 again when the reply
            // is not an integer.
            count = 0;
            string result;
            if (!c.Send("MC", out result))
                return false;
            return Int32.TryParse(result, out count);
        }

        /// <summary>
        /// Reads the infos of the modules from startModule to the last one.
        /// </summary>
        /// <returns>True on success, false when any read fails</returns>
        public static bool GetModuleInfos(this ICIConnection c, int startModule, out List<CIModuleInfo> infos)
        {
            // The list is created before any read, so on failure the caller gets the infos read so
            // far instead of null.
            infos = new List<CIModuleInfo>();
            int count;
            if (!GetModuleCount(c, out count))
                return false;
            // Modules are numbered 0 to count - 1: with count 5 and startModule 2 this reads
            // modules 2, 3 and 4. A startModule at or above count reads nothing and returns true.
            for (int i = startModule; i < count; i++)
            {
                CIModuleInfo info;
                // The first module that cannot be read stops the loop; later modules are not
                // tried.
                if (!GetModuleInfo(c, i, out info))
                    return false;
                infos.Add(info);
            }
            return true;
        }

        /// <summary>
        /// Reads code, subcode, short text and long text of a module. The long text may hold
        /// commas.
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public static bool GetModuleInfo(this ICIConnection c, int moduleNumber, out CIModuleInfo info)
        {
            info = new CIModuleInfo();
            try
            {
                string result;
                if (c.Send(string.Format("M{0}", moduleNumber), out result))
                {
                    // The limit of 4 keeps commas inside the long text: "183,0,CT,Long, text"
                    // splits into "183", "0", "CT" and "Long, text". With fewer than four fields,
                    // parts[3] throws IndexOutOfRangeException, which the filter below turns into
                    // false.
                    var parts = result.Split(",".ToCharArray(), 4);
                    info.Position = moduleNumber;
                    info.Code = Int32.Parse(parts[0]);
                    info.Subcode = Int32.Parse(parts[1]);
                    info.ShortText = parts[2];
                    info.LongText = parts[3];
                    return true;
                }
            }
            catch (Exception e) when (CITools.IsParseError(e)) { }
            return false;
        }

        /// <summary>
        /// Reads the 4 serial number bytes of a module.
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public static bool GetModuleSerial(this ICIConnection c, int moduleNumber, out byte[] serial)
        {
            serial = new byte[4];
            try
            {
                string result;
                if (c.Send(string.Format("MS{0}", moduleNumber), out result))
                {
                    // Empty fields are dropped, so "12,,34,56,78" still yields four bytes. Each
                    // field must be 0..255 or Byte.Parse throws OverflowException. Fields beyond
                    // the fourth are parsed but not copied.
                    var v = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => Byte.Parse(x)).ToArray();
                    // With fewer than four values, CopyValues throws after copying the ones
                    // present. serial can then hold leading bytes followed by zeros while false is
                    // returned.
                    CITools.CopyValues(v, ref serial[0], ref serial[1], ref serial[2], ref serial[3]);
                    return true;
                }
            }
            catch (Exception e) when (CITools.IsParseError(e)) { }
            return false;
        }

        /// <summary>
        /// The revision is read as a plain integer and is 0 on any failure.
        /// </summary>
        public static bool GetModuleRevision(this ICIConnection c, int moduleNumber, out int revision)
        {
            revision = 0;
            string result;
            if (!c.Send(string.Format("MR{0}", moduleNumber), out result))
                return false;
            return Int32.TryParse(result, out revision);
        }

        /// <summary>
        /// Reads the input layout of a module: count, width and format of its channels. On
        /// failure Count and Width stay 0.
        /// </summary>
        public static bool GetModuleInputInfo(this ICIConnection c, int moduleNumber, out CIChannel channel)
        {
            // The ME command is paired with CIChannelType.E, and MA below with CIChannelType.A;
            // both go through the same reply parser.
            return GetModuleChannelInfo(c, string.Format("ME{0}", moduleNumber), CIChannelType.E, out channel);
        }

        public static bool GetModuleOutputInfo(this ICIConnection c, int moduleNumber, out CIChannel channel)
        {
            return GetModuleChannelInfo(c, string.Format("MA{0}", moduleNumber), CIChannelType.A, out channel);
        }

        /// <summary>
        /// Parses the reply "count,width,format" into Count, Width and Format in that order. Type
        /// is set before the send, so it survives a failed read.
        /// </summary>
        static bool GetModuleChannelInfo(ICIConnection c, string command, CIChannelType type, out CIChannel channel)
        {
            channel = new CIChannel() { Type = type };
            try
            {
                string result;
                if (c.Send(command, out result))
                {
                    var v = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => Int32.Parse(x)).ToArray();
                    CITools.CopyValues(v, ref channel.Count, ref channel.Width, ref channel.Format);
                    return true;
                }
            }
            catch (Exception e) when (CITools.IsParseError(e))
            {
                // Count and Width are cleared because CopyValues may have written them before
                // failing on a short reply such as "8,1". Format is written last, so it is never
                // set when the copy fails.
                channel.Count = channel.Width = 0;
            }
            return false;
        }

        public static bool GetInputChannelValue(this ICIConnection c, int moduleNumber, int channelNumber, out UInt64 value)
        {
            value = 0;
            string result;
            if (!c.Send(string.Format("E{0}.{1}", moduleNumber, channelNumber), out result))
                return false;
            // TryParseValue accepts "31" and "0x1F" alike, giving 31; a sign or any other
            // character makes the read fail.
            return CITools.TryParseValue(result, out value);
        }

        public static bool GetOutputChannelValue(this ICIConnection c, int moduleNumber, int channelNumber, out UInt64 value)
        {
            value = 0;
            string result;
            if (!c.Send(string.Format("A{0}.{1}", moduleNumber, channelNumber), out result))
                return false;
            return CITools.TryParseValue(result, out value);
        }
    }

    public static class CommandsCPI
    {
        /// <summary>
        /// Reads the type codes of the CP modules on a CPI module, line by line, 4 slots a line
        /// (0 = empty slot).
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public static bool GetWholeCPIModuleData(this ICIConnection c, int moduleNumber, out CICPModuleData[] data)
        {
            // An empty array, not null, is what the caller gets when the read fails.
            data = new CICPModuleData[0];
            try
            {
                string result;
                if (c.Send(string.Format("CP{0}", moduleNumber), out result))
                {
                    data = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                        .Select((x, i) => new CICPModuleData() { Line = i / 4, Slot = i % 4, TypeCode = Int32.Parse(x) }).ToArray();
                    return true;
                }
            }
            catch (Exception e) when (CITools.IsParseError(e)) { }
            return false;
        }
    }

    public static class CommandsForce
    {
        /// <summary>
        /// Reads the force mode. On failure the mode stays Disabled.
        /// </summary>
        public static bool GetForceMode(this ICIConnection c, out CIForceMode mode)
        {
            // Disabled is kept on failure. Any integer the device returns is cast to CIForceMode
            // as it is, with no range check.
            mode = CIForceMode.Disabled;
            string result;
            int v;
            if (!c.Send("FM", out result) || !Int32.TryParse(result, out v))
                return false;
            mode = (CIForceMode)v;
            return true;
        }

        public static bool SetForceMode(this ICIConnection c, CIForceMode mode)
        {
            // The mode is sent as its integer value.
            return Write(c, string.Format("FM={0}", (int)mode));
        }

        /// <summary>
        /// Removes the force from every channel of the system.
        /// </summary>
        public static bool ClearForceValuesGlobal(this ICIConnection c)
        {
            return Write(c, "FC");
        }

        /// <summary>
        /// True when the channel is forced; false when it is not or the read fails.
        /// </summary>
        public static bool IsInputChannelForced(this ICIConnection c, int moduleNumber, int channelNumber)
        {
            // A failed send, an unparsable reply and a reply of "0" all give false, so callers
            // cannot tell an unforced channel from a failed read.
            return IsForced(c, string.Format("FE{0}.{1}", moduleNumber, channelNumber));
        }

        public static bool IsOutputChannelForced(this ICIConnection c, int moduleNumber, int channelNumber)
        {
            return IsForced(c, string.Format("FA{0}.{1}", moduleNumber, channelNumber));
        }

        /// <summary>
        /// Forces a channel to a value formatted for the channel width (size in bits).
        /// </summary>
        public static bool SetInputChannelForceValue(this ICIConnection c, int moduleNumber, int channelNumber, int size, UInt64 value)
        {
            // size is the channel width in bits. With size 8 and value 300 for module 1, channel
            // 2, UnParseValue keeps 300 & 0xFF = 44 and this sends "FE1.2=44".
            return Write(c, string.Format("FE{0}.{1}={2}", moduleNumber, channelNumber, CITools.UnParseValue(value, size)));
        }

        public static bool SetOutputChannelForceValue(this ICIConnection c, int moduleNumber, int channelNumber, int size, UInt64 value)
        {
            return Write(c, string.Format("FA{0}.{1}={2}", moduleNumber, channelNumber, CITools.UnParseValue(value, size)));
        }

        public static bool SetInputChannelForceDisable(this ICIConnection c, int moduleNumber, int channelNumber)
        {
            // "-" takes the place of a value; the idle mode and fail-safe disable setters use the
            // same form.
            return Write(c, string.Format("FE{0}.{1}=-", moduleNumber, channelNumber));
        }

        public static bool SetOutputChannelForceDisable(this ICIConnection c, int moduleNumber, int channelNumber)
        {
            return Write(c, string.Format("FA{0}.{1}=-", moduleNumber, channelNumber));
        }

        static bool IsForced(ICIConnection c, string command)
        {
            string result;
            bool forced;
            // The && order matters: the reply is parsed only after a successful send, and forced
            // is tested only after TryParseBool has accepted "1" or "0".
            return c.Send(command, out result) && CITools.TryParseBool(result, out forced) && forced;
        }

        internal static bool Write(ICIConnection c, string command)
        {
            string result;
            // A write counts only when Send succeeds and CheckResult accepts the reply, so a '?'
            // or "ERR" reply is a failure even when the transfer itself worked.
            return c.Send(command, out result) && CITools.CheckResult(result);
        }

        /// <summary>
        /// Reads a reply "value,disable" of an idle mode or fail-safe output value.
        /// </summary>
        internal static bool ReadValueDisable(ICIConnection c, string command, out UInt64 value, out bool disable)
        {
            value = 0;
            disable = false;
            string result;
            if (!c.Send(command, out result))
                return false;
            // Exactly two fields are required. "255,0" gives value 255 and disable false, while
            // "255" or "255,1,7" gives false. Both parsers trim, so "255, 1" is accepted. If only
            // the second field fails, value already holds the parsed number.
            var parts = result.Split(',');
            return parts.Length == 2 && CITools.TryParseValue(parts[0], out value) && CITools.TryParseBool(parts[1], out disable);
        }
    }

    public static class CommandsIdleMode
    {
        public static bool GetIdleMode(this ICIConnection c, out CIIdleMode mode)
        {
            // Reset is kept on failure; the reply integer is cast without a range check, as for
            // the force mode.
            mode = CIIdleMode.Reset;
            string result;
            int v;
            if (!c.Send("IM", out result) || !Int32.TryParse(result, out v))
                return false;
            mode = (CIIdleMode)v;
            return true;
        }

        public static bool SetIdleMode(this ICIConnection c, CIIdleMode mode)
        {
            // Shares Write with the force setters, so a rejected reply gives false here too.
            return CommandsForce.Write(c, string.Format("IM={0}", (int)mode));
        }

        /// <summary>
        /// Reads the idle mode value of an output channel and whether it is disabled.
        /// </summary>
        public static bool GetOutputChannelIdleModeValue(this ICIConnection c, int moduleNumber, int channelNumber, out UInt64 value, out bool disable)
        {
            return CommandsForce.ReadValueDisable(c, string.Format("IA{0}.{1}", moduleNumber, channelNumber), out value, out disable);
        }

        public static bool SetOutputChannelIdleModeValue(this ICIConnection c, int moduleNumber, int channelNumber, UInt64 value)
        {
            // Here the value is formatted by string.Format in full decimal, with no bit width and
            // no masking, unlike the force value setters.
            return CommandsForce.Write(c, string.Format("IA{0}.{1}={2}", moduleNumber, channelNumber, value));
        }

        public static bool SetOutputChannelIdleModeDisable(this ICIConnection c, int moduleNumber, int channelNumber)
        {
            return CommandsForce.Write(c, string.Format("IA{0}.{1}=-", moduleNumber, channelNumber));
        }
    }

    public static class CommandsFailSafe
    {
        public static bool GetFailSafeMode(this ICIConnection c, out CIFailSafeMode mode)
        {
            // Reset is kept on failure, and the read integer is cast to CIFailSafeMode without a
            // range check.
            mode = CIFailSafeMode.Reset;
            string result;
            int v;
            if (!c.Send("SM", out result) || !Int32.TryParse(result, out v))
                return false;
            mode = (CIFailSafeMode)v;
            return true;
        }

        public static bool SetFailSafeMode(this ICIConnection c, CIFailSafeMode mode)
        {
            return CommandsForce.Write(c, string.Format("SM={0}", (int)mode));
        }

        /// <summary>
        /// Reads the fail-safe value of an output channel and whether it is disabled.
        /// </summary>
        public static bool GetOutputChannelFailSafeModeValue(this ICIConnection c, int moduleNumber, int channelNumber, out UInt64 value, out bool disable)
        {
            // Same "value,disable" reply and parsing rules as the idle mode value, only with the
            // SA command.
            return CommandsForce.ReadValueDisable(c, string.Format("SA{0}.{1}", moduleNumber, channelNumber), out value, out disable);
        }

        public static bool SetOutputChannelFailSafeModeValue(this ICIConnection c, int moduleNumber, int channelNumber, UInt64 value)
        {
            return CommandsForce.Write(c, string.Format("SA{0}.{1}={2}", moduleNumber, channelNumber, value));
        }

        public static bool SetOutputChannelFailSafeModeDisable(this ICIConnection c, int moduleNumber, int channelNumber)
        {
            return CommandsForce.Write(c, string.Format("SA{0}.{1}=-", moduleNumber, channelNumber));
        }
    }

    public static class CommandsConditionCounter
    {
        /// <summary>
        /// Reads the number of condition counters of a module.
        /// </summary>
        public static bool GetConditionCounterCount(this ICIConnection c, int moduleNumber, out int count)
        {
            // count stays 0 on a failed send or a reply that is not an integer.
            count = 0;
            string result;
            if (!c.Send(string.Format("CC{0}", moduleNumber), out result))
                return false;
            return Int32.TryParse(result, out count);
        }

        public static bool GetConditionCounterChannelValue(this ICIConnection c, int moduleNumber, int channelNumber, out UInt64 value)
        {
            value = 0;
            string result;
            // CC followed by module and channel reads one counter value, while CC with only the
            // module number reads the count above.
            if (!c.Send(string.Format("CC{0}.{1}", moduleNumber, channelNumber), out result))
                return false;
            return CITools.TryParseValue(result, out value);
        }
    }

    public static class CommandsDiagnosis
    {
        /// <summary>
        /// Reads the system diagnosis "status,module,error".
        /// </summary>
        public static bool GetSystemDiagnosis(this ICIConnection c, out SystemDiagnosis diagnosis)
        {
            // diagnosis is a fresh instance before the read. A short reply can leave Status and
            // ModuleNumber set from CopyValues while false is returned.
            diagnosis = new SystemDiagnosis();
            try
            {
                string result;
                if (c.Send("DS", out result))
                {
                    // Empty fields are dropped before parsing, so "0,,3,12" still gives the three
                    // values 0, 3 and 12.
                    var v = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => Int32.Parse(x)).ToArray();
                    CITools.CopyValues(v, ref diagnosis.Status, ref diagnosis.ModuleNumber, ref diagnosis.ErrorNumber);
                    return true;
                }
            }
            catch (Exception e) when (CITools.IsParseError(e)) { }
            return false;
        }

        /// <summary>
        /// Reads the module diagnosis "channelInfo,error".
        /// </summary>
        public static bool GetModuleDiagnosis(this ICIConnection c, int moduleNumber, out ModuleDiagnosis diagnosis)
        {
            // Both fields are 0 when the read fails.
            diagnosis = new ModuleDiagnosis(0, 0);
            try
            {
                string result;
                if (c.Send(string.Format("DM{0}", moduleNumber), out result))
                {
                    var v = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => Int32.Parse(x)).ToArray();
                    // The instance is replaced only after both values are available. A one-field
                    // reply throws at v[1], and diagnosis stays (0, 0).
                    diagnosis = new ModuleDiagnosis(v[0], v[1]);
                    return true;
                }
            }
            catch (Exception e) when (CITools.IsParseError(e)) { }
            return false;
        }

        public static bool GetInputChannelDiagnosis(this ICIConnection c, int moduleNumber, int channelNumber, out int errorNumber)
        {
            errorNumber = 0;
            string result;
            // errorNumber is 0 on a failed send or a reply that is not an integer; the output
            // variant below follows the same rules with DA.
            if (!c.Send(string.Format("DE{0}.{1}", moduleNumber, channelNumber), out result))
                return false;
            return Int32.TryParse(result, out errorNumber);
        }

        public static bool GetOutputChannelDiagnosis(this ICIConnection c, int moduleNumber, int channelNumber, out int errorNumber)
        {
            errorNumber = 0;
            string result;
            if (!c.Send(string.Format("DA{0}.{1}", moduleNumber, channelNumber), out result))
                return false;
            return Int32.TryParse(result, out errorNumber);
        }
    }
}
