/*
 * Holds the model of one CPX lineup: the parsed ini, the system settings, the ordered module list
 * with its selection and diagnosis, and module images read from a zip archive. The constructor
 * must set the ini parser before it amends it with four read-only parameters and repoints
 * parameters 512 to 515 at them. Each change to the module list recomputes the bus master in
 * SystemSettings and raises change notifications for the validation properties, which Validation
 * computes again on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using Zallevia.CPX.Control.Model;
using Zallevia.CPX.IniParser;
using Zallevia.CPX.CI;

namespace Zallevia.CPX.Control
{
    public class CPXSystem : ModelBase
    {
        private Zallevia.CPX.CI.SystemDiagnosis _diagnosis;
        private ModuleList _modules;
        private ModuleInstance _selectedModule;

        /// <summary>
        /// Image bytes keyed by entry file name without folder or extension; stays null when no
        /// archive was given, and GetImageStream then reports no image.
        /// </summary>
        private readonly Dictionary<String, MemoryStream> _imageStreams;

        /// <summary>
        /// Builds an empty system for the parsed ini. The image archive is a zip with one image
        /// per module, named after the module's SVG name (any extension), and a "missing" image;
        /// null means no images. The stream is left open.
        /// </summary>
        public CPXSystem(CPXIniParser iniParser, Stream imageArchive)
        {
            IniParser = iniParser;
            // Must follow the IniParser assignment because it works on _iniParser directly; a null
            // parser makes it throw.
            modifyIniParserForCPI();
            SystemSettings = new SystemSettings(iniParser);
            Modules = new ModuleList();
            // Only this list gets the handler; a list assigned later through Modules is not
            // watched.
            Modules.CollectionChanged += _Modules_CollectionChanged;

            if (imageArchive == null) return;
            _imageStreams = new Dictionary<String, MemoryStream>();
            // leaveOpen true keeps the caller's stream usable after the archive is disposed.
            using (ZipArchive archive = new ZipArchive(imageArchive, ZipArchiveMode.Read, true))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    MemoryStream image = new MemoryStream();
                    using (Stream entryStream = entry.Open())
                    {
                        entryStream.CopyTo(image);
                    }
                    // An entry such as "img/valve.png" is stored under "valve"; when two entries
                    // share a base name, the later one is kept.
                    _imageStreams[Path.GetFileNameWithoutExtension(entry.FullName)] = image;
                }
            }
        }

        #region Properties
        public SystemSettings SystemSettings { get; set; }

        public Zallevia.CPX.CI.SystemDiagnosis Diagnosis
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
                // Equal assignments raise no notification, while Diagnosis and Modules notify on
                // every set.
                if (_selectedModule == value) return;
                _selectedModule = value;
                OnPropertyChanged("SelectedModule");
            }
        }

        public Int32 SelectedModuleIndex
        {
            // -1 when nothing is selected, and also when the selection is not in Modules, since
            // IndexOf returns -1 then.
            get { return SelectedModule == null ? -1 : Modules.IndexOf(SelectedModule); }
        }

        public Boolean IsValid
        {
            get
            {
                CpxValidationError errors = Validation.Validate(Modules);
                // An empty lineup reports exactly NoModules together with NoMaster and still
                // counts as valid; either flag alone, or any other flag, makes it invalid.
                return errors == CpxValidationError.None || errors == (CpxValidationError.NoModules | CpxValidationError.NoMaster);
            }
        }

        /// <summary>
        /// One line per broken rule of the current lineup.
        /// </summary>
        public String ValidationText
        {
            get { return Validation.GetCpxValidationErrorString(Validation.Validate(Modules)); }
        }

        private CPXIniParser _iniParser;

        public CPXIniParser IniParser
        {
            get 
            {
                // Reading before a parser is set throws instead of returning null.
                if (_iniParser == null) throw new NullReferenceException("CPX.INI is not loaded!");
                return _iniParser;
            }
            set 
            {
                if (_iniParser == value) return;
                _iniParser = value;
                OnPropertyChanged("IniParser");
            }
        }
        #endregion

        void _Modules_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // When several master modules are present the first one wins; with none, the bus
            // master is cleared.
            ModuleInstance master = (sender as ObservableCollection<ModuleInstance>)
                .FirstOrDefault(m => m.CPXIniModule.IsMasterModule);
            if (master != null)
            {
                this.SystemSettings.CBusMaster = master.CPXIniModule;
            }
            else
            {
                this.SystemSettings.CBusMaster = null;
            }

            // Both properties are computed, so their change has to be raised here by hand.
            OnPropertyChanged("ValidationText");
            OnPropertyChanged("IsValid");
        }

        private void modifyIniParserForCPI()
        {
            // Adds four read-only parameters with consecutive ids starting at 13371330.
            for (int i = 0; i < 4; ++i)
            {
                CPXIniParameter p = new CPXIniParameter();
                p.Format = CPXIniParamFormat.ReadOnlyMessageIp;
                p.Id = 13371330 + i;
                _iniParser.Parameters.Items.Add(p);
            }

            // Parameters 512 to 515 must already exist in the ini, because Find returns null
            // otherwise and the next line throws. Each one gets IpFormat and four sub-addresses,
            // one per added id and in order, so all four refer to the same added parameters.
            for (int lineIndex = 0; lineIndex < 4; ++lineIndex)
            {
                CPXIniParameter p = _iniParser.Parameters.Items.Find(
                    prm => prm.Id == lineIndex + 512);
                p.Format = CPXIniParamFormat.IpFormat;
                p.SubParameterAddresses = new List<CPXIniParamAddress>();
                p.SubParameterAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.GroupA, 13371330, 0, 0, 8));
                p.SubParameterAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.GroupA, 13371331, 1, 0, 8));
                p.SubParameterAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.GroupA, 13371332, 2, 0, 8));
                p.SubParameterAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.GroupA, 13371333, 3, 0, 8));
            }
        }

        public Stream GetImageStream(CPXIniModule module)
        {
            if (_imageStreams == null) return null;

            if (_imageStreams.ContainsKey(module.SVG))
            {
                // Rewound before every return because every caller receives the same stream
                // instance; a caller that disposes it makes later seeks fail.
                _imageStreams[module.SVG].Seek(0, SeekOrigin.Begin);
                return _imageStreams[module.SVG];
            }

            // Fallback for modules without their own image; null when the archive has neither.
            if (_imageStreams.ContainsKey("missing"))
            {
                _imageStreams["missing"].Seek(0, SeekOrigin.Begin);
                return _imageStreams["missing"];
            }

            return null;
        }
    }
}
