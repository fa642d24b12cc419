/*
 * Parses the pneumatic order code of an MPA terminal into option flags, module blocks and valves.
 * Init splits the code on '+' and '-' and walks the segments in a fixed order: interface type,
 * base options, further segments up to the one starting with M, the module blocks, then the
 * valves. Each option is an Option whose Value flag is set by a Contains test on the relevant
 * text, so a key found inside a longer text still counts. Every option list is created on first
 * access and belongs to its MPA instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.CPX.OrderCode
{
    /// <summary>
    /// Key with a flag; Value stays false until a parser sets it.
    /// </summary>
    public class Option
    {
        public Option(string key)
        {
            Key = key;
        }

        public string Key;
        public bool Value;
    }


    public class MPA:PneumaticPart
    {
        /// <summary>
        /// Set from segment 1: each one-letter key is true when its letter appears anywhere in that
        /// segment, so "ST" sets S and T.
        /// </summary>
        List<Option> _BaseOptions1;
        public List<Option> BaseOptions1
        {
            get
            {
                if (_BaseOptions1 == null)
                {
                    _BaseOptions1 = new List<Option>();
                    _BaseOptions1.Add(new Option("S"));
                    _BaseOptions1.Add(new Option("T"));
                    _BaseOptions1.Add(new Option("V"));
                    _BaseOptions1.Add(new Option("X"));
                    _BaseOptions1.Add(new Option("G"));
                    _BaseOptions1.Add(new Option("F"));
                    _BaseOptions1.Add(new Option("N"));
                    _BaseOptions1.Add(new Option("J"));
                    _BaseOptions1.Add(new Option("C"));
                    _BaseOptions1.Add(new Option("L"));
                    _BaseOptions1.Add(new Option("K"));
                    _BaseOptions1.Add(new Option("Q"));
                    _BaseOptions1.Add(new Option("P"));
                    _BaseOptions1.Add(new Option("D"));
                }
                return _BaseOptions1;
            }
        }

        List<Option> _BaseOptions2;
        public List<Option> BaseOptions2
        {
            get
            {
                if (_BaseOptions2 == null)
                {
                    _BaseOptions2= new List<Option>();
                    _BaseOptions2.Add(new Option("D2"));
                    _BaseOptions2.Add(new Option("PS"));
                }
                return _BaseOptions2;
            }
        }

        List<Option> _BaseOptions3;
        public List<Option> BaseOptions3
        {
            get
            {
                if (_BaseOptions3 == null)
                {
                    _BaseOptions3 = new List<Option>();
                    _BaseOptions3.Add(new Option("N"));
                    _BaseOptions3.Add(new Option("R"));
                    _BaseOptions3.Add(new Option("V"));
                    _BaseOptions3.Add(new Option("Y"));
                }
                return _BaseOptions3;

            }
        }

        List<Option> _InterfaceOption;
        public List<Option> InterfaceOption
        {
            get
            {
                if (_InterfaceOption == null)
                {
                    _InterfaceOption = new List<Option>();
                    _InterfaceOption.Add(new Option("PE"));
                    _InterfaceOption.Add(new Option("PF"));
                    _InterfaceOption.Add(new Option("PG"));
                    _InterfaceOption.Add(new Option("L"));
                }
                return _InterfaceOption;
            }
        }

        /// <summary>
        /// Segment 0 of the pneumatic code, kept as written.
        /// </summary>
        public string InterfaceType;
        /// <summary>
        /// "MIPE" or "M", depending on how the module-block segment begins.
        /// </summary>
        public string pneumaticInterface;

        public List<MPAModuleBlock> ModuleBlocks = new List<MPAModuleBlock>();
        public List<Valve> Valves = new List<Valve>();


        public void Init(string ordercode)
        {
            // The code is not upper-cased, and the keys are upper case while StartsWith and
            // Contains compare case-sensitively, so lower-case text matches no key.
            string[] segments = ordercode.Split(new char[] { '+','-' });
            int segmentCounter = 0;
            InterfaceType = segments[segmentCounter];
            segmentCounter++;

            BaseOptions1.ForEach(o => o.Value = segments[segmentCounter].Contains(o.Key));

            segmentCounter++;
            // A middle segment that contains any key of BaseOptions2 or BaseOptions3 rewrites that
            // whole list, so a later matching segment replaces an earlier one's flags; with no
            // segment starting with M the index runs past the array and throws
            // IndexOutOfRangeException.
            while (!segments[segmentCounter].StartsWith("M"))
            {
                if(BaseOptions2.Exists(o=>segments[segmentCounter].Contains(o.Key)))
                    BaseOptions2.ForEach(o => o.Value = segments[segmentCounter].Contains(o.Key));

                if(BaseOptions3.Exists(o=>segments[segmentCounter].Contains(o.Key)))
                    BaseOptions3.ForEach(o => o.Value = segments[segmentCounter].Contains(o.Key));
                segmentCounter++;
            }

            // "MIPEPE2A" leaves "PE2A" for ParseModuleBlocks; any other M segment loses only its
            // first character.
            if (segments[segmentCounter].StartsWith("MIPE"))
            {
                segments[segmentCounter] = segments[segmentCounter].Substring(4);
                pneumaticInterface = "MIPE";
            }
            else
            {
                segments[segmentCounter] = segments[segmentCounter].Substring(1);
                pneumaticInterface ="M";
            }

            ParseModuleBlocks(segments[segmentCounter]);
            segmentCounter++;
            // The segment after the module blocks holds the valves; segments after it are not
            // read.
            ParseValves(segments[segmentCounter]);
        }

        /// <summary>
        /// Text before the first type counts that type. Text between two types sets the options of
        /// the last valve made, and its digits after the last option count the next type. "2MVP3J"
        /// gives two M valves, the second with VP, then three J.
        /// </summary>
        private void ParseValves(string rest)
        {
            int multi = 1;
            // Length of code already covered by matched options; only the text after it is read
            // for a count.
            int countStart = 0;
            string code = "";

            code = "";
            // Leading text before the first valve type; countStart is 0, so its trailing digits
            // count the first type.
            while (!Valve.Types.Exists(x => rest.StartsWith(x)) && rest.Length > 0)
            {
                code += rest.Substring(0, 1);
                rest = rest.Substring(1);
            }

            while (rest.Length > 0)
            {
                multi = getMultiplier(code.Substring(countStart));
                // Never null: the loops before it stop only on empty text or text starting with a
                // type, and this loop runs only while text remains.
                string mt = Valve.Types.FirstOrDefault(x => rest.StartsWith(x));

                rest = rest.Substring(mt.Length);

                Valve valve = null;
                for (int i = 0; i < multi; i++)
                {
                    valve = new Valve(mt);
                    Valves.Add(valve);
                }

                code = "";
                countStart = 0;
                while (!Valve.Types.Exists(x => rest.StartsWith(x)) && rest.Length>0)
                {
                    // A whole option is taken at once, so a type letter inside it (the A of PA)
                    // does not end the option text, and its digits (V12) count nothing.
                    Option option = valve.Options.FirstOrDefault(o => rest.StartsWith(o.Key));
                    // Unmatched characters are taken one at a time and leave countStart unchanged,
                    // so for "VP3" the option covers two characters and Substring(2) gives "3" as
                    // the next count.
                    int length = option == null ? 1 : option.Key.Length;
                    code += rest.Substring(0, length);
                    rest = rest.Substring(length);
                    if (option != null)
                        countStart = code.Length;
                }
                // Only the last valve of a repeated group gets options; a count of 0 leaves valve
                // null.
                valve.Options.ForEach(o => o.Value = code.Contains(o.Key));
            }
        }
        /// <summary>
        /// Leading text before the first block type sets InterfaceOption and its trailing digits
        /// count the first block; text between blocks sets the options of the last block of a group
        /// and its trailing digits count the next. "PE2AH3B" sets PE, makes two A blocks, the
        /// second with H, then three B blocks.
        /// </summary>
        private void ParseModuleBlocks(string rest)
        {
            int multi = 1;
            string code = "";
            while (!MPAModuleBlock.Types.Exists(mt => rest.StartsWith(mt)) && rest.Length > 0)
            {
                code += rest.Substring(0, 1);
                rest = rest.Substring(1);
            }
            InterfaceOption.ForEach(o => o.Value = code.Contains(o.Key));


            while (rest.Length > 0)
            {
                multi = getMultiplier(code);
                string mt = MPAModuleBlock.Types.FirstOrDefault(x => rest.StartsWith(x));

                rest = rest.Substring(mt.Length);

                MPAModuleBlock block=null;
                for(int i=0;i<multi;i++)
                {
                    block = new MPAModuleBlock(mt);
                    ModuleBlocks.Add(block);
                }

                code = "";
                while (!MPAModuleBlock.Types.Exists(x => rest.StartsWith(x)) && rest.Length>0)
                {
                    code += rest.Substring(0, 1);
                    rest = rest.Substring(1);
                }
                block.Options.ForEach(o => o.Value = code.Contains(o.Key));

                if(block.Options.First(o=>o.Key=="III").Value)  // clear option "I"
                {
                    block.Options.First(o=>o.Key=="I").Value=false;
                }

            }
        }

        /// <summary>
        /// Reads the last two characters as the count, else the last one, else returns 1: "PE2"
        /// gives 2, "H12" gives 12, "" gives 1.
        /// </summary>
        private int getMultiplier(string lastBlock)
        {
            int multi;
            int multiplier = 1;
            string substring;
            if (lastBlock.Length >= 2)
            {
                substring = lastBlock.Substring(lastBlock.Length - 2);

                if (int.TryParse(substring, out multi))
                    return multi;
            }

            if (lastBlock.Length >= 1)
            {
                substring = lastBlock.Substring(lastBlock.Length - 1);

                if (int.TryParse(substring, out multi))
                    return multi;

            }
            return multiplier;
        }
    }
}
