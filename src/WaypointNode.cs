#region Imports

#region .NET

using System;
using System.Collections.Generic;

#endregion .NET

#region UnityEngine

using UnityEngine;

#endregion UnityEngine

#region Controllers



#endregion Controllers

#region Implementation

#region Project





#endregion Project

#endregion Implementation

#endregion Imports

/// <summary>
/// Class that represents point in the waypoint graph.
/// </summary>
[Serializable]
public class WaypointNode : IWalkable, IPositionProvider
{
    private const int Prime = 17;

    /// <summary>
    /// List of indices of neighbour nodes in a next direction.
    /// </summary>
    public List<WaypointLink> next = new List<WaypointLink>();

    /// <summary>
    /// List of indices of neighbour nodes in a prev direction.
    /// </summary>
    public List<WaypointLink> prev = new List<WaypointLink>();

    /// <summary>
    /// Position of the top view.
    /// </summary>
    public Vector2 position;

    /// <summary>
    /// Marked node for a special algorithms usage.
    /// </summary>
    public bool marked;

    /// <summary>
    /// Is top node of graph or not. Only top nodes are drawed in client mode.
    /// </summary>
    public bool isTop;

    /// <summary>
    /// List of enemies that are placed in this node.
    /// </summary>
    public List<Enemy> enemies = new List<Enemy>();

    /// <summary>
    /// Tactical point editor's context.
    /// </summary>
    public WaypointEditorTacticalPoint tacticalPointEditorContext = new WaypointEditorTacticalPoint();

    /// <summary>
    /// List of tactical point kinds that spawned in that particular node. Empty list indicates
    /// that none of TPKinds are declared for this zone.
    /// </summary>
    public List<EMiniGameZoneKind> zones = new List<EMiniGameZoneKind>();

    /// <summary>
    /// Array of paths(list of point indices of graph that should be visited on the way to certain
    /// tactical point) for accessing all node's assigned tactical points. Tactical points are in the same 
    /// order as in <see cref="tacticalPointEditorContext.accessibility"/> array. 
    /// 
    /// NOTE: user-friendly shortest distance paths to tactical points should be gathered ONLY if 
    /// <see cref="TacticalPoint.IsPointAssignedToNode(ESide)"/> returns true.
    /// </summary>
    public TacticalPointAccessibilityData[] tacticalPointsAccessibility;

    [NonSerialized]
    private IWorldPositionProvider _provider;

    [NonSerialized]
    private Vector3 _defaultDummyPosition = Vector3.zero;

    [NonSerialized]
    private int _id;

    [NonSerialized]
    private TacticalPoint _tacticalPoint;

    #region Nested Types

    [Serializable]
    public struct TacticalPointAccessibilityData
    {
        public int[] tacticalPointPath;
        public float tacticalPointDistance;
    }

    #endregion Nested Types

    #region Constructors

    public WaypointNode()
    {
        // -1 marks a node with no game item id assigned.
        TacticalPointItemId = -1;
    }

    #endregion Constructors

    #region IWP Implementation

    public int Id { get { return _id; } set { _id = value; } }

    /// <summary>
    /// Assigned tactical point that is generated.
    /// </summary>
    public TacticalPoint TacticalPoint { get { return _tacticalPoint; } set { _tacticalPoint = value; } }

    /// <summary>
    /// Global game item id.
    /// </summary>
    public int TacticalPointItemId { get; set; }

    /// <summary>
    /// NOTE: if <see cref="Init"/> is invoked 
    /// <see cref="IWorldPositionProvider.WorldPos"/> is applied to <see cref="position"/>.
    /// </summary>
    public Vector3 Position { get { return GetWorldPosition(); } }
    #endregion IWP Implementation

    public int GetFastEditorHash()
    {
        // Fractions are truncated and different positions can give the same hash, so it cannot
        // serve as a unique key. Example: (1, 2) gives 17 + 578 = 595.
        return (int)(Prime * position.x + Prime * Prime * position.y);
    }

    public void Init(IWorldPositionProvider provider)
    {
        _provider = provider;
    }

    public void Destroy()
    {
        _provider = null;
        _tacticalPoint = null;
        foreach (WaypointLink link in next)
        {
            link.node = null;
        }
        foreach (WaypointLink link in prev)
        {
            link.node = null;
        }
    }

    public Vector3 GetDummyWorldPosition()
    {
        // The same cached vector is filled and returned on every call; the top-view y becomes
        // world z, with height 0.
        _defaultDummyPosition.Set(position.x, 0f, position.y);

        return _defaultDummyPosition;
    }

    public Vector3 GetWorldPosition()
    {
        if (_provider == null)
        {
            _defaultDummyPosition.Set(position.x, 0f, position.y);

            return _defaultDummyPosition;
        }

        return _provider.WorldPos(position);
    }

    /// <summary>
    /// Connect current node with <paramref name="node"/> node.
    /// </summary>
    public bool LinkWith(WaypointNode node, float prob = 1.0f)
    {
        // Checking if link already exists
        foreach (WaypointLink link in node.prev)
        {
            // A link in either direction counts as existing, so two nodes are never joined twice.
            if (link.node == this) return false;
        }
        foreach (WaypointLink link in node.next)
        {
            if (link.node == this) return false;
        }

        // The back link stored in the other node's prev points to this node; nodeInd is taken from
        // Id at link time.
        WaypointLink nLink = new WaypointLink
            {
                node = this,
                prob = prob,
                nodeInd = Id
            };
        node.prev.Add(nLink);

        // Creating link for the current node
        WaypointLink tLink = new WaypointLink
            {
                node = node,
                prob = prob,
                nodeInd = node.Id
            };
        next.Add(tLink);
        // Spreads probability evenly over the outgoing links, overriding the prob passed in.
        // Example: three links give 1/3 each.
        CorrectionProbability(this);

        return true;
    }

    private static void RemoveLink(ICollection<WaypointLink> links, WaypointNode node)
    {
        foreach (WaypointLink link in links)
        {
            if (link.node == node)
            {
                // The loop breaks right after the removal, since going on after changing the
                // collection would throw.
                links.Remove(link);
                break;
            }
        }
    }

    /// <summary>
    /// Unlink <see cref="node"/> with current node.
    /// </summary>
    public void Unlink(WaypointNode node)
    {
        RemoveLink(node.prev, this);
        RemoveLink(node.next, this);
        RemoveLink(prev, node);
        RemoveLink(next, node);

        // Both nodes are rebalanced, since either next list may have lost a link.
        CorrectionProbability(this);
        CorrectionProbability(node);
    }

    public static void CorrectionProbability(WaypointNode node)
    {
        // A node with no outgoing links is left as is, which also avoids dividing by zero.
        if (node.next.Count != 0)
        {
            float p = 1f / node.next.Count;

            foreach (WaypointLink link in node.next)
            {
                link.prob = p;
            }
        }
    }


    public int GetAdjacentCount(EGraphKind graphKind = EGraphKind.Bidriectional)
    {
        return graphKind == EGraphKind.Bidriectional ? next.Count + prev.Count : graphKind == EGraphKind.Forward ? next.Count : prev.Count;
    }

    public IWalkable GetAdjacent(int i, EGraphKind graphKind = EGraphKind.Bidriectional)
    {
        int nextCount = next.Count;
        if (graphKind == EGraphKind.Bidriectional)
        {
            // Bidirectional indices run over next first, then prev. Example: with 2 next links,
            // index 3 is prev[1].
            return i > nextCount - 1 ? prev[i - nextCount].node : next[i].node;
        }

        return graphKind == EGraphKind.Forward ? next[i].node : prev[i].node;
    }


    public int GetPathsCount()
    {
        // Throws if tacticalPointsAccessibility was never assigned.
        return tacticalPointsAccessibility.Length;
    }

    public int[] GetPathToTacticalPoint(int i)
    {
        return tacticalPointsAccessibility[i].tacticalPointPath;
    }

    public float GetPathDistanceToTacticalPoint(int i)
    {
        return tacticalPointsAccessibility[i].tacticalPointDistance;
    }
}
