/*
 * Serializable TownRef list; the copy constructor and typed Clone clone every element.
 */
using System;

#pragma warning disable 693

[Serializable]
public class TownRefFList : FancyList<TownRef>
{
    public TownRefFList() { }
    public TownRefFList(TownRefFList other) : base(other) { }
    public new TownRefFList Clone()
    {
        return new TownRefFList(this);
    }
}

#pragma warning restore 693
