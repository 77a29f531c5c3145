/*
 * Holds the inputs for one node search, including masks, search kind, searcher, reference point,
 * range, a fit predicate, inclusion flags and kind priorities. The search functions read searcher
 * and point from it.
 */
using UnityEngine;

public class NodeSearchProperties
{
    public delegate bool DoesNodeFit(TacticalPointItem node, NodeSearchProperties properties);

    public int kindMask = 1;
    public int sideMaks = 6;
    public int slotKindMask = 3;
    public ENodeSearchKind searchKind = ENodeSearchKind.Closest;

    public Character searcher = null;
    public IAttachable inSlotAttachable = null;
    public Vector3 point = Vector3.zero;
    public float range = 0f;
    public DoesNodeFit searchPredicate = null;
    public bool excludeDestinationCenterFromPath = false;
    public bool includeOccupied = false;
    public bool includeNextSlotsInSelfOccupied = true;
    public bool includeSelfOccupied = false;
    public int[] pointsKindsPriorities = null;

    public NodeSearchProperties()
    {

    }

    /// <summary>
    /// Restores every field to the same value as its initializer, so a reused instance behaves like
    /// a newly constructed one.
    /// </summary>
    public void Reset()
    {
        pointsKindsPriorities = null;

        searchPredicate = null;
        searcher = null;
        point = Vector3.zero;
        range = 0f;
        excludeDestinationCenterFromPath = false;
        includeOccupied = false;
        inSlotAttachable = null;
        includeNextSlotsInSelfOccupied = true;
        includeSelfOccupied = false;

        kindMask = 1;
        sideMaks = 6;
        slotKindMask = 3;
        searchKind = ENodeSearchKind.Closest;
    }
}
