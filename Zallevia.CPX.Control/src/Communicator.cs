/*
 * Carries out read, write and check operations between the CPX model and a device reached through
 * one ICIConnection, using the static Commands classes of the CI library. ScanCPXSystem builds the
 * module list from the device; the other methods then address modules by their position in that
 * list, so model order must match device order. Problems for the user are passed as localized text
 * through ErrorMessageEvent. Most methods catch CITimeoutException: with HandleTimeoutExceptions
 * true they stop there, keep whatever was already read or written, and return false where they
 * return a result; with it false the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zallevia.CPX.CI;
using Zallevia.CPX.IniParser;
using Zallevia.CPX.Control.Resources;

namespace Zallevia.CPX.Control
{
    public class Communicator
    {
        /// <summary>
        /// Used for every device command; set once in the constructor.
        /// </summary>
        private ICIConnection connection;
        /// <summary>
        /// Resolves device type codes to ini modules and CP modules during scans.
        /// </summary>
        private CPXIniParser iniParser;

        public event PostMessageEventHandler ErrorMessageEvent;

        /// <summary>
        /// Without a subscriber the message is dropped.
        /// </summary>
        private void postMessage(string message)
        {
            if (ErrorMessageEvent != null) ErrorMessageEvent(message);
        }

        public Communicator(CPXIniParser iniParser, ICIConnection connection)
        {
            this.iniParser = iniParser;
            this.connection = connection;
            // Timeouts are swallowed by default.
            this.HandleTimeoutExceptions = true;
        }

        /// <summary>
        /// Checked in each catch block: true turns a timeout into a false or unchanged result, and
        /// false rethrows it to the caller.
        /// </summary>
        public Boolean HandleTimeoutExceptions { get; set; }

        /// <summary>
        /// Uses a module-count query only as a probe; the count itself is discarded.
        /// </summary>
        public Boolean CheckConnection()
        {
            try
            {
                int moduleCount = 0;
                if (!CommandsModules.GetModuleCount(this.connection, out moduleCount))
                {
                    // Only a failed query posts the no-network text; a handled timeout returns
                    // false without any message.
                    postMessage(CpxStrings.COM_Err_NoNetwork);
                    return false;
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
                return false;
            }

            return true;
        }

        public Boolean CheckSystemIdentical(CPXSystem cpxSystem, Boolean checkConnection = true)
        {
            // Passing false skips the probe and its no-network message.
            if (checkConnection && !CheckConnection())
                return false;

            if (!_CheckSystemIdentical(cpxSystem))
            {
                // Posted for any false result, which includes a failed module-info read or a
                // handled timeout, not only a real difference between model and device.
                postMessage(CpxStrings.COM_Err_SystemMismatch);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches one model module against one device entry: code and subcode must agree, and for
        /// CPI devices every CP module type must agree as well.
        /// </summary>
        private Boolean Compare(ModuleInstance module, CIModuleInfo ciModule)
        {
            if (module.CPXIniModule.Code != ciModule.Code ||
                module.CPXIniModule.Subcode != ciModule.Subcode)
            {
                return false;
            }

            if (module is ModuleInstanceCPI)
            {
                try
                {
                    // for cpi-device: check modules also
                    CICPModuleData[] ciCPModules;
                    // The CP data is read at ciModule.Position; if the read fails, or times out
                    // with handling on, the CPI is judged by code and subcode alone.
                    if (CommandsCPI.GetWholeCPIModuleData(this.connection, ciModule.Position, out ciCPModules))
                    {
                        for (int i = 0; i < ciCPModules.Length; i++)
                        {
                            // The flat array holds four slots per line, so index i maps to line i
                            // / 4 and slot i % 4; for example i = 6 is checked against
                            // GetCPModule(1, 2).
                            if (ciCPModules[i].TypeCode != (module as ModuleInstanceCPI).GetCPModule(i / 4, i % 4).Id)
                                return false;
                        }
                    }
                }
                catch (CITimeoutException)
                {
                    if (!HandleTimeoutExceptions) throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Lists all modules from position 0 and compares them pairwise by index; a different
        /// count, a failed read or a handled timeout gives false.
        /// </summary>
        private Boolean _CheckSystemIdentical(CPXSystem cpxSystem)
        {
            try
            {
                List<CIModuleInfo> infos;
                if (CommandsModules.GetModuleInfos(this.connection, 0, out infos))
                {
                    if (infos.Count != cpxSystem.Modules.Count)
                    {
                        return false;
                    }

                    for (int i = 0; i < infos.Count; i++)
                    {
                        if (!Compare(cpxSystem.Modules[i], infos[i]))
                            return false;
                    }
                    return true;
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Probes the connection first, which posts the no-network text on failure; a mismatch
        /// found here posts no message.
        /// </summary>
        public Boolean CheckModuleIdentical(int moduleNumber, ModuleInstance module)
        {
            if (!CheckConnection()) return false;
            try
            {
                CIModuleInfo ciModule;
                if (CommandsModules.GetModuleInfo(this.connection, moduleNumber, out ciModule))
                {
                    return Compare(module, ciModule);
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Refreshes one parameter: the writable value is tried first, and the read-only value only
        /// when that read fails.
        /// </summary>
        public void ReadModuleParameter(int moduleNumber, ModuleInstance module, ParameterInstance p)
        {
            try
            {
                Boolean readReadOnlyParameter = true;
                UInt64 value;
                if (CommandsParameters.GetModuleParameterValue(this.connection, moduleNumber,
                    p.IniParamAddress.StartByte, p.IniParamAddress.StartBit, p.IniParamAddress.Length, out value))
                {
                    p.Value = (Int64)value;
                    readReadOnlyParameter = false;
                }

                if (readReadOnlyParameter)
                {
                    if (CommandsParameters.GetModuleParameterReadOnlyValue(this.connection, moduleNumber,
                        p.IniParamAddress.StartByte, p.IniParamAddress.StartBit, p.IniParamAddress.Length, out value))
                    {
                        // Parameters of format ReadOnlyTextIp keep their Value here; only
                        // ReadModuleParameters sets them, from this value combined with the serial
                        // bytes.
                        if (p.IniParamDesc.Format != CPXIniParamFormat.ReadOnlyTextIp)
                        {
                            p.Value = (Int64)value;
                        }
                    }
                }

                // For this module type every displayed object is read again, whichever parameter
                // was requested; an object whose read fails keeps its old Data.
                if (module is ModuleInstance2CI2DO)
                {
                    Byte[] data;
                    foreach (var po in (module as ModuleInstance2CI2DO).ObjectsDisplay)
                    {
                        if (Commands2CI2DO.Get2CI2DOObject(this.connection, moduleNumber, po.Channel, po.Address, out data))
                            po.Data = data;
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        /// <summary>
        /// Refreshes a whole module in a fixed order: channel index, writable parameters, read-only
        /// parameters, serial, revision, then 2CI2DO objects. A failed read leaves that value
        /// unchanged, and a handled timeout stops partway with the earlier values already updated.
        /// </summary>
        public void ReadModuleParameters(int moduleNumber, ModuleInstance module)
        {
            try
            {
                // A NotSupportedException from ReadModuleChannelIndex is not caught here and
                // aborts the whole refresh.
                module.ChannelIndex = ReadModuleChannelIndex(moduleNumber, module.CPXIniModule);

                UInt64 intValue;
                foreach (var p in module.Parameters)
                {
                    if (CommandsParameters.GetModuleParameterValue(this.connection, moduleNumber,
                        p.IniParamAddress.StartByte, p.IniParamAddress.StartBit, p.IniParamAddress.Length, out intValue))
                    {
                        p.Value = (Int64)intValue;
                    }
                }

                // Text values are held back until the serial is known, because their final value
                // combines both.
                Dictionary<ParameterInstance, Int64> readonlyTextParameters = new Dictionary<ParameterInstance, Int64>();
                foreach (var p in module.ReadOnlyParameters)
                {
                    if (CommandsParameters.GetModuleParameterReadOnlyValue(this.connection, moduleNumber,
                        p.IniParamAddress.StartByte, p.IniParamAddress.StartBit, p.IniParamAddress.Length, out intValue))
                    {
                        if (p.IniParamDesc.Format == CPXIniParamFormat.ReadOnlyTextIp)
                        {
                            readonlyTextParameters.Add(p, (Int64)intValue);
                        }
                        else
                        {
                            p.Value = (Int64)intValue;
                        }
                    }
                }

                // Read serial number
                Byte[] data;
                if (CommandsModules.GetModuleSerial(this.connection, moduleNumber, out data))
                {
                    foreach (var pair in readonlyTextParameters)
                    {
                        // Bytes 1 to 3 of the serial fill bits 24 to 47 above the read value, and
                        // byte 0 is not used: value 0x12 with serial AA BB CC DD gives
                        // 0xDDCCBB000012. If the serial read fails, these parameters are not
                        // updated at all.
                        pair.Key.Value = pair.Value | (Int64)data[1] << 24 | (Int64)data[2] << 32 | (Int64)data[3] << 40;
                    }

                    // Formats the first four bytes as lowercase two-digit hex, such as "aabbccdd";
                    // the serial must hold at least four bytes.
                    module.Serial = $"{data[0]:x2}{data[1]:x2}{data[2]:x2}{data[3]:x2}";
                }

                // Read Revision
                int revision;
                if (CommandsModules.GetModuleRevision(this.connection, moduleNumber, out revision))
                {
                    module.Revision = revision.ToString();
                }

                if (module is ModuleInstance2CI2DO)
                {
                    Byte[] objectData;
                    foreach (var po in (module as ModuleInstance2CI2DO).ObjectsDisplay)
                    {
                        if (Commands2CI2DO.Get2CI2DOObject(this.connection, moduleNumber, po.Channel, po.Address, out objectData))
                            po.Data = objectData;
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        /// <summary>
        /// Writes one parameter at its ini address; the command's result is not checked.
        /// </summary>
        public void WriteModuleParameter(int moduleNumber, ModuleInstance module, ParameterInstance p)
        {
            try
            {
                CommandsParameters.SetModuleParameterValue(this.connection, moduleNumber,
                    p.IniParamAddress.StartByte, p.IniParamAddress.StartBit, p.IniParamAddress.Length, (UInt64)p.Value);

                // For this module type all objects are written, not only the displayed ones that
                // the read methods fetch.
                if (module is ModuleInstance2CI2DO)
                {
                    foreach (var po in (module as ModuleInstance2CI2DO).ObjectsAll)
                    {
                        Commands2CI2DO.Set2CI2DOObject(this.connection, moduleNumber, po.Channel, po.Address, po.Data);
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        /// <summary>
        /// Writes every writable parameter and ignores each result; read-only parameters are never
        /// sent.
        /// </summary>
        public void WriteModuleParameters(int moduleNumber, ModuleInstance module)
        {
            try
            {
                foreach (var p in module.Parameters)
                {
                    CommandsParameters.SetModuleParameterValue(this.connection, moduleNumber,
                        p.IniParamAddress.StartByte, p.IniParamAddress.StartBit, p.IniParamAddress.Length, (UInt64)p.Value);
                }

                if (module is ModuleInstance2CI2DO)
                {
                    foreach (var po in (module as ModuleInstance2CI2DO).ObjectsAll)
                    {
                        Commands2CI2DO.Set2CI2DOObject(this.connection, moduleNumber, po.Channel, po.Address, po.Data);
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        public Boolean ReadTraceParameters(ParameterInstanceList traceParameters)
        {
            try
            {
                Byte[] data;
                // The whole trace block arrives in one call and the list unpacks it.
                if (!CommandsTrace.GetTraceParameterBlock(this.connection, out data))
                    return false;
                traceParameters.SetMemoryBlock(data);
                return true;
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
            return false;
        }

        public Boolean WriteTraceParameters(ParameterInstanceList traceParameters)
        {
            try
            {
                Byte[] data = traceParameters.GetMemoryBlock();
                // The list packs its values into one block, and the result of the write is passed
                // through.
                return CommandsTrace.SetTraceParameterBlock(this.connection, data);
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
            return false;
        }

        public Boolean ReadSystemSettings(SystemSettings systemSettings)
        {
            // Every step runs even after an earlier failure, and ret collects the results with &=,
            // so true means each read succeeded.
            Boolean ret = true;
            try
            {
                CIIdleMode idleMode;
                ret &= CommandsIdleMode.GetIdleMode(this.connection, out idleMode);
                // The index is set from idleMode even when the call reports failure. SelectedIndex
                // holds the enum's numeric value, so the list entries must follow the enum order.
                systemSettings.IdleModes.SelectedIndex = (Int32)idleMode;

                CIFailSafeMode failsafeMode;
                ret &= CommandsFailSafe.GetFailSafeMode(this.connection, out failsafeMode);
                systemSettings.FailSafeMode.SelectedIndex = (Int32)failsafeMode;

                // A null parameter list is skipped and does not count as a failure.
                if (systemSettings.SystemParameters != null)
                {
                    foreach (ParameterInstance p in systemSettings.SystemParameters)
                    {
                        UInt64 d;
                        if (CommandsParameters.GetSystemParameterValue(this.connection,
                                p.IniParamAddress.StartByte, p.IniParamAddress.StartBit, p.IniParamAddress.Length, out d))
                        {
                            p.Value = (Int64)d;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                }
                // ReadTraceParameters has its own timeout handling; a handled timeout there only
                // makes ret false.
                ret &= ReadTraceParameters(systemSettings.TraceParameters);
                return ret;
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
            return false;
        }

        public Boolean WriteSystemSettings(SystemSettings systemSettings)
        {
            // Mirrors ReadSystemSettings: every write is attempted, and true means all of them
            // succeeded.
            Boolean ret = true;
            try
            {
                // Selected indexes are cast straight back to the enums, the reverse of the mapping
                // used on read.
                ret &= CommandsIdleMode.SetIdleMode(this.connection, (CIIdleMode)systemSettings.IdleModes.SelectedIndex);
                ret &= CommandsFailSafe.SetFailSafeMode(this.connection, (CIFailSafeMode)systemSettings.FailSafeMode.SelectedIndex);
                if (systemSettings.SystemParameters != null)
                {
                    foreach (ParameterInstance p in systemSettings.SystemParameters)
                    {
                        ret &= CommandsParameters.SetSystemParameterValue(this.connection,
                            p.IniParamAddress.StartByte, p.IniParamAddress.StartBit, p.IniParamAddress.Length, (UInt64)p.Value);
                    }
                }
                ret &= WriteTraceParameters(systemSettings.TraceParameters);
                return ret;
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
            return false;
        }

        /// <summary>
        /// Reads a module's I/O state: current input and output values with their forced state,
        /// then the idle and fail-safe output settings.
        /// </summary>
        public void ReadIOModule(int moduleNumber, ModuleInstance module)
        {
            try
            {
                CIForceMode forceMode;
                // Force mode is read once for all channels, and the call's result is not checked.
                CommandsForce.GetForceMode(this.connection, out forceMode);
                Boolean isForceMode = (forceMode == CIForceMode.Enabled);

                UInt64 value;
                foreach (var ch in module.ChannelSettings.ForceIChannels)
                {
                    if (CommandsModules.GetInputChannelValue(this.connection, moduleNumber, ch.ChannelNumber, out value))
                        ch.Value = value;
                    // The forced state is queried only while force mode is on; otherwise every
                    // channel shows inactive without a query. A timeout from these queries reaches
                    // the catch below.
                    ch.IsActive = isForceMode && IsInputChannelForced(moduleNumber, ch.ChannelNumber);
                }

                foreach (var ch in module.ChannelSettings.ForceOChannels)
                {
                    if (CommandsModules.GetOutputChannelValue(this.connection, moduleNumber, ch.ChannelNumber, out value))
                        ch.Value = value;
                    ch.IsActive = isForceMode && IsOutputChannelForced(moduleNumber, ch.ChannelNumber);
                }

                foreach (var ch in module.ChannelSettings.IdleOChannels)
                {
                    Boolean disable;
                    if (CommandsIdleMode.GetOutputChannelIdleModeValue(this.connection, moduleNumber, ch.ChannelNumber,
                        out value, out disable))
                    {
                        // The device reports a disable flag, and IsActive is its inverse; a
                        // channel whose read fails keeps its old settings.
                        ch.IsActive = !disable;
                        ch.Value = value;
                    }
                }

                foreach (var ch in module.ChannelSettings.FailSafeOChannels)
                {
                    Boolean disable;
                    if (CommandsFailSafe.GetOutputChannelFailSafeModeValue(this.connection, moduleNumber, ch.ChannelNumber,
                        out value, out disable))
                    {
                        ch.IsActive = !disable;
                        ch.Value = value;
                    }

                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        /// <summary>
        /// Applies force values, then idle and fail-safe settings, but only while force mode is on;
        /// otherwise the warning is posted and nothing is written.
        /// </summary>
        public void WriteIOModule(int moduleNumber, ModuleInstance module)
        {
            try
            {
                CIForceMode forceMode;
                CommandsForce.GetForceMode(this.connection, out forceMode);
                if (forceMode == CIForceMode.Disabled)
                {
                    postMessage(CpxStrings.COM_Err_ForceModeWarning);
                    return;
                }

                foreach (var ch in module.ChannelSettings.ForceIChannels)
                {
                    // Active channels are forced to Value at width Size and inactive ones have
                    // their force removed, so every listed channel is written.
                    if (ch.IsActive)
                    {
                        CommandsForce.SetInputChannelForceValue(this.connection, moduleNumber, ch.ChannelNumber, ch.Size, ch.Value);
                    }
                    else
                    {
                        CommandsForce.SetInputChannelForceDisable(this.connection, moduleNumber, ch.ChannelNumber);
                    }
                }

                foreach (var ch in module.ChannelSettings.ForceOChannels)
                {
                    if (ch.IsActive)
                    {
                        CommandsForce.SetOutputChannelForceValue(this.connection, moduleNumber, ch.ChannelNumber, ch.Size, ch.Value);
                    }
                    else
                    {
                        CommandsForce.SetOutputChannelForceDisable(this.connection, moduleNumber, ch.ChannelNumber);
                    }
                }
            }
            catch (CITimeoutException)
            {
                // A handled timeout returns here, so idle and fail-safe settings are not written
                // after a partial force write.
                if (!HandleTimeoutExceptions) throw;
                else return;
            }

            // Reads the force mode again on its own before writing.
            WriteIdleModeFailSafe(moduleNumber, module);
        }

        /// <summary>
        /// Writes the idle and fail-safe values of every output channel, disabling the setting on
        /// inactive channels; it also refuses to write while force mode is off.
        /// </summary>
        public void WriteIdleModeFailSafe(int moduleNumber, ModuleInstance module)
        {
            try
            {
                CIForceMode forceMode;
                CommandsForce.GetForceMode(this.connection, out forceMode);
                if (forceMode == CIForceMode.Disabled)
                {
                    postMessage(CpxStrings.COM_Err_ForceModeWarning);
                    return;
                }

                foreach (var ch in module.ChannelSettings.IdleOChannels)
                {
                    if (ch.IsActive)
                    {
                        CommandsIdleMode.SetOutputChannelIdleModeValue(this.connection, moduleNumber, ch.ChannelNumber, ch.Value);
                    }
                    else
                    {
                        CommandsIdleMode.SetOutputChannelIdleModeDisable(this.connection, moduleNumber, ch.ChannelNumber);
                    }
                }

                foreach (var ch in module.ChannelSettings.FailSafeOChannels)
                {
                    if (ch.IsActive)
                    {
                        CommandsFailSafe.SetOutputChannelFailSafeModeValue(this.connection, moduleNumber, ch.ChannelNumber, ch.Value);
                    }
                    else
                    {
                        CommandsFailSafe.SetOutputChannelFailSafeModeDisable(this.connection, moduleNumber, ch.ChannelNumber);
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        public void EnableForceMode()
        {
            try
            {
                // The result of the mode change is not checked.
                CommandsForce.SetForceMode(this.connection, CIForceMode.Enabled);
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        public void DisableForceMode()
        {
            try
            {
                // Force mode is turned off first, then all forced values are cleared across the
                // system.
                CommandsForce.SetForceMode(this.connection, CIForceMode.Disabled);
                CommandsForce.ClearForceValuesGlobal(this.connection);
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        public Boolean IsInputChannelForced(int moduleNumber, int channelNumber)
        {
            // This has no catch of its own, so a timeout goes to the caller even when
            // HandleTimeoutExceptions is true; inside ReadIOModule the catch there handles it.
            return CommandsForce.IsInputChannelForced(this.connection, moduleNumber, channelNumber);
        }

        public Boolean IsOutputChannelForced(int moduleNumber, int channelNumber)
        {
            return CommandsForce.IsOutputChannelForced(this.connection, moduleNumber, channelNumber);
        }

        /// <summary>
        /// Rebuilds the module list from the device: each reported module is resolved by code and
        /// subcode in the ini, given its channel index and created by the factory.
        /// </summary>
        public void ScanCPXSystem(CPXSystem cpxSystem, Boolean checkConnection = true)
        {
            if (checkConnection && !CheckConnection()) return;

            try
            {
                ModuleInstanceFactory factory = new ModuleInstanceFactory(cpxSystem);
                List<CIModuleInfo> infos;
                if (CommandsModules.GetModuleInfos(this.connection, 0, out infos))
                {
                    List<ModuleInstance> moduleInstances = new List<ModuleInstance>();

                    foreach (CIModuleInfo info in infos)
                    {
                        CPXIniModule module = iniParser.Modules.FirstOrDefault(x => x.Code == info.Code &&
                            x.Subcode == info.Subcode);
                        if (module == null)
                        {
                            // One unknown module posts its text and ends the scan, leaving
                            // cpxSystem.Modules as it was.
                            postMessage(String.Format(CpxStrings.ModuleUnknown, info.ShortText, info.Code));
                            return;
                        }

                        int channelIdx = 0;
                        // Modules with a single channel configuration keep index 0 without a
                        // device query.
                        if (module.Channels.Count > 1) channelIdx = ReadModuleChannelIndex(info.Position, module);

                        ModuleInstance moduleInstance = factory.CreateInstance(module);
                        moduleInstance.ChannelIndex = channelIdx;

                        // Special Handling for CPI devices
                        if (moduleInstance is ModuleInstanceCPI)
                        {
                            // The count of modules built so far equals this module's position and
                            // is used as its module number; unknown CP types are reported there,
                            // but the scan continues.
                            ScanCIModules(moduleInstances.Count, moduleInstance);
                        }

                        moduleInstances.Add(moduleInstance);
                    }

                    // modules might be updated while we were reading the parameters...
                    cpxSystem.Modules.Clear();
                    // Reached only after every module was resolved, so an aborted scan or a
                    // handled timeout leaves the previous lineup in place.
                    cpxSystem.Modules.Add(moduleInstances);
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        /// <summary>
        /// Finds which of a module's channel configurations the device is running by measuring its
        /// input and output sizes.
        /// </summary>
        public int ReadModuleChannelIndex(int moduleNumber, CPXIniModule module)
        {
            int channelIdx = 0;
            try
            {
                // Determine actual channel configuration of device, as this is needed to build 
                // the images for IN, OUT and PARA bytes
                // Some devices support different channel configurations
                if (module.Channels.Count > 1)
                {
                    CIChannel inChannel;
                    CommandsModules.GetModuleInputInfo(this.connection, moduleNumber, out inChannel);
                    CIChannel outChannel;
                    CommandsModules.GetModuleOutputInfo(this.connection, moduleNumber, out outChannel);

                    // Sizes are count times width; the results of the two info calls are not
                    // checked.
                    int inSize = inChannel.Count * inChannel.Width;
                    int outSize = outChannel.Count * outChannel.Width;

                    // Takes the first configuration large enough on both sides, so list order
                    // decides between candidates: in 4 x 2 = 8 and out 2 x 1 = 2, checked against
                    // (in 4, out 4) and (in 8, out 8), picks index 1.
                    CPXIniModuleChannel channel = module.Channels.FirstOrDefault(x => x.InputCount * x.InputWidth >= inSize &&
                        x.OutputCount * x.OutputWidth >= outSize);
                    // Not caught here, and ScanCPXSystem and ReadModuleParameters let it pass as
                    // well.
                    if (channel == null) throw new NotSupportedException($"Device i/o channel configuration not valid (in {inSize} bytes, out {outSize} bytes)");

                    channelIdx = module.Channels.IndexOf(channel);
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
            // 0 when the module has one configuration or a timeout was handled.
            return channelIdx;
        }

        /// <summary>
        /// Reads the CP modules of a CPI device and maps each type code to its first ini entry, in
        /// device order; other module types are ignored.
        /// </summary>
        public void ScanCIModules(int moduleNumber, ModuleInstance module)
        {
            if (!(module is ModuleInstanceCPI)) return;
            try
            {
                CICPModuleData[] cpModules;
                if (CommandsCPI.GetWholeCPIModuleData(this.connection, moduleNumber, out cpModules))
                {
                    // A type code missing from the ini is reported like an unknown module, and the
                    // CP modules stay as they were.
                    foreach (CICPModuleData cpModule in cpModules)
                    {
                        if (!iniParser.CPIModules.Exists(y => y.Id == cpModule.TypeCode))
                        {
                            postMessage(String.Format(CpxStrings.ModuleUnknown, "CP", cpModule.TypeCode));
                            return;
                        }
                    }
                    (module as ModuleInstanceCPI).SetCPModules(cpModules.Select(
                        x => iniParser.CPIModules.First(y => y.Id == x.TypeCode)).ToArray());
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        /// <summary>
        /// Replaces the module's condition counters with one value per channel; call results are
        /// not checked, and a handled timeout can leave the list cleared or only partly filled.
        /// </summary>
        public void UpdateConditionCounter(int moduleNumber, ModuleInstance module)
        {
            try
            {
                Int32 cntChannels;
                CommandsConditionCounter.GetConditionCounterCount(this.connection, moduleNumber, out cntChannels);
                module.ConditionCounters.Clear();
                for (Int32 iChannel = 0; iChannel < cntChannels; ++iChannel)
                {
                    UInt64 counter;
                    CommandsConditionCounter.GetConditionCounterChannelValue(this.connection, moduleNumber, iChannel, out counter);
                    module.ConditionCounters.Add(counter);
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }

        /// <summary>
        /// Refreshes the system diagnosis, then each module's own and channel diagnoses; the loop
        /// index i is the module number, so list order must match device order.
        /// </summary>
        public void UpdateDiagnosis(CPXSystem system)
        {
            try
            {
                SystemDiagnosis systemState;
                if (CommandsDiagnosis.GetSystemDiagnosis(this.connection, out systemState))
                {
                    system.Diagnosis = systemState;
                }

                for (Int32 i = 0; i < system.Modules.Count; i++)
                {
                    ModuleInstance module = system.Modules[i];

                    ModuleDiagnosis moduleState;
                    if (CommandsDiagnosis.GetModuleDiagnosis(this.connection, i, out moduleState))
                    {
                        // A failed read keeps the previous diagnosis.
                        module.Diagnosis = moduleState;
                    }

                    for (Int32 k = 0; k < module.ChannelSettings.ForceIChannels.Count; k++)
                    {
                        Int32 channelState;
                        if (CommandsDiagnosis.GetInputChannelDiagnosis(this.connection, i, k, out channelState))
                        {
                            module.ChannelSettings.ForceIChannels[k].Diagnosis = channelState;
                        }
                    }

                    for (Int32 k = 0; k < module.ChannelSettings.ForceOChannels.Count; k++)
                    {
                        Int32 channelState;
                        if (CommandsDiagnosis.GetOutputChannelDiagnosis(this.connection, i, k, out channelState))
                        {
                            module.ChannelSettings.ForceOChannels[k].Diagnosis = channelState;
                            // One output diagnosis is copied to the idle and fail-safe channel at
                            // the same index, so those lists need at least as many entries as
                            // ForceOChannels.
                            module.ChannelSettings.IdleOChannels[k].Diagnosis = channelState;
                            module.ChannelSettings.FailSafeOChannels[k].Diagnosis = channelState;
                        }
                    }
                }
            }
            catch (CITimeoutException)
            {
                if (!HandleTimeoutExceptions) throw;
            }
        }
    }
}
