/*
 * Parses a CPX catalogue INI stream into typed objects: a class catalogue, system defaults, module
 * and CP module descriptions, parameter definitions with their text tables, channels, units and
 * error texts. The constructor wraps the stream in an IniFile and reads only the catalogue
 * version. Every other collection is built on first access to its property and then cached in a
 * field. Each builder finds sections by exact name or name prefix, then walks numbered keys such
 * as Param(1), Param(2) upward until a key reads as an empty string. Parameter and channel parsing
 * resolve unit references through the Units property, so reading them also loads the unit list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Zallevia.CPX.IniParser
{
    public class CPXIniParser
    {
        /// <summary>
        /// Language codes in fixed order, and several readers depend on that order. The first
        /// entry, de, is the only language probed when deciding whether a text or error index
        /// exists. In the class catalogue the last entry, gb, supplies the Start and Stop values.
        /// </summary>
        private readonly string[] languages = { "de", "gb" };

        private IniFile iniFile;

        /// <summary>
        /// When false, GetModules keeps only modules whose Status is 0; when true, modules of every
        /// status are kept.
        /// </summary>
        private bool developer;

        /// <summary>
        /// These cache fields stay null until the matching property first builds them.
        /// </summary>
        private CPXIniClassCollection catalog;

        private CPXIniSystem system;
        
        private List<CPXIniModule> modules;

        private List<CPXIniCPModule> _CPIModules;

        private CPXIniParameterCollection parameters;

        private List<CPXIniError> errortexts;

        private List<CPXIniChannel> channels;

        private List<CPXIniUnit> units;

        public string Version { get; set; }
        
        /// <summary>
        /// Only the version is read here. Format errors in other sections therefore surface on the
        /// first read of the matching property, not in the constructor.
        /// </summary>
        public CPXIniParser(Stream iniFileStream, bool developer)
        {
            iniFile = new IniFile(iniFileStream);
            this.developer = developer;
            // Trim removes any of the characters space, $, R, e, v, i, s, o, n and colon from both
            // ends, so $Revision: 1.42 $ becomes 1.42. First throws when no section is named
            // catalog.
            Version = iniFile.Sections.First(x => x.Name == "catalog")
                .ReadKey("Version", null, false).Trim(" $Revision:".ToCharArray());
        }
                
        public CPXIniClassCollection Catalog
        {
            get
            {
                // The null check is the cache test: the first read builds the catalogue, and later
                // reads return the same instance.
                if (catalog == null)
                    catalog = GetCatalgoue();
                return catalog;
            }
        }

        public CPXIniSystem CpxSystem
        {
            get
            {
                // Built once; later reads return the same CPXIniSystem, so changes callers make to
                // it are seen by every other caller.
                if (system == null)
                    system = GetSystem();
                return system;
            }
        }

        public List<CPXIniModule> Modules
        {
            get
            {
                // The developer flag is set only in the constructor, so the status filter applied
                // here is fixed for the lifetime of the parser.
                if (modules == null)
                    modules = GetModules();
                return modules;
            }
        }
        public List<CPXIniCPModule> CPIModules
        {
            get
            {
                if (_CPIModules == null)
                    _CPIModules = GetCPIModules();
                return _CPIModules;
            }
        }

        public CPXIniParameterCollection Parameters
        {
            get
            {
                // All four parameter groups and the prmtext tables are parsed together on the
                // first read. GetParameters reads Units, so this also loads the unit list if it is
                // not yet cached.
                if (parameters == null)
                {
                    CPXIniParameterCollection collection = new CPXIniParameterCollection();
                    collection.Items = GetParameters(CPXIniParameterGroup.Param);
                    collection.ItemsS = GetParameters(CPXIniParameterGroup.ParamS);
                    collection.ItemsC = GetParameters(CPXIniParameterGroup.ParamC);
                    collection.ItemsT = GetParameters(CPXIniParameterGroup.ParamT);
                    collection.Texts =  GetParameterTexts();
                    parameters = collection;
                }
                return parameters;
            }
        }

        public List<CPXIniChannel> Channels
        {
            get
            {
                if (channels == null)
                    channels = GetChannels();
                return channels;
            }
        }
        
        public List<CPXIniUnit> Units
        {
            get
            {
                if (units == null)
                    units = GetUnits();
                return units;
            }
        }

        public List<CPXIniError> ErrorCodes
        {
            get
            {
                // Only error indices 0 to 499 are probed; Text(500) and above are never read.
                if (errortexts == null)
                    errortexts = GetErrorTexts(0,500);
                return errortexts;
            }
        }
        
        /// <summary>
        /// Builds the class catalogue from section catalogmt by reading Class(0), Class(1) and so
        /// on in each language. An entry has the form start, stop, quoted name, so 0, 99, "Inputs"
        /// gives Start 0, Stop 99 and name Inputs. The first empty value in any language ends the
        /// scan and drops the class under construction, so classes must be numbered without gaps.
        /// </summary>
        private CPXIniClassCollection GetCatalgoue()
        {
            string text = "";
            CPXIniClassCollection catalogue = new CPXIniClassCollection();
            IniSection sec = iniFile.Sections.First(x => x.Name == "catalogmt");
            catalogue.Classes = new List<CPXIniClass>();
            for (int i = 0; ; i++)
            {
                CPXIniClass Class = new CPXIniClass();
                Class.Name = new CPXIniText();
                Class.Id = i;
                foreach (string language in languages)
                {
                    text = sec.ReadKey(string.Format("Class({0})", i), language);

                    //Last entry is reached
                    if (text == "")
                        return catalogue;
                    Class.Name.Add(language, text.Split(',')[2].Trim().Trim('"'));
                }
                // After the language loop, text still holds the last language's value (gb), so
                // Start and Stop come from that entry; the de entry only supplies its name.
                Class.Start = Convert.ToInt32(text.Split(',')[0].Trim());
                Class.Stop = Convert.ToInt32(text.Split(',')[1].Trim());
                catalogue.Classes.Add(Class);
            }
        }

        /// <summary>
        /// Reads the system section. SysParamDefaults and TraceDefaults are space-separated
        /// hexadecimal bytes, so 0A FF becomes {10, 255}. Trace(1), Trace(2) and so on each hold
        /// four comma-separated integers and become ParamT addresses until the first empty value.
        /// </summary>
        private CPXIniSystem GetSystem()
        {

            CPXIniSystem system = new CPXIniSystem();
            List<CPXIniParamAddress> traces = new List<CPXIniParamAddress>();
            // First throws InvalidOperationException when no section is named system; names are
            // compared exactly, including case.
            IniSection sec = iniFile.Sections.First(x => x.Name == "system");
            string text = sec.ReadKey("SysParamDefaults");
            string[] unparsed = text.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            system.SystemParamDefaults = unparsed.Select(x => Convert.ToByte(x, 16)).ToArray();
            
            text = sec.ReadKey("TraceDefaults");
            unparsed = text.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            system.TraceParamDefaults = unparsed.Select(x => Convert.ToByte(x, 16)).ToArray();


            int i = 1;
            while (true)
            {
                try
                {
                    text = sec.ReadKey("Trace(" + i + ")");
                    if (text == "")
                        break;
                    unparsed = text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    traces.Add(new CPXIniParamAddress(CPXIniParameterGroup.ParamT, Convert.ToInt32(unparsed[0].Trim()), Convert.ToInt32(unparsed[1].Trim()), Convert.ToInt32(unparsed[2].Trim()), Convert.ToInt32(unparsed[3].Trim())));
                }
                catch
                {
                    // Any failure inside the try, such as fewer than four fields or a non-numeric
                    // field, is replaced by this message naming the key and section; the inner
                    // exception is not attached.
                    throw new Exception("Malformed entry 'Trace(" + i + ")' in section '" + sec.Name + "'.");
                }
                i++;
            }
            system.TraceParameters = traces;
            return system;
        }
        
        /// <summary>
        /// Builds one CPXIniModule per section named module followed by a number below 1000.
        /// Sections numbered 1000 and up are left to GetCPIModules, and sections with non-numeric
        /// suffixes are skipped. Status and obsolescence filtering happen before any further
        /// parsing, so malformed entries in skipped modules never throw.
        /// </summary>
        private List<CPXIniModule> GetModules()
        {
            List<CPXIniModule> modules = new List<CPXIniModule>();

            //Select all sections starting of the type "module" and moving over these ...
            foreach (IniSection sec in iniFile.Sections.Where(x => x.Name.StartsWith("module")))
            {
                int moduleId;
                string text;
                string[] temps;

                CPXIniModule mod = new CPXIniModule();
                //... store the id, read from the section-name, if the id is not greater than 999 ...
                if (Int32.TryParse(sec.Name.Substring("module".Length), out moduleId) && moduleId < 1000)
                {
                    //... determine the status of the module
                    mod.Status = sec.ReadIntWithDefault("Status", 0);

                    //for standard catalogue read only modules with status 0
                    if (!developer && mod.Status != 0)
                        continue;
                    //If there is an entry called 'Obsolete' ...
                    text = sec.ReadKey("Obsolete");
                    // Version compares component by component numerically. Obsolete 4.3 therefore
                    // counts as older than 4.21 (minor 3 < 21) and is skipped, while 4.21.1 is
                    // newer and kept. new Version throws on text it cannot parse.
                    if (text != "")
                    {
                        //... create a actual version ...
                        mod.Obsolete = new Version(text);
                        //... and ignore it, if it is obsolete up to version 4.21
                        if (mod.Obsolete <= new Version("4.21"))
                            continue;
                    }



                    mod.Text = new CPXIniText();
                    mod.Type = new CPXIniText();
                    mod.Description = new CPXIniText();
                    mod.Code = sec.ReadIntWithDefault("Code", 0);
                    mod.Subcode = sec.ReadIntWithDefault("Subcode", 0);
                    //Support for different languages ...
                    foreach (string lang in languages)
                    {
                        mod.Type.Add(lang, sec.ReadKey("Type", lang).Trim('"'));
                        mod.Text.Add(lang, sec.ReadKey("Text", lang, false).Trim('"'));
                        mod.Description.Add(lang, sec.ReadKey("Description", lang).Trim('"'));
                    }

                    mod.OrderCode = sec.ReadKey("Ordercode").Trim('"');
                    mod.OrderText = sec.ReadKey("Ordertext").Trim('"');
                    mod.PartNumber = sec.ReadKey("TN").Trim('"');
                    mod.Bitmaps = new List<string>();
                    // The unnumbered Bitmap key is always added, even when empty, so Bitmaps has
                    // at least one element. Bitmap(1), Bitmap(2) and so on follow until the first
                    // empty one.
                    mod.Bitmaps.Add(sec.ReadKey("Bitmap").Trim('"'));
                    int i = 1;
                    while (true) {
                        text =sec.ReadKey("Bitmap("+i+")").Trim('"');
                        if (text == "")
                            break;
                        mod.Bitmaps.Add(text);
                        i++;
                    }
                    
                    // New SVG ID
                    mod.SVG = sec.ReadKey("SVG").Trim('"');

                    //... set the classid
                    mod.ClassID = sec.ReadIntWithDefault("Class",-1);
                    // 64 is used when MaxInputs is absent.
                    mod.MaxInputs = sec.ReadIntWithDefault("MaxInputs", 64);
                    text = sec.ReadKey("Family").Trim('"');
                    // Family sets two mutually exclusive flags: CPX sets only IsCPXModule, CPX-E
                    // sets only IsCPXEModule, and any other value or none leaves both false.
                    mod.IsCPXModule = text == "CPX";
                    mod.IsCPXEModule = text == "CPX-E";

                    mod.Channels = new List<CPXIniModuleChannel>();
                    i = 1;
                    while (true)
                    {
                        // Channel lines are read only in their gb variant and must be a quoted
                        // name followed by four integers.
                        text = sec.ReadKey("Channels(" + i + ")", "gb");
                        if (text == "") 
                        {
                            // A module without Channels(1) gets one placeholder channel named -
                            // with all four numbers 0, so Channels is never empty.
                            if (i == 1) //Instead of a single channel
                                text = "\"-\", 0, 0, 0, 0";
                            else   
                                break;
                        }

                        // Implemented, because of optional german text
                        if (!text.StartsWith("\"")) 
                            throw new Exception();

                        CPXIniText modText = new CPXIniText();
                        // For "Input", 1, 2, 3, 4 the first quote-comma pair is at index 6, so
                        // subtext is Input. Skipping its length plus 3 (opening quote, closing
                        // quote, comma) leaves " 1, 2, 3, 4". Without any quote-comma pair,
                        // IndexOf gives -1 and Substring throws.
                        string subtext = text.Substring(1, text.IndexOf("\",") - 1);
                        text = text.Substring(subtext.Length + 3);
                        modText.Add("gb", subtext.Trim());

                        // Both languages get the same text.
                        modText.Add("de", subtext.Trim());

                        // Fields past the fourth are ignored. Fewer than four throw
                        // IndexOutOfRangeException, which is not wrapped in a descriptive message
                        // here.
                        temps = text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        mod.Channels.Add(new CPXIniModuleChannel(
                            modText,
                            Convert.ToInt32(temps[0].Trim()),
                            Convert.ToInt32(temps[1].Trim()),
                            Convert.ToInt32(temps[2].Trim()),
                            Convert.ToInt32(temps[3].Trim())));
                        i++;
                    }

                    mod.AdditionalChannelInfo = new List<CPXIniModuleChannelAddress>();

                    // Channel(n) keys are read in two runs, one starting at 0 and one at 128, and
                    // each stops at its first missing index. A gap in the lower run therefore ends
                    // that run before 128.
                    int startoffset = 0;
                    while (true)
                    {
                        text = sec.ReadKey("Channel(" + startoffset + ")");
                        if (text == "")
                            break;

                        mod.AdditionalChannelInfo.Add(new CPXIniModuleChannelAddress(startoffset, Convert.ToInt32(text.Trim())));
                        startoffset++;
                    }
                    startoffset = 128;
                    while (true)
                    {
                        text = sec.ReadKey("Channel(" + startoffset + ")");
                        if (text == "")
                            break;

                        mod.AdditionalChannelInfo.Add(new CPXIniModuleChannelAddress(startoffset, Convert.ToInt32(text.Trim())));
                        startoffset++;
                    }

                    //Read the defaltparameters
                    mod.ParamBytes = sec.ReadIntWithDefault("ParamBytes",-1);
                    text = sec.ReadKey("ParamDefaults");
                    temps = text.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // With ParamBytes absent, the array is sized to the number of hex tokens in
                    // ParamDefaults. With ParamBytes set, the array has exactly that length and
                    // positions past the last token stay 0, so ParamBytes 4 with 01 02 gives {1,
                    // 2, 0, 0}.
                    if (mod.ParamBytes<0)
                    {
                        //old parameter
                        mod.ParamDefaults = new byte[temps.Length];
                    }
                    else
                    {
                        //new parameter
                        mod.ParamDefaults = new byte[mod.ParamBytes];
                    }
                    for (int j = 0; j < temps.Length; j++)
                        mod.ParamDefaults[j] = Convert.ToByte(temps[j], 16);

                    // Param(i) entries carry five integers, one more than SysParam and Trace
                    // entries, and use the five-argument CPXIniParamAddress constructor; failures
                    // are rethrown with the key and section name.
                    mod.ParamAddresses = new List<CPXIniParamAddress>();

                    //Move through all params beginning with the index 1 ...
                    i = 1;
                    while (true)
                    {
                        try
                        {
                            text = sec.ReadKey("Param(" + i + ")");
                            if (text == "") break;
                            temps = text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            mod.ParamAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.Param, Convert.ToInt32(temps[0].Trim()), Convert.ToInt32(temps[1].Trim()), Convert.ToInt32(temps[2].Trim()), Convert.ToInt32(temps[3].Trim()), Convert.ToInt32(temps[4].Trim())));
                        }
                        catch
                        {
                            throw new Exception("Malformed entry 'Param(" + i + ")' in section '" + sec.Name + "'.");
                        }
                        i++;

                    }

                    // ReadOnly entries use the same five-field layout and are tagged with the
                    // Param group, not a group of their own.
                    mod.ReadOnlyParamAddresses = new List<CPXIniParamAddress>();

                    //Move through all params beginning with the index 1 ...
                    i = 1;
                    while (true)
                    {
                        try
                        {
                            text = sec.ReadKey("ReadOnly(" + i + ")");
                            if (text == "") break;
                            temps = text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            mod.ReadOnlyParamAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.Param, Convert.ToInt32(temps[0].Trim()), Convert.ToInt32(temps[1].Trim()), Convert.ToInt32(temps[2].Trim()), Convert.ToInt32(temps[3].Trim()), Convert.ToInt32(temps[4].Trim())));
                        }
                        catch
                        {
                            throw new Exception("Malformed entry 'ReadOnly(" + i + ")' in section '" + sec.Name + "'.");
                        }
                        i++;

                    }

                    // SysParam entries have four fields and are tagged ParamS.
                    mod.SysParamAddresses = new List<CPXIniParamAddress>();

                    //Move through all params beginning with the index 1 ...
                    i = 1;
                    while (true)
                    {
                        try
                        {
                            text = sec.ReadKey("SysParam(" + i + ")");
                            if (text == "") break;
                            temps = text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            mod.SysParamAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.ParamS, Convert.ToInt32(temps[0].Trim()), Convert.ToInt32(temps[1].Trim()), Convert.ToInt32(temps[2].Trim()), Convert.ToInt32(temps[3].Trim())));
                        }
                        catch
                        {
                            throw new Exception("Malformed entry 'SysParam(" + i + ")' in section '" + sec.Name + "'.");
                        }
                        i++;

                    }

                    mod.ExcludeFrom = new List<string>();
                    // $_exclude_from is a comma-separated list: each item is trimmed and empty
                    // items are dropped, so a, b,,c gives a, b and c.
                    text = sec.ReadKey("$_exclude_from");
                    if (text.Length > 0)
                    {
                        temps = text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        foreach (string groupId in temps)
                        {
                            mod.ExcludeFrom.Add(groupId.Trim());
                        }
                    }


                    modules.Add(mod);

                }
            }
            return modules;
        }

        /// <summary>
        /// Builds CP modules from module sections numbered 1000 to 1999 and stores the id minus
        /// 1000, so module1005 becomes 5. Unlike GetModules, neither Status nor Obsolete filters
        /// anything here, and Obsolete is only recorded.
        /// </summary>
        private List<CPXIniCPModule> GetCPIModules()
        {
            List<CPXIniCPModule> modules = new List<CPXIniCPModule>();

            //Select all sections starting of the type "module" and moving over these ...
            foreach (IniSection section in this.iniFile.Sections.FindAll(section => section.Name.StartsWith("module")))
            {
                int moduleId;
                string text;
                string[] temps;
                int i;

                CPXIniCPModule cpModule = new CPXIniCPModule();
                //... store the id, read from the section-name ...
                if (Int32.TryParse(section.Name.Substring("module".Length), out moduleId))
                {
                    cpModule.Id = moduleId;

                    if (cpModule.Id >= 1000 && cpModule.Id <= 1999)
                    {
                        cpModule.Id = cpModule.Id - 1000;
                        cpModule.Text = new CPXIniText();
                        foreach (string lang in languages)
                            cpModule.Text.Add(lang, section.ReadKey("Text", lang, false).Trim('\"'));

                        // Id 0 (section module1000) keeps only its texts. No channel or parameter
                        // list is read, so Channel and ParamAddresses stay unset for it.
                        if (cpModule.Id == 0)
                        {
                            modules.Add(cpModule);
                            continue;
                        }


                        text = section.ReadKey("Obsolete");
                        if (text != "")
                        {
                            //... create a actual version ...
                            cpModule.Obsolete = new Version(text);
                        }
                        // Exactly one channel is read, from Channels(1). There is no placeholder,
                        // so an empty value fails the quote check below and throws.
                        text = section.ReadKey("Channels(1)", "gb");

                        // Implemented, because of optional german text
                        if (!text.StartsWith("\"")) 
                            throw new Exception();

                        CPXIniText modText = new CPXIniText();
                        string subtext = text.Substring(1, text.IndexOf("\",") - 1);
                        text = text.Substring(subtext.Length + 3);
                        modText.Add("gb", subtext.Trim());

                        // The gb value is parsed a second time and its name stored under de, so
                        // both languages hold the same text; text ends up as the four numeric
                        // fields either way.
                        text = section.ReadKey("Channels(1)", "gb");
                        subtext = text.Substring(1, text.IndexOf("\",") - 1);
                        text = text.Substring(subtext.Length + 3);
                        modText.Add("de", subtext.Trim());

                        temps = text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        cpModule.Channel = new CPXIniModuleChannel(
                            modText,
                            Convert.ToInt32(temps[0].Trim()),
                            Convert.ToInt32(temps[1].Trim()),
                            Convert.ToInt32(temps[2].Trim()),
                            Convert.ToInt32(temps[3].Trim()));
                        // Param(i) entries follow the same five-field layout and error wrapping as
                        // in GetModules.
                        cpModule.ParamAddresses = new List<CPXIniParamAddress>();

                        //Move through all params beginning with the index 1 ...
                        i = 1;
                        while (true)
                        {
                            try
                            {
                                text = section.ReadKey("Param(" + i + ")");
                                if (text == "") break;
                                temps = text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                cpModule.ParamAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.Param, Convert.ToInt32(temps[0].Trim()), Convert.ToInt32(temps[1].Trim()), Convert.ToInt32(temps[2].Trim()), Convert.ToInt32(temps[3].Trim()), Convert.ToInt32(temps[4].Trim())));
                            }
                            catch
                            {
                                throw new Exception("Malformed entry 'Param(" + i + ")' in section '" + section.Name + "'.");
                            }
                            i++;

                        }

                        modules.Add(cpModule);
                    }
                }
            }


            return modules;
        }

        /// <summary>
        /// Parses every section of one parameter group into CPXIniParameter objects, choosing
        /// sections by name prefix. The Param group takes param sections that are not params,
        /// paramt or paramc, so param12 is included and params3 is not. The number after the prefix
        /// becomes the Id.
        /// </summary>
        private List<CPXIniParameter> GetParameters(CPXIniParameterGroup group)
        {
            string[] temps;
            List<IniSection> parameterSections;
            string prefix;
            List<CPXIniParameter> parameters;

            switch (group)
            {
                case CPXIniParameterGroup.ParamS:
                    parameterSections = iniFile.Sections.FindAll(s => s.Name.StartsWith("params"));
                    prefix = "params";
                    break;
                case CPXIniParameterGroup.ParamT:
                    parameterSections = iniFile.Sections.FindAll(s => s.Name.StartsWith("paramt"));
                    prefix = "paramt";
                    break;
                case CPXIniParameterGroup.ParamC:
                    parameterSections = iniFile.Sections.FindAll(s => s.Name.StartsWith("paramc"));
                    prefix = "paramc";
                    break;
                case CPXIniParameterGroup.Param:
                default:
                    parameterSections = iniFile.Sections.FindAll(s => !(s.Name.StartsWith("params") | s.Name.StartsWith("paramt") | s.Name.StartsWith("paramc")) && s.Name.StartsWith("param"));
                    prefix = "param";
                    break;
            }

            parameters = new List<CPXIniParameter>();


            //Move over all parameter sections
            foreach (IniSection section in parameterSections)
            {
                CPXIniParameter parameter = new CPXIniParameter();
                parameter.Text = new CPXIniText();

                //Read the index of the parameter from the suffix of the section header 
                try
                {
                    // A section with no numeric suffix, such as one named just param, makes the
                    // conversion throw and is skipped by the catch below.
                    parameter.Id = Convert.ToInt32(section.Name.Substring(prefix.Length));
                }
                catch
                {
                    //If the suffix is no number, the section is skipped
                    continue;
                }

                //Read the name of the parameter
                foreach (string lang in languages)
                {
                    parameter.Text.Add(lang, section.ReadKey("Text", lang, false).Trim('"'));
                }

                //Read the format of the parameter
                parameter.Format = (CPXIniParamFormat)Convert.ToInt32(section.ReadKey("Format", null, false));

                // Sub-parameter
                parameter.SubParameterAddresses = new List<CPXIniParamAddress>();
                // Sub-parameter entries Param(j) use the five-field layout of module Param
                // entries.
                int j = 1;
                string text;
                while (true)
                {
                    try
                    {
                        text = section.ReadKey("Param(" + j + ")");
                        if (text == "") break;
                        temps = text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        parameter.SubParameterAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.Param, Convert.ToInt32(temps[0].Trim()), Convert.ToInt32(temps[1].Trim()), Convert.ToInt32(temps[2].Trim()), Convert.ToInt32(temps[3].Trim()), Convert.ToInt32(temps[4].Trim())));
                    }
                    catch
                    {
                        throw new Exception("Malformed entry 'Param(" + j + ")' in section '" + section.Name + "'.");
                    }
                    j++;
                }

                //Read the range constraint
                try
                {
                    // Range rules: an empty value means the module supplies the range, and a
                    // single number is a default with a module-based range. A default followed by
                    // a space and min-max gives a parameter-based range. So 5 0-10 gives Default
                    // 5, RangeMin 0 and RangeMax 10, and 0 -100-100 gives RangeMin -100 and
                    // RangeMax 100.
                    text = section.ReadKey("Range");
                    //If there is no Range-Entry, the range is provided by the hosting module
                    if (text == "")
                    {
                        // Default is left unchanged in this case.
                        parameter.RangeType = CPXIniParamRangeType.ModuleBased;
                    }
                    else
                    { 
                        text = text.Trim();
                        //If a second value follows the default, the limits are given
                        if (text.Contains(" "))
                        {
                            parameter.RangeType = CPXIniParamRangeType.ParameterBased;

                            //Get the possible default value ...
                            parameter.Default = Convert.ToInt64(text.Substring(0, text.IndexOf(' ')));

                            // After this, text holds only the min-max part. A leading minus
                            // belongs to the lower limit, so the separator is searched from index
                            // 1: in -100--50 it is at index 4, giving -100 and -50.
                            text = text.Substring(text.IndexOf(' ')).Trim();

                            //... if the lower limit is negative ...
                            if (text.StartsWith("-"))
                            {
                                //... store the lower limit ...
                                parameter.RangeMin = Convert.ToInt64(text.Substring(0, text.IndexOf('-', 1)));
                                //... and the upper limit ...
                                parameter.RangeMax = Convert.ToInt64(text.Substring(text.IndexOf('-', 1) + 1));

                            }
                            else
                            {
                                // With a non-negative lower limit, splitting on minus yields the
                                // two limits directly, so 0-255 gives 0 and 255.
                                temps = text.Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                parameter.RangeMin = Convert.ToInt64(temps[0].Trim());
                                parameter.RangeMax = Convert.ToInt64(temps[1].Trim());
                            }
                        }
                        else
                        {
                            //the range is based on the hosting module, but the default is provided
                            parameter.RangeType = CPXIniParamRangeType.ModuleBased;
                            parameter.Default = Convert.ToInt64(text);
                        }
                    }
                }
                catch
                {
                    // Any range failure, including a missing second limit, is reported with this
                    // message; the original exception is not attached.
                    throw new Exception("Parsing error in 'Range' of '" + section.Name + "'.");
                }

                //Read the unit of the parameter
                try
                {
                    text = section.ReadKey("Unit");
                    if (text != "")
                    {
                        temps = text.Split(new char[] { ',' });
                        // Units is the lazily built unit list, so the first parameter with a Unit
                        // entry triggers GetUnits. The entry needs five comma-separated integers.
                        // List.Find returns null when no unit has the first one as id, and the
                        // address is then created with a null unit.
                        if (text != "")
                            parameter.UnitAddress = new CPXIniUnitAddress(Units.Find(u => u.Id == Convert.ToInt32(temps[0])), Convert.ToInt32(temps[1]), Convert.ToInt32(temps[2]), Convert.ToInt32(temps[3]), Convert.ToInt32(temps[4]));
                    }
                }
                catch
                {
                    throw new Exception("Parsing error in 'Unit' of '" + section.Name + "'.");
                }


                //Read the text number of the parameter
                text = section.ReadKey("PrmText");
                // -1 records that the section has no PrmText key.
                if (text == "")
                    parameter.TextNumber = -1;
                else
                    parameter.TextNumber = Convert.ToInt32(text);

                parameters.Add(parameter);
            }
            return parameters;
        }
        
        /// <summary>
        /// Builds one CPXIniParamText table per prmtext section with a numeric suffix. Entry
        /// indices need not be contiguous: each Text(i) is probed in the first language only, and
        /// the scan continues across up to five consecutive missing indices. Only the indices found
        /// are then read in every language.
        /// </summary>
        private List<CPXIniParamText> GetParameterTexts()
        {
            List<CPXIniParamText> tables = new List<CPXIniParamText>();
            //move over all parameter-text-tables determined through the prefix 'prmtext'
            foreach (IniSection section in iniFile.Sections.FindAll(section => section.Name.StartsWith("prmtext")))
            {
                int j = 0;
                int parsedprmTextNumber;
                CPXIniParamText table = new CPXIniParamText();
                var validIndices = new System.Collections.Generic.List<uint>();
                //Determine the section number from the section name.
                if (Int32.TryParse(section.Name.Substring("PrmText".Length), out parsedprmTextNumber))
                {
                    table.Id = parsedprmTextNumber;

                    validIndices.Clear();
                    uint i = 0;
                    while (true) 
                    {
                        var text = section.ReadKey("Text(" + i + ")", languages[0]);
                        if (text == "") {
                            // j counts consecutive misses before this one, and the post-increment
                            // compares the old value, so the sixth consecutive miss ends the scan.
                            // With Text(0) to Text(2) present and Text(3) to Text(8) missing, the
                            // loop stops at i = 8, and Text(9) is never probed.
                            if (j++ >= 5)
                                break;
                        } else 
                        {
                            validIndices.Add(i);
                            j = 0;
                        }
                        i++;
                    }
                    table.Items = new List<CPXIniParamTextEntry>();
                    foreach (uint idx in validIndices)
                    {
                        var text = new CPXIniText();
                        foreach (var lang in languages)
                        {
                            text.Add(lang, section.ReadKey("Text(" + idx + ")", lang, false).Trim('"'));
                        }
                        // Each entry keeps its own index, so gaps in the numbering are preserved
                        // in Items.
                        table.Items.Add(new CPXIniParamTextEntry(idx, text));
                    }
                    tables.Add(table);
                }

            }
            return tables;
        }

        /// <summary>
        /// Collects error texts from section errorcodes for indices from start (inclusive) to stop
        /// (exclusive). An index is kept only if its first-language text is non-empty. First throws
        /// if the section is missing.
        /// </summary>
        private List<CPXIniError> GetErrorTexts(int start, int stop)
        {
            List<CPXIniError> texts = new List<CPXIniError>();
            CPXIniError error;
            string text;
            IniSection section = iniFile.Sections.First(x => x.Name == "errorcodes");
            //Move over all error codes determined by the parameter start and stop
            for (int i = start; i < stop; i++)
            {
                text = section.ReadKey("Text(" + i + ")", languages[0]);
                if (text != "")
                {
                    error = new CPXIniError();
                    error.Id = i;
                    error.Messages = new CPXIniText();
                    for (int j = 0; j < languages.Length; j++)
                    {
                        // Indexer assignment sets or replaces the entry for each language; Add
                        // would throw on a repeated key.
                        error.Messages[languages[j]] = section.ReadKey("Text(" + i + ")", languages[j], false).Trim('"');
                    }
                    texts.Add(error);

                }
            }
            return texts;
        }

        /// <summary>
        /// Builds one CPXIniChannel per section named channel with a numeric suffix; other
        /// channel-prefixed sections are skipped. Unit, Text and Format are each optional.
        /// </summary>
        private List<CPXIniChannel> GetChannels()
        {
            string text;
            int channelId;
            List<CPXIniChannel> channels = new List<CPXIniChannel>();
            CPXIniChannel c;
            CPXIniText channelText;
            string[] temps;

            foreach (IniSection section in iniFile.Sections.FindAll(section => section.Name.StartsWith("channel")))
            {

                if (Int32.TryParse(section.Name.Substring("Channel".Length), out channelId))
                {
                    c = new CPXIniChannel(channelId);

                    //Read the unit of the channel
                    text = section.ReadKey("Unit");
                    temps = text.Split(new char[] { ',' });
                    // Unit is read as for parameters: five integers, with the first resolved
                    // against Units and a null unit when no id matches. Conversion failures here
                    // are not wrapped in a descriptive message.
                    if (text != "")
                        c.UnitAddress = new CPXIniUnitAddress(Units.Find(u => u.Id == Convert.ToInt32(temps[0])) , Convert.ToInt32(temps[1]), Convert.ToInt32(temps[2]), Convert.ToInt32(temps[3]), Convert.ToInt32(temps[4]));

                    text = section.ReadKey("Text", "gb");
                    // Texts are set only when the gb text exists. In that case every language is
                    // read and stripped of whitespace and double quotes.
                    if (text != "")
                    {
                        channelText = new CPXIniText();
                        foreach (var language in this.languages)
                        {
                            channelText.Add(language, section.ReadKey("Text", language, false).Trim().Trim('\"'));
                        }
                        c.SetText(channelText);
                    }
                    
                    //Configure the possible format
                    text = section.ReadKey("Format");
                    if (text != "")
                    {
                        c.Format = (CPXIniParamFormat)Int32.Parse(text);
                        // HasFormat tells an absent Format key apart from a stored format value of
                        // 0. Int32.Parse throws on a non-numeric value.
                        c.HasFormat = true;
                    }
                channels.Add(c);
                }
            }
            return channels;
        }

        /// <summary>
        /// Builds one CPXIniUnit per section named unit with a numeric suffix, gathering Unit(0),
        /// Unit(1) and so on until the first empty value. A section without Unit(0) yields a unit
        /// with an empty info list.
        /// </summary>
        private List<CPXIniUnit> GetUnits()
        {
            string text;
            string[] temps;
            int unitId;
            List<CPXIniUnit> units = new List<CPXIniUnit>();
            //Move over all units determined by the prefix 'unit'
            foreach (IniSection section in iniFile.Sections.FindAll(section => section.Name.StartsWith("unit")))
            {
                if (Int32.TryParse(section.Name.Substring("Unit".Length), out unitId))
                {
                    List<CPXIniUnitInfo> info = new List<CPXIniUnitInfo>();

                    int i = 0;
                    while (true)
                    {
                        text = section.ReadKey("Unit(" + i + ")");
                        if (text == "")
                            break;
                        // Splitting on every comma means a label containing a comma is cut at its
                        // first comma.
                        temps = text.Split(new char[] {','});
                        // The first three fields are integers and the fourth is a label trimmed of
                        // whitespace and double quotes, so 1,0,3,"mm" gives 1, 0, 3 and mm; fields
                        // past the fourth are ignored.
                        info.Add(new CPXIniUnitInfo(unitId, Convert.ToInt32(temps[0]), Convert.ToInt32(temps[1]),Convert.ToInt32(temps[2]), temps[3].Trim().Trim("\"".ToCharArray())));
                        i++;
                    }
                    units.Add(new CPXIniUnit(unitId, info));
                }
 
            }
            return units;
        }
    }     
}
