/*
 * Refers to a town by a stored name string and resolves it when read. TownName turns the special
 * values into a real town name, and TownId maps that name back to an id. Json.NET stores only
 * townName and ignores the computed properties.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class TownRef : System.ICloneable
{
    public string townName;

    public TownRef()
    {
    }

    public TownRef(string townName)
    {
        this.townName = townName;
    }

    public TownRef(int townId)
    {
        townName = WorldMap.TownNameById(townId);
    }
    public TownRef(TownRef other)
    {
        townName = other.townName;
    }

    [JsonIgnore]
    public string Ref
    {
        get
        {
            return townName;
        }
        set
        {
            townName = value;
        }
    }

    [JsonIgnore]
    public string TownName
    {
        get
        {
            if (string.IsNullOrEmpty(townName))
                return string.Empty;

            // "<Current>" stands for the current node of Game.wmNodeManager, and a name starting
            // with # is resolved through Game.personPool.
            if (townName == "<Current>")
                return WorldMap.TownNameById(Game.wmNodeManager.CurrentNodeId);
            if (townName.StartsWith("#"))
                return Game.personPool.RandomTownNameById(townName);

            return townName;
        }
    }

    [JsonIgnore]
    public int TownId
    {
        get
        {
            // Goes through TownName, so a special value gives the id of the town it resolves to
            // now, and an empty name passes an empty string to the lookup.
            return WorldMap.TownIdByName(TownName);
        }
    }

    public object Clone()
    {
        TownRef other = new TownRef(this);
        return other;
    }
}
