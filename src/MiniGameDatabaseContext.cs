using UnityEngine;

/// <summary>
/// Context class for minigames database.
/// </summary>
[System.Serializable]
public class MiniGameDatabaseContext : BaseContext
{
    /// <summary>
    /// Serialized root of the database prefab.
    /// </summary>
    public int lastId;
    public MiniGameDatabaseEntry[] miniGameEntry;
}
