// Stand-in for I2 Localization's LocalizationManager: the current language and the term source read from Resources/I2Languages.
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private const string SourcePath = "I2Languages";

        private static LanguageSource _source;
        private static string _currentLanguage;

        internal static LanguageSource Source
        {
            get
            {
                if (_source == null)
                {
                    _source = Resources.Load<LanguageSource>(SourcePath);
                }
                return _source;
            }
        }

        /// <summary>Until set, the first language of the source.</summary>
        public static string CurrentLanguage
        {
            get
            {
                if (_currentLanguage == null && Source != null && Source.languages.Count > 0)
                {
                    _currentLanguage = Source.languages[0].name;
                }
                return _currentLanguage;
            }
            set { _currentLanguage = value; }
        }

        /// <summary>Empty for a language the source does not hold.</summary>
        public static string GetLanguageCode(string language)
        {
            int index = Source != null ? Source.GetLanguageIndex(language) : -1;
            return index >= 0 ? Source.languages[index].code : string.Empty;
        }
    }
}
