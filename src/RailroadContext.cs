/*
 * Holds a railroad as a linked graph of segment contexts rooted at rootSegment, plus a flat
 * railroadSegments array that is rebuilt from that root after every structural change so the
 * indices stay in step. Merge and Push splice another railroad's chain into this one at a
 * segment's path. Delete unlinks one segment and reconnects its neighbours, and CollectChildren
 * gathers the segments downstream of a path. InstantiateMVC builds the runtime model from this
 * context and, outside unit tests, its views.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RailroadContext : BaseContext
{
    /// <summary>
    /// Lower bound of the defaultY range and the default height passed to
    /// InitWithRailroadSegmentContext.
    /// </summary>
    public const float LowestRailroadY = 2f;

    [HideInInspector]
    public RailroadSegmentContext[] railroadSegments;
    /// <summary>
    /// rootSegment is not serialized, so after loading only the index-linked railroadSegments array
    /// carries the structure.
    /// </summary>
    [NonSerialized]
    public RailroadSegmentContext rootSegment;
    [HideInInspector]
    public bool looped = false;
    [Range(LowestRailroadY, 100f)]
    public float defaultY;

    public void InitWithRailroadSegmentContext(RailroadSegmentContext segment, float railroadY = LowestRailroadY)
    {
        // Numbers every segment reachable from the new root and writes their index links.
        this.railroadSegments = RailroadSegmentContext.ConvertToArray(segment);
        rootSegment = segment;
        defaultY = railroadY;
        looped = false;
    }

    public void Merge(RailroadSegmentContext mergeTo, 
        int mergeToPathIndex,
        RailroadContext railroadToMerge, bool glue)
    {
        // The segment currently after mergeTo on that path is saved so it can be reattached after
        // the merged chain; an out-of-range path index counts as having none.
        var nextSegments = mergeTo.nextSegmentTree;
        var nextSegmentFromMergeTo = nextSegments != null && nextSegments.Length > mergeToPathIndex 
            ? nextSegments[mergeToPathIndex] : null;
        var segmentToMerge = railroadToMerge.rootSegment;
        // Taken before relinking, this follows path 0 to the merged chain's end. Example: A→B
        // merged with C→D at A path 0 gives A→C→D→B.
        var lastSegment = segmentToMerge.LastSegment(0);
        mergeTo.SetNext(segmentToMerge, mergeToPathIndex, glue);
        if (nextSegmentFromMergeTo != null)
        {
            lastSegment.SetNext(nextSegmentFromMergeTo, 0, glue);
        }
        this.railroadSegments = RailroadSegmentContext.ConvertToArray(rootSegment);
    }

    public void Push(RailroadContext railroadToBePushed,
        RailroadSegmentContext pusherSegment, int pusherPathIndex,
        bool glue)
    {
        // The pusher's current successor on that path is saved so it can follow this railroad's
        // last segment.
        var nextSegments = pusherSegment.nextSegmentTree;
        var nextSegmentFromPusher = nextSegments != null && nextSegments.Length > pusherPathIndex
            ? nextSegments[pusherPathIndex] : null;
        pusherSegment.SetNext(rootSegment, pusherPathIndex, glue);
        rootSegment.SetPrevious(pusherSegment, pusherPathIndex);
        if (nextSegmentFromPusher != null)
        {
            var currentLastSegment = rootSegment.LastSegment(0);
            currentLastSegment.SetNext(nextSegmentFromPusher, 0, glue);
        }
        // The other railroad's root becomes this root: with X→Y, this chain P→Q and the pusher X
        // on path 0, the result is X→P→Q→Y, indexed from X.
        rootSegment = railroadToBePushed.rootSegment;
        this.railroadSegments = RailroadSegmentContext.ConvertToArray(rootSegment);
    }

    public void Delete(RailroadSegmentContext toDelete, bool glue)
    {
        // Predecessor and successor counts are combined into one maximum so a single loop can walk
        // both arrays.
        var previousSegments = toDelete.previousSegmentTree;
        var previousSegmentsCount = previousSegments != null ? previousSegments.Length : 0;
        var nextSegments = toDelete.nextSegmentTree;
        var nextSegmentsCount = nextSegments != null ? nextSegments.Length : 0;
        var maximum = Mathf.Max(nextSegmentsCount, previousSegmentsCount);
        var nextToDeleteFirstSegment = nextSegmentsCount > 0 ? nextSegments[0] : null;
        // Otherwise, when there are no links at all or the root has nothing on path 0, the
        // railroad is emptied if this is the root and left unchanged if it is not.
        if (maximum > 0 && (toDelete != this.rootSegment || nextToDeleteFirstSegment != null))
        {
            var mergingCandidates = new RailroadSegmentContext[maximum];
            if (previousSegments != null)
            {
                Array.Copy(previousSegments, mergingCandidates, previousSegments.Length);
            }
            var toBeMerged = new RailroadSegmentContext[maximum];
            if (nextSegments != null)
            {
                if (nextSegments.Length > 1)
                {
                    // Slot 1 of the deleted segment's own successor array is cleared before
                    // copying, so that branch is not carried into the reconnection.
                    nextSegments[1] = null;
                }
                Array.Copy(nextSegments, toBeMerged, nextSegments.Length);
            }

            for (int i = 0; i < maximum; i++)
            {
                var elementFromPrevious = mergingCandidates[i];
                var elementFromNext = toBeMerged[i];
                // Each predecessor on path i is linked to the first successor, so A→X→B with X
                // deleted becomes A→B.
                if (elementFromPrevious != null)
                {
                    elementFromPrevious.SetNext(toBeMerged[0], i, glue);
                }
                else if (elementFromNext != null && elementFromPrevious == null)
                {
                    elementFromNext.SetPrevious(null, i);
                    if (i == 0 && toDelete == rootSegment)
                    {
                        rootSegment = elementFromNext;
                    }
                }
            }
            this.railroadSegments = RailroadSegmentContext.ConvertToArray(rootSegment);
        }
        else if (toDelete == rootSegment)
        {
            rootSegment = null;
            this.railroadSegments = null;
        }
    }

    /// <summary>
    /// Works depth-first: follows pathId from segment, then every branch of each segment found,
    /// adding them in visit order; the start segment itself is not included.
    /// </summary>
    public static RailroadSegmentContext[] CollectChildren(RailroadSegmentContext segment, int pathId)
    {
        var list = new List<RailroadSegmentContext>();
        CollectChildren(list, segment, pathId);
        return list.ToArray();
    }

    private static void CollectChildren(List<RailroadSegmentContext> listForChildren, RailroadSegmentContext segment, int pathId)
    {
        if (segment.nextSegmentTree != null && segment.nextSegmentTree.Length > pathId)
        {
            var nextSegment = segment.nextSegmentTree[pathId];
            if (nextSegment != null)
            {
                listForChildren.Add(nextSegment);
                var nextTree = nextSegment.nextSegmentTree;
                if (nextTree == null || nextTree.Length == 0)
                {
                    return;
                }
                for (int i = 0, count = nextTree.Length; i < count; i++)
                {
                    CollectChildren(listForChildren, nextSegment, i);
                }
            }
        }
    }

    /// <summary>
    /// Unit tests skip Landscape setup, rendering setup and view creation and only reset the
    /// existing Landscape instance, which must already exist.
    /// </summary>
    public override void InstantiateMVC(bool unitTest = false)
    {
        var train = Railroad.Factory.Instance.CreateModel(this);
        if (!unitTest)
        {
            Landscape.Init();
            Landscape.instance.Railroad = train;
            RenderingHelper.Init();
            Railroad.Factory.Instance.CreateVCFromModel(train);
        }
        else
        {
            Landscape.instance.Reset();
            Landscape.instance.Railroad = train;
        }
    }
}
