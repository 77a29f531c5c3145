/*
 * Singleton that loads the minigame entry array from a prefab at DbPath when it is constructed,
 * then serves a count, indexed access and guid-to-uri lookup over that array. Tearing the instance
 * down drops the array. DbPath is static, so changing it only affects instances built afterwards.
 */
using System;
using UnityEngine;

/// <summary>
/// Singleton class for mini games database usage.
/// </summary>
public class MiniGameDatabase: Singleton<MiniGameDatabase> {
    #region Private const and static fields
    public const string DefaultDBPath = "Database/System/Levels/MiniGameDatabase/MiniGameDatabaseMain";
    private static string _dbPath = DefaultDBPath;
    #endregion
    #region Public properties
    public static string DbPath
    {
        get { return _dbPath; }
        set { _dbPath = value; }
    }

    public int Count
    {
        get { return _miniGameEntries == null ? 0 : _miniGameEntries.Length; } 
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException when no entries were loaded. When entries exist, an index
    /// outside 0..Count-1 throws from the array itself.
    /// </summary>
    public MiniGameDatabaseEntry this[int index]
    {
        get 
        {
            if(_miniGameEntries == null) {
                throw new System.ArgumentOutOfRangeException();
            }
            return _miniGameEntries[index];
        }
        set 
        {
            if(_miniGameEntries != null) {
                _miniGameEntries[index] = value;
            }
            else {
                throw new System.ArgumentOutOfRangeException();
            }
        }
    }
    #endregion
    #region Private fields
    private MiniGameDatabaseEntry[] _miniGameEntries;
    #endregion
    #region Constructors
    public MiniGameDatabase() {
        // If the prefab or its holder component is missing, the array stays null: Count then
        // reports 0, the indexer throws and GetUriByGuid returns null.
        var obj = Preloader.LoadPrefab(_dbPath, string.Empty, true);
        if(obj != null) {
            var holder = obj.GetComponent<MiniGameDatabaseContextHolder>();
            if(holder != null) {
                _miniGameEntries = holder.Context.miniGameEntry;
            }
        }
    }
    #endregion
    #region Public methods
    /// <summary>
    /// Compares guids with ordinal string equality and returns the uri of the first match.
    /// </summary>
    public string GetUriByGuid(string guid)
    { 
        if (_miniGameEntries != null)
        {
            var miniGameEntry = Array.Find(_miniGameEntries
                                           , x => { if (x.miniGameGuid == guid) return true; else return false; });
            if (miniGameEntry != null)
                return miniGameEntry.miniGameUri;
        }
        return null;
    }
	#endregion
    #region Singleton's system methods
    protected override void RegisterInLifeTimeManager() 
	{
        // Nothing to do
    }

    /// <summary>
    /// Only the entry array is released; DbPath keeps its value for the next instance.
    /// </summary>
    protected override void DestroyInstance() {
       _miniGameEntries = null;
    }
    #endregion
}
