/*
 * Holds the lookup tables used to read electric modules from an order code, and represents one
 * module read from it. OrderCodes maps each module code to a category and Options lists the option
 * codes that may follow a module; both tables are built on first access and shared by every
 * instance. ElectricPart.ParseModules matches the remaining text against these tables, creates one
 * ElectricModule per counted unit and appends matched option codes to SelectedOptions of the last
 * one. A module's category comes only from OrderCodes, so a code must be a key there before it can
 * be constructed.
 */
using System;
using System.Collections.Generic;

namespace Zallevia.CPX.OrderCode
{
    public class ElectricModule
    {
        /// <summary>
        /// Category of a module; only the values stored in OrderCodes are ever assigned.
        /// </summary>
        public enum ModuleTypes
        {
            Fieldbus,
            Controller,
            Technology,
            IO
        }

        /// <summary>
        /// Backing field for OrderCodes; null until the getter first runs, then the one table for
        /// all modules.
        /// </summary>
        static Dictionary<string, ModuleTypes> _OrderCodes;
        public static Dictionary<string, ModuleTypes> OrderCodes
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so a code listed twice
            // makes the first access fail instead of replacing the earlier entry.
            get
            {
                if (_OrderCodes == null)
                {

                    _OrderCodes = new Dictionary<string, ModuleTypes>();
                    // These codes are added before the one-letter IO codes "F" and "T" that prefix
                    // them, because ParseModules takes the first enumerated key that prefixes the
                    // text; were "F" enumerated first, "F05" would be read as module "F" and the
                    // "05" as the next count.
                    _OrderCodes.Add("F05", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F06", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F11", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F13", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F14", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F20", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F21", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F23", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F24", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F32", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F33", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F34", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F35", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F36", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F37", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F38", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F39", ModuleTypes.Fieldbus);
                    _OrderCodes.Add("F40", ModuleTypes.Fieldbus);

                    // Controller and Technology share the T prefix and interleave by number:
                    // T03–T10 and T32–T34 are controllers, the other T codes are technology
                    // modules.
                    _OrderCodes.Add("T03", ModuleTypes.Controller);
                    _OrderCodes.Add("T05", ModuleTypes.Controller);
                    _OrderCodes.Add("T06", ModuleTypes.Controller);
                    _OrderCodes.Add("T07", ModuleTypes.Controller);
                    _OrderCodes.Add("T08", ModuleTypes.Controller);
                    _OrderCodes.Add("T10", ModuleTypes.Controller);

                    _OrderCodes.Add("T11", ModuleTypes.Technology);
                    _OrderCodes.Add("T12", ModuleTypes.Technology);
                    _OrderCodes.Add("T13", ModuleTypes.Technology);
                    _OrderCodes.Add("T14", ModuleTypes.Technology);
                    _OrderCodes.Add("T15", ModuleTypes.Technology);
                    _OrderCodes.Add("T16", ModuleTypes.Technology);
                    _OrderCodes.Add("T17", ModuleTypes.Technology);
                    _OrderCodes.Add("T18", ModuleTypes.Technology);
                    _OrderCodes.Add("T20", ModuleTypes.Technology);
                    _OrderCodes.Add("T21", ModuleTypes.Technology);
                    _OrderCodes.Add("T22", ModuleTypes.Technology);
                    _OrderCodes.Add("T23", ModuleTypes.Technology);
                    _OrderCodes.Add("T24", ModuleTypes.Technology);
                    _OrderCodes.Add("T25", ModuleTypes.Technology);
                    _OrderCodes.Add("T30", ModuleTypes.Technology);
                    _OrderCodes.Add("T31", ModuleTypes.Technology);

                    _OrderCodes.Add("T32", ModuleTypes.Controller);
                    _OrderCodes.Add("T33", ModuleTypes.Controller);
                    _OrderCodes.Add("T34", ModuleTypes.Controller);

                    _OrderCodes.Add("T40", ModuleTypes.Technology);
                    _OrderCodes.Add("T41", ModuleTypes.Technology);
                    _OrderCodes.Add("T42", ModuleTypes.Technology);
                    _OrderCodes.Add("T43", ModuleTypes.Technology);
                    _OrderCodes.Add("T44", ModuleTypes.Technology);
                    _OrderCodes.Add("T45", ModuleTypes.Technology);
                    _OrderCodes.Add("T46", ModuleTypes.Technology);
                    _OrderCodes.Add("T47", ModuleTypes.Technology);

                    // Example: module text "4DGA" is read as count 4, code "D" and option "GA"; no
                    // other key prefixes "DGA".
                    _OrderCodes.Add("F", ModuleTypes.IO);
                    _OrderCodes.Add("E", ModuleTypes.IO);
                    _OrderCodes.Add("D", ModuleTypes.IO);
                    _OrderCodes.Add("O", ModuleTypes.IO);
                    _OrderCodes.Add("M", ModuleTypes.IO);
                    _OrderCodes.Add("L", ModuleTypes.IO);
                    _OrderCodes.Add("A", ModuleTypes.IO);
                    _OrderCodes.Add("Y", ModuleTypes.IO);

                    _OrderCodes.Add("I", ModuleTypes.IO);
                    _OrderCodes.Add("T", ModuleTypes.IO);
                    _OrderCodes.Add("U", ModuleTypes.IO);
                    _OrderCodes.Add("P", ModuleTypes.IO);

                    // No key is a bare "N" or "B", so these two-letter codes never compete with a
                    // shorter module key.
                    _OrderCodes.Add("NY", ModuleTypes.IO);
                    _OrderCodes.Add("NV", ModuleTypes.IO);
                    _OrderCodes.Add("NM", ModuleTypes.IO);
                    _OrderCodes.Add("NL", ModuleTypes.IO);
                    _OrderCodes.Add("NT", ModuleTypes.IO);
                    _OrderCodes.Add("NB", ModuleTypes.IO);
                    _OrderCodes.Add("NC", ModuleTypes.IO);
                    _OrderCodes.Add("ND", ModuleTypes.IO);
                    _OrderCodes.Add("NF", ModuleTypes.IO);
                    _OrderCodes.Add("NG", ModuleTypes.IO);

                    _OrderCodes.Add("NI", ModuleTypes.IO);
                    _OrderCodes.Add("BW", ModuleTypes.IO);
                    _OrderCodes.Add("BR", ModuleTypes.IO);
                }
                return _OrderCodes;

            }
        }

        /// <summary>
        /// Backing field for Options, filled once by its getter and shared by all modules.
        /// </summary>
        static List<string> _Options;

        /// <summary>
        /// Options are matched with First in list order, so a longer entry is listed before a
        /// shorter one that prefixes it.
        /// </summary>
        public static List<string> Options
        {
            // ParseModules runs Exists and then First with the same StartsWith test, so the
            // earliest prefixing entry is consumed; text "BJWX" gives "BJW" and then "X".
            get
            {
                if (_Options == null)
                {
                    _Options = new List<string>();

                    _Options.Add("GA");
                    _Options.Add("GB");
                    _Options.Add("GC");
                    _Options.Add("GD");
                    _Options.Add("GE");
                    _Options.Add("GF");
                    _Options.Add("GH");
                    _Options.Add("GI");
                    _Options.Add("GJ");
                    _Options.Add("GK");
                    _Options.Add("GL");
                    _Options.Add("GM");
                    _Options.Add("GN");
                    _Options.Add("GR");
                    _Options.Add("GP");
                    _Options.Add("X");
                    _Options.Add("GW");
                    _Options.Add("W");
                    _Options.Add("R");
                    _Options.Add("GQ");
                    _Options.Add("GS");
                    _Options.Add("GT");
                    _Options.Add("GO");
                    _Options.Add("J");
                    _Options.Add("GX");
                    _Options.Add("GY");
                    _Options.Add("KJ");
                    _Options.Add("H");
                    _Options.Add("C");
                    _Options.Add("KA");
                    _Options.Add("KB");
                    _Options.Add("BJW");
                    _Options.Add("BJR");
                    _Options.Add("BXW");
                    _Options.Add("BXR");
                    _Options.Add("B");
                    _Options.Add("S");
                    _Options.Add("QS");
                    _Options.Add("QZ");
                    _Options.Add("QV");
                    _Options.Add("QP");
                    _Options.Add("QX");
                    _Options.Add("QR");
                    _Options.Add("QY");
                    _Options.Add("QU");
                    _Options.Add("QW");
                    _Options.Add("QT");
                    _Options.Add("QN");
                    _Options.Add("QC");
                    _Options.Add("QD");
                    _Options.Add("QE");
                    _Options.Add("QF");
                    // With "Z" listed first, "ZR2" would be read as options "Z" and "R", and the
                    // leftover 2 would become the next module's count; VL1–VL6 ahead of "V" follow
                    // the same rule.
                    _Options.Add("ZR1");
                    _Options.Add("ZR2");
                    _Options.Add("ZR3");
                    _Options.Add("Z");

                    _Options.Add("VL1");
                    _Options.Add("VL2");
                    _Options.Add("VL3");
                    _Options.Add("VL4");
                    _Options.Add("VL5");
                    _Options.Add("VL6");
                    _Options.Add("V");
                }
                return _Options;
            }
        }

        /// <summary>
        /// Option codes in the order ParseModules consumed them, duplicates kept; within a counted
        /// group only the last module created receives them.
        /// </summary>
        public List<string> SelectedOptions = new List<string>();

        /// <summary>
        /// Category looked up in the constructor.
        /// </summary>
        public ModuleTypes ModuleType;
        public string OrderCode;

        public ElectricModule(string OrderCode)
        {
            this.OrderCode = OrderCode;
            // The indexer throws KeyNotFoundException for a code that is not a key of OrderCodes;
            // ParseModules passes only codes taken from those keys.
            ModuleType = OrderCodes[OrderCode];
        }


    }
}
