using System;
using System.Globalization;

namespace Zallevia.CPX.CI
{
    /// <summary>
    /// Parsing and formatting rules shared by the command classes.
    /// </summary>
    public static class CITools
    {
        /// <summary>
        /// True when the device accepted a write. An empty reply, a reply starting with '?' or one
        /// that holds "ERR" is a rejection.
        /// </summary>
        public static bool CheckResult(string result)
        {
            return !String.IsNullOrEmpty(result) && !result.StartsWith("?") && !result.Contains("ERR");
        }

        #region CopyValues
        /// <summary>
        /// Copies values[0], values[1], ... into the given variables in order. Throws when values
        /// holds fewer entries than variables.
        /// </summary>
        public static void CopyValues<T>(T[] values, ref T v0, ref T v1)
        {
            v0 = values[0];
            v1 = values[1];
        }

        public static void CopyValues<T>(T[] values, ref T v0, ref T v1, ref T v2)
        {
            CopyValues(values, ref v0, ref v1);
            v2 = values[2];
        }

        public static void CopyValues<T>(T[] values, ref T v0, ref T v1, ref T v2, ref T v3)
        {
            CopyValues(values, ref v0, ref v1, ref v2);
            v3 = values[3];
        }

        public static void CopyValues<T>(T[] values, ref T v0, ref T v1, ref T v2, ref T v3, ref T v4)
        {
            CopyValues(values, ref v0, ref v1, ref v2, ref v3);
            v4 = values[4];
        }
        #endregion CopyValues

        /// <summary>
        /// Bits are written as "1" and "0" and read back the same way.
        /// </summary>
        public static bool TryParseBool(string result, out bool value)
        {
            value = false;
            switch (result == null ? null : result.Trim())
            {
                case "1":
                    value = true;
                    return true;
                case "0":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a value in decimal, or in hexadecimal with the prefix "0x".
        /// </summary>
        public static bool TryParseValue(string result, out UInt64 value)
        {
            value = 0;
            if (result == null)
                return false;
            result = result.Trim();
            if (result.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return UInt64.TryParse(result.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
            return UInt64.TryParse(result, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Formats a value for a parameter of the given bit length: the bits above bitLength are
        /// cut off and the rest is written in decimal.
        /// </summary>
        public static string UnParseValue(UInt64 value, int bitLength)
        {
            if (bitLength < 64)
                value &= (1UL << bitLength) - 1;
            return value.ToString(CultureInfo.InvariantCulture);
        }

        #region Trace entries
        // A trace entry has 10 bytes: [0-3] the time since power-on in 0.1 s (UInt32, little
        // endian), [4] module code, [5] module number, [6] bits 0-5 channel and bits 6-7 the kind
        // (0 input channel, 1 output channel, 2 module, 3 global), [7] error number, [8] following
        // affected channels, [9] bit 0 first entry after power-on, bit 1 system start.

        static bool TryGetTraceEntryKind(byte[] entry, out int kind)
        {
            kind = -1;
            if (entry == null || entry.Length != 10)
                return false;
            kind = entry[6] >> 6;
            return true;
        }

        static TimeSpan TraceEntryDate(byte[] entry)
        {
            return TimeSpan.FromTicks(BitConverter.ToUInt32(entry, 0) * (TimeSpan.TicksPerSecond / 10));
        }

        public static bool TryParseTraceEntryChannel(byte[] entry, out CITraceEntryChannel channel)
        {
            channel = new CITraceEntryChannel();
            int kind;
            if (!TryGetTraceEntryKind(entry, out kind) || kind > 1)
                return false;
            channel.Date = TraceEntryDate(entry);
            channel.FirstAfterPowerOn = (entry[9] & 0x01) > 0;
            channel.ModuleCode = entry[4];
            channel.ModuleNumber = entry[5];
            channel.ChannelNumber = entry[6] & 0x3F;
            channel.ChannelType = (CIChannelType)kind;
            channel.ErrorNumber = entry[7];
            channel.FollowingAffectedChannels = entry[8];
            return true;
        }

        public static bool TryParseTraceEntryModule(byte[] entry, out CITraceEntryModule module)
        {
            module = new CITraceEntryModule();
            int kind;
            if (!TryGetTraceEntryKind(entry, out kind) || kind != 2)
                return false;
            module.Date = TraceEntryDate(entry);
            module.FirstAfterPowerOn = (entry[9] & 0x01) > 0;
            module.ModuleCode = entry[4];
            module.ModuleNumber = entry[5];
            module.ErrorNumber = entry[7];
            return true;
        }

        public static bool TryParseTraceEntryGlobal(byte[] entry, out CITraceEntryGlobal global)
        {
            global = new CITraceEntryGlobal();
            int kind;
            if (!TryGetTraceEntryKind(entry, out kind) || kind != 3)
                return false;
            global.Date = TraceEntryDate(entry);
            global.FirstAfterPowerOn = (entry[9] & 0x01) > 0;
            global.SystemStart = (entry[9] & 0x02) > 0;
            global.ErrorNumber = entry[7];
            return true;
        }
        #endregion Trace entries

        /// <summary>
        /// The exceptions a reply that cannot be parsed raises: bad number, value out of range,
        /// too few fields.
        /// </summary>
        internal static bool IsParseError(Exception e)
        {
            return e is FormatException || e is OverflowException || e is IndexOutOfRangeException;
        }
    }
}
