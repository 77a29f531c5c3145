/*
 * Caches the ids of four factions, found by exact organization name in the prefab data, and hands
 * them out as new FactionRef objects; FactionRef itself uses -3 to mean no faction.
 */
using UnityEngine;
using System;

public static class Factions{
    static readonly int _unionsOrgId;
    static readonly int _confederatesOrgId;
    static readonly int _banditsOrgId;
    static readonly int _indiansOrgId;

    /// <summary>
    /// Runs on first use of Factions and calls PrefabOrganizations, which also replaces
    /// OrganizationManager.options; a name with no match leaves its id at 0.
    /// </summary>
    static Factions(){
        var orgs = OrganizationManager.PrefabOrganizations();
        foreach (var org in orgs)
        {
            if (org.name == "U.S.")
                _unionsOrgId = org.id;
            else if (org.name == "C.S.")
                _confederatesOrgId = org.id;
            else if (org.name == "Bandits")
                _banditsOrgId = org.id;
            else if (org.name == "Indians")
                _indiansOrgId = org.id;
        }
    }

    /// <summary>
    /// Each access returns a new object, so changing its id does not affect other callers.
    /// </summary>
    public static FactionRef Unions {
        get{
            return new FactionRef{id = _unionsOrgId};
        }
    }

    public static FactionRef Confederates {
        get{
            return new FactionRef{id = _confederatesOrgId};
        }
    }

    public static FactionRef Bandits {
        get{
            return new FactionRef{id = _banditsOrgId};
        }
    }

    public static FactionRef Indians {
        get{
            return new FactionRef{id = _indiansOrgId};
        }
    }
}

[Serializable]
public class FactionRef
{
    public int id;

    public FactionRef()
    {
        id = -3; // none
    }

    public FactionRef(FactionRef other)
    {
        id = other.id;
    }

    public Organization Org
    {
        get
        {
            // Negative ids, such as -3 for none, return null without a lookup.
            if (id < 0)
                return null;
            return Game.orgManager.OrgById(id);
        }
    }
}
