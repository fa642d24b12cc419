/*
 * Builds per-module view models for an I/O layout, with one channel entry per forced input or
 * forced output channel of a module. Widths are derived at 5 pixels per bit, and ByteSize turns
 * the summed channel bits into whole bytes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Zallevia.CPX.Control.View.PropertyEditorVMs;

namespace Zallevia.CPX.Control.View
{
    public class IOModuleVM
    {
        public IOModuleVM(ModuleInstance m, IOViewIOType type)
        {
            Name = m.Type;
            Channels = new ObservableCollection<IOChannelVM>();
            // The constructor's direction argument picks the forced input channels or the forced
            // output channels, so one module yields separate view models for each side.
            foreach (var c in type == IOViewIOType.Input ? m.ChannelSettings.ForceIChannels : m.ChannelSettings.ForceOChannels)
            {
                Channels.Add(new IOChannelVM() { Bitsize = c.Size });
            }
        }
        public string Name { get; set; }
        public ObservableCollection<IOChannelVM> Channels { get; set; }
        public int PxSize
        {
            get
            {
                // Example: 16 channel bits give ByteSize 2, so 2 * 8 * 5 = 80 pixels, which
                // matches the sum of the channel PxSize values.
                return this.ByteSize * 8 * 5;
            }
        }

        public int ByteSize
        {
            get
            {
                var s = this.Channels.Sum(x => x.Bitsize);
                if (s == 4) // one module with 4 bit must be equal to one with 8bit
                {
                    return 1;
                }
                // Integer division truncates, so 12 bits give 1 byte and a sum of 0 gives 0.
                return s / 8;
            }
        }
    }
    public class ByteVM : ViewModelBase
    {
        public string Name { get; set; }
        public bool HasEdge { get; set; }
    }

    public class IOChannelVM : ViewModelBase
    {
        public int Bitsize { get; set; }
        public int PxSize
        {
            get
            {
                return Bitsize * 5;
            }
        }
    }
}
