// Stand-in for the I2 Localization package (LocalizationManager, ScriptLocalization): terms are read
// from the plain data file the game ships (Localization/Terms.tsv beside the program). Not the package.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static Dictionary<string, string> mTerms;

        public static string CurrentLanguageCode { get; set; } = "en";

        /// <summary>
        /// The game ships English only: every language reads the English text.
        /// </summary>
        internal static Dictionary<string, string> Terms
        {
            get
            {
                if (mTerms == null)
                {
                    string lPath = Path.Combine(AppContext.BaseDirectory, "Localization", "Terms.tsv");
                    mTerms = File.ReadLines(lPath).Where(l => l.Contains('\t') && !l.StartsWith("#"))
                        .Select(l => l.Split('\t'))
                        .ToDictionary(p => p[0], p => p[1].Replace("\\n", "\n"));
                }
                return mTerms;
            }
        }

        /// <summary>
        /// The ISO code of a language given by its English name ("English" gives "en"); null for
        /// a name no language has.
        /// </summary>
        public static string GetLanguageCode(string aLanguageName)
        {
            return CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .FirstOrDefault(c => c.EnglishName == aLanguageName)?.TwoLetterISOLanguageName;
        }

        public static string GetTranslation(string aTerm)
        {
            return aTerm != null && Terms.TryGetValue(aTerm, out string lText) ? lText : null;
        }
    }

    public static class ScriptLocalization
    {
        /// <summary>
        /// Null for a term the game does not ship.
        /// </summary>
        public static string Get(string aTerm)
        {
            return LocalizationManager.GetTranslation(aTerm);
        }
    }
}
