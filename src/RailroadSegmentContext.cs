/*
 * Describes one railroad segment and its links in two forms. Object references in
 * previousSegmentTree and nextSegmentTree are used for editing, and integer indices in
 * previousSegment and nextSegment survive serialization, with -1 meaning no link. Array slot i is
 * path i, and a link on path i from A to B is also stored as B's previous on path i.
 * ConvertToArray walks the object graph from a root, numbering segments and writing the index
 * arrays. ConvertToTree turns the index arrays back into references and can recompute connection
 * angles with Glue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RailroadSegmentContext
{
    public GameObject railroadCurveTemplate;
    public int[] previousSegment;
    public int[] nextSegment;
    [NonSerialized]
    public RailroadSegmentContext[] previousSegmentTree;
    [NonSerialized]
    public RailroadSegmentContext[] nextSegmentTree;
    public int defaultPathIndex;
    [HideInInspector]
    public string railroadCurveTemplateUri;
    [NonSerialized]
    [HideInInspector]
    public RailroadSegment segment;
    [NonSerialized]
    [HideInInspector]
    public RailroadCurveContext curveContext;

    public float connectionAngle;
    public bool flipped;
    /// <summary>
    /// New segments start straight, with the default environment colour and a speed limit of 120.
    /// </summary>
    public Color environmentColor = RailroadSegment.DefaultEnvironmentColor;
    public ERailroadSegmentKind kind = ERailroadSegmentKind.Straight;
    public float speedLimit = 120;

    /// <summary>
    /// Stays -1 until ConvertToArray or ConvertToTree numbers the segment; AddToArray reads it to
    /// write a predecessor's index links.
    /// </summary>
    [NonSerialized]
    public int index = -1;

    [HideInInspector]
    public RailroadCurveContext RailroadCurveContext
    {
        get
        {
            int parentId;
            return GetRailroadCurveContext(out parentId);
        }
    }

    /// <summary>
    /// parentId is the template's instance ID, or 0 when there is no template; a
    /// RailroadCurveContextHolder on the template takes precedence over the curveContext field.
    /// </summary>
    public RailroadCurveContext GetRailroadCurveContext(out int parentId)
    {
        parentId = railroadCurveTemplate ? railroadCurveTemplate.GetInstanceID() : 0;
        var railroadCurve =  this.railroadCurveTemplate == null ? null : railroadCurveTemplate.GetComponent<RailroadCurveContextHolder>();
        return railroadCurve == null ? curveContext : railroadCurve.Context;
    }

    private static void FillArrayWithDefaults(int[] array, int defaultValue = -1)
    {
        for (int i = 0, count = array.Length; i < count; i++)
        {
            array[i] = defaultValue;
        }
    }

    /// <summary>
    /// Grows the array to pathIndex + 1, padding new slots with -1 and keeping old ones: [3] with
    /// SetNext(5, 2) becomes [3, -1, 5].
    /// </summary>
    public void SetNext(int nextSegmentIndex, int pathIndex)
    {
        var targetCount = pathIndex + 1;
        if (this.nextSegment == null || targetCount > this.nextSegment.Length)
        {
            var newArray = new int[targetCount];
            FillArrayWithDefaults(newArray);
            if (this.nextSegment != null)
            {
                Array.Copy(this.nextSegment, newArray, this.nextSegment.Length);
            }
            this.nextSegment = newArray;
        }
        this.nextSegment[pathIndex] = nextSegmentIndex;
    }

    public void SetPrevious(int previousSegmentIndex, int pathIndex)
    {
        var count = pathIndex + 1;
        if (this.previousSegment == null || count > this.previousSegment.Length)
        {
            var newArray = new int[count];
            FillArrayWithDefaults(newArray);
            if (this.previousSegment != null)
            {
                Array.Copy(this.previousSegment, newArray, this.previousSegment.Length);
            }
            this.previousSegment = newArray;
        }
        this.previousSegment[pathIndex] = previousSegmentIndex;
    }

    /// <summary>
    /// Grows with null slots as SetNext does; previousLength holds the length before any growth, or
    /// 0 for a null array.
    /// </summary>
    public void SetPrevious(RailroadSegmentContext previous, int pathIndex)
    {
        var count = pathIndex + 1;
        var previousLength = 0;
        if (this.previousSegmentTree == null || count > (previousLength = previousSegmentTree.Length))
        {
            var newArray = new RailroadSegmentContext[count];
            if (this.previousSegmentTree != null)
            {
                Array.Copy(this.previousSegmentTree, newArray, this.previousSegmentTree.Length);
            }
            this.previousSegmentTree = newArray;
        }
        // When an existing array is longer than needed, its last slot is cleared: with length 3
        // and pathIndex 0, slot 2 is set to null and then slot 0 is set.
        if (pathIndex < previousLength - 1)
        {
            this.previousSegmentTree[previousLength - 1] = null;
        }
        this.previousSegmentTree[pathIndex] = previous;
    }

    public void SetNext(RailroadSegmentContext next, int pathIndex, bool glue)
    {
        var count = pathIndex + 1;
        if (this.nextSegmentTree == null || count > this.nextSegmentTree.Length)
        {
            var newArray = new RailroadSegmentContext[count];
            if (this.nextSegmentTree != null)
            {
                Array.Copy(this.nextSegmentTree, newArray, this.nextSegmentTree.Length);
            }
            this.nextSegmentTree = newArray;
        }
        this.nextSegmentTree[pathIndex] = next;
        // Each forward link also writes the back link on the same path, and glue then recomputes
        // the connection angle of next.
        if (next != null)
        {
            next.SetPrevious(this, pathIndex);
            if (glue)
            {
                Glue(next, pathIndex);
            }
        }
    }

    public void Glue(RailroadSegmentContext contextToGlue, int pathIndex)
    {
        // The glued segment's old angle is zeroed so it does not feed into its own new value.
        contextToGlue.connectionAngle = 0f;
        Vector3 start, end;
        // This segment's angle is cleared only while its end direction is measured, and is then
        // restored.
        var angle = this.connectionAngle;
        this.connectionAngle = 0f;
        RailroadHelper.GetCurveMarkupLinesDirection(this, pathIndex, out start, out end);
        this.connectionAngle = angle;
        contextToGlue.connectionAngle = 0f;
        Vector3 start2, end2;
        RailroadHelper.GetCurveMarkupLinesDirection(contextToGlue, 0, out start2, out end2);

        // Dot product of this segment's end direction and the next segment's start direction,
        // clamped to [-1, 1] because Acos returns NaN outside that range.
        float dot = end.x * start2.x + end.y * start2.y + end.z * start2.z;
        if (dot > 1f)
        {
            dot = 1f; 
        }
        else if (dot < -1f)
        {
            dot = -1f; 
        }

        // Acos gives 0 to 180 degrees and the sign of the cross product's y picks the turn side:
        // end (0,0,1) and start (1,0,0) give dot 0 and cross y 1, so the angle is +90.
        contextToGlue.connectionAngle = Mathf.Sign(Vector3.Cross(end, start2).y) 
            * (Mathf.Rad2Deg * Mathf.Acos(dot));
    }

    /// <summary>
    /// Follows pathIndex where the segment has that slot, otherwise slot 0, until a link is
    /// missing; returns this when there is no successor.
    /// </summary>
    public RailroadSegmentContext LastSegment(int pathIndex)
    {
        RailroadSegmentContext segment = this, next;
        while (segment.nextSegmentTree != null && segment.nextSegmentTree.Length > 0)
        {
            next = segment.nextSegmentTree.Length > pathIndex 
                ? segment.nextSegmentTree[pathIndex] : segment.nextSegmentTree[0];
            if (next == null)
            {
                break;
            }
            segment = next;
        }
        return segment;
    }

    public static RailroadSegmentContext[] ConvertToArray(RailroadSegmentContext root)
    {
        var list = new List<RailroadSegmentContext>();
        AddToArray(root, list);
        return list.ToArray();
    }

    /// <summary>
    /// Pre-order walk: each segment is numbered when it is added, so a predecessor visited earlier
    /// already has its index when the back links are written.
    /// </summary>
    private static void AddToArray(RailroadSegmentContext segment, List<RailroadSegmentContext> segments)
    {
        if (segment == null)
        {
            return;
        }
        var newIndex = segments.Count;
        segment.index = newIndex;
        segments.Add(segment);
        var previous = segment.previousSegmentTree;
        if (previous != null && previous.Length > 0)
        {
            for (int i = 0, count = previous.Length; i < count; i++)
            {
                var previousSegment = previous[i];
                if (previousSegment != null)
                {
                    // Writes both directions of the index link using the predecessor's current
                    // index.
                    segment.SetPrevious(previousSegment.index, i);
                    previousSegment.SetNext(segment.index, i);
                }
                else
                {
                    segment.SetPrevious(-1, i);
                }
            }
        }
        var next = segment.nextSegmentTree;
        if (next != null && next.Length > 0)
        {
            for (int i = 0, count = next.Length; i < count; i++)
            {
                var nextSegment = next[i];
                // Non-null successors write their own index links when they are visited; null
                // slots are marked -1 here.
                AddToArray(nextSegment, segments);
                if (nextSegment == null)
                {
                    segment.SetNext(-1, i);
                }
            }
        }
    }

    /// <summary>
    /// Element 0 is the root and each element's position becomes its index; an empty array returns
    /// null.
    /// </summary>
    public static RailroadSegmentContext ConvertToTree(RailroadSegmentContext[] segmentsArray, bool glue)
    {
        var length = segmentsArray.Length;
        if (length > 0)
        {
            var root = segmentsArray[0];
            for (int i = 0; i < length; i++)
            {
                var segment = segmentsArray[i];
                segment.index = i;
                var nextsegments = segment.nextSegment;
                if (nextsegments != null)
                {
                    for (int j = 0, nextCount = nextsegments.Length; j < nextCount; j++)
                    {
                        var nextIndex = nextsegments[j];
                        // Negative indices become null slots without glue; other indices resolve
                        // to references, which also sets the back links.
                        if (nextIndex >= 0)
                        {
                            var nextSegment = segmentsArray[nextIndex];
                            segment.SetNext(nextSegment, j, glue);
                        }
                        else
                        {
                            segment.SetNext(null, j, false);
                        }
                    }
                }
            }
            return root;
        }
        return null;
    }
}
