/*
 * Talks to a CPX system over an ICIConnection through the static Commands* helpers, moving values
 * between the device and model objects such as CPXSystem, ModuleInstance and SystemSettings. Scans
 * build module instances by matching reported code and subcode against the INI parser; read
 * methods copy device values into the model and write methods push them back. Nearly every
 * operation catches CITimeoutException and, while HandleTimeoutExceptions is true (the default),
 * ends quietly with false or no result; otherwise it rethrows. User-facing problems go out as
 * localized strings through ErrorMessageEvent, and force-mode writes first check the device's
 * force mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zallevia.CPX.CI;
using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Control
{
    public class Communicator
    {
        #region Member

        ICIConnection connection;
        /// <summary>
        /// Used only while scanning, to look up INI module and CP module definitions by their type
        /// codes.
        /// </summary>
        CPXIniParser iniParser;

        #endregion

        #region Eventhandler

        /// <summary>
        /// postMessage raises this only when a handler is attached; with none, error texts are
        /// dropped without notice.
        /// </summary>
        public event PostMessageEventHandler ErrorMessageEvent;

        #endregion

        #region Methods

        private void postMessage(string message)
        {
            if (ErrorMessageEvent != null)
                ErrorMessageEvent(message);
        }

        #endregion

        #region Constructor

        public Communicator(CPXIniParser iniParser, ICIConnection connection)
        {
            this.iniParser = iniParser;
            this.connection = connection;
            
            // Timeouts are swallowed by default; set this to false to let CITimeoutException reach
            // the caller.
            this.HandleTimeoutExceptions = true;
        }

        #endregion

        #region Properties

        public bool HandleTimeoutExceptions { get; set; }

        #endregion

        #region Connection

        /// <summary>
        /// Uses a module-count read as a reachability test. A failed read posts the no-network
        /// message, while a handled timeout returns false without any message.
        /// </summary>
        public bool CheckConnection()
        {
            try
            {
                int moduleCount;
                if (!CommandsModules.GetModuleCount(this.connection, out moduleCount))
                {
                    postMessage(CpxStrings.COM_Err_NoNetwork);
                    return false;
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return false;

                throw;
            }
            return true;
        }

        #endregion

        #region Structure

        public bool CheckSystemIdentical(CPXSystem cpxSystem, bool checkConnection = true)
        {
            // Callers that have just checked the connection can pass false to skip this extra
            // round trip.
            if (checkConnection && !CheckConnection())
                return false;

            // A handled timeout inside the comparison also returns false here, so it too is
            // reported as a system mismatch.
            if (!_CheckSystemIdentical(cpxSystem))
            {
                postMessage(CpxStrings.COM_Err_SystemMismatch);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Modules match when INI code and subcode equal the reported ones; CPI modules
        /// additionally compare every attached CP module. If the CP data read fails, or a timeout
        /// is handled, that extra check is skipped and the result stays true.
        /// </summary>
        private bool Compare(ModuleInstance module, CIModuleInfo ciModule)
        {
            if (module.CPXIniModule.Code != ciModule.Code || module.CPXIniModule.Subcode != ciModule.Subcode)
                return false;

            if (module is ModuleInstanceCPI)
            {
                try
                {
                    CICPModuleData[] cpModuleDatas;
                    if (CommandsCPI.GetWholeCPIModuleData(this.connection, ciModule.Position, out cpModuleDatas))
                    {
                        for (int k = 0; k < cpModuleDatas.Length; k++)
                        {
                            // The flat index is split into k/4 and k%4 for GetCPModule, e.g. k = 5
                            // asks for (1, 1) and k = 8 for (2, 0).
                            if (cpModuleDatas[k].TypeCode !=
                                (module as ModuleInstanceCPI).GetCPModule(k/4, k%4).Id)
                                return false;
                        }
                    }
                }
                catch (CITimeoutException)
                {
                    if (!HandleTimeoutExceptions)
                        throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads all module infos starting at module 0 and compares them by position, so the same
        /// modules in a different order count as different. A failed read returns false.
        /// </summary>
        private bool _CheckSystemIdentical(CPXSystem cpxSystem)
        {
            try
            {
                List<CIModuleInfo> cIModules;
                if (CommandsModules.GetModuleInfos(this.connection, 0, out cIModules))
                {
                    // Checking the counts first keeps the indexed loop from running past the end
                    // of either list.
                    if (cIModules.Count != cpxSystem.Modules.Count)
                        return false;

                    for (int i = 0; i < cIModules.Count; i++)
                    {
                        if (!Compare(cpxSystem.Modules[i], cIModules[i]))
                            return false;
                    }

                    return true;
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return false;

                throw;
            }
            return false;
        }


        /// <summary>
        /// Checks one module against the device at the given number, after a connection test; a
        /// failed info read or a handled timeout gives false.
        /// </summary>
        public bool CheckModuleIdentical(int moduleNumber, ModuleInstance module)
        {
            if (!CheckConnection())
                return false;

            try
            {
                CIModuleInfo ciModuleInfo;
                if (CommandsModules.GetModuleInfo(this.connection, moduleNumber, out ciModuleInfo))
                    return Compare(module, ciModuleInfo);
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return false;

                throw;
            }
            return false;
        }


        /// <summary>
        /// Reads writable parameters, then read-only ones, then serial and revision, then 2CI2DO
        /// objects. A read that reports failure leaves that value untouched. A handled timeout
        /// stops the sequence midway, so the module may hold a mix of old and new values.
        /// </summary>
        public void ReadModuleParameters(int moduleNumber, ModuleInstance module)
        {
            try
            {
                ulong val;

                foreach (ParameterInstance parameter in module.Parameters)
                {
                    if (CommandsParameters.GetModuleParameterValue(this.connection, moduleNumber,
                        parameter.IniParamAddress.StartByte, parameter.IniParamAddress.StartBit,
                        parameter.IniParamAddress.Length, out val))
                        parameter.Value = (long) val;
                }

                // Read-only parameters in SerialValue format are held back here, because their
                // final value needs the serial bytes read further down.
                Dictionary<ParameterInstance, long> serialParameters = new Dictionary<ParameterInstance, long>();
                foreach (ParameterInstance parameter in module.ReadOnlyParameters)
                {
                    if (CommandsParameters.GetModuleParameterReadOnlyValue(this.connection, moduleNumber,
                        parameter.IniParamAddress.StartByte, parameter.IniParamAddress.StartBit,
                        parameter.IniParamAddress.Length, out val))
                    {
                        if (parameter.IniParamDesc.Format == CPXIniParamFormat.SerialValue)
                            serialParameters.Add(parameter, (long) val);
                        else
                            parameter.Value = (long) val;
                    }
                }

                byte[] serial;
                if (CommandsModules.GetModuleSerial(this.connection, moduleNumber, out serial))
                {
                    foreach (KeyValuePair<ParameterInstance, long> pair in serialParameters)
                        pair.Key.Value = pair.Value | (long) serial[1] << 24 | (long) serial[2] << 32 | (long) serial[3] << 40;
                    // Two lowercase hex digits per byte, e.g. bytes 0x0A, 0x1B, 0x2C, 0x3D give
                    // "0a1b2c3d".
                    module.Serial = string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", serial[0], serial[1], serial[2], serial[3]);
                }

                int revision;
                if (CommandsModules.GetModuleRevision(this.connection, moduleNumber, out revision))
                    module.Revision = revision.ToString();

                // Reads fill only the ObjectsDisplay entries of a 2CI2DO module, while
                // WriteModuleParameters sends ObjectsAll.
                if (module is ModuleInstance2CI2DO)
                {
                    foreach (CustomParameter2CI2DO customParameter2Ci2Do in (module as ModuleInstance2CI2DO).ObjectsDisplay)
                    {
                        byte[] data;
                        if (Commands2CI2DO.Get2CI2DOObject(this.connection, moduleNumber, customParameter2Ci2Do.Channel,
                            customParameter2Ci2Do.Address, out data))
                            customParameter2Ci2Do.Data = data;
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        /// <summary>
        /// Sends every writable parameter, reinterpreting its long value as ulong; success results
        /// are not checked. For 2CI2DO modules all custom objects follow the parameters.
        /// </summary>
        public void WriteModuleParameters(int moduleNumber, ModuleInstance module)
        {
            try
            {
                foreach (ParameterInstance parameter in module.Parameters)
                    CommandsParameters.SetModuleParameterValue(this.connection, moduleNumber, parameter.IniParamAddress.StartByte,
                        parameter.IniParamAddress.StartBit, parameter.IniParamAddress.Length, (ulong) parameter.Value);


                if (module is ModuleInstance2CI2DO)
                {
                    foreach (CustomParameter2CI2DO customParameter2Ci2Do in (module as ModuleInstance2CI2DO).ObjectsAll)
                        Commands2CI2DO.Set2CI2DOObject(this.connection, moduleNumber, customParameter2Ci2Do.Channel,
                            customParameter2Ci2Do.Address, customParameter2Ci2Do.Data);
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        #endregion

        #region SystemSettings

        /// <summary>
        /// Trace parameters move as one memory block in both directions; the list splits it into
        /// values and rebuilds it on write.
        /// </summary>
        public void ReadTraceParameters(ParameterInstanceList traceParameters)
        {
            try
            {
                byte[] memoryBlock;
                if (CommandsTrace.GetTraceParameterBlock(this.connection, out memoryBlock))
                    traceParameters.SetMemoryBlock(memoryBlock);
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        public void WriteTraceParameters(ParameterInstanceList traceParameters)
        {
            try
            {
                byte[] memoryBlock = traceParameters.GetMemoryBlock();
                CommandsTrace.SetTraceParameterBlock(this.connection, memoryBlock);
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        /// <summary>
        /// The device's idle and fail-safe modes are applied as list indexes from their enum
        /// values, so the list order must match the enum order. System parameters follow, then
        /// trace parameters.
        /// </summary>
        public void ReadSystemSettings(SystemSettings systemSettings)
        {
            try
            {
                CIIdleMode idleMode;
                CommandsIdleMode.GetIdleMode(this.connection, out idleMode);
                systemSettings.IdleModes.SelectedIndex = (int) idleMode;

                CIFailSafeMode failSafeMode;
                CommandsFailSafe.GetFailSafeMode(this.connection, out failSafeMode);
                systemSettings.FailSafeMode.SelectedIndex = (int) failSafeMode;

                // SystemParameters may be null here.
                if (systemSettings.SystemParameters != null)
                {
                    foreach (ParameterInstance parameter in systemSettings.SystemParameters)
                    {
                        ulong val;
                        if (CommandsParameters.GetSystemParameterValue(this.connection, parameter.IniParamAddress.StartByte,
                            parameter.IniParamAddress.StartBit, parameter.IniParamAddress.Length,
                            out val))
                            parameter.Value = (long) val;
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }

            // Runs only when the block above finishes, since a handled timeout returns before this
            // point.
            ReadTraceParameters(systemSettings.TraceParameters);
        }

        /// <summary>
        /// Mirrors ReadSystemSettings: the selected indexes go back as enum values, then system
        /// parameters, then the trace block.
        /// </summary>
        public void WriteSystemSettings(SystemSettings systemSettings)
        {
            try
            {
                CommandsIdleMode.SetIdleMode(this.connection, (CIIdleMode) systemSettings.IdleModes.SelectedIndex);
                CommandsFailSafe.SetFailSafeMode(this.connection, (CIFailSafeMode) systemSettings.FailSafeMode.SelectedIndex);
                if (systemSettings.SystemParameters != null)
                {
                    foreach (ParameterInstance parameter in systemSettings.SystemParameters)
                    {
                        CommandsParameters.SetSystemParameterValue(this.connection, parameter.IniParamAddress.StartByte,
                            parameter.IniParamAddress.StartBit, parameter.IniParamAddress.Length, (ulong) parameter.Value);
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }

            // Skipped when a timeout was handled above, because the catch returns before this
            // call.
            WriteTraceParameters(systemSettings.TraceParameters);
        }

        #endregion

        #region ForceValue

        /// <summary>
        /// Fills four channel lists: forced inputs and outputs get their current value plus a
        /// per-channel forced flag, while idle-mode and fail-safe outputs are active when the
        /// device does not report them as disabled. A failed value read leaves that channel's value
        /// unchanged.
        /// </summary>
        public void ReadIOModule(int moduleNumber, ModuleInstance module)
        {
            try
            {
                foreach (Model.IOChannel ioChannel in module.ChannelSettings.ForceIChannels)
                {
                    ulong value;
                    if (CommandsModules.GetInputChannelValue(this.connection, moduleNumber, ioChannel.ChannelNumber, out value))
                        ioChannel.Value = value;

                    ioChannel.IsActive = IsInputChannelForced(moduleNumber, ioChannel.ChannelNumber);
                }

                foreach (Model.IOChannel ioChannel in module.ChannelSettings.ForceOChannels)
                {
                    ulong value;
                    if (CommandsModules.GetOutputChannelValue(this.connection, moduleNumber, ioChannel.ChannelNumber, out value))
                        ioChannel.Value = value;

                    ioChannel.IsActive = IsOutputChannelForced(moduleNumber, ioChannel.ChannelNumber);
                }

                foreach (Model.IOChannel ioChannel in module.ChannelSettings.IdleOChannels)
                {
                    ulong value;
                    bool isDisableMode;
                    if (CommandsIdleMode.GetOutputChannelIdleModeValue(this.connection, moduleNumber, ioChannel.ChannelNumber,
                        out value, out isDisableMode))
                    {
                        ioChannel.IsActive = !isDisableMode;
                        ioChannel.Value = value;
                    }
                }

                foreach (Model.IOChannel ioChannel in module.ChannelSettings.FailSafeOChannels)
                {
                    ulong value;
                    bool isDisableMode;
                    if (CommandsFailSafe.GetOutputChannelFailSafeModeValue(this.connection, moduleNumber, ioChannel.ChannelNumber,
                        out value, out isDisableMode))
                    {
                        ioChannel.IsActive = !isDisableMode;
                        ioChannel.Value = value;
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        /// <summary>
        /// Refuses to write while the device force mode is InactiveData, posting a warning, and in
        /// that case the idle and fail-safe settings are not written either. Active channels send
        /// their value with the channel size, while inactive ones have forcing disabled. Then the
        /// idle and fail-safe outputs are written.
        /// </summary>
        public void WriteIOModule(int moduleNumber, ModuleInstance module)
        {
            try
            {
                CIForceMode forceMode;
                CommandsForce.GetForceMode(this.connection, out forceMode);
                if (forceMode == CIForceMode.InactiveData)
                {
                    postMessage(CpxStrings.COM_Err_ForceModeWarning);
                    return;
                }

                foreach (Model.IOChannel ioChannel in module.ChannelSettings.ForceIChannels)
                {
                    if (ioChannel.IsActive)
                        CommandsForce.SetInputChannelForceValue(this.connection, moduleNumber, ioChannel.ChannelNumber, ioChannel.Size, ioChannel.Value);
                    else
                        CommandsForce.SetInputChannelForceDisable(this.connection, moduleNumber, ioChannel.ChannelNumber);
                }

                foreach (Model.IOChannel ioChannel in module.ChannelSettings.ForceOChannels)
                {
                    if (ioChannel.IsActive)
                        CommandsForce.SetOutputChannelForceValue(this.connection, moduleNumber, ioChannel.ChannelNumber,
                            ioChannel.Size, ioChannel.Value);
                    else
                        CommandsForce.SetOutputChannelForceDisable(this.connection, moduleNumber, ioChannel.ChannelNumber);
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }

            // Only reached when the forced channels were written without a handled timeout; the
            // called method checks the force mode again.
            WriteIdleModeFailSafe(moduleNumber, module);
        }

        /// <summary>
        /// Also gated on the force mode, so with force mode InactiveData it posts the warning and
        /// writes nothing. Active channels send their value, while inactive ones are set to
        /// disabled.
        /// </summary>
        public void WriteIdleModeFailSafe(int moduleNumber, ModuleInstance module)
        {
            try
            {
                CIForceMode forceMode;
                CommandsForce.GetForceMode(this.connection, out forceMode);
                if (forceMode == CIForceMode.InactiveData)
                {
                    postMessage(CpxStrings.COM_Err_ForceModeWarning);
                    return;
                }

                foreach (Model.IOChannel ioChannel in module.ChannelSettings.IdleOChannels)
                {
                    if (ioChannel.IsActive)
                        CommandsIdleMode.SetOutputChannelIdleModeValue(this.connection, moduleNumber, ioChannel.ChannelNumber,
                            ioChannel.Value);
                    else
                        CommandsIdleMode.SetOutputChannelIdleModeDisable(this.connection, moduleNumber, ioChannel.ChannelNumber);
                }

                foreach (Model.IOChannel ioChannel in module.ChannelSettings.FailSafeOChannels)
                {
                    if (ioChannel.IsActive)
                        CommandsFailSafe.SetOutputChannelFailSafeModeValue(this.connection, moduleNumber, ioChannel.ChannelNumber,
                            ioChannel.Value);
                    else
                        CommandsFailSafe.SetOutputChannelFailSafeModeDisable(this.connection, moduleNumber, ioChannel.ChannelNumber);
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        public void EnableForceMode()
        {
            try
            {
                CommandsForce.SetForceMode(this.connection, CIForceMode.ActiveData);
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        public void DisableForceMode()
        {
            try
            {
                // Switching to InactiveData comes first, then all forced values on the device are
                // cleared globally.
                CommandsForce.SetForceMode(this.connection, CIForceMode.InactiveData);
                CommandsForce.ClearForceValuesGlobal(this.connection);
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        /// <summary>
        /// Has no timeout handling of its own, so a CITimeoutException here reaches the caller, or
        /// the enclosing catch in ReadIOModule.
        /// </summary>
        public bool IsInputChannelForced(int moduleNumber, int channelNumber)
        {
            return CommandsForce.IsInputChannelForced(this.connection, moduleNumber, channelNumber);
        }

        public bool IsOutputChannelForced(int moduleNumber, int channelNumber)
        {
            return CommandsForce.IsOutputChannelForced(this.connection, moduleNumber, channelNumber);
        }

        #endregion

        #region Scan

        /// <summary>
        /// Rebuilds the module list from the device. Each reported module is matched to an INI
        /// module by code and subcode. An unknown module posts a message and aborts the scan,
        /// leaving the system's modules unchanged.
        /// </summary>
        public void ScanCPXSystem(CPXSystem cpxSystem)
        {
            if (!CheckConnection())
                return;

            try
            {
                ModuleInstanceFactory moduleFactory = new ModuleInstanceFactory(cpxSystem);
                List<CIModuleInfo> cIModules;
                if (CommandsModules.GetModuleInfos(this.connection, 0, out cIModules))
                {
                    List<ModuleInstance> moduleList = new List<ModuleInstance>();
                    foreach (CIModuleInfo module in cIModules)
                    {
                        CPXIniModule cpxIniModule =
                            this.iniParser.Modules.FirstOrDefault((CPXIniModule x) => x.Code == module.Code && x.Subcode == module.Subcode);
                        if (cpxIniModule == null)
                        {
                            this.postMessage(string.Format(CpxStrings.ModuleUnknown, module.ShortText, module.Code));
                            return;
                        }

                        ModuleInstance moduleInstance;
                        // Modules with more than one channel entry are sized from the device, each
                        // size being count times width, e.g. 4 channels of width 8 give 32.
                        if (cpxIniModule.Channels.Count > 1)
                        {
                            CIChannel inputChannel;
                            CommandsModules.GetModuleInputInfo(this.connection, module.Position, out inputChannel);
                            CIChannel outputChannel;
                            CommandsModules.GetModuleOutputInfo(this.connection, module.Position, out outputChannel);
                            moduleInstance = moduleFactory.CreateInstance(cpxIniModule,
                                inputChannel.Count*inputChannel.Width, outputChannel.Count*outputChannel.Width);
                        }
                        else
                            moduleInstance = moduleFactory.CreateInstance(cpxIniModule);
                        
                        // The list count before Add is this module's zero-based position, e.g. the
                        // third module is scanned as number 2.
                        if (moduleInstance is ModuleInstanceCPI)
                            this.ScanCIModules(moduleList.Count, moduleInstance);

                        moduleList.Add(moduleInstance);
                    }

                    // The system's modules are replaced only after every module was built, so an
                    // aborted scan leaves the old list in place.
                    cpxSystem.Modules.Clear();
                    cpxSystem.Modules.Add(moduleList);
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        /// <summary>
        /// Ignores non-CPI modules. A reported type code with no entry in the INI CP module list
        /// is posted like an unknown module, and the CP modules stay as they were.
        /// </summary>
        public void ScanCIModules(int moduleNumber, ModuleInstance module)
        {
            if (!(module is ModuleInstanceCPI))
                return;

            try
            {
                CICPModuleData[] cpModuleDatas;
                if (CommandsCPI.GetWholeCPIModuleData(this.connection, moduleNumber, out cpModuleDatas))
                {
                    // Every reported type code is checked before any is used, so the First lookups
                    // below always find a match.
                    foreach (CICPModuleData cpModuleData in cpModuleDatas)
                    {
                        if (!this.iniParser.CPIModules.Exists((CPXIniCPModule y) => y.Id == cpModuleData.TypeCode))
                        {
                            this.postMessage(string.Format(CpxStrings.ModuleUnknown, "CP", cpModuleData.TypeCode));
                            return;
                        }
                    }
                    (module as ModuleInstanceCPI).SetCPModules(
                        cpModuleDatas.Select(
                            (CICPModuleData x) => this.iniParser.CPIModules.First((CPXIniCPModule y) => y.Id == x.TypeCode)).ToArray());
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        #endregion

        #region Diagnostic

        /// <summary>
        /// Clears the module's counters, then reloads as many values as the device reports. A count
        /// of 0 leaves the list empty, and a handled timeout midway leaves only the counters read
        /// so far.
        /// </summary>
        public void UpdateConditionCounter(int moduleNumber, ModuleInstance module)
        {
            try
            {
                int conditionCounterCount;
                CommandsConditionCounter.GetConditionCounterCount(this.connection, moduleNumber, out conditionCounterCount);
                module.ConditionCounters.Clear();
                for (int i = 0; i < conditionCounterCount; i++)
                {
                    ulong value;
                    CommandsConditionCounter.GetConditionCounterChannelValue(this.connection, moduleNumber, i, out value);
                    module.ConditionCounters.Add(value);
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        /// <summary>
        /// Sets system diagnosis, then per-module and per-channel diagnosis, using list positions
        /// as device module and channel numbers. A failed read keeps the previous diagnosis.
        /// </summary>
        public void UpdateDiagnosis(CPXSystem system)
        {
            try
            {
                SystemDiagnosis diagnosis;
                if (CommandsDiagnosis.GetSystemDiagnosis(this.connection, out diagnosis))
                    system.Diagnosis = diagnosis;

                for (int i = 0; i < system.Modules.Count; i++)
                {
                    ModuleInstance moduleInstance = system.Modules[i];
                    ModuleDiagnosis moduleDiagnosis;
                    if (CommandsDiagnosis.GetModuleDiagnosis(this.connection, i, out moduleDiagnosis))
                        moduleInstance.Diagnosis = moduleDiagnosis;

                    for (int j = 0; j < moduleInstance.ChannelSettings.ForceIChannels.Count; j++)
                    {
                        int channelDiagnosis;
                        if (CommandsDiagnosis.GetInputChannelDiagnosis(this.connection, i, j, out channelDiagnosis))
                            moduleInstance.ChannelSettings.ForceIChannels[j].Diagnosis = channelDiagnosis;
                    }

                    for (int k = 0; k < moduleInstance.ChannelSettings.ForceOChannels.Count; k++)
                    {
                        int channelDiagnosis;
                        if (CommandsDiagnosis.GetOutputChannelDiagnosis(this.connection, i, k, out channelDiagnosis))
                        {
                            moduleInstance.ChannelSettings.ForceOChannels[k].Diagnosis = channelDiagnosis;
                            // One output diagnosis is copied to the same index of the idle and
                            // fail-safe lists, which must be at least as long as ForceOChannels.
                            moduleInstance.ChannelSettings.IdleOChannels[k].Diagnosis = channelDiagnosis;
                            moduleInstance.ChannelSettings.FailSafeOChannels[k].Diagnosis = channelDiagnosis;
                        }
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (HandleTimeoutExceptions)
                    return;

                throw;
            }
        }

        #endregion
    }
}
