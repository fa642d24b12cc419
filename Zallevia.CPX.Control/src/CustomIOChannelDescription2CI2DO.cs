/*
 * Holds one I/O channel description as public fields set once by the constructor. The Id is not
 * passed in but taken from Globals2CI2DO.GetDescriptionId, and the Name property returns the
 * stored name with the channel number appended.
 */
using Zallevia.CPX.Control.Model;
namespace Zallevia.CPX.Control
{
    /// <summary>
    /// This is what's returned as device descriptions for I and O channels.
    /// </summary>
    public class CustomIOChannelDescription2CI2DO
    {
        public int Channel;
        public IOChannelType[] Types;
        public int Id;
        public int Size;
        private string name;
        public int FormatId;
        public int BaseChannelNumber;
        public int BaseBitOffset;

        public CustomIOChannelDescription2CI2DO(int Channel, IOChannelType[] Types, int Size, string Name, int FormatId, int BaseChannelNumber, int BaseBitOffset)
        {
            this.Channel = Channel;
            this.Types = Types;
            Id = Globals2CI2DO.GetDescriptionId();
            this.Size = Size;
            name = Name;
            this.FormatId = FormatId;
            this.BaseChannelNumber = BaseChannelNumber;
            this.BaseBitOffset = BaseBitOffset;
        }

        public string Name
        {
            get
            {
                // Example: name "Analog In" and Channel 2 give "Analog In Ch2"; the bare name
                // passed in is never returned.
                return name + " Ch" + Channel;
            }
        }
    }
}
