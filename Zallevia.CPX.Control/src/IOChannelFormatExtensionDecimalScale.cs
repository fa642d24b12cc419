/*
 * Wraps another channel format and scales its numbers by a fixed decimal factor. Reads go to the
 * wrapped format first, and the text it returns is multiplied by the factor and formatted. Writes
 * parse the user text, divide it by the factor and pass the quotient back to the wrapped format as
 * text, which stores it in the channel.
 */
using System;
using System.Globalization;
using Zallevia.CPX.Control.Resources;
namespace Zallevia.CPX.Control
{
    public class IOChannelFormatExtensionDecimalScale : IIOChannelFormat
    {
        decimal factor;
        string formatString;
        IIOChannelFormat nextFormat;

        public IOChannelFormatExtensionDecimalScale(decimal factor, string formatString, IIOChannelFormat nextFormat)
        {
            // Zero is rejected because SetEditText divides by the factor.
            if (factor == 0)
            {
                throw new ArgumentException("IOChannelFormatExtensionDecimalScale: Bad factor exception.");
            }
            this.factor = factor;
            this.formatString = formatString;
            this.nextFormat = nextFormat;
        }

        public string GetEditText(Model.IOChannel channel)
        {
            return Scale(nextFormat.GetEditText(channel));
        }

        public void SetEditText(Model.IOChannel channel, string value)
        {
            decimal result;
            if (decimal.TryParse(value, out result))
            {
                // Integer targets get the scaled result without its fraction, 12.57 / 0.1 stores
                // 125, and check its range themselves.
                if (nextFormat is IOChannelFormatSignedInt || nextFormat is IOChannelFormatUnsignedInt)
                {
                    nextFormat.SetEditText(channel, decimal.Truncate(result / factor).ToString());
                }
                else if (nextFormat is IOChannelFormatReal)
                {
                    // Real targets keep the fraction: 12.57 / 0.1 passes 125.7.
                    nextFormat.SetEditText(channel, ((double)(result / factor)).ToString());
                }
                else
                {
                    // Any other wrapped type is refused here on input, for example a unit wrapper,
                    // even though reading through it works.
                    throw new FormatException("IOChannelFormatExtensionDecimalScale: Unsupported underlying format.");
                }
            }
            else
            {
                // Text that is not a number is an InvalidValueException, while an unsupported
                // wrapped format above is a FormatException.
                throw new InvalidValueException(CpxStrings.ChannelFormat_DecimalInputError);
            }
        }

        public string GetDisplayText(Model.IOChannel channel)
        {
            return Scale(nextFormat.GetDisplayText(channel));
        }

        private string Scale(string text)
        {
            // Example: raw 125 with factor 0.1 and format "0.0" shows "12.5". A text that is no
            // number, such as the wrapped format's size error, is shown as it is.
            decimal number;
            return decimal.TryParse(text, NumberStyles.Float, null, out number) ? (number * factor).ToString(formatString) : text;
        }
    }
}
