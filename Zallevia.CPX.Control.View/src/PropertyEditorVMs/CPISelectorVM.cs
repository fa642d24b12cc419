/*
 * Combo-box view model that lists the parser's CPI modules. It reads and writes the selection for
 * one slot of a CPI module instance, addressed by line index and CP module index. Unlike the other
 * editors here, it raises no change notifications.
 */
using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.IniParser;
using Zallevia.SimplePropertyGrid;
using System.Collections;
using System.Windows;

namespace Zallevia.CPX.Control.View.PropertyEditorVMs
{
    public class CPISelectorVM : IComboBoxEditorVM
    {
        private CPXIniParser IniParser;

        private ModuleInstanceCPI moduleInstance;

        private int lineIndex;
        private int cpModuleIndex;

        public CPISelectorVM(CPXIniParser IniParser, ModuleInstanceCPI moduleInstance, int lineIndex, int cpModuleIndex)
        {
            this.IniParser = IniParser;
            this.moduleInstance = moduleInstance;
            this.lineIndex = lineIndex;
            this.cpModuleIndex = cpModuleIndex;
        }

        public IEnumerable Items
        {
            get { return this.IniParser.CPIModules; }
        }

        public object SelectedItem
        {
            get
            {
                return this.moduleInstance.GetCPModule(lineIndex, cpModuleIndex);
            }
            set
            {
                // The direct cast throws InvalidCastException for any value that is not a
                // CPXIniCPModule.
                this.moduleInstance.SetCPModule((CPXIniCPModule)value, lineIndex, cpModuleIndex);

            }
        }
    }
}
