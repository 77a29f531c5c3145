/*
 * Serializable curve description. RailroadCurveContext carries a curve type, a connection angle
 * and a flip flag, plus RailroadCurveData entries that each give the length, radius, sector angle,
 * angle and flip of one curve piece.
 */
using System;
using UnityEngine;

[Serializable]
public class RailroadCurveContext : BaseContext
{    
    public ERailroadSegmentCurveType CurveType;
    public float ConnectionAngle;
    public bool Flipped;

    public RailroadCurveData[] CurvesData;
}

[Serializable]
public class RailroadCurveData
{
    public ERailroadSegmentCurveType CurveType;
    public float Length;
    public float Radius;
    public float SectorAngle;
    public float ConnectionAngle;
    public bool Flipped;

    /// <summary>
    /// Leaves every field at its default value.
    /// </summary>
    public RailroadCurveData()
    {
        
    }
    
    public RailroadCurveData(ERailroadSegmentCurveType curveType, float length, float radius, float sectorAngle, float connectionAngle, bool flipped)
    {
        this.CurveType = curveType;
        this.Length = length;
        this.Radius = radius;
        this.SectorAngle = sectorAngle;
        this.ConnectionAngle = connectionAngle;
        this.Flipped = flipped;
    }
}
