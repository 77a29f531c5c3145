/*
 * Inspector settings for one danger level: its points and minimum HP fraction (default 1). Clone
 * makes a shallow copy.
 */
using System;
using UnityEngine;

[Serializable]
public class CarriageBreakageDangerLevelContext : ICloneable
{
    public string Name;
    public CarriageBreakageContext.EDangerLevel dangerLevel;
    [Range(0, 100)]
    public int dangerPoints;
    [Range(0, 1)]
    public float minHpForCreationRate = 1;

    public object Clone()
    {
        return MemberwiseClone();
    }
}
