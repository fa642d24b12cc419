using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO.Ports;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace Zallevia.CPX.CI
{
    #region Implementing classes
    /// <summary>
    /// An ICIConnection over a serial port. Open must succeed before Send or PortName is used,
    /// because until then port is null.
    /// </summary>
    public class SerialCIConnection : ICIConnection
    {
        SerialPort port;

        readonly byte[] buf;
        readonly string endofReply;

        public SerialCIConnection()
        {
            buf = new byte[2048];
            // The reply trailer is CR LF, then '>', then byte 17. Send waits for byte 17 and then
            // removes all four bytes from the result.
            endofReply = Encoding.ASCII.GetString(new byte[] { 13, 10, 62, 17 }, 0, 4);
        }

        public bool Open(string portName)
        {
            try
            {
                // The line is fixed at 57600 baud, 8 data bits, no parity and one stop bit. Any
                // failure, such as an unknown or busy port, is swallowed and reported as false.
                port = new SerialPort(portName, 57600, Parity.None, 8, StopBits.One);
                port.ReadTimeout = 100;
                port.Open();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public void Close()
        {
            if (port != null)
            {
                port.Dispose();
                port = null;
            }
        }

        public bool Send(string command, out string result)
        {
            try
            {
                // Drain bytes left from an earlier exchange so the reply read below belongs only
                // to this command. Each read takes at most 2048 bytes, the size of buf.
                while (port.BytesToRead > 0)
                    port.Read(buf, 0, port.BytesToRead <= 2048 ? port.BytesToRead : 2048);

                port.WriteLine(command);
                int bytesReceived = 0;
                int r;
                do
                {
                    // Reads one byte at a time so the loop sees the final byte 17 as soon as it
                    // arrives and never reads past the end of the reply. With the 100 ms
                    // ReadTimeout, a device that stays silent throws a TimeoutException, which
                    // makes Send return false.
                    r = port.Read(buf, bytesReceived, 1);
                    if (r > 0)
                        bytesReceived += r;
                }
                while (buf[bytesReceived - 1] != 17);
                // The device echoes the command followed by "=". The echo is cut off so that
                // callers get only the value, for example "TE=12" gives "12".
                string prefix = command + "=";
                result = Encoding.ASCII.GetString(buf, 0, bytesReceived);
                if (result.StartsWith(prefix))
                    result = result.Substring(prefix.Length, result.Length - prefix.Length);

                // Removes the trailer CR, LF, '>' and byte 17 (endofReply) when the reply ends
                // with exactly these four bytes.
                if (result.EndsWith(endofReply))
                    result = result.Substring(0, result.Length - endofReply.Length);

                OnCommandSent(command, result);
                return true;
            }
            catch (Exception)
            {
            }
            result = string.Empty;
            return false;
        }

        public string PortName
        {
            get
            {
                // Throws when the port is not open, because port is null before Open and after
                // Close.
                return port.PortName;
            }
        }

        protected virtual void OnCommandSent(string command, string answer)
        {
            var handler = CommandSent;
            if (handler != null)
                handler(this, new ComandSentEventArgs() { Command = command, Answer = answer });
        }

        public event CommandSentEventHandler CommandSent;

    }

    /// <summary>
    /// An ICIConnection over UDP that sends each command as one datagram and reads one datagram
    /// back as the reply.
    /// </summary>
    public class UdpCIConnection : ICIConnection
    {
        public event CommandSentEventHandler CommandSent;

        IPEndPoint endPoint;
        UdpClient udpClient;

        public UdpCIConnection(string ip)
        {
            // This is a receive-any endpoint. Receive overwrites it with the sender of each
            // datagram.
            endPoint = new IPEndPoint(IPAddress.Any, 0);
            Address = ip;
        }

        public bool Send(string command, out string result)
        {
            result = "";
            // Every command sent over UDP is given the prefix "!49". The serial transport sends
            // the command as it stands.
            byte[] sendBytes = Encoding.ASCII.GetBytes("!49" + command);
            try
            {
                Log.WriteLine(string.Format("T={0}", command));
                udpClient.Send(sendBytes, sendBytes.Length);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                if (CommandSent != null)
                    CommandSent(this, new ComandSentEventArgs() { Command = command, Answer = ex.ToString() });
                return false;
            }

            try
            {
                // Only the leading '=' characters are trimmed. Unlike the serial transport, the
                // command echo and any trailer are not removed. The 1000 ms ReceiveTimeout limits
                // how long this waits.
                result = Encoding.ASCII.GetString(udpClient.Receive(ref endPoint)).TrimStart("=".ToCharArray());
                Log.WriteLine(string.Format("R={0}", result));
                if (CommandSent != null)
                    CommandSent(this, new ComandSentEventArgs() { Command = command, Answer = result });
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                if (CommandSent != null)
                    CommandSent(this, new ComandSentEventArgs() { Command = command, Answer = ex.ToString() });
                return false;
            }
            return true;
        }

        public string Address
        {
            get
            {
                // Assumes the endpoint text has the form "address:port" and returns only the part
                // before the first ':'.
                string address = udpClient.Client.RemoteEndPoint.ToString();
                return address.Substring(0, address.IndexOf(':'));
            }
            set
            {
                // Setting the address replaces the UDP client and connects it to port 991 on the
                // given host, with 1 s send and receive timeouts. The client it replaces is not
                // closed here.
                udpClient = new UdpClient(value, 991);
                udpClient.Client.SendTimeout = 1000;
                udpClient.Client.ReceiveTimeout = 1000;
            }
        }
    }
    #endregion Implementing classes

    #region Inteface
    /// <summary>
    /// The transport used by all command extensions. Send returns false when the exchange fails,
    /// and result then holds no usable reply.
    /// </summary>
    public interface ICIConnection
    {
        bool Send(string command, out string result);
        event CommandSentEventHandler CommandSent;
    }
    #endregion Inteface

    #region Data classes & enums

    /// <summary>
    /// The delegate type for the messages being logged.
    /// </summary>
    public delegate void CommandSentEventHandler(object sender, ComandSentEventArgs e);

    /// <summary>
    /// Provides data for events and logs relating to CI commands and answers.
    /// </summary>
    public class ComandSentEventArgs : EventArgs
    {
        /// <summary>
        /// Get/Set the containing command
        /// </summary>
        public string Command { get; set; }
        /// <summary>
        /// Get/Set the containing answer
        /// </summary>
        public string Answer { get; set; }
    }

    public enum CIForceMode
    {
        Disabled = 0,
        Enabled = 1
    }

    public enum CIIdleMode
    {
        Reset = 0,
        HoldLast = 1,
        IdleMode = 2
    }

    public enum CIFailSafeMode
    {
        Reset = 0,
        HoldLast = 1,
        FailSafe = 2
    }

    /// <summary>
    /// Returns information for a specified global parameter number
    /// </summary>
    /// <param name="parameterNumber">The queried global parameter number</param>
    /// <param name="byteNumber">The byte number of the specified parameter</param>
    /// <param name="bitNumber">The bit number of the specified parameter</param>
    /// <param name="bitLength">The bit length of the specified parameter</param>
    /// <param name="textNumber">Number referring to a description text concerning the specified global parameter,The Texts can be interrogated with the CI command HP..</param>
    public struct CIGlobalParameterDescription
    {
        public int ParameterNumber;
        public int TextNumber;
        public int ByteNumber;
        public int BitNumber;
        public int BitLength;
    };

    /// <summary>
    /// Represents an interface module for a fixed periphery (Stand-alone Installation)
    /// </summary>
    public struct CIModuleParameterDescription
    {
        public int ModuleNumber;
        public int ParameterNumber;
        public int TextNumber;
        public int ParameterType;
        public int ByteNumber;
        public int BitNumber;
        public int BitLength;
    }
    public enum CIChannelType
    {
        /// <summary>
        /// Digital input
        /// </summary>
        E = 0,
        /// <summary>
        /// Digital output
        /// </summary>
        A = 1
    }

    public enum ModuleError
    {
        Input = 0,
        Output = 1,
        Module = 2,
        NoError = 3
    }

    public struct CIChannel
    {
        /// <summary>
        /// The type of the channel, i.e. input or output
        /// </summary>
        public CIChannelType Type;
        /// <summary>
        /// The number of channels with the same direction and format attributes
        /// </summary>
        public int Count;
        /// <summary>
        /// The bit width of these channels
        /// </summary>
        public int Width;
        /// <summary>
        /// Represents the format of the channel
        /// 0 = bit oriented, 
        /// 1 = analog, 
        /// 255 = no data
        /// </summary>
        public int Format;
    }

    public struct CIModuleInfo
    {
        public int Position;
        public int Code;
        public int Subcode;
        public string ShortText;
        public string LongText;
    }

    public struct CIFirmwareVersion
    {
        /// <summary>
        /// CTEC (CAE device) protocol
        /// </summary>
        public string Protocol;
        /// <summary>
        /// CI command structure as HEX file
        /// </summary>
        public string HexFile;
        /// <summary>
        /// Version of the CTEC (CAE device) bus system software
        /// </summary>
        public string CBUSRevision;
        /// <summary>
        /// Version of the operating system in the central station
        /// </summary>
        public string OSVersion;
        /// <summary>
        /// Name of the central device
        /// </summary>
        public string Name;
    }

    /// <summary>
    /// Date and time is calculated from the operating hours of the CPX installation. As at 42.2343 hours (42 hours plus .2343 hours) there is a modification of part 2 of RFC 1305 (Network Time Protocol (Version 3), published March 1992). The following is added to the recorded operating hours: (1 January 1972, 00:00:00) ‒ 1/100 s. Because of the limited capacity of the CI planned buffer, this command supplies only 10 bytes, instead of 12. Therefore the operating hours of a CPX-system can be (maximum) calculated up to 42 hours.
    /// Abstract of part 2 of RFC 1305: Given a correct representation of UTC, the representation of local time is a matter of appropriate offsets. The date and time is calculated in seconds since 1900. One's complement addition of (2**16-1) - (2208988800 + UNIX time) results in the expired time in seconds since 1 January 1972. The CPX device counts the expired time in 0.1 s. (Temporary) To convert the result of one's complement add into hours: Divide the result by 36000 to get hours + Take the rest of the division and divide ‒together with other calculation steps out of the RFC time stamp‒ through 3 (3 hours are the cross-town time offset) for local time. Ignore leap-years.
    /// </summary>
    public struct CITraceEntryGlobal
    {
        public TimeSpan Date;
        public bool FirstAfterPowerOn;
        public bool SystemStart;
        public int ErrorNumber;
    }

    public struct CITraceEntryModule
    {
        public TimeSpan Date;
        public bool FirstAfterPowerOn;
        public int ModuleCode;
        public int ModuleNumber;
        public int ErrorNumber;
    }

    public struct CITraceEntryChannel
    {
        public TimeSpan Date;
        public bool FirstAfterPowerOn;
        public int ModuleCode;
        public int ModuleNumber;
        public int ChannelNumber;
        public CIChannelType ChannelType;
        public int ErrorNumber;
        public int FollowingAffectedChannels;
    }

    /// <summary>
    /// The diagnosis of the whole system (DS): status, the first module with an error and its
    /// error number.
    /// </summary>
    public class SystemDiagnosis
    {
        public int Status;
        public int ModuleNumber;
        public int ErrorNumber;
    }

    /// <summary>
    /// The diagnosis of one module (DM): channel info (bits 0-5 channel, bits 6-7 the kind of
    /// error) and the error number (0 none, 1 to 127 warning, above 127 error).
    /// </summary>
    public class ModuleDiagnosis
    {
        public ModuleDiagnosis(int channelInfo, int errorNumber)
        {
            Channel = channelInfo & 0x3F;
            ErrorType = (ModuleError)((channelInfo >> 6) & 0x03);
            ErrorNumber = errorNumber;
        }

        public int Channel { get; private set; }
        public ModuleError ErrorType { get; private set; }
        public int ErrorNumber { get; private set; }
    }

    /// <summary>
    /// One CP module attached to a CPI module: its line, its slot on the line and its type code
    /// (0 = empty slot).
    /// </summary>
    public struct CICPModuleData
    {
        public int Line;
        public int Slot;
        public int TypeCode;
    }

    /// <summary>
    /// Thrown when the device does not answer in time.
    /// </summary>
    public class CITimeoutException : Exception
    {
        public CITimeoutException() { }
        public CITimeoutException(string message) : base(message) { }
        public CITimeoutException(string message, Exception innerException) : base(message, innerException) { }
    }

    public struct CITraceStatus
    { 
        /// <summary>
        /// The error memory table of the CPX device has more entries than the CI buffer can handle.
        /// </summary>
        public bool TableOverflow;
        /// <summary>
        /// The error memory is shooted down or in an overflow.
        /// </summary>
        public bool Stopped;
    }

    #endregion Data classes & enums

}


namespace Zallevia.CPX.CI
{
    public static class CommandsTrace
    {
        /// <summary>
        /// Outputs the operating time of the CPX installation in days, hours, minutes, seconds and hundredths of a second since the last power up.
        /// </summary>
        /// <param name="uptime">days, hours, minutes, seconds and hundredths of a second</param>
        /// <returns>True on success, false otherwise</returns>
        public static bool GetSystemUptime(this ICIConnection c, out TimeSpan uptime)
        {
            uptime = new TimeSpan();
            try
            {
                string result;
                if (c.Send("T", out result))
                {
                    // The reply is expected as "days,hours,minutes,seconds,hundredths". The
                    // hundredths are multiplied by 10 to give the milliseconds argument, so 3
                    // hundredths become 30 ms. A reply with fewer than five fields, or with text
                    // that is not a number, makes the method return false.
                    int[] v = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x)).ToArray();
                    uptime = new TimeSpan(v[0], v[1], v[2], v[3], 10 * v[4]);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the number of entries in the error memory of the CPX device (0 to 65535).
        /// </summary>
        /// <param name="count">Number of entries in the internal error memory of the CPX device.</param>
        /// <returns>True on success, false otherwise</returns>
        public static bool GetTraceEntryCount(this ICIConnection c, out int count)
        {
            count = 0;
            string result;
            if (!c.Send("TE", out result))
                return false;

            return int.TryParse(result, out count);
        }

        /// <summary>
        /// Retrieves an entry from the internal error memory of the CPX device.
        /// </summary>
        /// <remarks>
        /// The method returns always 10 bytes and can be positioned from 1 to the error count (max. 65535). An error entry must not be retrieved from the error memory until the CI buffer is at least ten bytes full.
        /// </remarks>
        /// <param name="entryNumber">The external error entry number to retrieve. Allowed value is 1 to error count (max. 65535).</param>
        /// <param name="entry">The CPX device error entry</param>
        public static bool GetTraceEntry(this ICIConnection c, int entryNumber, out byte[] entry)
        {
            entry = new byte[10];
            try
            {
                string result;
                if (c.Send(string.Format("T{0}", entryNumber), out result))
                {
                    // The array that comes back has as many bytes as the reply has fields, not a
                    // fixed 10. A field above 255 throws inside the try, and the method returns
                    // false.
                    entry = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => byte.Parse(x)).ToArray();
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        
        /// <summary>
        /// Indicates the state of the error memory, if overflowed or stopped.
        /// </summary>
        /// <param name="status">The status of the error memory</param>
        /// <returns>True on success, false otherwise</returns>
        public static bool GetTraceStatus(this ICIConnection c, out CITraceStatus status)
        {
            status = new CITraceStatus();
            try
            {
                string result;
                int status_val;
                if (c.Send("TS", out result) && int.TryParse(result, out status_val))
                {
                    // Bit 0 of the status value means table overflow and bit 1 means stopped. For
                    // example, 3 sets both flags.
                    status.TableOverflow = (status_val & 0x01) > 0;
                    status.Stopped = (status_val & 0x02) > 0;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Read all trace parameters at once
        /// </summary>
        /// <param name="block">Array of 8 bytes. Index 0 is Trace Mode, 4 is Trace timer,  5-7 is trace data</param>
        /// <returns>True on success</returns>
        public static bool GetTraceParameterBlock(this ICIConnection c, out byte[] block)
        {
            // Only indices 0, 4 and 5 to 7 are filled in. Indices 1 to 3 stay 0.
            block = new byte[8];
            try
            {
                string result;
                byte val;
                if (c.Send("TM", out result) && byte.TryParse(result, out val))
                    block[0] = val;
                else
                    return false;

                if (c.Send("TT", out result) && byte.TryParse(result, out val))
                    block[4] = val;
                else
                    return false;

                if (c.Send("TD", out result))
                {
                    // The TD reply "a,b,c" is split on ',' (and '='), and the three values that
                    // result are copied into block[5] to block[7].
                    byte[] data = result.Split(",=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => byte.Parse(x)).ToArray();
                    CITools.CopyValues<byte>(data, ref block[5], ref block[6], ref block[7]);
                }
                else
                    return false;
                
                return true;
            }
            catch
            {
            }
            // This line is reached only when an exception was caught.
            return false;
        }

        /// <summary>
        /// Set all trace parameters at once.
        /// </summary>
        /// <param name="block">The array of 8 bytes.</param>
        /// <returns>True on success, false otherwise</returns>
        public static bool SetTraceParameterBlock(this ICIConnection c, byte[] block)
        {
            string result;
            // The three writes are sent in order: TM, then TT, then TD. The method stops at the
            // first one that is rejected, so the writes sent before it stay applied on the device.
            if (!c.Send(string.Format("TM={0}", block[0]), out result) || !CITools.CheckResult(result))
                return false;

            if (!c.Send(string.Format("TT={0}", block[4]), out result) || !CITools.CheckResult(result))
                return false;

            if (!c.Send(string.Format("TD={0},{1},{2}", block[5], block[6], block[7]), out result) || !CITools.CheckResult(result))
                return false;

            return true;
        }

        /// <summary>
        /// Clears the CPX device error memory including the trace status command.
        /// </summary>
        /// <returns>True on success</returns>
        public static bool TraceClear(this ICIConnection c)
        {
            string result;
            // Clearing the memory succeeds only when the device answers exactly "65535".
            if (!c.Send("TC", out result))
                return false;

            // return 65535 = 0xFFFF = no problems
            return result == "65535";
        }
    }

    public static class CommandsSystem
    {
        /// <summary>
        /// Returns the software-release state of the OS system and the bus system of the CPX device.
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public static bool GetFirmwareVersion(this ICIConnection c, out CIFirmwareVersion firmwareVersion)
        {
            firmwareVersion = new CIFirmwareVersion();
            try
            {
                string result;
                if (c.Send("DV", out result))
                {
                    // The reply is split on commas. The first three fields hold Protocol, HexFile
                    // and CBUSRevision. The fourth field holds OSVersion and Name, separated by
                    // the first space only, so the name may itself contain spaces.
                    var parts = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    CITools.CopyValues(parts, ref  firmwareVersion.Protocol, ref  firmwareVersion.HexFile, ref  firmwareVersion.CBUSRevision);

                    parts = parts[3].Split(" ".ToCharArray(), 2, StringSplitOptions.RemoveEmptyEntries);
                    CITools.CopyValues(parts, ref  firmwareVersion.OSVersion, ref  firmwareVersion.Name);

                    return true;
                }

            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Setup communication between controller and the CPX device
        /// </summary>
        /// <remarks>
        /// The logon method must be called prior using the other methods. Also after start-up
        /// phase of the destination device and before changes to systems and module input and
        /// output data will be effective.
        /// </remarks>
        /// <param name="result">The result provided by command</param>
        /// <param name="retry"> Maximal retry counter</param>
        /// <param name="delay">delay</param>
        /// <returns>True on success, false otherwise</returns>
        public static bool Logon(this ICIConnection c, out string result, int retry, int delay)
        {
            // The body runs at least once, even when retry is 0 or less. For example, retry 3 with
            // delay 100 gives three attempts, with 100 ms sleeps between them and after the last
            // failed one.
            do
            {
                if (Logon(c, out result))
                    return true;
                if (delay > 0)
                    Thread.Sleep(delay);
                retry--;
            }
            while (retry > 0);
            result = string.Empty;
            return false;
        }

        /// <summary>
        /// Setup communication between controller and the CPX device
        /// </summary>
        /// <remarks>
        /// The logon method must be called prior using the other methods. Also after start-up
        /// phase of the destination device and before changes to systems and module input and
        /// output data will be effective.
        /// </remarks>
        /// <param name="result">The result provided by command</param>
        /// <returns>True on success, false otherwise</returns>
        public static bool Logon(this ICIConnection c, out string result)
        {
            // Logon sends the single control byte 20 as its command. Every CR LF pair is then
            // removed from the reply.
            var res = c.Send(System.Text.Encoding.ASCII.GetString(new byte[] { 20 }, 0, 1), out result);
            if (res)
                result = result.Replace("\r\n", string.Empty);
            return res;
        }
        
        /// <summary>
        /// Resets the CPX system.
        /// </summary>
        /// <remarks>
        /// It is absolutly necessary to carry out a new LOGON after restart of the CPX system</remarks>
        public static void CPXReset( this ICIConnection c)
        {
            string result;
            // The reset command begins with control byte 1. Its result is not checked, and after
            // the reset a new Logon is needed.
            c.Send("\x01" + "sr0", out result);
        }
    }
}


namespace Zallevia.CPX.CI
{
    public static class CommandsParameters
    {
        #region BGP Commands

        public static bool GetGlobalParameterValue(this ICIConnection c, int byteNumber, out byte value)
        {
            value = 0;
            string result;
            if (!c.Send(string.Format("PG{0}", byteNumber), out result))
                return false;
            // The reply must parse as a byte, that is 0 to 255, or the method returns false.
            return Byte.TryParse(result, out value);
        }

        public static bool SetGlobalParameterValue(this ICIConnection c, int byteNumber, byte value)
        {
            string result;
            if (!c.Send(string.Format("PG{0}={1}", byteNumber, value), out result))
                return false;

            return CITools.CheckResult(result);
        }

        #endregion

        #region BGx Commands

        public static bool GetGlobalParameterValue(this ICIConnection c, int byteNumber, int bitNumber, out bool value)
        {
            value = false;
            string result;
            if (!c.Send(string.Format("PG{0}.{1}", byteNumber, bitNumber), out result))
                return false;
            return CITools.TryParseBool(result, out value);
        }

        public static bool SetGlobalParameterValue(this ICIConnection c, int byteNumber, int bitNumber, bool value)
        {
            string result;
            // Bit values are sent as "1" or "0". For example, byte 2, bit 3, true gives "PG2.3=1".
            if (!c.Send(string.Format("PG{0}.{1}={2}", byteNumber, bitNumber, value ? "1" : "0"), out result))
                return false;

            return CITools.CheckResult(result);
        }
        #endregion 

        #region BKP Commands
        public static bool GetGlobalConfigurationDataValue(this ICIConnection c, int byteNumber, out byte value)
        {
            value = 0;
            string result;
            if (!c.Send(string.Format("PK{0}", byteNumber), out result))
                return false;
            return Byte.TryParse(result, out value);
        }
        #endregion BKP Commands

        #region BKx Commands
        public static bool GetGlobalConfigurationDataValue(this ICIConnection c, int byteNumber, int bitNumber, out bool value)
        {
            value = false;
            string result;
            if (!c.Send(string.Format("PK{0}.{1}", byteNumber, bitNumber), out result))
                return false;
            return CITools.TryParseBool(result, out value);
        }
        #endregion
        #region BLP Commands
        public static bool GetGlobalConfigurationParameterCount(this ICIConnection c, out int count)
        {
            count = 0;
            string result;
            if (!c.Send("PC", out result))
                return false;

            return Int32.TryParse(result, out count);
        }

        public static bool GetGlobalConfigurationParameterDescription(this ICIConnection c, int parameterNumber, out CIGlobalParameterDescription parameter)
        {
            parameter = new CIGlobalParameterDescription();
            try
            {
                string result;
                if (c.Send(string.Format("PC{0}", parameterNumber), out result))
                {
                    var v = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => Int32.Parse(x)).ToArray();
                    // The reply fields map in order to TextNumber, ByteNumber, BitNumber and
                    // BitLength. ParameterNumber does not come from the reply but from the
                    // argument.
                    CITools.CopyValues(v, ref parameter.TextNumber, ref parameter.ByteNumber, ref parameter.BitNumber, ref parameter.BitLength);
                    parameter.ParameterNumber = parameterNumber;
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static bool GetGlobalConfigurationParameterValue(this ICIConnection c, int byteNumber, int bitNumber, int bitLength, out UInt64 value)
        {
            value = 0;
            string result;
            // The command is "PC" followed by byte, bit and bit length, separated by dots. For
            // example, "PC4.0.8" reads 8 bits starting at bit 0 of byte 4.
            if (!c.Send(string.Format("PC{0}.{1}.{2}", byteNumber, bitNumber, bitLength), out result))
                return false;
            return CITools.TryParseValue(result, out value);
        }

        public static bool GetGlobalConfigurationParameterValue(this ICIConnection c, CIGlobalParameterDescription desc, out UInt64 value)
        {
            return GetGlobalConfigurationParameterValue(c, desc.ByteNumber, desc.BitNumber, desc.BitLength, out value);
        }
        #endregion BLP Commands
        #region BSP commands
        public static bool GetSystemParameterCount(this ICIConnection c, out int count)
        {
            count = 0;
            string result;
            if (!c.Send("PS", out result))
                return false;
            return Int32.TryParse(result, out count);
        }

        /// <summary>
        /// System parameter descriptions use the same reply layout as global configuration
        /// parameters, so they fill in the same struct type.
        /// </summary>
        public static bool GetSystemParameterDescription(this ICIConnection c, int parameterNumber, out CIGlobalParameterDescription parameter)
        {
            parameter = new CIGlobalParameterDescription();
            try
            {
                string result;
                if (c.Send(string.Format("PS{0}", parameterNumber), out result))
                {
                    var v = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => Int32.Parse(x)).ToArray();
                    CITools.CopyValues(v, ref parameter.TextNumber, ref parameter.ByteNumber, ref parameter.BitNumber, ref parameter.BitLength);
                    parameter.ParameterNumber = parameterNumber;
                    return true;
                }
            }
            catch { }
            return false;
        }
        #endregion
        #region BSx commands
        public static bool GetSystemParameterValue(this ICIConnection c, int byteNumber, int bitNumber, int bitLength, out UInt64 value)
        {
            value = 0;
            string result;
            if (!c.Send(string.Format("PS{0}.{1}.{2}", byteNumber, bitNumber, bitLength), out result))
                return false;
            return CITools.TryParseValue(result, out value);
        }
        
        public static bool GetSystemParameterValue(this ICIConnection c, CIGlobalParameterDescription desc, out UInt64 value)
        {
            return GetSystemParameterValue(c, desc.ByteNumber, desc.BitNumber, desc.BitLength, out value);
        }

        public static bool SetSystemParameterValue(this ICIConnection c, int byteNumber, int bitNumber, int bitLength, UInt64 value)
        {
            string result;
            // The value is formatted for the given bit length before it is sent.
            if (!c.Send(string.Format("PS{0}.{1}.{2}={3}", byteNumber, bitNumber, bitLength, CITools.UnParseValue(value, bitLength)), out result))
                return false;

            return CITools.CheckResult(result);
        }

        public static bool SetSystemParameterValue(this ICIConnection c, CIGlobalParameterDescription desc, UInt64 value)
        {
            return SetSystemParameterValue(c, desc.ByteNumber, desc.BitNumber, desc.BitLength, value);
        }
        #endregion BSx commands

        #region BNP commands

        public static bool GetModuleRawParameterValue(this ICIConnection c, int moduleNumber, int parameterByteNumber, out byte value)
        {
            value = 0;
            string result;
            if (!c.Send(string.Format("P{0}.{1}", moduleNumber, parameterByteNumber), out result))
                return false;
            return Byte.TryParse(result, out value);
        }

        #endregion
        #region BNx

        public static bool GetModuleRawParameterValue(this ICIConnection c, int moduleNumber, int parameterByteNumber, int bitNumber, out bool value)
        {
            value = false;
            string result;
            if (!c.Send(string.Format("P{0}.{1}.{2}", moduleNumber, parameterByteNumber, bitNumber), out result))
                return false;
            return CITools.TryParseBool(result, out value);
        }

        #endregion

        public static bool SetModuleRawParameterValue(this ICIConnection c, int moduleNumber, int parameterByteNumber, byte value)
        {
            string result;
            if (!c.Send(string.Format("P{0}.{1}={2}", moduleNumber, parameterByteNumber, value), out result))
                return false;

            return CITools.CheckResult(result);
        }

        public static bool SetModuleRawParameterValue(this ICIConnection c, int moduleNumber, int parameterByteNumber, int bitNumber, bool value)
        {
            string result;
            if (!c.Send(string.Format("P{0}.{1}.{2}={3}", moduleNumber, parameterByteNumber, bitNumber, value ? "1" : "0"), out result))
                return false;

            return CITools.CheckResult(result);
        }

        #region BPM Commands

        /// <summary>
        /// Returns the numbers of the vendor specific module parameter for a specified interface module.
        /// </summary>
        /// <param name="moduleNumber">The number of the queried module</param>
        /// <param name="count">The number of parameter of this module</param>
        /// <returns>True on success, false otherwise</returns>
        public static bool GetModuleParameterCount(this ICIConnection c, int moduleNumber, out int count)
        {
            count = 0;
            string result;
            if (!c.Send(string.Format("PI{0}", moduleNumber), out result))
                return false;
            return Int32.TryParse(result, out count);
        }

        #endregion

        #region BPL Commands

        /// <summary>
        /// Returns information for a specified module parameter.  
        /// </summary>
        /// <param name="moduleNumber">The number of the module, which contains the requested parameter</param>
        /// <param name="parameterNumber">The requested parameter number of the module</param>
        /// <param name="textNumber">Identifier number which refers to a long text in the CPX device data base</param>
        /// <param name="parameterType">Type of the parameter, 0 means a write-read parameter</param>
        /// <param name="byteNumber">Subindex number of the referred module in the CPX system data root</param>
        /// <param name="bitNumber">Offset value in the referred byte number</param>
        /// <param name="bitLength">Bit width of the data value </param>
        /// <returns>True on success, false otherwise</returns>
        public static bool GetModuleParameterDescription(this ICIConnection c, int moduleNumber, int parameterNumber, out CIModuleParameterDescription desc)
        {
            desc = new CIModuleParameterDescription();
            try
            {
                string result;
                if (c.Send(string.Format("PI{0}.{1}", moduleNumber, parameterNumber), out result))
                {
                    var v = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => Int32.Parse(x)).ToArray();
                    // The reply fields map in order to TextNumber, ParameterType, ByteNumber,
                    // BitNumber and BitLength. ModuleNumber and ParameterNumber come from the
                    // arguments.
                    CITools.CopyValues(v, ref desc.TextNumber, ref desc.ParameterType, ref desc.ByteNumber, ref desc.BitNumber, ref desc.BitLength);
                    desc.ModuleNumber = moduleNumber;
                    desc.ParameterNumber = parameterNumber;
                    return true;
                }
            }
            catch { }
            return false;
        }
        #endregion

        #region BPx command

        public static bool GetModuleParameterValue(this ICIConnection c, int moduleNumber, int byteNumber, int bitNumber, int bitLength, out UInt64 value)
        {
            value = 0;
            string result;
            if (!c.Send(string.Format("PI{0}.{1}.{2}.{3}", moduleNumber, byteNumber, bitNumber, bitLength), out result))
                return false;
            return CITools.TryParseValue(result, out value);
        }
        #endregion BPx Commands
        public static bool GetModuleParameterValue(this ICIConnection c, CIModuleParameterDescription desc, out UInt64 value)
        {
            return GetModuleParameterValue(c, desc.ModuleNumber, desc.ByteNumber, desc.BitNumber, desc.BitLength, out value);
        }

        #region BPX Commands

        public static bool SetModuleParameterValue(this ICIConnection c, int moduleNumber, int byteNumber, int bitNumber, int bitLength, UInt64 value)
        {
            string result;
            if (!c.Send(string.Format("PI{0}.{1}.{2}.{3}={4}", moduleNumber, byteNumber, bitNumber, bitLength, CITools.UnParseValue(value, bitLength)), out result))
                return false;

            return CITools.CheckResult(result);
        }
        public static bool SetModuleParameterValue(this ICIConnection c, CIModuleParameterDescription desc, UInt64 value)
        {
            return SetModuleParameterValue(c, desc.ModuleNumber, desc.ByteNumber, desc.BitNumber, desc.BitLength, value);
        }
        #endregion BPX Commands

        #region BQM function
        public static bool GetModuleParameterReadOnlyCount(this ICIConnection c, int moduleNumber, out int count)
        {
            count = 0;
            string result;
            if (!c.Send(string.Format("PJ{0}", moduleNumber), out result))
                return false;
            return Int32.TryParse(result, out count);
        }
        #endregion BQM function
        #region BQP function
        public static bool GetModuleParameterReadOnlyDescription(this ICIConnection c, int moduleNumber, int parameterNumber, out CIModuleParameterDescription desc)
        {
            desc = new CIModuleParameterDescription();
            try
            {
                string result;
                if (c.Send(string.Format("PJ{0}.{1}", moduleNumber, parameterNumber), out result))
                {
                    var v = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => Int32.Parse(x)).ToArray();
                    // This read-only variant has the same reply layout as
                    // GetModuleParameterDescription, under the PJ command.
                    CITools.CopyValues(v, ref desc.TextNumber, ref desc.ParameterType, ref desc.ByteNumber, ref desc.BitNumber, ref desc.BitLength);
                    desc.ModuleNumber = moduleNumber;
                    desc.ParameterNumber = parameterNumber;
                    return true;
                }
            }
            catch { }
            return false;
        }
        #endregion BQP function
        #region BQx function
        public static bool GetModuleParameterReadOnlyValue(this ICIConnection c, int moduleNumber, int byteNumber, int bitNumber, int bitLength, out UInt64 value)
        {
            value = 0;
            string result;
            if (!c.Send(string.Format("PJ{0}.{1}.{2}.{3}", moduleNumber, byteNumber, bitNumber, bitLength), out result))
                return false;
            return CITools.TryParseValue(result, out value);
        }

        public static bool GetModuleParameterReadOnlyValue(this ICIConnection c, CIModuleParameterDescription desc, out UInt64 value)
        {
            return GetModuleParameterReadOnlyValue(c, desc.ModuleNumber, desc.ByteNumber, desc.BitNumber, desc.BitLength, out value);
        }
        #endregion BQx function

    }
}


namespace Zallevia.CPX.CI
{
    public static class Commands2CI2DO
    {
        /// <summary>
        /// Retrieves CI-Cockpit addressable direct objects from the data management object in the addressed CPX device.
        /// </summary>
        /// <param name="moduleIndex">read the object data from the module identified by moduleindex</param>
        /// <param name="channelIndex">access channel identified by channelindex</param>
        /// <param name="objectIndex">access object identified by objectindex</param>
        /// <param name="data">4 bytes of object data (bit or byte oriented objects)</param>
        /// <returns>True if method was executed correctly, otherwise false</returns>
        public static bool Get2CI2DOObject(this ICIConnection c, int moduleIndex, int channelIndex, int objectIndex, out byte[] data)
        {
            data = new byte[4];
            try
            {
                string result;
                // The object is read in two steps: first the request is sent with BT2, then the
                // result is fetched with BR2. The channel and object indices are sent in
                // hexadecimal, for example channel 10 as "A".
                if (!c.Send(string.Format("BT2={0},GO{1:X},{2:X}", moduleIndex, channelIndex, objectIndex), out result) || !CITools.CheckResult(result))
                    return false;
                // Waits 50 ms so the device has time to process the request before the first BR2.
                System.Threading.Thread.Sleep(50);
                int retry = 5;
                // BR2 is polled at most five times, 50 ms apart. The loop stops early if Send
                // fails.
                while (retry-- > 0 && c.Send("BR2", out result))
                {
                    var parts = result.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // A reply is used only when it has three fields and the first field is "0".
                    // Any other reply counts as not ready yet.
                    if (parts.Length != 3 || parts[0] != "0")
                    {
                        System.Threading.Thread.Sleep(50);
                        continue;
                    }

                    // The data is the hexadecimal text after the ':' in the third field. It is
                    // turned into 4 bytes in the machine's byte order, which is little-endian on
                    // x86.
                    data = BitConverter.GetBytes(System.UInt32.Parse(parts[2].Split(":".ToCharArray())[1], System.Globalization.NumberStyles.HexNumber));
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Writes CI-Cockpit addressable direct objects to the data management object in the addressed CPX device.
        /// </summary>
        /// <param name="moduleIndex">write the object data from the module identified by moduleindex</param>
        /// <param name="channelIndex">access channel identified by channelindex</param>
        /// <param name="objectIndex">access object identified by objectindex</param>
        /// <param name="data">4 bytes of object data (bit or byte oriented objects)</param>
        /// <returns>True if method was executed correctly, otherwise false</returns>
        public static bool Set2CI2DOObject(this ICIConnection c, int moduleIndex, int channelIndex, int objectIndex, byte[] data)
        {
            // Exactly 4 bytes are needed, because they are packed into one UInt32 and sent in
            // hexadecimal.
            if (data.Length != 4)
                return false;
            
            string result;
            bool ret = c.Send(string.Format("BT2={0},SO{1:X},{2:X}={3:X}", moduleIndex, channelIndex, objectIndex, BitConverter.ToUInt32(data, 0)), out result) && CITools.CheckResult(result);

            // Waits 200 ms after every write, whether it succeeded or not, before returning.
            System.Threading.Thread.Sleep(200);
            return ret;
        }
    }
}




namespace Zallevia.CPX.CI
{
    internal static class Log
    {
        static readonly string category = "CI Communication";

        /// <summary>
        /// Leaves the message unused, so UDP traffic is reported only through the CommandSent
        /// event.
        /// </summary>
        internal static void WriteLine(string message)
        {
        }
    }
}
