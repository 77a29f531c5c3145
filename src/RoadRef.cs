/*
 * A serializable pair of ints built on Tuple, defaulting to -1 and -1.
 */
using UnityEngine;
using System;

[System.Serializable]
public class RoadRef : Tuple<int, int>
{
    public RoadRef() : base(-1, -1) { }
    public RoadRef(int first, int second) : base(first, second) { }
    public RoadRef(RoadRef other) : base(other.First, other.Second) { }
}
