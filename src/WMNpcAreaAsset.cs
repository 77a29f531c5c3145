using System;
using Newtonsoft.Json;

/// <summary>
/// Points at a world-map NPC area by its name.
/// </summary>
[Serializable]
public class WMNpcAreaAsset : ICloneable
{
    public string name;

    public WMNpcAreaAsset()
    {
    }

    public WMNpcAreaAsset(string name)
    {
        this.name = name;
    }

    public WMNpcAreaAsset(WMNpcAreaAsset other)
    {
        name = other.name;
    }

    [JsonIgnore]
    public string AreaName
    {
        get { return name; }
    }

    public object Clone()
    {
        return new WMNpcAreaAsset(this);
    }
}
