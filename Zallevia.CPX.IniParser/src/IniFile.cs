using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zallevia.CPX.IniParser
{
    /// <summary>
    /// A plain INI reader. The whole stream is read in the constructor and left open. Lines
    /// starting with ';' are comments; a key line is split at its first '='.
    /// </summary>
    public class IniFile
    {
        public List<IniSection> Sections { get; private set; }

        public IniFile(Stream stream)
        {
            Sections = new List<IniSection>();
            IniSection section = null;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = new IniSection(line.Substring(1, line.Length - 2).Trim());
                        Sections.Add(section);
                    }
                    else if (section != null && !line.StartsWith(";") && eq >= 0)
                    {
                        section.Add(line.Substring(0, eq), line.Substring(eq + 1));
                    }
                }
            }
        }
    }

    /// <summary>
    /// One section of an IniFile. The name is stored in lower case, keys are compared without
    /// case and the first of two equal keys wins. Values are trimmed and keep their quotes.
    /// </summary>
    public class IniSection
    {
        private readonly Dictionary<string, string> keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Name { get; private set; }

        public IniSection(string name)
        {
            Name = name.ToLowerInvariant();
        }

        internal void Add(string key, string value)
        {
            key = key.Trim();
            if (!keys.ContainsKey(key))
                keys.Add(key, value.Trim());
        }

        /// <summary>
        /// With a language, "key.language" is read first and the plain key when that is missing.
        /// A missing key reads as "". The last argument is accepted and not used.
        /// </summary>
        public string ReadKey(string key, string language = null, bool reserved = true)
        {
            string value;
            if (language != null && keys.TryGetValue(key + "." + language, out value))
                return value;
            return keys.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// A missing key or one that is no decimal number gives the default.
        /// </summary>
        public int ReadIntWithDefault(string key, int def)
        {
            int value;
            return Int32.TryParse(ReadKey(key), out value) ? value : def;
        }
    }
}
