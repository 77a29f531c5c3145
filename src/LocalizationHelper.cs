/*
 * Wraps the I2 localization manager: it maps ELLanguage values to language names, switches the
 * current language and notifies registered ILocalized objects. Text is translated under keys of
 * the form "Category|text". Get applies Options.Language on first use and returns numbers and
 * empty text untouched. It tries the requested category first, then each category in turn, and
 * otherwise returns the original text, optionally logging each untranslated key once to a file.
 * The month helpers localize full and short month names from the PhysUnits category.
 */
using System.Collections.Generic;
using System.IO;
using System;



public static class LocalizationHelper
{
    public static string FullMonthNameToString(DateTime dateTime)
    {
        // DateTime.Month is always between 1 and 12, so the empty-string default is never reached.
        switch (dateTime.Month)
        {
            case 1:     return SystemClassExtension.Localize("January", ELCategory.PhysUnits);
            case 2:     return SystemClassExtension.Localize("February", ELCategory.PhysUnits);
            case 3:     return SystemClassExtension.Localize("March", ELCategory.PhysUnits);
            case 4:     return SystemClassExtension.Localize("April", ELCategory.PhysUnits);
            case 5:     return SystemClassExtension.Localize("May", ELCategory.PhysUnits);
            case 6:     return SystemClassExtension.Localize("June", ELCategory.PhysUnits);
            case 7:     return SystemClassExtension.Localize("July", ELCategory.PhysUnits);
            case 8:     return SystemClassExtension.Localize("August", ELCategory.PhysUnits);
            case 9:     return SystemClassExtension.Localize("September", ELCategory.PhysUnits);
            case 10:    return SystemClassExtension.Localize("October", ELCategory.PhysUnits);
            case 11:    return SystemClassExtension.Localize("November", ELCategory.PhysUnits);
            case 12:    return SystemClassExtension.Localize("December", ELCategory.PhysUnits);
            default:    return string.Empty;
        }
    }

    public static string MonthToString(DateTime dateTime)
    {
        switch (dateTime.Month)
        {
            case 1:     return SystemClassExtension.Localize("Jan", ELCategory.PhysUnits);
            case 2:     return SystemClassExtension.Localize("Feb", ELCategory.PhysUnits);
            case 3:     return SystemClassExtension.Localize("Mar", ELCategory.PhysUnits);
            case 4:     return SystemClassExtension.Localize("Apr", ELCategory.PhysUnits);
            case 5:     return SystemClassExtension.Localize("May", ELCategory.PhysUnits);
            case 6:     return SystemClassExtension.Localize("Jun", ELCategory.PhysUnits);
            case 7:     return SystemClassExtension.Localize("Jul", ELCategory.PhysUnits);
            case 8:     return SystemClassExtension.Localize("Aug", ELCategory.PhysUnits);
            case 9:     return SystemClassExtension.Localize("Sep", ELCategory.PhysUnits);
            case 10:    return SystemClassExtension.Localize("Oct", ELCategory.PhysUnits);
            case 11:    return SystemClassExtension.Localize("Nov", ELCategory.PhysUnits);
            case 12:    return SystemClassExtension.Localize("Dec", ELCategory.PhysUnits);
            default:    return string.Empty;
        }
    }

    /// <summary>
    /// Set after the first Get or TryGet applies Options.Language; SetLanguage alone does not set
    /// it.
    /// </summary>
    private static bool _initialized = false;

    public static bool Enabled = true;
    /// <summary>
    /// True only for Russian and Ukrainian, and set in SetLanguage.
    /// </summary>
    public static bool ComplexPlural = false;
    private static string _currentLanguageCode;
    /// <summary>
    /// LanguageName and LanguageByName index this array by (int)ELLanguage. Entries must therefore
    /// follow the enum's numeric order and be the language names passed to I2.
    /// </summary>
    public static string[]  LanguageNames = {"English", "German", "Russian", "Ukrainian", "Chinese (Simplified)", "Japanese", "Chinese (Traditional)", "Polish", "Spanish", "French"};
    public static ELLanguage[] LanguageOrder = {ELLanguage.English, ELLanguage.German, ELLanguage.French, ELLanguage.Spanish, ELLanguage.Polish, ELLanguage.Russian, ELLanguage.Ukrainian, ELLanguage.Japanese, ELLanguage.ChineseSimplified, ELLanguage.ChineseTraditional};


    /// <summary>
    /// Holds strong references, so registrants stay alive until they are unregistered. They receive
    /// LocalizationChanged only when the I2 language actually changes.
    /// </summary>
    private static readonly HashSet<ILocalized> _localized = new HashSet<ILocalized>();
    /// <summary>
    /// Caches each category's ToString result for building lookup keys.
    /// </summary>
    private static readonly Dictionary<ELCategory, string> _categoryNameMap = new Dictionary<ELCategory, string>();

    public static void RegisterLocalized(ILocalized localized)
    {
        _localized.Add(localized);
    }

    public static void UnregisterLocalized(ILocalized localized)
    {
        _localized.Remove(localized);
    }

    public static void CheckRegistrants()
    {
        string message = "LocalizationHelper: " + _localized.Count + " registrants";
        foreach (ILocalized obj in _localized)
        {
            message += "\n\t" + obj;
        }

        Debug.Log(message);
    }

    public static void SetLanguage(ELLanguage newLanguage)
    {
        // ComplexPlural and the language code are updated even when the language is unchanged. The
        // early return only skips reassigning the I2 language and notifying registrants.
        ComplexPlural = newLanguage == ELLanguage.Russian || newLanguage == ELLanguage.Ukrainian;
        _currentLanguageCode = I2.Loc.LocalizationManager.GetLanguageCode(LanguageName(newLanguage));
        var langText = LanguageName(newLanguage);
        if (I2.Loc.LocalizationManager.CurrentLanguage == langText)
        {
            return;
        }

        I2.Loc.LocalizationManager.CurrentLanguage = langText;
        foreach (var l in _localized)
        {
            l.LocalizationChanged();
        }
    }

    public static ELLanguage Language()
    {
        return LanguageByName(I2.Loc.LocalizationManager.CurrentLanguage);
    }

    public static string LanguageName(ELLanguage lang)
    {
        return LanguageNames[(int) lang];
    }

    public static string LanguageCode
    {
        get { return _currentLanguageCode; }
    }

    public static ELLanguage LanguageByName(string languageName)
    {
        // English is returned when no name matches, including for null.
        ELLanguage result = ELLanguage.English;
        for (int i = 0, iLen = LanguageNames.Length; i != iLen; ++i)
        {
            string name = LanguageNames[i];
            if (languageName == name)
            {
                result = (ELLanguage) i;
                break;
            }
        }

        return result;
    }

    private static string _categoryName(ELCategory category)
    {
        string name = _categoryNameMap.ContainsKey(category) ? _categoryNameMap[category] : null;
        if (name == null)
        {
            name = category.ToString();
            _categoryNameMap.Add(category, name);
        }

        return name;
    }

    public static string Get(string text, ELCategory category)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        if (!Enabled)
        {
            return text;
        }

        // The first call applies the saved option language, which can notify registrants before
        // any translation is returned.
        if (!_initialized)
        {
            // Smart initialization of localization engine
            SetLanguage(Options.Language);
            _initialized = true;
        }

        // Text made only of digits and dots, such as "3.14" or "1.2.3", is returned as is. "3a"
        // stops the scan at index 1 and is translated normally. Text starting with a dot is not
        // filtered.
        if (Char.IsDigit(text[0]))
        {
            int index = 1;
            for (; index < text.Length; ++index)
            {
                if (!Char.IsDigit(text[index]) && text[index] != '.') // pre-filter numbers
                    break;
            }

            if (index == text.Length) // this text is a number only
                return text;
        }

        // Example: text "Fuel" in category PhysUnits is first looked up under the key
        // "PhysUnits|Fuel".
        string fullText = _categoryName(category) + "|" + text;

        string translation = GetInternal(fullText);
        if (string.IsNullOrEmpty(translation))
        {
            // Tries each category by casting 0 to count-1 to ELCategory, which relies on the
            // enum's values running contiguously from zero. The requested category is tried again
            // along the way, and the first hit wins.
            for (int i = 0, iLen = Enum.GetValues(typeof(ELCategory)).Length; i != iLen; ++i)
            {
                string cat = _categoryName((ELCategory)i);
                translation = GetInternal(cat + "|" + text);
                if (!string.IsNullOrEmpty(translation))
                {
                    return translation;
                }
            }

            // When no category matches, the key with the requested category is logged if the debug
            // flag is on, and the untranslated text is returned.
            if(BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.EnableLocalizationLog)
            {
                WriteLog("[" + LanguageCode + "] "  + fullText);
            }

            return text; 
        }
        
        return translation;
    }

    /// <summary>
    /// In-memory copy of the log file's lines, so a key already present in the file is not appended
    /// again.
    /// </summary>
    private static readonly HashSet<string> Lines = new HashSet<string>();

    private static void WriteLog(string fullText)
    {
        bool match = false;
        string path = UnityEngine.Application.persistentDataPath + "/localization.log";
        // The file is loaded at most once per run: after the first key is added, the set never
        // becomes empty again.
        if (Lines.Count == 0 && File.Exists(path))
        {
            using (var logFile = new StreamReader(path, true))
            {
                while (!logFile.EndOfStream)
                {
                    Lines.Add(logFile.ReadLine());
                }
            }
        }
        if (!Lines.Contains(fullText))
        {
            Lines.Add(fullText);
            // Opens in append mode, which creates the file if it does not exist.
            using (var logFile = new StreamWriter(path, true))
            {
                logFile.WriteLine(fullText);
            }
            if (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableLocalizerWarning)
                Debug.Log("<color=blue>Not localized text added to localization.log = </color>" + fullText);
        }
        else
            match = true;
        // A new key prints both the blue and the red message; a key already in the log prints
        // neither.
        if (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableLocalizerWarning && !match)
            Debug.Log("<color=red>Not localized text = </color>" + fullText);
    }

    private static string GetInternal(string text)
    {
        // The key is passed by ref to ValidateFullTerm, and the value it holds afterwards is what
        // gets looked up.
        I2.Loc.LanguageSource.ValidateFullTerm(ref text);
        return I2.Loc.ScriptLocalization.Get(text, false);
    }

    /// <summary>
    /// Unlike Get, this does no number filtering and no cross-category fallback. Validation runs on
    /// the bare text before the category prefix is added, and translation stays empty when
    /// localization is disabled.
    /// </summary>
    public static bool TryGet(string text, ELCategory category, out string translation)
    {
        translation = string.Empty;

        if (!Enabled)
        {
            return false;
        }

        if (!_initialized)
        {
            // Smart initialization of localization engine
            SetLanguage(Options.Language);
            _initialized = true;
        }

        I2.Loc.LanguageSource.ValidateFullTerm(ref text);
        return I2.Loc.ScriptLocalization.TryGet(_categoryName(category) + "|" + text, out translation, false);
    }
}
