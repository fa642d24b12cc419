/*
 * Models a module that holds a 4 by 4 grid of CP module descriptors, four lines with four module
 * slots each, and keeps its parameter tree and I/O channel in step with that grid. initialize
 * fills every slot with the descriptor whose Id is 0 and builds the parameter tree. SetCPModules
 * and SetCPModule first change the grid, then rebuild the per-slot parameters, then pick a new
 * channel. The grid is null until initialize has run, so the setters and GetCPModule must come
 * after it.
 */
using System;
using System.Linq;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Control
{
    public class ModuleInstanceCPI : ModuleInstance
    {
        /// <summary>
        /// Indexed as [lineIndex, moduleIndex]. Both updateParameterList and updateChannelSettings
        /// read all 16 slots, so none may be null when they run.
        /// </summary>
        private CPXIniCPModule[,] cpModules;

        public ModuleInstanceCPI(CPXIniParser iniParser)
            : base(iniParser)
        {
        }

        /// <summary>
        /// Raised by updateParameterList with null event args after each rebuild of the slot
        /// parameters.
        /// </summary>
        public override event EventHandler ParameterListChanged;

        internal override void initialize()
        {
            //Set default modules
            cpModules = new CPXIniCPModule[4, 4];
            for (int lineIndex = 0; lineIndex < 4; lineIndex++)
            {
                for (int moduleIndex = 0; moduleIndex < 4; moduleIndex++)
                {
                    // Every slot gets the same descriptor object: the first in CPIModules whose Id
                    // is 0.
                    cpModules[lineIndex, moduleIndex] = this.IniParser.CPIModules.Find(delegate(CPXIniCPModule m)
                    {
                        return m.Id == 0;
                    });
                }
            }

            // The slot parameters are rebuilt before base.initialize runs.
            updateParameterList();
            base.initialize();
        }

        /// <summary>
        /// For each line, finds the parameter with Id 512 plus the line index and treats its first
        /// four sub-parameters as the module slots. Each slot is renamed after its descriptor and
        /// given a new sub-parameter list built from the descriptor's ParamAddresses. That list is
        /// then loaded from the slot's current value. The line parameter must exist and have at
        /// least four sub-parameters.
        /// </summary>
        private void updateParameterList()
        {
            for (int lineIndex = 0; lineIndex < 4; lineIndex++)
            {
                ParameterInstance lineParameterInstance = Parameters.Find(delegate(ParameterInstance p)
                {
                    return p.IniParamDesc.Id == lineIndex + 512;
                });

                for (int moduleIndex = 0; moduleIndex < 4; moduleIndex++)
                {
                    ParameterInstance moduleParameter = lineParameterInstance.SubParameters[moduleIndex];
                    moduleParameter.Name = String.Format("{0} {1}: {2}", Resources.CpxStrings._Module, moduleIndex, cpModules[lineIndex, moduleIndex].Text);
                    moduleParameter.SubParameters = new ParameterInstanceList(
                        IniParser,
                        cpModules[lineIndex, moduleIndex].ParamAddresses,
                        moduleParameter
                    );
                    // Loads the new sub-parameters from the 8 little-endian bytes of the slot
                    // value, so a new descriptor layout reads the value the slot already held.
                    moduleParameter.SubParameters.SetMemoryBlock(BitConverter.GetBytes(moduleParameter.Value));
                }
            }

            if (ParameterListChanged != null)
            {
                ParameterListChanged(this, null);
            }
        }

        private void updateChannelSettings()
        {
            int inputBits = 0;
            int outputBits = 0;
            for (int lineIndex = 0; lineIndex < 4; lineIndex++)
            {
                for (int moduleIndex = 0; moduleIndex < 4; moduleIndex++)
                {
                    if (cpModules[lineIndex, moduleIndex].Channel != null)
                    {
                        if (cpModules[lineIndex, moduleIndex].Channel.InputCount > 0)
                            inputBits = (lineIndex + 1) * 32;
                        if (cpModules[lineIndex, moduleIndex].Channel.OutputCount > 0)
                            outputBits = (lineIndex + 1) * 32;
                    }
                }
            }

            // Picks the first channel whose InputCount * InputWidth and OutputCount * OutputWidth
            // cover the needed bits. Enumerable.First throws InvalidOperationException if none
            // does.
            base.Channel = CPXIniModule.Channels.First(
                delegate(CPXIniModuleChannel c)
                {
                    if (c.InputCount * c.InputWidth >= inputBits && c.OutputCount * c.OutputWidth >= outputBits)
                        return true;
                    else
                        return false;
                }
                );

            // The chosen channel is pushed into ChannelSettings only after base.Channel has been
            // replaced.
            this.ChannelSettings.Update(this);
        }

        /// <summary>
        /// Maps the flat array row-major, so i = 5 goes to [1, 1]. Fewer than 16 entries leave the
        /// remaining slots unchanged, and more than 16 run past the grid.
        /// </summary>
        public void SetCPModules(CPXIniCPModule[] modules)
        {
            for (int i = 0; i < modules.Length; i++)
            {
                // Integer division gives the line and the remainder gives the slot.
                cpModules[i / 4, i % 4] = modules[i];
            }

            updateParameterList();
            updateChannelSettings();
        }

        public void SetCPModule(CPXIniCPModule module, int lineIndex, int moduleIndex)
        {
            // Parameters are rebuilt before the channel is recomputed, the same order SetCPModules
            // uses.
            cpModules[lineIndex, moduleIndex] = module;
            updateParameterList();
            updateChannelSettings();
        }

        public CPXIniCPModule GetCPModule(int lineIndex, int moduleIndex)
        {
            return cpModules[lineIndex, moduleIndex];
        }
    }
}
