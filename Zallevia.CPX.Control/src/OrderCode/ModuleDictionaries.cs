/*
 * Indexes the parser's active modules (Status 0) into lookup tables keyed by single order code,
 * with one table per group of class IDs. Each table is built the first time it is read, from the
 * list captured at construction, and is then cached, so later changes to the parser's module list
 * do not show up. Ordercode uses the PLCisMaster, FBisMaster, PneumaticInterfaces and
 * PneumaticModules tables to turn parsed order codes back into module definitions.
 */
using Zallevia.CPX.IniParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.CPX.Control.OrderCode
{
    public class ModuleDictionaries
    {
        private List<CPXIniModule> _AllModules;
        private Dictionary<string, CPXIniModule> _Controller;
        private Dictionary<string, CPXIniModule> _RemoteIO;
        private Dictionary<string, CPXIniModule> _RemoteController;
        public Dictionary<string, CPXIniModule> _PLCisMaster;
        public Dictionary<string, CPXIniModule> _FBisMaster;
        private Dictionary<string, CPXIniModule> _PneumaticInterfaces;
        private Dictionary<string, CPXIniModule> _PneumaticModules;

        public ModuleDictionaries(CPXIniParser IniParser)
        {
            // FindAll copies the matching modules into a new list once, here; every table below
            // filters this snapshot, not the parser.
            _AllModules = IniParser.Modules.FindAll(x => x.Status == 0);
        }

        public List<CPXIniModule> AllModules
        {
            get
            {
                return _AllModules;
            }
        }

        public Dictionary<string, CPXIniModule> Controller
        {
            get
            {
                // The null check means the table is built only once. After that, the same
                // dictionary instance is returned, so a caller that modifies it changes what every
                // later reader sees.
                if (_Controller == null)
                {
                    int[] classes = { 8, 9 };

                    var curModules = AllModules.Where(x => classes.Contains(x.ClassID));

                    _Controller = getDictFromList(curModules);
                }
                return _Controller;
            }
        }

        public Dictionary<string, CPXIniModule> RemoteIO
        {
            get
            {
                if (_RemoteIO == null)
                {
                    var curModules = AllModules.Where(x => x.ClassID == 6);
                    _RemoteIO = this.getDictFromList(curModules);
                }
                return _RemoteIO;
            }
        }

        public Dictionary<string, CPXIniModule> RemoteController
        {
            get
            {
                if (_RemoteController == null)
                {
                    var curModules = AllModules.Where(x => x.ClassID == 5);
                    _RemoteController = this.getDictFromList(curModules);
                }
                return _RemoteController;
            }
        }

        public Dictionary<string, CPXIniModule> PLCisMaster
        {
            get
            {
                if (_PLCisMaster == null)
                {
                    // This set overlaps with FBisMaster in classes 1, 2, 7, 10 and 11. It differs
                    // by taking 5, 8 and 9 instead of 6.
                    int[] classes = new int[] { 1, 2, 5, 7, 8, 9, 10, 11 };
                    var curModules = AllModules.Where(x => classes.Contains(x.ClassID));
                    _PLCisMaster = this.getDictFromList(curModules);
                }
                return _PLCisMaster;
            }
        }

        public Dictionary<string, CPXIniModule> FBisMaster
        {
            get
            {
                if (_FBisMaster == null)
                {
                    int[] classes = new int[] { 1, 2, 6, 7, 10, 11 };
                    var curModules = AllModules.Where(x => classes.Contains(x.ClassID));
                    _FBisMaster = this.getDictFromList(curModules);
                }
                return _FBisMaster;
            }
        }

        public Dictionary<string, CPXIniModule> PneumaticInterfaces
        {
            get
            {
                if (_PneumaticInterfaces == null)
                {
                    var curModules = AllModules.Where(x => x.ClassID == 4);
                    _PneumaticInterfaces = this.getDictFromList(curModules);
                }
                return _PneumaticInterfaces;
            }
        }

        public Dictionary<string, CPXIniModule> PneumaticModules
        {
            get
            {
                if (_PneumaticModules == null)
                {
                    var curModules = AllModules.Where(x => x.ClassID == 3);
                    _PneumaticModules = this.getDictFromList(curModules);
                }
                return _PneumaticModules;
            }
        }

        /// <summary>
        /// Flattens modules into code-to-module entries. Spaces are removed from each module's
        /// OrderCode, the result is split on '/', and every part becomes a key. For example, an
        /// OrderCode of "A / B" yields keys "A" and "B", both pointing to the same module.
        /// </summary>
        private Dictionary<string, CPXIniModule> getDictFromList(IEnumerable<CPXIniModule> modules)
        {
            Dictionary<string, CPXIniModule> dict = new Dictionary<string, CPXIniModule>();
            foreach (var el in modules)
            {
                // This override writes into the module object itself. The replaced OrderCode stays
                // on that shared instance, and it is what any later table build or reader sees.
                if (el.OrderText == "CPX-CPI-4-FB")
                {
                    el.OrderCode = "T11/T12/T13/T14/T15/T16/T17/T18";
                }
                foreach (var OrderCode in el.OrderCode.Replace(" ", "").Split("/".ToCharArray()))
                {
                    // When two modules share a code, the first one in list order keeps the key and
                    // later ones are skipped, so Add never throws on a duplicate.
                    if (!dict.ContainsKey(OrderCode))
                    {
                        dict.Add(OrderCode, el);
                    }
                }
            }
            return dict;
        }
    }
}
