// Stand-in for the terminal itself (the device at the other end of the CI link). It answers the
// CI command protocol used by the command classes of Zallevia.CPX.CI over UDP port 991 of the
// address given on its command line, one reply datagram per request: "!49" is stripped from the
// request, the reply is "=" and the value, "OK" acknowledges a write and "?" answers a command it
// does not know or refuses. Every reply is computed from the terminal state held in memory, and
// every write changes that state; the terminal is read from terminal.txt beside the program (or
// the file named as second argument), which agrees with example/CPX.INI.
//
//     mono CpxDevice.exe 127.0.0.2 [terminal file]
//
// It runs until it is killed. Module, channel and description numbers are 0-based; trace entries
// are numbered 1..count.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CpxDevice
{
    class Module
    {
        public int Code, Subcode, Revision, Error;
        public string ShortText = "", LongText = "";
        public byte[] Serial = new byte[4];
        // count, width, format (0 bit, 1 analog, 255 none)
        public int[] In = { 0, 0, 255 }, Out = { 0, 0, 255 };
        public int[] CP;
        // number, type, byte, bit, length
        public List<int[]> Params = new List<int[]>(), ReadOnly = new List<int[]>();
        public byte[] ParamImage, ReadOnlyImage;
        public ulong[] InValues, OutValues, IdleValues, SafeValues, Counters = new ulong[0];
        public ulong?[] InForced, OutForced;
        public bool[] IdleOff, SafeOff;
        public int[] InDiag, OutDiag;
    }

    static class Program
    {
        static string terminalFile;
        static Stopwatch uptime;
        static List<Module> modules;
        static List<byte[]> trace;
        static List<int[]> sysParams, configParams;
        static byte[] globalImage, configImage, sysImage;
        static string firmware, pending2CI2DO;
        static int traceStatus, traceMode, traceTimer, forceMode, idleMode, failSafeMode;
        static int[] traceData;
        static Dictionary<string, uint> objects2CI2DO;

        // The commands, keyed by their letters and the number of their dot-separated fields. Each
        // gets the fields and the text after '=' (null for a read) and returns the reply, or null
        // for "?".
        static readonly Dictionary<string, Func<int[], string, string>> commands = new Dictionary<string, Func<int[], string, string>>
        {
            { "T0", (a, v) => Read(v, () => string.Format("{0},{1},{2},{3},{4}", uptime.Elapsed.Days, uptime.Elapsed.Hours, uptime.Elapsed.Minutes, uptime.Elapsed.Seconds, uptime.Elapsed.Milliseconds / 10)) },
            { "TE0", (a, v) => Read(v, () => trace.Count) },
            { "T1", (a, v) => Read(v, () => string.Join(",", trace[a[0] - 1])) },
            { "TS0", (a, v) => Read(v, () => traceStatus) },
            { "TM0", (a, v) => Write(v, () => traceMode, x => traceMode = byte.Parse(x)) },
            { "TT0", (a, v) => Write(v, () => traceTimer, x => traceTimer = byte.Parse(x)) },
            { "TD0", (a, v) => Write(v, () => string.Join(",", traceData), x => traceData = Bytes(x, 3)) },
            { "TC0", (a, v) => { trace.Clear(); traceStatus = 0; return "65535"; } },
            { "DV0", (a, v) => Read(v, () => firmware) },
            { "PG1", (a, v) => Write(v, () => globalImage[a[0]], x => globalImage[a[0]] = byte.Parse(x)) },
            { "PG2", (a, v) => Write(v, () => GetBits(globalImage, a[0], a[1], 1), x => SetBits(globalImage, a[0], a[1], 1, x)) },
            { "PK1", (a, v) => Read(v, () => configImage[a[0]]) },
            { "PK2", (a, v) => Read(v, () => GetBits(configImage, a[0], a[1], 1)) },
            { "PC0", (a, v) => Read(v, () => configParams.Count) },
            { "PC1", (a, v) => Read(v, () => string.Join(",", configParams[a[0]])) },
            { "PC3", (a, v) => Read(v, () => GetBits(configImage, a[0], a[1], a[2])) },
            { "PS0", (a, v) => Read(v, () => sysParams.Count) },
            { "PS1", (a, v) => Read(v, () => string.Join(",", sysParams[a[0]])) },
            { "PS3", (a, v) => Write(v, () => GetBits(sysImage, a[0], a[1], a[2]), x => SetBits(sysImage, a[0], a[1], a[2], x)) },
            { "P2", (a, v) => Write(v, () => M(a).ParamImage[a[1]], x => M(a).ParamImage[a[1]] = byte.Parse(x)) },
            { "P3", (a, v) => Write(v, () => GetBits(M(a).ParamImage, a[1], a[2], 1), x => SetBits(M(a).ParamImage, a[1], a[2], 1, x)) },
            { "PI1", (a, v) => Read(v, () => M(a).Params.Count) },
            { "PI2", (a, v) => Read(v, () => string.Join(",", M(a).Params[a[1]])) },
            { "PI4", (a, v) => IsReadOnly(M(a), a) ? null : Write(v, () => GetBits(M(a).ParamImage, a[1], a[2], a[3]), x => SetBits(M(a).ParamImage, a[1], a[2], a[3], x)) },
            { "PJ1", (a, v) => Read(v, () => M(a).ReadOnly.Count) },
            { "PJ2", (a, v) => Read(v, () => string.Join(",", M(a).ReadOnly[a[1]])) },
            { "PJ4", (a, v) => Read(v, () => GetBits(M(a).ReadOnlyImage, a[1], a[2], a[3])) },
            { "MC0", (a, v) => Read(v, () => modules.Count) },
            { "M1", (a, v) => Read(v, () => string.Format("{0},{1},{2},{3}", M(a).Code, M(a).Subcode, M(a).ShortText, M(a).LongText)) },
            { "MS1", (a, v) => Read(v, () => string.Join(",", M(a).Serial)) },
            { "MR1", (a, v) => Read(v, () => M(a).Revision) },
            { "ME1", (a, v) => Read(v, () => string.Join(",", M(a).In)) },
            { "MA1", (a, v) => Read(v, () => string.Join(",", M(a).Out)) },
            { "E2", (a, v) => Read(v, () => forceMode == 1 && M(a).InForced[a[1]] != null ? M(a).InForced[a[1]] : M(a).InValues[a[1]]) },
            { "A2", (a, v) => Read(v, () => forceMode == 1 && M(a).OutForced[a[1]] != null ? M(a).OutForced[a[1]] : M(a).OutValues[a[1]]) },
            { "CP1", (a, v) => Read(v, () => string.Join(",", M(a).CP)) },
            { "FM0", (a, v) => Write(v, () => forceMode, x => forceMode = Mode(x, 1)) },
            { "FC0", (a, v) => { modules.ForEach(m => { Array.Clear(m.InForced, 0, m.InForced.Length); Array.Clear(m.OutForced, 0, m.OutForced.Length); }); return "OK"; } },
            { "FE2", (a, v) => Force(M(a).InForced, a[1], M(a).In[1], v) },
            { "FA2", (a, v) => Force(M(a).OutForced, a[1], M(a).Out[1], v) },
            { "IM0", (a, v) => Write(v, () => idleMode, x => idleMode = Mode(x, 2)) },
            { "SM0", (a, v) => Write(v, () => failSafeMode, x => failSafeMode = Mode(x, 2)) },
            { "IA2", (a, v) => OutputValue(M(a).IdleValues, M(a).IdleOff, a[1], M(a).Out[1], v) },
            { "SA2", (a, v) => OutputValue(M(a).SafeValues, M(a).SafeOff, a[1], M(a).Out[1], v) },
            { "CC1", (a, v) => Read(v, () => M(a).Counters.Length) },
            { "CC2", (a, v) => Read(v, () => M(a).Counters[a[1]]) },
            { "DS0", (a, v) => Read(v, SystemDiagnosis) },
            { "DM1", (a, v) => Read(v, () => string.Join(",", ModuleDiagnosis(M(a)))) },
            { "DE2", (a, v) => Read(v, () => M(a).InDiag[a[1]]) },
            { "DA2", (a, v) => Read(v, () => M(a).OutDiag[a[1]]) },
        };

        static void Main(string[] args)
        {
            terminalFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "terminal.txt");
            Load();
            var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(args[0]), 991));
            while (true)
            {
                var sender = new IPEndPoint(IPAddress.Any, 0);
                string request = Encoding.ASCII.GetString(udp.Receive(ref sender));
                if (request.StartsWith("!49"))
                    request = request.Substring(3);
                string reply;
                try
                {
                    reply = Answer(request) ?? "?";
                }
                catch (Exception)
                {
                    reply = "?";
                }
                byte[] bytes = Encoding.ASCII.GetBytes("=" + reply);
                udp.Send(bytes, bytes.Length, sender);
            }
        }

        static string Answer(string request)
        {
            if (request == "\x14")
                return firmware.Substring(firmware.LastIndexOf(',') + 1);
            if (request == "\x01sr0")
            {
                Load();
                return "OK";
            }
            if (request.StartsWith("BT2="))
                return Request2CI2DO(request.Substring(4));
            if (request == "BR2")
            {
                if (pending2CI2DO == null)
                    return "1,,";
                string[] k = pending2CI2DO.Split(',');
                uint data;
                objects2CI2DO.TryGetValue(pending2CI2DO, out data);
                pending2CI2DO = null;
                return string.Format("0,GO{0},{1}:{2:X8}", k[1], k[2], data);
            }

            int eq = request.IndexOf('=');
            string head = eq < 0 ? request : request.Substring(0, eq);
            string value = eq < 0 ? null : request.Substring(eq + 1);
            int n = 0;
            while (n < head.Length && char.IsLetter(head[n]))
                n++;
            int[] fields = n == head.Length ? new int[0] : head.Substring(n).Split('.').Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            Func<int[], string, string> command;
            if (!commands.TryGetValue(head.Substring(0, n) + fields.Length, out command))
                return null;
            return command(fields, value);
        }

        #region Command helpers
        static Module M(int[] a)
        {
            return modules[a[0]];
        }

        static string Read(string value, Func<object> get)
        {
            return value == null ? Convert.ToString(get(), CultureInfo.InvariantCulture) : null;
        }

        static string Write(string value, Func<object> get, Action<string> set)
        {
            if (value == null)
                return Convert.ToString(get(), CultureInfo.InvariantCulture);
            set(value);
            return "OK";
        }

        static int Mode(string value, int max)
        {
            int mode = int.Parse(value);
            if (mode < 0 || mode > max)
                throw new FormatException();
            return mode;
        }

        static ulong Fit(string value, int width)
        {
            ulong v = ulong.Parse(value, CultureInfo.InvariantCulture);
            if (width < 64 && v >> width != 0)
                throw new FormatException();
            return v;
        }

        static string Force(ulong?[] forced, int channel, int width, string value)
        {
            if (value == null)
                return forced[channel] != null ? "1" : "0";
            forced[channel] = value == "-" ? (ulong?)null : Fit(value, width);
            return "OK";
        }

        static string OutputValue(ulong[] values, bool[] off, int channel, int width, string value)
        {
            if (value == null)
                return string.Format("{0},{1}", values[channel], off[channel] ? 1 : 0);
            if (value == "-")
                off[channel] = true;
            else
            {
                values[channel] = Fit(value, width);
                off[channel] = false;
            }
            return "OK";
        }

        // A read-only parameter cannot be read or written with PI, unless a writable parameter
        // has the same address.
        static bool IsReadOnly(Module m, int[] a)
        {
            Func<int[], bool> at = p => p[2] == a[1] && p[3] == a[2] && p[4] == a[3];
            return m.ReadOnly.Any(at) && !m.Params.Any(at);
        }

        // Bits count from bit 0 of byte 0 on, lowest byte first.
        static ulong GetBits(byte[] image, int byteNumber, int bitNumber, int length)
        {
            ulong value = 0;
            for (int i = 0; i < length; i++)
            {
                int pos = byteNumber * 8 + bitNumber + i;
                if ((image[pos / 8] >> (pos % 8) & 1) != 0)
                    value |= 1UL << i;
            }
            return value;
        }

        static void SetBits(byte[] image, int byteNumber, int bitNumber, int length, string value)
        {
            ulong v = Fit(value, length);
            // throws before any change when the bits lie outside the image
            GetBits(image, byteNumber, bitNumber, length);
            for (int i = 0; i < length; i++)
            {
                int pos = byteNumber * 8 + bitNumber + i;
                image[pos / 8] = (byte)(image[pos / 8] & ~(1 << (pos % 8)) | (int)(v >> i & 1) << (pos % 8));
            }
        }

        static int[] ModuleDiagnosis(Module m)
        {
            // channel info: bits 0-5 channel, bits 6-7 kind (0 input, 1 output, 2 module, 3 none)
            if (m.Error != 0)
                return new[] { 2 << 6, m.Error };
            int i = Array.FindIndex(m.InDiag, e => e != 0);
            if (i >= 0)
                return new[] { i, m.InDiag[i] };
            i = Array.FindIndex(m.OutDiag, e => e != 0);
            if (i >= 0)
                return new[] { 1 << 6 | i, m.OutDiag[i] };
            return new[] { 3 << 6, 0 };
        }

        // status 1 and the first module with an error, or 0,0,0
        static object SystemDiagnosis()
        {
            int i = modules.FindIndex(m => ModuleDiagnosis(m)[1] != 0);
            return i < 0 ? "0,0,0" : string.Format("1,{0},{1}", i, ModuleDiagnosis(modules[i])[1]);
        }

        // "m,GOch,o" asks for an object (read with BR2), "m,SOch,o=hex" writes it; ch and o in hex.
        static string Request2CI2DO(string request)
        {
            string[] parts = request.Split('=');
            string[] f = parts[0].Split(',');
            if (modules.ElementAtOrDefault(int.Parse(f[0])) == null)
                return null;
            string key = string.Format("{0},{1:X},{2:X}", int.Parse(f[0]),
                int.Parse(f[1].Substring(2), NumberStyles.HexNumber), int.Parse(f[2], NumberStyles.HexNumber));
            if (f[1].StartsWith("GO") && parts.Length == 1)
                pending2CI2DO = key;
            else if (f[1].StartsWith("SO") && parts.Length == 2)
                objects2CI2DO[key] = uint.Parse(parts[1], NumberStyles.HexNumber);
            else
                return null;
            return "OK";
        }
        #endregion Command helpers

        #region Terminal file
        // Reads the terminal: "key=value" lines, '#' starts a comment; keys after "module=" belong
        // to that module. Also called by the reset command, which restarts the terminal.
        static void Load()
        {
            uptime = Stopwatch.StartNew();
            modules = new List<Module>();
            trace = new List<byte[]>();
            sysParams = new List<int[]>();
            configParams = new List<int[]>();
            globalImage = configImage = sysImage = new byte[0];
            firmware = "";
            pending2CI2DO = null;
            traceStatus = traceMode = traceTimer = forceMode = idleMode = failSafeMode = 0;
            traceData = new int[3];
            objects2CI2DO = new Dictionary<string, uint>();
            var traceLines = new List<int[]>();
            Module m = null;
            foreach (string line in File.ReadAllLines(terminalFile).Select(x => x.Trim()).Where(x => x.Length > 0 && !x.StartsWith("#")))
            {
                string key = line.Substring(0, line.IndexOf('=')).Trim();
                string value = line.Substring(line.IndexOf('=') + 1).Trim();
                switch (key)
                {
                    case "firmware": firmware = value; break;
                    case "global": globalImage = Hex(value); break;
                    case "config": configImage = Hex(value); break;
                    case "configparam": configParams.Add(Ints(value)); break;
                    case "system": sysImage = Hex(value); break;
                    case "sysparam": sysParams.Add(Ints(value)); break;
                    case "idle": idleMode = int.Parse(value); break;
                    case "failsafe": failSafeMode = int.Parse(value); break;
                    case "trace": traceLines.Add(Ints(value)); break;
                    case "tracestatus": traceStatus = int.Parse(value); break;
                    case "tracemode": traceMode = int.Parse(value); break;
                    case "tracetimer": traceTimer = int.Parse(value); break;
                    case "tracedata": traceData = Ints(value); break;
                    case "module":
                        string[] f = value.Split(new[] { ',' }, 4);
                        m = new Module() { Code = int.Parse(f[0]), Subcode = int.Parse(f[1]), ShortText = f[2].Trim(), LongText = f[3].Trim() };
                        modules.Add(m);
                        break;
                    case "serial": m.Serial = Ints(value).Select(x => (byte)x).ToArray(); break;
                    case "revision": m.Revision = int.Parse(value); break;
                    case "inputs": m.In = Ints(value); break;
                    case "outputs": m.Out = Ints(value); break;
                    case "cp": m.CP = Ints(value); break;
                    case "param": m.Params.Add(Ints(value)); break;
                    case "readonly": m.ReadOnly.Add(Ints(value)); break;
                    case "paramimage": m.ParamImage = Hex(value); break;
                    case "readonlyimage": m.ReadOnlyImage = Hex(value); break;
                    case "invalues": m.InValues = Ints(value).Select(x => (ulong)x).ToArray(); break;
                    case "outvalues": m.OutValues = Ints(value).Select(x => (ulong)x).ToArray(); break;
                    case "error": m.Error = int.Parse(value); break;
                    case "indiag": m.InDiag = Ints(value); break;
                    case "outdiag": m.OutDiag = Ints(value); break;
                    case "counters": m.Counters = Ints(value).Select(x => (ulong)x).ToArray(); break;
                    default: throw new InvalidDataException("unknown key " + key);
                }
            }
            foreach (Module x in modules)
            {
                // What the file leaves out starts at 0; images cover the parameters described.
                x.ParamImage = x.ParamImage ?? new byte[ImageSize(x.Params)];
                x.ReadOnlyImage = x.ReadOnlyImage ?? new byte[ImageSize(x.ReadOnly)];
                x.InValues = x.InValues ?? new ulong[x.In[0]];
                x.OutValues = x.OutValues ?? new ulong[x.Out[0]];
                x.InDiag = x.InDiag ?? new int[x.In[0]];
                x.OutDiag = x.OutDiag ?? new int[x.Out[0]];
                x.InForced = new ulong?[x.In[0]];
                x.OutForced = new ulong?[x.Out[0]];
                x.IdleValues = new ulong[x.Out[0]];
                x.SafeValues = new ulong[x.Out[0]];
                x.IdleOff = new bool[x.Out[0]];
                x.SafeOff = new bool[x.Out[0]];
            }
            // trace=time (0.1 s since power-on),module,channel info,error,following channels,flags
            foreach (int[] t in traceLines)
            {
                byte[] entry = new byte[10];
                BitConverter.GetBytes((uint)t[0]).CopyTo(entry, 0);
                entry[4] = (byte)modules[t[1]].Code;
                entry[5] = (byte)t[1];
                entry[6] = (byte)t[2];
                entry[7] = (byte)t[3];
                entry[8] = (byte)t[4];
                entry[9] = (byte)t[5];
                trace.Add(entry);
            }
        }

        static int ImageSize(List<int[]> parameters)
        {
            return parameters.Select(p => (p[2] * 8 + p[3] + p[4] + 7) / 8).DefaultIfEmpty(0).Max();
        }

        static int[] Ints(string value)
        {
            return value.Split(',').Select(x => int.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
        }

        static int[] Bytes(string value, int count)
        {
            int[] v = value.Split(',').Select(x => (int)byte.Parse(x)).ToArray();
            if (v.Length != count)
                throw new FormatException();
            return v;
        }

        static byte[] Hex(string value)
        {
            return value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => byte.Parse(x, NumberStyles.HexNumber)).ToArray();
        }
        #endregion Terminal file
    }
}
