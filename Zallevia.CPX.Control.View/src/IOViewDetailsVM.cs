/*
 * Turns a module list into the modules and numbered byte cells for one I/O direction. Update must
 * run after each change to the list, because it rebuilds both collections from scratch.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Zallevia.CPX.Control.View.PropertyEditorVMs;

namespace Zallevia.CPX.Control.View
{
    public class IOViewDetailsVM : ViewModelBase
    {
        private IOViewIOType type;

        public IOViewDetailsVM(IOViewIOType type)
        {
            this.type = type;
            Modules = new ObservableCollection<IOModuleVM>();
            Bytes = new ObservableCollection<ByteVM>();
        }

        public ObservableCollection<IOModuleVM> Modules { get; set; }
        public ObservableCollection<ByteVM> Bytes { get; set; }

        public void Update(ModuleList list)
        {
            Modules.Clear();
            Bytes.Clear();
            foreach (var m in list)
            {
                var module = new IOModuleVM(m, type);
                // Modules with no channels in this direction are left out, so they add no bytes.
                if (module.Channels.Count > 0)
                {
                    Modules.Add(module);
                }
                
            }
            var byteCount = Modules.Sum(x => x.ByteSize );
            for (var i = 0; i < byteCount; i++)
            {
                Bytes.Add(new ByteVM() { Name = string.Format("{0}", i) });
            }
            // HasEdge marks the last byte of every module except the final one. Example: byte
            // sizes 1, 2, 1 give four bytes, and ctr moves from -1 to 0 and then to 2. Bytes[0]
            // and Bytes[2] are marked, and the loop stops at the last module.
            var ctr = -1;
            foreach (var m in Modules)
            {
                // Last() is compared by reference, so the loop breaks exactly at the final module
                // instance.
                if (m == Modules.Last())
                {
                    break;
                }
                ctr += m.ByteSize;
                Bytes[ctr].HasEdge = true;
                
            }
            
        }
    }
}
