/*
 * Static settings store backed by Unity PlayerPrefs, with one cache dictionary per value type for
 * keys already read or written. Each property maps to a PlayerPrefs key. Bools are stored as the
 * ints 1 and 0 through GetBool and SetBool. Reads check the cache first, then fall back to
 * PlayerPrefs with the given default and cache the result. Writes go to PlayerPrefs and to the
 * cache. UseRealtimeShadows is the exception: it is a plain property filled by Load and written by
 * Save, and Apply pushes it and RunInBackground into the scene and the Application.
 */
using System.Collections.Generic;
using UnityEngine;

public class Options
{
    private const string KeyNotificationQuestStarted = "ShowNotificationQuestStarted";
    private const string KeyNotificationQuestUpdated = "ShowNotificationQuestUpdated";
    private const string KeyNotificationQuestCompleted = "ShowNotificationQuestCompleted";
    private const string KeyNotificationHistoryEvent = "ShowNotificationHistoryEvent";
    private const string KeyNotificationGameSaved = "ShowNotificationGameSaved";

    /// <summary>
    /// These caches hold every value read or written since the last Clear, so a repeated read does
    /// not touch PlayerPrefs.
    /// </summary>
    private static readonly Dictionary<string, int> _intDict;
    private static readonly Dictionary<string, float> _floatDict;
    private static readonly Dictionary<string, string> _stringDict;
    private const string iUseRealTimeShadows = "UseRealtimeShadows";

    static Options()
    {
        _intDict = new Dictionary<string, int>();
        _floatDict = new Dictionary<string, float>();
        _stringDict = new Dictionary<string, string>();
        Clear();
    }

    /// <summary>
    /// Only the caches are emptied; PlayerPrefs keeps its values, so the next read of each key
    /// reloads it from storage.
    /// </summary>
    public static void Clear()
    {
        _intDict.Clear();
        _floatDict.Clear();
        _stringDict.Clear();
    }

    public static bool ShowMonthlyReport
    {
        // GetBool defaults to true, so any bool property without an explicit default reads as on
        // until it is stored.
        get { return GetBool("ShowMonthlyReport"); }
        set { SetBool("ShowMonthlyReport", value); }
    }

    public static bool HasBeenPlayed
    {
        get { return GetBool("HasBeenPlayed", false); }
        set { SetBool("HasBeenPlayed", value); }
    }

    public static bool IsFirstStart
    {
        get { return GetBool("IsFirstStart"); }
        set { SetBool("IsFirstStart", value); }
    }

    public static bool RunInBackground
    {
        get { return GetBool("RunInBackground", false); }
        set { SetBool("RunInBackground", value); }
    }

    public static bool ShowPrefaceScene
    {
        get { return GetBool("ShowPrefaceScene"); }
        set { SetBool("ShowPrefaceScene", value); }
    }

    public static bool NeedTutorial
    {
        get { return GetBool("NeedTutorial"); }
        set
        {
            SetBool("NeedTutorial", value);
        }
    }

    public static EUnitsSystem UnitsSystem
    {
        // The units setting is stored under the key "MetricSystem" as an int, and reads 0 cast to
        // the enum when never set.
        get { return (EUnitsSystem)GetInt("MetricSystem", 0); }
        set { SetInt("MetricSystem", (int)value); }
    }

    public static bool FullScreen
    {
        // The default is Screen.fullScreen at the moment of the first read. After that the value
        // is cached, so later screen changes have no effect here until Clear.
        get { return GetBool("FullScreen", Screen.fullScreen); }
        set { SetBool("FullScreen", value); }
    }

    public static bool HardcoreMode
    {
        get { return GetBool("bHardcoreMode", false); }
        set { SetBool("bHardcoreMode", value); }
    }
    
    public static bool ShowTownInfoOnWordMap
    {
        get { return GetBool("bTownInfoOnWordMap"); }
        set { SetBool("bTownInfoOnWordMap", value); }
    }

    public static bool Introduction
    {
        get { return GetBool("Introduction", false); }
        set { SetBool("Introduction", value); }
    }

    public static bool SandBox
    {
        get { return GetBool("SandBox", false); }
        set { SetBool("SandBox", value); }
    }

    public static bool UISoundEnable
	{
		get { return GetBool("UISoundEnable"); }
		set { SetBool("UISoundEnable", value); }
	}

    public static ELLanguage Language
    {
        get { return (ELLanguage)GetInt("Language", 0); }
        set { SetInt("Language", (int)value); }
    }

    public static string CurrentGameGuid
    {
        // Reads an empty string when no game id has been stored.
        get { return _GetString("CurrentGameGuid", string.Empty); }
        set { SetString("CurrentGameGuid", value); }
    }

    /// <summary>
    /// наменование текущей игры
    /// </summary>
    public static string CurrentGameName
    {
        get { return _GetString("CurrentGameName", string.Empty); }
        set { SetString("CurrentGameName", value); }
    }

    /// <summary>
    /// наменование текущей песочницы
    /// </summary>
    public static string CurrentSandboxGameName
    {
        get { return _GetString("CurrentSandboxGameName", string.Empty); }
        set { SetString("CurrentSandboxGameName", value); }
    }

    public static bool QuestPanelShown
    {
        get { return GetBool("QuestPanelShown"); }
        set { SetBool("QuestPanelShown", value); }
    }

    public static bool ShowAttacSector
    {
        get { return GetBool("ShowAttacSector"); }
        set { SetBool("ShowAttacSector", value); }
    }
    
    public static bool EventPanelShown
    {
        get { return GetBool("EventPanelShown"); }
        set { SetBool("EventPanelShown", value); }
    }
    
    public static bool AutomaticallyEnterTown
    {
        get { return GetBool("AutomaticallyEnterTown"); }
        set { SetBool("AutomaticallyEnterTown", value); }
    }

    public static bool AutomaticallyBuyCoal
    {
        get { return GetBool("AutomaticBuyCoal", false); }
        set { SetBool("AutomaticBuyCoal", value); }
    }

    public static bool ScreenBorderAutoScrolling
    {
        get { return GetBool("ScreenBorderAutoScrolling"); }
        set { SetBool("ScreenBorderAutoScrolling", value); }
    }

    public static bool OpenGoodsPanelOnMarket
    {
        get { return GetBool("OpenGoodsPanelOnMarket"); }
        set { SetBool("OpenGoodsPanelOnMarket", value); }
    }

    public static bool ShowNotificationQuestStarted
    {
        // The five notification keys are kept as constants, so the getter and setter of each
        // property cannot drift apart.
        get { return GetBool(KeyNotificationQuestStarted); }
        set { SetBool(KeyNotificationQuestStarted, value); }
    }

    public static bool ShowNotificationQuestUpdated
    {
        get { return GetBool(KeyNotificationQuestUpdated); }
        set { SetBool(KeyNotificationQuestUpdated, value); }
    }

    public static bool ShowNotificationQuestCompleted
    {
        get { return GetBool(KeyNotificationQuestCompleted); }
        set { SetBool(KeyNotificationQuestCompleted, value); }
    }

    public static bool ShowNotificationHistoryEvent
    {
        get { return GetBool(KeyNotificationHistoryEvent); }
        set { SetBool(KeyNotificationHistoryEvent, value); }
    }

    public static bool ShowNotificationGameSaved
    {
        get { return GetBool(KeyNotificationGameSaved); }
        set { SetBool(KeyNotificationGameSaved, value); }
    }

    public static bool UseHiResTextures
    {
        get { return GetBool("UseHiResTextures"); }
        set { SetBool("UseHiResTextures", value); }
    }

    /// <summary>
    /// This value is not backed by the cache or written by its setter; it reaches PlayerPrefs only
    /// when Save is called.
    /// </summary>
    public static bool UseRealtimeShadows { get; set; }

    public static void Load()
    {
        Clear();

        // The setting defaults to on when the key is absent, and any stored value other than 1
        // reads as off.
        UseRealtimeShadows = PlayerPrefs.GetInt(iUseRealTimeShadows, 1) == 1;
    }

    public static void Save()
    {
        // Save writes only this key, because every other setting is passed to PlayerPrefs by its
        // own setter.
        PlayerPrefs.SetInt(iUseRealTimeShadows, UseRealtimeShadows ? 1 : 0);
    }

    public static void Apply()
    {
        // Only the first directional light returned by FindObjectsOfType gets its shadow mode set;
        // the loop stops there.
        Light[] lights = Object.FindObjectsOfType<Light>();
        foreach (Light l in lights)
        {
            if (l.type == LightType.Directional)
            {
                l.shadows = (UseRealtimeShadows ? LightShadows.Soft : LightShadows.None);
                break;
            }
        }

        Application.runInBackground = RunInBackground;
    }

	/// <summary>
	/// A null or empty key returns the default without touching storage, and any non-zero stored
	/// int reads as true.
	/// </summary>
	public static bool GetBool(string key, bool defValue = true)
    {
        if (string.IsNullOrEmpty(key))
            return defValue;
        return GetInt(key, (defValue ? 1 : 0)) != 0;
    }

	public static void SetBool(string key, bool val)
    {
        if (string.IsNullOrEmpty(key))
            return;
        SetInt(key, val ? 1 : 0);
    }

    /// <summary>
    /// The first read caches whatever it gets, including the default. A later read of the same key
    /// with a different default therefore still returns the first result.
    /// </summary>
    private static int GetInt(string key, int defValue = 0)
    {
        if (string.IsNullOrEmpty(key))
            return defValue;

        Dictionary<string, int> dict = _intDict;
        if (dict.ContainsKey(key))
            return dict[key];

        int val = PlayerPrefs.GetInt(key, defValue);
        dict.Add(key, val);
        return val;
    }

    /// <summary>
    /// Each write goes to PlayerPrefs and then updates or adds the cache entry, so the next GetInt
    /// sees the new value.
    /// </summary>
    private static void SetInt(string key, int val)
    {
        if (string.IsNullOrEmpty(key))
            return;

        Dictionary<string, int> dict = _intDict;
        PlayerPrefs.SetInt(key, val);
        if (dict.ContainsKey(key))
            dict[key] = val;
        else dict.Add(key, val);
    }

    /// <summary>
    /// Floats have their own cache, so a key used through both the int and float paths keeps two
    /// independent cached values.
    /// </summary>
    public static float GetFloat(string key, float defValue = 0.0f)
    {
        if (string.IsNullOrEmpty(key))
            return defValue;

        Dictionary<string, float> dict = _floatDict;
        if (dict.ContainsKey(key))
            return dict[key];

        float val = PlayerPrefs.GetFloat(key, defValue);
        dict.Add(key, val);
        return val;
    }

    public static void SetFloat(string key, float val)
    {
        if (string.IsNullOrEmpty(key))
            return;

        Dictionary<string, float> dict = _floatDict;
        PlayerPrefs.SetFloat(key, val);
        if (dict.ContainsKey(key))
            dict[key] = val;
        else dict.Add(key, val);
    }

    /// <summary>
    /// This follows the same cache-then-PlayerPrefs order as GetInt, with an empty string as the
    /// default.
    /// </summary>
    private static string _GetString(string key, string defValue = "")
    {
        if (string.IsNullOrEmpty(key))
            return defValue;

        Dictionary<string, string> dict = _stringDict;
        if (dict.ContainsKey(key))
            return dict[key];

        string val = PlayerPrefs.GetString(key, defValue);
        dict.Add(key, val);
        return val;
    }

    private static void SetString(string key, string val)
    {
        if (string.IsNullOrEmpty(key))
            return;

        Dictionary<string, string> dict = _stringDict;
        PlayerPrefs.SetString(key, val);
        if (dict.ContainsKey(key))
            dict[key] = val;
        else dict.Add(key, val);
    }
}
