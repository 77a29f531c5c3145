/*
 * A RoadRef whose two ints are town ids, named as the two town names joined by a dash.
 */
using UnityEngine;
using System;

[System.Serializable]
public class SpanRef : RoadRef
{
    public SpanRef() : base() { }
    public SpanRef(int first, int second) : base(first, second) { }
    public SpanRef(SpanRef other) : base(other.First, other.Second) { }

    public string Name(bool localized = false)
    {
        string first = WorldMap.TownNameById(First);
        string second = WorldMap.TownNameById(Second);

        // If either id has no town name, a fixed marker is returned instead.
        if (first == null || second == null)
            return "<Invalid Span>";

        // Localization is applied only on request, to each town name separately.
        if (localized)
        {
            first = first.Localize(ELCategory.Name);
            second = second.Localize(ELCategory.Name);
        }
        return first + " - " + second;
    }
}
