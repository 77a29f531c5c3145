/// <summary>
/// Single entry of the minigames database.
/// </summary>
[System.Serializable]
public class MiniGameDatabaseEntry
{
    /// <summary>
    /// Stored URI; its text after the last '/' is used as the display name.
    /// </summary>
    [NonLocalizable]
    public string miniGameUri;
    public int miniGameDbId;
    [NonLocalizable]
    public string miniGameGuid;
}
