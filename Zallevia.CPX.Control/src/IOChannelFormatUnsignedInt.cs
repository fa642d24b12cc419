using Zallevia.CPX.Control.Resources;
namespace Zallevia.CPX.Control
{
    /// <summary>
    /// Shows and parses the channel value as an unsigned decimal integer limited to the channel's
    /// bit width.
    /// </summary>
    public class IOChannelFormatUnsignedInt : IIOChannelFormat
    {
        public string GetEditText(Model.IOChannel channel)
        {
            return channel.Value.ToString();
        }

        public void SetEditText(Model.IOChannel channel, string value)
        {
            ulong val_u;

            // All bits below Size set; for Size 8 this gives 255, for Size 64 ulong.MaxValue (a
            // shift by 64 would shift by 0). The input must not exceed it.
            ulong mask = channel.Size < 64 ? ~(ulong.MaxValue << channel.Size) : ulong.MaxValue;

            if (ulong.TryParse(value, out val_u) && val_u <= mask)
            {
                channel.Value = val_u;
            }
            else
            {
                throw new InvalidValueException(string.Format(CpxStrings._RangeInputError, 0, mask));
            }
        }

        public string GetDisplayText(Model.IOChannel channel)
        {
            return channel.Value.ToString();
        }
    }
}
