/*
 * Holds the bindable model of one CPX system: the module list, the selected module, diagnosis,
 * settings and the loaded INI parser, raising change notifications through OnPropertyChanged from
 * ModelBase. When the module collection changes, the handler picks the bus master for
 * SystemSettings and asks bindings to requery validation. SVG image streams are served from a
 * keyed cache with a "missing" fallback, and a private helper rewrites INI parameters so CPI
 * address parameters expand into four sub-addresses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Zallevia.CPX.CI;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Control
{
    public class CPXSystem : Model.ModelBase
    {
        #region Member

        private SystemDiagnosis _diagnosis;
        private ModuleList _modules;
        private ModuleInstance _selectedModule;
        /// <summary>
        /// Image cache keyed by a module's SVG name; each entry is one shared MemoryStream handed
        /// out again on every request.
        /// </summary>
        private readonly Dictionary<string, System.IO.MemoryStream> _imageStreams;

        #endregion

        #region Properties

        public SystemSettings SystemSettings { get; set; }

        public SystemDiagnosis Diagnosis
        {
            get { return _diagnosis; }
            set
            {
                _diagnosis = value; 
                OnPropertyChanged("Diagnosis");
            }
        }

        public ModuleList Modules
        {
            get { return _modules; }
            set
            {
                _modules = value;
                OnPropertyChanged("Modules");
            }
        }

        public ModuleInstance SelectedModule
        {
            get { return _selectedModule; }
            set 
            {
                // Skipping equal assignments keeps reselecting the same module from raising a
                // second notification.
                if (_selectedModule == value)
                    return;

                _selectedModule = value;
                OnPropertyChanged("SelectedModule");
            }
        }

        public int SelectedModuleIndex
        {
            get
            {
                // Gives -1 when nothing is selected; otherwise the position comes from the module
                // list, and the property itself raises no notification.
                if (SelectedModule == null)
                    return -1;

                return Modules.IndexOf(SelectedModule);
            }
        }

        public bool IsValid
        {
            get
            {
                var error = Validation.Validate(Modules);
                // An empty system (NoModules) still counts as valid, so only real configuration
                // errors make this false.
                return error == CpxValidationError.NoError || error == CpxValidationError.NoModules;
            }
        }

        private CPXIniParser _iniParser;
        public CPXIniParser IniParser
        {
            get
            {
                // Reading the parser before an INI file is loaded throws at once rather than
                // handing out null.
                if (_iniParser == null)
                    throw new NullReferenceException("CPX.INI is not loaded!");
                return _iniParser;
            }
            set
            {
                if (_iniParser == value)
                    return;

                _iniParser = value;
                OnPropertyChanged("IniParser");
            }
        }
        #endregion


        #region Methods

        private void _Modules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The first module whose INI entry is flagged as master becomes the bus master, or
            // null when none is; SystemSettings must already be set.
            ModuleInstance master = (sender as ObservableCollection<ModuleInstance>).FirstOrDefault((ModuleInstance m) => m.CPXIniModule.IsMasterModule);
            if (master != null)
                this.SystemSettings.CBusMaster = master.CPXIniModule;
            else
                this.SystemSettings.CBusMaster = null;

            // Validation text and IsValid are computed on read, so bindings are told explicitly to
            // fetch them again.
            this.OnPropertyChanged("ValidationText");
            this.OnPropertyChanged("IsValid");
        }


        private void modifyIniParserForCPI()
        {
            // Adds four parameters with consecutive ids 0xCC07C2 to 0xCC07C5, so the sub-addresses
            // added below have entries to point at.
            for (int i = 0; i < 4; i++)
            {
                CPXIniParameter CPISingleAdressParam = new CPXIniParameter();
                CPISingleAdressParam.Format = CPXIniParamFormat.SCPI_CPIAddr;
                CPISingleAdressParam.Id = 0xCC07C2 + i;
                _iniParser.Parameters.Items.Add(CPISingleAdressParam);
            }
            for (int lineIndex = 0; lineIndex < 4; lineIndex++)
            {
                // Requires parameters with ids 0x200 to 0x203 to exist already, each gets the same
                // four sub-addresses, differing only in their third argument, 0 to 3.
                CPXIniParameter CPIAdressesParam = _iniParser.Parameters.Items.Find(p => p.Id == lineIndex+0x200);
                CPIAdressesParam.Format = CPXIniParamFormat.SCPI_Value;
                CPIAdressesParam.SubParameterAddresses = new List<CPXIniParamAddress>();
                CPIAdressesParam.SubParameterAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.CONFIGURATION, 0xCC07C2, 0, 0, 8));
                CPIAdressesParam.SubParameterAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.CONFIGURATION, 0xCC07C3, 1, 0, 8));
                CPIAdressesParam.SubParameterAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.CONFIGURATION, 0xCC07C4, 2, 0, 8));
                CPIAdressesParam.SubParameterAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.CONFIGURATION, 0xCC07C5, 3, 0, 8));
            }
        }




        public System.IO.Stream GetImageStream(CPXIniModule module)
        {
            if (_imageStreams == null)
                return null;

            // The stream is rewound before returning because callers share the same instance and a
            // previous reader may have left it at the end.
            if (_imageStreams.ContainsKey(module.SVG))
            {
                _imageStreams[module.SVG].Seek(0, System.IO.SeekOrigin.Begin);
                return _imageStreams[module.SVG];
            }
            else if (_imageStreams.ContainsKey("missing"))
            {
                _imageStreams["missing"].Seek(0, System.IO.SeekOrigin.Begin);
                return _imageStreams["missing"];
            }
            return null;
        }

        #endregion
    }
}
