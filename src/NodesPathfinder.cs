/*
 * Searches a graph of pooled WalkableNodes best-first. Each round takes the open node with the
 * lowest TotalCost, closes it, and gives its neighbours a Parent, which recomputes their costs.
 * Closing the destination ends the search, and the Parent chain is turned into an array of
 * IWalkable; an emptied open list yields null.
 */
using System.Collections.Generic;

public class NodesPathfinder
{
	private readonly List<WalkableNode> _nodesToCheck = new List<WalkableNode>();
	private readonly List<WalkableNode> _nodesChecked = new List<WalkableNode>();
	private readonly List<IWalkable>    _pathList     = new List<IWalkable>();

	public IWalkable[] EstimatePath(WalkableNode start, WalkableNode destination, int ownerId = int.MinValue, bool freePool = true, bool includeStartPoint = false)
	{
		_nodesToCheck.Clear();
		_nodesChecked.Clear();

		_nodesToCheck.Add(start);
		start.PathMovementCost = 0;

		bool pathFound = false;

		while (_nodesToCheck.Count > 0)
		{
			WalkableNode current = _nodesToCheck[0];
			float        cost    = current.TotalCost;

			for (int i = 1, iMax = _nodesToCheck.Count; i < iMax; i++)
			{
				WalkableNode node = _nodesToCheck[i];
				float        c    = node.TotalCost;
				// Strict less-than keeps the earlier node on a tie.
				if (c < cost)
				{
					cost    = c;
					current = node;
				}
			}

			_nodesToCheck.Remove(current);
			_nodesChecked.Add(current);

			if (current == destination)
			{
				pathFound = true;
				break;
			}

			for (int i = 0, iMax = current.GetAdjacentCount(); i < iMax; i++)
			{
				WalkableNode adj = current.GetAdjacent(i);

				if (adj.IsObstalce || _nodesChecked.Contains(adj))
					continue;

				// A new neighbour is always parented to current. An open one is re-parented only
				// when reaching it through current costs no more than its present
				// PathMovementCost.
				if (!_nodesToCheck.Contains(adj))
				{
					_nodesToCheck.Add(adj);
				}
				else if (adj.PathMovementCost < adj.PathMovementCostForParent(current))
				{
					continue;
				}

				adj.Parent = current;
			}
		}

		var path = pathFound ? ConstructPath(start, destination, includeStartPoint) : null;

		if (freePool)
			WalkableNodesPool.Free(ownerId);

		return path;
	}

	private IWalkable[] ConstructPath(WalkableNode start, WalkableNode destination, bool includeStartPoint)
	{
		_pathList.Clear();

		// Walks from destination back to start, leaving start out, then is reversed into
		// start-to-destination order.
		for (WalkableNode node = destination; node != start && node != null; node = node.Parent)
			_pathList.Add(node.Walkable);

		if (includeStartPoint)
			_pathList.Add(start.Walkable);

		_pathList.Reverse();

		return _pathList.ToArray();
	}
}
