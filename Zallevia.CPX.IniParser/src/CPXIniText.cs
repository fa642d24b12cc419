/*
 * Holds one text per language code. ToString returns the entry for a language fixed on first use:
 * de when the UI culture's two-letter code is de, otherwise gb. A missing entry throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Threading;

namespace Zallevia.CPX.IniParser
{
    public class CPXIniText : Dictionary<string, string>
    {
        private static string _currentLanguage = string.Empty;

        private static string currentLanguage
        {
            get
            {
                if (_currentLanguage == string.Empty)
                    if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de")
                        _currentLanguage = "de";
                    else
                        _currentLanguage = "gb";

                return _currentLanguage;
            }
        }
        public override string ToString()
        {
            return this[currentLanguage];
        }
    }
}
