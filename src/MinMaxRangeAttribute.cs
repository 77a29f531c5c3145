/*
 * Unity property attribute holding a lower and upper limit plus a rounding value, which defaults
 * to 1.
 */
using UnityEngine;

public class MinMaxRangeAttribute : PropertyAttribute
{
    public float minLimit;
    public float maxLimit;
    public int rounding;

    public MinMaxRangeAttribute(float minLimit, float maxLimit, int rounding = 1)
    {
        this.minLimit = minLimit;
        this.maxLimit = maxLimit;
        this.rounding = rounding;
    }
}
