/*
 * Holds per-search state for one IWalkable: costs, parent link, owner id and graph kind. Setting
 * Destination derives DestinationMovementCost from world positions, and setting Parent derives
 * PathMovementCost and TotalCost. So Walkable must be set before Destination, and Destination
 * before Parent.
 */
using UnityEngine;

public class WalkableNode
{
	private WalkableNode _parent;
	private WalkableNode _destination;
	private IWalkable    _walkable;
	private EGraphKind   _graphKind = EGraphKind.Bidriectional;

	public WalkableNode()
	{
		ResetNode();
	}

	public WalkableNode Init(IWalkable walkable, WalkableNode destination, int ownerId = int.MinValue, EGraphKind graphKind = EGraphKind.Bidriectional)
	{
		ResetNode();

		Walkable  = walkable;
		Destination = destination;
		OwnerId = ownerId;
		GraphKind = graphKind;

		return this;
	}

	public EGraphKind GraphKind { get { return _graphKind; } set { _graphKind = value; } }

	public IWalkable Walkable
	{
		get
		{
			return _walkable;
		}

		protected set { _walkable = value; }
	}

	public int OwnerId { get; set; }

	public WalkableNode Destination
	{
		get
		{
			return _destination;
		}

		set
		{
			_destination = value;

			if (_destination != null)
				DestinationMovementCost = ( _destination.GetWorldPosition() - GetWorldPosition() ).magnitude;
		}
	}

	public WalkableNode Parent
	{
		get
		{
			return _parent;
		}

		set
		{
			_parent = value;

			if (_parent != null)
			{
				// Example: a node at (0,0,0) whose parent is at (3,0,4) with PathMovementCost 2
				// gets 5 + 2 = 7; with DestinationMovementCost 1, its TotalCost is 8.
				PathMovementCost = ( GetWorldPosition() - _parent.GetWorldPosition() ).magnitude + _parent.PathMovementCost;
				TotalCost        = DestinationMovementCost + PathMovementCost;
			}
		}
	}

	public bool IsObstalce { get; set; }

	public float TotalCost { get; set; }

	public float PathMovementCost { get; set; }

	public float DestinationMovementCost { get; set; }

	/// <summary>
	/// Same formula as the Parent setter but changes nothing, so the pathfinder can compare costs
	/// before re-parenting.
	/// </summary>
	public float PathMovementCostForParent(WalkableNode parent)
	{
		return ( GetWorldPosition() - parent.GetWorldPosition() ).magnitude + parent.PathMovementCost;
	}

	public Vector3 GetWorldPosition()
	{
		return _walkable != null ? _walkable.GetWorldPosition() : Vector3.zero;
	}

	public int GetAdjacentCount()
	{
		return _walkable != null ? _walkable.GetAdjacentCount(_graphKind) : 0;
	}

	public WalkableNode GetAdjacent(int i)
	{
		// Neighbours come from the pool under this node's owner and destination, and the pooled
		// node's GraphKind is overwritten with this node's kind.
		var node = _walkable != null ? WalkableNodesPool.Retain(_walkable.GetAdjacent(i, _graphKind), OwnerId, _destination, false) : null;

		if (node != null)
		{
			node.GraphKind = _graphKind;
		}

		return node;
	}

	public void ResetNode()
	{
		// Clearing Parent leaves the costs untouched, so they are zeroed separately below.
		Parent       = null;
		TotalCost    = 0.0f;
		PathMovementCost = 0.0f;
		DestinationMovementCost = 0.0f;
		IsObstalce = false;
		GraphKind = EGraphKind.Bidriectional;
		OwnerId = int.MinValue;
	}
}
