/*
 * Holds configuration that belongs to the whole system rather than to one module: the idle and
 * fail-safe mode choices, the C-Bus master and its system parameters, and the trace parameters.
 * Both mode lists start with index 0 selected. Assigning a different master rebuilds
 * SystemParameters with defaults from the INI data and raises CBusMasterChanged. Trace parameters
 * are created the first time they are read.
 */
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// System level settings that don't fit within a module, such as CPX-CPI configuration settings
    /// </summary>
    public class SystemSettings
    {
        /// <summary>
        /// The mode lists are saved and restored only as SelectedIndex, so the position of each
        /// string is what gets persisted.
        /// </summary>
        public SelectableList<string> IdleModes { get; set; }
        public SelectableList<string> FailSafeMode { get; set; }

        private readonly CPXIniParser _iniParser;

        public SystemSettings(CPXIniParser iniParser)
        {
            _iniParser = iniParser;

            IdleModes = new SelectableList<string>
            {
                Resources.CpxStrings.Mode_ResetOutputs,
                Resources.CpxStrings.Mode_HoldOutputs,
                Resources.CpxStrings.Mode_UseIdleMode,
            };
            IdleModes.SelectedIndex = 0;

            FailSafeMode = new SelectableList<string>
            {
                Resources.CpxStrings.Mode_ResetOutputs,
                Resources.CpxStrings.Mode_HoldLastState,
                Resources.CpxStrings.Mode_FaultMode,
            };
            FailSafeMode.SelectedIndex = 0;
        }

        private CPXIniModule _cbusMaster;

        /// <summary>
        /// The C-Bus master / CPX controller (ex. FEC)
        /// </summary>
        public CPXIniModule CBusMaster
        {
            get { return _cbusMaster; }
            set
            {
                // Assigning the current master again does nothing, so existing parameter values
                // survive and no event is raised.
                if (_cbusMaster != value)
                {
                    _cbusMaster = value;

                    // Any master change throws away the old SystemParameters and starts over from
                    // defaults. Clearing the master leaves SystemParameters null.
                    if (_cbusMaster != null)
                    {
                        SystemParameters = new ParameterInstanceList(_iniParser, _cbusMaster.SysParamAddresses, null);
                        SystemParameters.SetDefaultValues(_iniParser.CpxSystem.SystemParamDefaults);
                    }
                    else
                    {
                        SystemParameters = null;
                    }

                    CBusMasterChanged?.Invoke(this, null);
                }
            }
        }
        public ParameterInstanceList SystemParameters { get; private set; }

        private ParameterInstanceList _traceParameters;
        /// <summary>
        /// A connection-level parameters that are applicable to the trace of the bus (applies to POF connections).
        /// That is, it should be shared across all modules.
        /// </summary>
        public ParameterInstanceList TraceParameters
        {
            get
            {
                if (_traceParameters == null)
                {
                    // Created on first read, so code that only reads this property always gets a
                    // list filled with defaults, even when there is no master.
                    _traceParameters = new ParameterInstanceList(_iniParser, _iniParser.CpxSystem.TraceParameters, null);
                    _traceParameters.SetDefaultValues(_iniParser.CpxSystem.TraceParamDefaults);
                }

                return _traceParameters;
            }
        }

    
        public void ResetParameters()
        {
            // The backing field is used here, so a trace list that was never created stays
            // uncreated. With no master, SystemParameters is null and is skipped.
            SystemParameters?.SetDefaultValues(_iniParser.CpxSystem.SystemParamDefaults);
            _traceParameters?.SetDefaultValues(_iniParser.CpxSystem.TraceParamDefaults);
        }

        public event System.EventHandler CBusMasterChanged;
    }
}
