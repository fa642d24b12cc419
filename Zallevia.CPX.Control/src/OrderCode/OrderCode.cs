/*
 * Turns an electric and a pneumatic order code string into the list of module definitions they
 * describe. Parse strips whitespace and lets CPXTerminal split the codes into modules. It then
 * maps each electric module's code through the ModuleDictionaries table that matches the system's
 * master type, and appends pneumatic entries chosen by the pneumatic interface letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zallevia.CPX.IniParser;
using Zallevia.CPX.OrderCode;

namespace Zallevia.CPX.Control.OrderCode
{

    public class Ordercode
    {
        private ModuleDictionaries moduleDictionaries;

        public Ordercode(CPXIniParser IniParser)
        {
            moduleDictionaries = new ModuleDictionaries(IniParser);
        }

        /// <summary>
        /// Removes every whitespace character anywhere in the string, not only at the ends; an
        /// empty string comes back empty.
        /// </summary>
        private string FixOrderCode(string code)
        {
            string fix = "";
            Char[] characters = code.ToCharArray();

            foreach (Char c in characters)
            {
                if (!Char.IsWhiteSpace(c))
                {
                    fix += c;
                }
            }
            return fix;
        }

        public List<CPXIniModule> Parse(string electricOrderCode, string pneumaticOrderCode)
        {
            electricOrderCode = FixOrderCode(electricOrderCode);
            pneumaticOrderCode = FixOrderCode(pneumaticOrderCode);

            CPXTerminal system = new CPXTerminal();
            system.Init(electricOrderCode, pneumaticOrderCode);
            List<CPXIniModule> result = new List<CPXIniModule>();

            // Check if there's 1 controller and not more than one remoteIO
            int controllerCount = system.ElectricPart.Modules.Count(m => m.ModuleType == ElectricModule.ModuleTypes.Controller);
            int remoteIOCount = system.ElectricPart.Modules.Count(m => m.ModuleType == ElectricModule.ModuleTypes.Fieldbus);
            // Exactly one controller with zero or one fieldbus module selects the PLC-master
            // table. For example, 1 controller and 2 fieldbus modules fails both branches and
            // reaches the exception.
            if (controllerCount == 1 && remoteIOCount < 2)
            {
                // Add the modules
                system.ElectricPart.Modules.ForEach(module =>
                {
                    // The dictionary indexer throws KeyNotFoundException when a parsed order code
                    // has no entry in this table.
                    result.Add(moduleDictionaries.PLCisMaster[module.OrderCode]);
                });
            }
            else if (controllerCount == 0 && remoteIOCount == 1)
            {
                // Add the modules
                system.ElectricPart.Modules.ForEach(module =>
                {
                    result.Add(moduleDictionaries.FBisMaster[module.OrderCode]);
                });
            } else
            {
                throw new InvalidValueException(string.Format("System has {0} controller and {1} remoteIO configured.", controllerCount, remoteIOCount));
            }

            // "Z" adds no pneumatic entry, and "F" and "D" expand the MPA part block by block. Any
            // other letter is looked up directly as an interface code.
            switch (system.ElectricPart.PneumaticInterface)
            {
                case "Z":
                    break;
                case "F":
                case "D":
                    addMPAModules(ref system, ref result);
                    break;
                default:
                    result.Add(moduleDictionaries.PneumaticInterfaces[system.ElectricPart.PneumaticInterface]);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Appends to result in module-block order, with an optional MIPE entry first. Within one
        /// block, the valve entry, the regulator entry and the PE entry are added in that order.
        /// </summary>
        private void addMPAModules(ref CPXTerminal system, ref List<CPXIniModule> result)
        {
            MPA MPAPart = system.PneumaticPart as MPA;
            bool D2 = MPAPart.BaseOptions2.Find(o => o.Key == "D2").Value;

            var valves = MPAPart.Valves.FindAll(v => v.Type.StartsWith("L") || v.Type.StartsWith("Q"));
            // Index into valves that advances once per QX or QZ block, so the nth regulator block
            // takes the type of the nth valve whose type starts with L or Q.
            int vi = 0;

            if (MPAPart.pneumaticInterface == "MIPE")
            {
                result.Add(moduleDictionaries.PneumaticModules["MIPE"]);
            }

            foreach (var mb in MPAPart.ModuleBlocks)
            {
                string modString = "";

                // Valve Block add
                if ((mb.Type == "A") || (mb.Type == "B"))
                {
                    // The lookup key is built from an optional "D2" prefix, then the block type,
                    // then an optional "H" suffix. For example, D2 set, type B and option H set
                    // give "D2BH".
                    if (D2) { modString = "D2"; }
                    modString += mb.Type;
                    if (mb.Options.Find(o => o.Key == "H").Value)
                    {
                        modString += "H";
                    }
                    result.Add(moduleDictionaries.PneumaticModules[modString]);
                }

                // Regulator block add
                if ((mb.Type == "QX") || (mb.Type == "QZ"))
                {
                    result.Add(moduleDictionaries.PneumaticModules[valves[vi].Type]);
                    vi++;
                }

                // Module Generator add
                if (mb.Options.Exists(o => ((o.Key.StartsWith("P")) && o.Value)))
                {
                    // Added at most once per block, if any option whose key starts with P is set,
                    // regardless of how many such options are set.
                    result.Add(moduleDictionaries.PneumaticModules["PE"]);
                }
            }

        }
    }
}
