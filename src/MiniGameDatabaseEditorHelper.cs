/*
 * Builds parallel name and guid arrays from the minigame database for editor pickers and caches
 * them in static fields until Reset clears them. Both arrays start with a placeholder at index 0
 * (name None, guid empty), so database entry i sits at index i + 1. Parsing initialises the
 * database singleton, reads each entry and then finishes the singleton again.
 */
using System;
using UnityEngine;

/// <summary>
/// Static class with methods for Editor usage.
/// </summary>
public static class MiniGameDatabaseEditorHelper
{
	#region Public members
    public const string DefaultName			= "None";
    public const string DefaultGuid			= "";
    #endregion
	#region Public properties
    /// <summary>
    /// The static constructor nulls both caches, so the first read of Names or Guids triggers a
    /// parse.
    /// </summary>
    public static string[] Names { 
        get {
            if(_names == null) {
                ParseMiniGameDatabase();
            }
            return _names;
        }
    }
	public static string[] Guids {
        get {
            if(_guids == null) {
                ParseMiniGameDatabase();
            }
            return _guids;
        }
    }
	#endregion
	#region Private fields
    private static string[] _names;
    private static string[] _guids;
    #endregion
	#region Static constructors
    static MiniGameDatabaseEditorHelper() {
        Reset();
    }
	#endregion
	#region Public methods
    public static string GetNameByIndex(int index)
    {
        var names = Names;
        if(names != null && index >= 0 && index < names.Length)
        {
            return names[index];                
        }
        return DefaultName;
    }

    public static string GetGuidByIndex(int index)
    {
        var guids = Guids;
        if(guids != null && index >= 0 && index < guids.Length)
        {
            return guids[index];                
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns 0, the placeholder slot, both for an unknown guid and for the empty guid itself, so
    /// the result alone can't tell these two cases apart.
    /// </summary>
    public static int GetIndexByGuid(string guid)
    {
        var guids = Guids;
        if(guids != null) 
        {
            var index = Array.IndexOf(guids, guid);
            if (index >= 0) 
            {
                return index;
            }
        }
        return 0;
    }

    /// <summary>
    /// True only for guids found after the placeholder, so an empty or unknown guid gives false.
    /// </summary>
    public static bool IsGuidValid(string guid)
    {
        return GetIndexByGuid(guid) > 0;
    }

    public static void ParseMiniGameDatabase()
    {
        if(Singleton<MiniGameDatabase>.instance != null) {
            Singleton<MiniGameDatabase>.Fini();
        }
        Singleton<MiniGameDatabase>.Init();

        var names = new System.Collections.Generic.List<string>();
        names.Add(DefaultName);
        var guids = new System.Collections.Generic.List<string>();
        guids.Add(string.Empty);

        for(int i = 0, count = Singleton<MiniGameDatabase>.instance.Count; i < count; ++i)
        {
            MiniGameDatabaseEntry entry = Singleton<MiniGameDatabase>.instance[i];
            string uri      = entry.miniGameUri;
            // The name is the uri's last path segment, e.g. a/b/c gives c. A uri without a slash
            // is used whole, because LastIndexOf returns -1 and the substring starts at 0.
            string name     = uri.Substring(uri.LastIndexOf('/') + 1);
            names.Add(name);
            guids.Add(entry.miniGameGuid);
        }

        _names      = names.ToArray();
        _guids      = guids.ToArray();
        // The singleton is finished again, leaving only the cached arrays.
        Singleton<MiniGameDatabase>.Fini();
    }

    public static void Reset()
    {
        _names      = null;
        _guids      = null;
    }
	#endregion
}
