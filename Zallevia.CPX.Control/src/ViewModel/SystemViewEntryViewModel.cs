using System;

namespace Zallevia.CPX.Control.ViewModel
{
    /// <summary>
    /// System view entry module view model class.
    /// </summary>
    public class SystemViewEntryViewModel : ViewModelBase
    {
        # region members
        bool _signalReplaceDrop;
        # endregion members
        
        #region constructor
        /// <summary>
        /// Constructor of the system view entry model.
        /// </summary>
        /// <param name="module">Ini module.</param>
        public SystemViewEntryViewModel(ModuleInstance module)
        {
            if (module == null)
            {
                throw new ArgumentNullException("module");
            }
            Module = module;

            // The handler keeps this view model reachable for as long as the module lives, since
            // it is never removed.
            module.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "Diagnosis")
                {
                    // DisplayDiagnosis derives from Diagnosis, so a diagnosis change must raise it
                    // explicitly.
                    OnPropertyChanged("DisplayDiagnosis");
                }
            };
        }

        #endregion constructor

        #region properties

        /// <summary>
        /// Checks if current module hast a CPX-E Cec V3.
        /// </summary>
        public bool IsCpxECecV3
        {
            get
            {
                // Despite the name, this returns the general CPX-E module flag of the ini entry.
                return Module.CPXIniModule.IsCPXEModule;
            }
        }

        /// <summary>
        /// Flag defining if the current module shall display the module description. 
        /// </summary>
        public bool DisplayModuleDescription
        {
            get
            {
                return !IsCpxECecV3;
            }
        }

        /// <summary>
        /// Flag defining if the current module contains a warning.
        /// </summary>
        public bool HasWarning
        {
            get
            {
                // Error numbers 1 to 127 count as warnings; 0 means no diagnosis.
                return
                    Module.Diagnosis.ErrorNumber > 0 &&
                    !(Module.Diagnosis.ErrorNumber > 127);
            }
        }

        /// <summary>
        /// Flag defining if the current module contains an error.
        /// </summary>
        public bool HasError
        {
            get
            {
                // Error numbers above 127 count as errors, so warning and error never hold
                // together.
                return
                    Module.Diagnosis.ErrorNumber > 0 &&
                    (Module.Diagnosis.ErrorNumber > 127);
            }
        }

        /// <summary>
        /// Flag defining if the diagnosis shall be displayed for selected module.
        /// </summary>
        public bool DisplayDiagnosis
        {
            get
            {
                return HasWarning || HasError;
            }
        }

        /// <summary>
        /// Ini module.
        /// </summary>
        public ModuleInstance Module { get; private set; }

        /// <summary>
        /// Flag defining if a replace or drop should be signalled in the current module view.
        /// </summary>
        public bool SignalReplaceDrop
        {
            get
            {
                return _signalReplaceDrop;
            }
            set
            {
                if (_signalReplaceDrop != value)
                {
                    _signalReplaceDrop = value;
                    OnPropertyChanged("SignalReplaceDrop");
                }
            }
        }

        #endregion properties
    }
}
