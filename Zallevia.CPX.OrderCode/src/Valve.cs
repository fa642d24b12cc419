/*
 * Describes one valve read by MPA.ParseValves: Types is the shared list of valve codes that split
 * the valve segment, and each instance has its own Options whose Value flags are set from the text
 * after its code. Only the last valve of a repeated group has flags set; the others keep every
 * Value false.
 */
using System;
using System.Collections.Generic;

namespace Zallevia.CPX.OrderCode
{
    public class Valve
    {
        /// <summary>
        /// One entry of Types, as matched by ParseValves.
        /// </summary>
        public string Type;
        public Valve(string type)
        {
            Type = type;
        }

        static List<string> _Types;
        /// <summary>
        /// Where one type prefixes another, the parser picks whichever is listed earlier here, so
        /// a longer type is listed before a shorter one that prefixes it.
        /// </summary>
        public static List<string> Types
        {
            get
            {
                // Any text outside an option that starts with one of these types also ends the
                // option text of the previous valve, so every type string acts as a separator.
                if (_Types == null)
                {
                    _Types = new List<string>();
                    // Each two-letter type here precedes the one-letter type that prefixes it
                    // ("MS" and "MU" before "M", "NS" before "N", "JO" before "J"), so "MS" is
                    // never read as an "M" valve followed by text "S".
                    _Types.Add("MS");
                    _Types.Add("NS");
                    _Types.Add("KS");
                    _Types.Add("HS");
                    _Types.Add("DS");
                    _Types.Add("VV");

                    _Types.Add("MU");
                    _Types.Add("NU");
                    _Types.Add("KU");
                    _Types.Add("HU");

                    _Types.Add("M");
                    _Types.Add("JO");
                    _Types.Add("J");
                    _Types.Add("N");
                    _Types.Add("K");
                    _Types.Add("H");
                    _Types.Add("B");
                    _Types.Add("G");
                    _Types.Add("E");
                    _Types.Add("D");
                    _Types.Add("X");
                    _Types.Add("W");
                    _Types.Add("A");
                    _Types.Add("C");
                    _Types.Add("L");
                    _Types.Add("I");

                    // No type is a bare "Q", so these cannot be taken for a shorter type, and
                    // option text starting with Q such as "QP" or "Q03" is still read as an option
                    // because only a listed type ends option text.
                    _Types.Add("QA");
                    _Types.Add("QB");
                    _Types.Add("QC");
                    _Types.Add("QD");
                    _Types.Add("QE");
                    _Types.Add("QF");
                    _Types.Add("QG");
                    _Types.Add("QH");
                    _Types.Add("QK");
                    _Types.Add("QL");
                    _Types.Add("QM");
                    _Types.Add("QN");
                }
                return _Types;
            }
        }

        /// <summary>
        /// Created per valve on first access, so flags set on one valve never touch another.
        /// </summary>
        List<Option> _Options;
        public List<Option> Options
        {
            get
            {
                if (_Options == null)
                {
                    _Options = new List<Option>();
                    // Digits after the last option give the count of the next valve type; the
                    // digits of an option such as "V12" are not read as a count.
                    _Options.Add(new Option("VP"));
                    _Options.Add(new Option("V03"));
                    _Options.Add(new Option("V05"));
                    _Options.Add(new Option("V07"));
                    _Options.Add(new Option("V10"));
                    _Options.Add(new Option("V12"));
                    _Options.Add(new Option("V15"));
                    _Options.Add(new Option("V17"));
                    _Options.Add(new Option("QP"));
                    _Options.Add(new Option("Q03"));
                    _Options.Add(new Option("Q05"));
                    _Options.Add(new Option("Q07"));
                    _Options.Add(new Option("Q10"));
                    _Options.Add(new Option("Q12"));
                    _Options.Add(new Option("Q15"));
                    _Options.Add(new Option("Q17"));


                    // Options are looked up with StartsWith in list order, and no key here
                    // prefixes another, so their order does not change which option is taken.
                    _Options.Add(new Option("PA"));
                    _Options.Add(new Option("PB"));
                    _Options.Add(new Option("PC"));
                    _Options.Add(new Option("PF"));
                    _Options.Add(new Option("PG"));
                    _Options.Add(new Option("PH"));
                    _Options.Add(new Option("PK"));
                    _Options.Add(new Option("PL"));
                    _Options.Add(new Option("PM"));
                    _Options.Add(new Option("PN"));
                    _Options.Add(new Option("PV"));
                    _Options.Add(new Option("PS"));

                    // Flags use Contains over the whole option text, so a one-letter key such as
                    // "T" is set by a T anywhere in it.
                    _Options.Add(new Option("T"));

                    _Options.Add(new Option("VE"));
                    _Options.Add(new Option("VD"));
                    _Options.Add(new Option("VF"));
                    _Options.Add(new Option("VB"));
                    _Options.Add(new Option("VC"));
                    _Options.Add(new Option("ZQ"));
                    _Options.Add(new Option("ZS"));
                }
                return _Options;
            }
        }
    }
}
