/// <summary>
/// Keeps a reference to a minigame by its guid and name.
/// </summary>
[System.Serializable]
public class MiniGameKeeper
{
    /// <summary>
    /// Plain serialized reference; no lookup happens here.
    /// </summary>
    [NonLocalizable]
    public string miniGameGuid;
    [NonLocalizable]
    public string miniGameName;
}
