/*
 * Represents one module block read by MPA.ParseModuleBlocks; Types are the block codes that split
 * the block text, and each block has its own Options whose flags are set from the text after its
 * code.
 */
using System;
using System.Collections.Generic;

namespace Zallevia.CPX.OrderCode
{
    public class MPAModuleBlock
    {
        public string Type;

        public static List<string> Types = new List<string>() { "A", "B", "QX", "QZ" };

        public MPAModuleBlock(string type)
        {
            Type = type;
        }



        /// <summary>
        /// Per instance, unlike Types, so the flags of one block never change another's.
        /// </summary>
        List<Option> _Options;
        public List<Option> Options
        {
            get
            {
                if (_Options == null)
                {
                    _Options = new List<Option>();
                    _Options.Add(new Option("H"));
                    _Options.Add(new Option("J"));
                    _Options.Add(new Option("I"));
                    // Flags are set with Contains, so "III" also sets "I", which ParseModuleBlocks
                    // then clears.
                    _Options.Add(new Option("III"));
                    _Options.Add(new Option("S"));
                    _Options.Add(new Option("T"));
                    _Options.Add(new Option("R"));
                    _Options.Add(new Option("U"));
                    _Options.Add(new Option("V"));
                    _Options.Add(new Option("W"));


                    _Options.Add(new Option("PE"));
                    _Options.Add(new Option("PF"));
                    _Options.Add(new Option("PG"));
                    _Options.Add(new Option("L"));
                    _Options.Add(new Option("N"));
                    _Options.Add(new Option("K"));
                }
                return _Options;
            }
        }
    }
}
