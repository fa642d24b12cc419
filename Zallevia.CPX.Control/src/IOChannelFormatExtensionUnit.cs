/*
 * Wraps another channel format and adds a unit after a space to the display text only. Edit text
 * and input pass straight through, so the user edits the bare number.
 */
namespace Zallevia.CPX.Control
{
    public class IOChannelFormatExtensionUnit : IIOChannelFormat
    {
        string unit;
        IIOChannelFormat nextFormat;

        public IOChannelFormatExtensionUnit(string unit, IIOChannelFormat nextFormat)
        {
            this.unit = unit;
            this.nextFormat = nextFormat;
        }

        public string GetDisplayText(Model.IOChannel channel)
        {
            // Example: display text "12.5" and unit "V" show as "12.5 V".
            return string.Format("{0} {1}", nextFormat.GetDisplayText(channel), unit);
        }

        public string GetEditText(Model.IOChannel channel)
        {
            return nextFormat.GetEditText(channel);
        }

        public void SetEditText(Model.IOChannel channel, string value)
        {
            nextFormat.SetEditText(channel, value);
        }
    }
}
