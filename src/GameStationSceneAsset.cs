using System;

/// <summary>
/// Names the station scene of a town.
/// </summary>
[Serializable]
public class GameStationSceneAsset
{
    [NonLocalizable]
    public string name;
}
