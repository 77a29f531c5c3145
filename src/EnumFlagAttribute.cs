/*
 * Unity property attribute that can carry an optional enum name.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute
{
    public string enumName;

    public EnumFlagAttribute()
    {
    }

    public EnumFlagAttribute ( string name )
    {
        enumName = name;
    }
}
