// Stand-in for I2 Localization's ScriptLocalization: looks a term up in the current language.
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        /// <summary>Empty when the term has no text in the current language.</summary>
        public static string Get(string term, bool fixForRTL)
        {
            string translation;
            TryGet(term, out translation, fixForRTL);
            return translation;
        }

        /// <summary>The table holds no right-to-left language, so fixForRTL changes nothing.</summary>
        public static bool TryGet(string term, out string translation, bool fixForRTL)
        {
            translation = string.Empty;
            LanguageSource source = LocalizationManager.Source;
            return source != null && source.TryGetTranslation(term, LocalizationManager.CurrentLanguage, out translation);
        }
    }
}
