using System.Collections.Generic;
using Zallevia.CPX.Control.Model;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// Tables of the 2CI2DO module (code 183): where its ini parameters are shown, the formats of
    /// its mapped I/O channels and the channel layout per counter mode and encoder.
    /// </summary>
    public static class Globals2CI2DO
    {
        private static int descriptionId;

        private static readonly Dictionary<string, List<CustomIOChannelDescription2CI2DO>> descriptions =
            new Dictionary<string, List<CustomIOChannelDescription2CI2DO>>();

        private static readonly IOChannelType[] inputTypes = { IOChannelType.ForceInput };

        private static readonly IOChannelType[] outputTypes = { IOChannelType.ForceOutput, IOChannelType.IdleOutput, IOChannelType.FailSafeOutput };

        /// <summary>
        /// Name of the 24-bit value per counter mode: 0..3 counter, 4 frequency, 5 period, 6 pulse
        /// width, 7..9 encoder.
        /// </summary>
        private static readonly string[] valueNames =
        {
            "Counter", "Counter", "Counter", "Counter", "Frequency", "Period", "Pulse width", "Position", "Position", "Position"
        };

        /// <summary>
        /// Every parameter Id of the module: Menu 0 module, 1 channel 0, 2 channel 1. The debounce
        /// time is shown for pulse inputs only: counter modes and the encoder mode with pulse and
        /// direction.
        /// </summary>
        public static Dictionary<int, ParameterSetting2CI2DO> iniParameterMap = new Dictionary<int, ParameterSetting2CI2DO>
        {
            { 1831000, new ParameterSetting2CI2DO(0, null) },
            { 1831014, new ParameterSetting2CI2DO(1, null) },
            { 1831015, new ParameterSetting2CI2DO(2, null) },
            { 1831076, new ParameterSetting2CI2DO(1, null) },
            { 1831077, new ParameterSetting2CI2DO(2, null) },
            { 1831020, new ParameterSetting2CI2DO(1, new[] { "0", "1", "2", "3", "7+4" }) },
            { 1831021, new ParameterSetting2CI2DO(2, new[] { "0", "1", "2", "3", "7+4" }) },
        };

        /// <summary>
        /// 0 plain number, 1 frequency in Hz, 2 time in ms from a value in microseconds.
        /// </summary>
        public static Dictionary<int, IIOChannelFormat> ioFormatMap = new Dictionary<int, IIOChannelFormat>
        {
            { 0, new IOChannelFormatUnsignedInt() },
            { 1, new IOChannelFormatExtensionUnit("Hz", new IOChannelFormatUnsignedInt()) },
            { 2, new IOChannelFormatExtensionUnit("ms", new IOChannelFormatExtensionDecimalScale(0.001m, "0.000", new IOChannelFormatUnsignedInt())) },
        };

        public static int GetDescriptionId()
        {
            return ++descriptionId;
        }

        /// <summary>
        /// Input channel n holds the 24-bit value of counter channel n at bit 0 and its inputs from
        /// bit 24; output channel n holds the digital output at bit 0 and the counter reset at bit
        /// 1. The lists are built once per channel, mode and encoder, so the Ids stay the same.
        /// </summary>
        public static IEnumerable<CustomIOChannelDescription2CI2DO> GetChannelIODescriptions(int channel, int mode, int encoder)
        {
            string key = channel + ":" + mode + "+" + encoder;
            List<CustomIOChannelDescription2CI2DO> list;
            if (descriptions.TryGetValue(key, out list))
            {
                return list;
            }

            bool measuring = mode >= 4 && mode <= 6;
            list = new List<CustomIOChannelDescription2CI2DO>
            {
                new CustomIOChannelDescription2CI2DO(channel, inputTypes, 24, valueNames[mode], measuring ? (mode == 4 ? 1 : 2) : 0, channel, 0),
                new CustomIOChannelDescription2CI2DO(channel, inputTypes, 1, "Input A", 0, channel, 24),
                new CustomIOChannelDescription2CI2DO(channel, outputTypes, 1, "Digital output", 0, channel, 0),
            };
            if (!measuring)
            {
                list.Add(new CustomIOChannelDescription2CI2DO(channel, inputTypes, 1, encoder == 4 ? "Direction" : "Input B", 0, channel, 25));
                list.Add(new CustomIOChannelDescription2CI2DO(channel, new[] { IOChannelType.ForceOutput }, 1, "Reset counter", 0, channel, 1));
            }
            descriptions.Add(key, list);
            return list;
        }
    }
}
