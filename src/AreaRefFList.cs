/*
 * Serializable list of WMNpcAreaAsset whose copy constructor and Clone clone every element into a
 * new list of this same type.
 */
using System;
using UnityEngine;
#pragma warning disable 693

[Serializable]
public class AreaRefFList : FancyList<WMNpcAreaAsset>
{
    public AreaRefFList() { }
    public AreaRefFList(AreaRefFList other) : base(other) { }
    public new AreaRefFList Clone()
    {
        return new AreaRefFList(this);
    }
}

#pragma warning restore 693
