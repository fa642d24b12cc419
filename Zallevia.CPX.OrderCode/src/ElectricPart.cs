/*
 * Parses the electric order code: it is upper-cased and trimmed, split into terminal type, module
 * list and pneumatic interface letter, and text after a single '+' is kept as accessories. The
 * module list is consumed left to right as repeated groups of optional count, module code from
 * ElectricModule.OrderCodes and option codes from ElectricModule.Options.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.CPX.OrderCode
{
    public class ElectricPart
    {
        public string OrderCode = "";
        public string PneumaticInterface="";
        public string TerminalType="";
        public string Accessories = "";

        public List<ElectricModule> Modules = new List<ElectricModule>();

        public void Init(string orderCode)
        {
            OrderCode = orderCode.ToUpper().Trim();

            // For "ABC-2MGA-F+K" the pieces are ABC, 2MGA, F and K; fewer than three pieces throws
            // IndexOutOfRangeException.
            string[] onlyOrderCode = OrderCode.Split(new char[] { '-', '+' });
            TerminalType = onlyOrderCode[0];

            ParseModules(onlyOrderCode[1]);

            PneumaticInterface=onlyOrderCode[2].Trim();

            string[] onlyAccessories = OrderCode.Split(new char[] { '+' });
            if (onlyAccessories.Length == 2) {
                Accessories = onlyAccessories[1];
            }
        }


        private void ParseModules(string rest)
        {
            int multi = 1;

            ElectricModule actModule;
            while (rest.Length > 0) {
                string orderCode = "";

                multi = getAndRemoveMultiplier(ref rest);


                // First throws InvalidOperationException when no module code prefixes the
                // remaining text.
                orderCode = ElectricModule.OrderCodes.Keys.First(x => rest.StartsWith(x));
                rest=rest.Substring(orderCode.Length);
                actModule = null;
                for(int i=0;i<multi;i++)
                {
                    actModule = new ElectricModule(orderCode);
                    Modules.Add(actModule);
                }

                while (ElectricModule.Options.Exists(x => rest.StartsWith(x)))
                {
                    string option = ElectricModule.Options.First(x => rest.StartsWith(x));
                    actModule.SelectedOptions.Add(option);
                    rest=rest.Substring(option.Length);

                }

            }

        }
        /// <summary>
        /// Grows a prefix until it no longer parses as int: "12DI" tests "1", "12", "12D", then
        /// returns 12 and leaves "DI"; text without a leading digit returns 1 and stays unchanged.
        /// </summary>
        private int getAndRemoveMultiplier(ref string rest)
        {
            int counter = 0;
            int value;
            bool matches = true;
            while (matches)
            {
                counter++;
                matches = int.TryParse(rest.Substring(0, counter), out value);
            }
            if(counter>1)
            {
                int.TryParse(rest.Substring(0, counter-1), out value);

                rest = rest.Substring(counter - 1);
                return value;
            }
            return 1;


        }

    }
}
