/*
 * Fixes the four languages the app supports, the place where the chosen culture is stored, and a
 * test for whether a culture name belongs to a supported language. The settings window uses these
 * values to fill and highlight its choices and to save the user's choice.
 */
using System;
using System.IO;

namespace Spi4000App
{
    public static class LanguageData
    {
        /// <summary>
        /// Both paths are built again from App.AppDataPath on each access, so a change to that
        /// value shows up in later reads.
        /// </summary>
        public static string LanguageSettingDirectory => Path.Combine(App.AppDataPath, "Config");

        public static string LanguageSettingPath => Path.Combine(LanguageSettingDirectory, "LanguageSetting-F503-407A-A1F1-03B876321E77.txt");

        public static readonly string EnglishDefault = "en-US";
        public static readonly string EnglishDefaultWithOutCulture = "en-";
        public static readonly string SpanishDefault = "es-MX";
        public static readonly string SpanishDefaultWithOutCulture = "es-";
        public static readonly string FrenchDefault = "fr-CA";
        public static readonly string FrenchDefaultWithOutCulture = "fr-";
        public static readonly string GermanDefault = "de-DE";
        public static readonly string GermanDefaultWithOutCulture = "de-";

        /// <summary>
        /// The match is by prefix, including the hyphen. "en-GB" and "es-ES" pass; the neutral "en"
        /// and "pt-BR" do not. A null argument throws, because StartsWith is called on it.
        /// </summary>
        public static bool IsUsedByApp(string languageAnCultureName)
        {
            bool result = false;
            if (languageAnCultureName.StartsWith(EnglishDefaultWithOutCulture) || languageAnCultureName.StartsWith(SpanishDefaultWithOutCulture) || languageAnCultureName.StartsWith(FrenchDefaultWithOutCulture) || languageAnCultureName.StartsWith(GermanDefaultWithOutCulture))
            {
                result = true;
            }
            return result;
        }
    }
}
