// Stand-in for the I2 Localization term source (I2.Loc.LanguageSource): a component holding the languages and the term table.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public class LanguageSource : MonoBehaviour
    {
        [Serializable]
        public class LanguageData
        {
            public string name;
            public string code;
        }

        /// <summary>One term ("Category|text") with its text per language, in the order of languages.</summary>
        [Serializable]
        public class TermData
        {
            public string term;
            public string[] texts;
        }

        public List<LanguageData> languages = new List<LanguageData>();
        public List<TermData> terms = new List<TermData>();

        private Dictionary<string, TermData> _termMap;

        /// <summary>Terms are kept without surrounding blanks.</summary>
        public static void ValidateFullTerm(ref string term)
        {
            term = term.Trim();
        }

        public int GetLanguageIndex(string language)
        {
            return languages.FindIndex(l => l.name == language);
        }

        /// <summary>False when the term or its text in that language is missing or empty.</summary>
        public bool TryGetTranslation(string term, string language, out string translation)
        {
            translation = string.Empty;
            if (_termMap == null)
            {
                _termMap = new Dictionary<string, TermData>();
                foreach (TermData data in terms)
                {
                    _termMap[data.term] = data;
                }
            }

            TermData termData;
            int index = GetLanguageIndex(language);
            if (index < 0 || !_termMap.TryGetValue(term, out termData) || termData.texts == null || index >= termData.texts.Length
                || string.IsNullOrEmpty(termData.texts[index]))
            {
                return false;
            }

            translation = termData.texts[index];
            return true;
        }
    }
}
