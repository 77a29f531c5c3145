/*
 * Serializable float interval with inclusive ends, copyable from another instance.
 */
using System;
using UnityEngine;

[Serializable]
public class MinMaxRange
{
    public float min = default(float);
    public float max = default(float);

    public MinMaxRange() { }
    public MinMaxRange(MinMaxRange other)
    {
        min = other.min;
        max = other.max;
    }
    public MinMaxRange(float _min, float _max)
    {
        min = _min;
        max = _max;
    }
    /// <summary>
    /// With min 1 and max 3, 3 is inside but 3.01 is not; if min exceeds max, no value is.
    /// </summary>
    public bool Contains(float value)
    {
        return (value >= min) && (value <= max);
    }
}
