/*
 * Shows and edits a channel's 64-bit Value as a floating-point number. A 32-bit channel keeps a
 * float in bytes 4 to 7 of BitConverter's byte form of Value, and a 64-bit channel keeps a double
 * in all eight. Display text is the same as edit text.
 */
using System;
using Zallevia.CPX.Control.Resources;
namespace Zallevia.CPX.Control
{
    public class IOChannelFormatReal : IIOChannelFormat
    {
        public string GetEditText(Model.IOChannel channel)
        {
            if (channel.Size == 32)
            {
                return BitConverter.ToSingle(BitConverter.GetBytes(channel.Value), 4).ToString();
            }
            else if (channel.Size == 64)
            {
                return BitConverter.ToDouble(BitConverter.GetBytes(channel.Value), 0).ToString();
            }

            // Other sizes return an error text instead of throwing, so it shows in place of a
            // value.
            return string.Format(CpxStrings.ChannelFormat_RealSizeError, channel.Size);
        }

        public void SetEditText(Model.IOChannel channel, string value)
        {
            // Starts all zero, so bytes 0 to 3 of a 32-bit channel end up zero.
            byte[] bytes = new byte[8];

            if (channel.Size == 32)
            {
                float f;
                if (float.TryParse(value, out f))
                {
                    // Writes the float to bytes 4 to 7, where GetEditText reads it back.
                    Array.Copy(BitConverter.GetBytes(f), 0, bytes, 4, 4);
                }
                else
                {
                    throw new InvalidValueException(string.Format(CpxStrings._RangeInputError, float.MinValue, float.MaxValue));
                }
            }
            else if (channel.Size == 64)
            {
                double d;
                if (double.TryParse(value, out d))
                {
                    Array.Copy(BitConverter.GetBytes(d), 0, bytes, 0, 8);
                }
                else
                {
                    throw new InvalidValueException(string.Format(CpxStrings._RangeInputError, double.MinValue, double.MaxValue));
                }
            }

            channel.Value = BitConverter.ToUInt64(bytes, 0);
        }

        public string GetDisplayText(Model.IOChannel channel)
        {
            return GetEditText(channel);
        }
    }
}
