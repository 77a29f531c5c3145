using System;

/// <summary>
/// Points at a world-map NPC prefab: uri is its path for Preloader, name the NPC's name, which is
/// the last part of the path.
/// </summary>
[Serializable]
public class WMNpcAsset
{
    public string name;
    [NonLocalizable]
    public string uri;

    public WMNpcAsset()
    {
    }

    public WMNpcAsset(string uri)
    {
        this.uri = uri;
        name = string.IsNullOrEmpty(uri) ? uri : uri.Substring(uri.LastIndexOf('/') + 1);
    }

    public WMNpcAsset(WMNpcAsset other)
    {
        name = other.name;
        uri = other.uri;
    }
}
