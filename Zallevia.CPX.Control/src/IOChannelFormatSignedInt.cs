/*
 * Shows and edits a channel's 64-bit Value as a signed integer of 8, 16, 32 or 64 bits. The number
 * sits in the top bytes of BitConverter's byte form of Value: byte 7 for 8 bits, bytes 6 and 7 for
 * 16, bytes 4 to 7 for 32, and all eight for 64. GetEditText reads from those positions, and
 * SetEditText writes the parsed number there with all other bytes zero.
 */
using System;
using Zallevia.CPX.Control.Resources;
namespace Zallevia.CPX.Control
{
    public class IOChannelFormatSignedInt : IIOChannelFormat
    {
        public string GetEditText(Model.IOChannel channel)
        {
            switch (channel.Size)
            {
                case 8:
                    // The single byte is read as signed, so a byte of 255 shows as -1.
                    return ((sbyte)(BitConverter.GetBytes(channel.Value)[7])).ToString();
                case 16:
                    return BitConverter.ToInt16(BitConverter.GetBytes(channel.Value), 6).ToString();
                case 32:
                    return BitConverter.ToInt32(BitConverter.GetBytes(channel.Value), 4).ToString();
                case 64:
                    return BitConverter.ToInt64(BitConverter.GetBytes(channel.Value), 0).ToString();
                default:
                    return string.Format(CpxStrings.ChannelFormat_IntSizeError, channel.Size);
            }
        }

        public void SetEditText(Model.IOChannel channel, string value)
        {
            byte[] bytes = new byte[8];
            // The unformatted template also serves as a flag: a failed parse replaces it with a
            // formatted text, which the check before storing detects by the missing brace.
            string exceptionText = CpxStrings._RangeInputError;

            if (channel.Size == 8)
            {
                sbyte i;
                if (sbyte.TryParse(value, out i))
                {
                    // Parses a second time to store the value; the TryParse above has already
                    // shown it succeeds.
                    bytes[7] = (byte)sbyte.Parse(value);
                }
                else
                {
                    exceptionText = string.Format(exceptionText, sbyte.MinValue, sbyte.MaxValue);
                }
            }

            if (channel.Size == 16)
            {
                short i;
                if (short.TryParse(value, out i))
                {
                    Array.Copy(BitConverter.GetBytes(i), 0, bytes, 6, 2);
                }
                else
                {
                    exceptionText = string.Format(exceptionText, short.MinValue, short.MaxValue);
                }

            }

            if (channel.Size == 32)
            {
                int i;
                if (int.TryParse(value, out i))
                {
                    Array.Copy(BitConverter.GetBytes(i), 0, bytes, 4, 4);
                }
                else
                {
                    exceptionText = string.Format(exceptionText, int.MinValue, int.MaxValue);
                }

            }

            if (channel.Size == 64)
            {
                long i;
                if (long.TryParse(value, out i))
                {
                    Array.Copy(BitConverter.GetBytes(i), 0, bytes, 0, 8);
                }
                else
                {
                    exceptionText = string.Format(exceptionText, long.MinValue, long.MaxValue);
                }

            }

            // Throws only when a branch formatted the message; an accepted value leaves the
            // template with its braces.
            if (!exceptionText.Contains("{"))
            {
                throw new InvalidValueException(exceptionText);
            }

            // Example: Size 16 and input -2 put the bytes of 0xFFFE into bytes 6 and 7 and zero in
            // the rest.
            channel.Value = BitConverter.ToUInt64(bytes, 0);
        }

        public string GetDisplayText(Model.IOChannel channel)
        {
            return GetEditText(channel);
        }
    }
}
