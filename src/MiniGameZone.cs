using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MiniGameZone
{
    private const float TopMultiplier = 1000f;

    public bool isTop;
    public int id;
    public EMiniGameZoneKind kind;
    public float yPercentFrom;
    public float yPercentTo;
    public List<int> waypointsIndices;

    [System.NonSerialized]
    public Rect zoneRect;

    public MiniGameZone()
    {
        
    }

    /// <summary>
    /// Adding 1000 to top zones puts them after all bottom zones in comparisons, given percentages
    /// stay well below that.
    /// </summary>
    public float GetComparisonValue()
    {
        return isTop ? yPercentFrom + TopMultiplier : yPercentFrom; // this way it doesn't compare top and bottom zones because one should match the other
    }
}
