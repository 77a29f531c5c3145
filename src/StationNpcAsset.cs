using System;

/// <summary>
/// Points at the prefab of the station an NPC stands for; uri is its path for Preloader.
/// </summary>
[Serializable]
public class StationNpcAsset
{
    [NonLocalizable]
    public string uri;
}
