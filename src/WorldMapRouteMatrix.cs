/*
 * Precomputed routes between pairs of town nodes. The building constructor runs the node
 * pathfinder once per unordered town pair, converts the path to ways and sums their lengths into
 * the route distance. Add stores each route and rejects a second route for the same id pair in
 * either order. GetRoute finds a pair in either order and returns a copy, reversed when only the
 * opposite direction is stored. GetRouteContainNode picks the shortest stored route that passes
 * through a node.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WorldMapRouteMatrix
{
    [SerializeField]
    private List<Route> _routes;

    public WorldMapRouteMatrix(WorldMapRouteMatrix otherRouteMatrix)
    {
        // Copies the list but shares the Route objects with the other matrix.
        _routes = new List<Route>(otherRouteMatrix._routes);
    }

    public WorldMapRouteMatrix(IEnumerable<WorldMapNodeContext> nodeContextList, WorldMapWayMatrix wmMatrix, bool drawDebug = false)
    {
        _routes = new List<Route>();

		NodesPathfinder pathFinder = new NodesPathfinder();
		// Resets the walkable node pool before the Retain calls below.
		WalkableNodesPool.Init(200);
		
		// Ищем пути
		List<WorldMapNodeContext> townNodeList = new List<WorldMapNodeContext>();
	    
		// Non-town nodes are skipped, so routes only ever join towns.
		Dictionary<int, WorldMapNodeContext> cachedNodeContext = new Dictionary<int, WorldMapNodeContext>();
		
		foreach (WorldMapNodeContext nContext in nodeContextList)
		{
			if (!nContext.IsTown)
				continue;

			townNodeList.Add(nContext);
			cachedNodeContext[nContext.id] = nContext;
		}

		for (int i = 0; i < townNodeList.Count; i++)
		{
			WorldMapNodeContext nContext = townNodeList[i];

			// Starting j at i and skipping i == j visits each unordered pair once; three towns
			// give the pairs (0,1), (0,2) and (1,2).
			for (int j = i; j < townNodeList.Count; j++)
			{
				if (i == j)
					continue;

				WorldMapNodeContext destNode = townNodeList[j];

				var nNode = cachedNodeContext[nContext.id];
				var dNode = cachedNodeContext[destNode.id];
				
				WalkableNode start = WalkableNodesPool.Retain(nNode, 0, null, true);
				start.GraphKind = EGraphKind.Bidriectional;

				WalkableNode destination = WalkableNodesPool.Retain(dNode, 0, start, false);
				destination.GraphKind = EGraphKind.Bidriectional;
				
				IWalkable[] path = pathFinder.EstimatePath(destination, start, 0, true, true);

				// Unreachable pairs get no route.
				if (path == null)
					continue;

				List<WorldMapWay> conversationRouteList = WorldMapHelper.ConvertToRoute(path, wmMatrix);
				Route route = new Route(nContext.id, destNode.id, WorldMapHelper.ConvertToNodeList(conversationRouteList));

				route.nodes.Reverse();

				// Route distance is the sum of the lengths of its ways.
				float distance = 0;
				for (int k = 0; k < conversationRouteList.Count; k++)
				{
					WorldMapWay wayCell = conversationRouteList[k];
					distance += wayCell.length;
				}

				if (drawDebug)
				{
					Debug.Log("Baking route from node " + dNode + " to " + nNode + ". Distance: " + distance);
				}

				route.distance = distance;
				Add(route);
			}
		}

		if (drawDebug)
		{
			Debug.Log("Complete!");
		}
    }

    public void Add(Route route)
    {       // Нормализуем ид'шники
        // Normalises the pair so the smaller id comes first, so a route from 7 to 3 is checked as
        // (3,7); the stored route itself keeps its own order.
        int startNodeId = route.startNodeId;
        int destinationNodeId = route.destinationNodeId;
        if(startNodeId > destinationNodeId)
            MathHelper.Swap(ref startNodeId, ref destinationNodeId);

        // Проверяем, есть ли уже в списке уже есть такой маршрут, если нет, то добавляем
        Route _route = GetRoute(startNodeId, destinationNodeId);
        if(_route == null)
            _routes.Add(route);
        else
        {   // Если предпринимается попытка добавить такой маршрут повторно, то кидаем ворнинг!
            Debug.LogWarning("Duplicate route from " + startNodeId + "  to " + destinationNodeId);
        }
    }

    public Route GetRouteContainNode(int nodeId)
    {
        // Because the comparison below is strict, ties keep the route found first.
        List<Route> list = _routes.FindAll(route => route.IsContainNode(nodeId));
        if (list.Count == 0)
        {
            return null;
        }

        Route routeMinSize = list[0];
        float minDistance = routeMinSize.distance;

        foreach (Route route in list)
        {
            if (minDistance > route.distance)
            {
                minDistance = route.distance;
                routeMinSize = route;
            }
        }

        return routeMinSize;
    }

    public Route GetRoute(int startNodeId, int destinationNodeId)
    {
        Route route = null;
        bool isChanged = false;
        // The loop does not stop at a match, so the last matching route wins.
        for (int i = 0; i < _routes.Count; i++)
        {
            Route r = _routes[i];
            if (r.startNodeId == startNodeId && r.destinationNodeId == destinationNodeId)
                route = r;
        }

        if (route == null)
        {       // Если не получилось найти, пробуем в обратном направлении, чтобы развернуть маршрут
            // Tries the reverse pair so that a stored route from 3 to 7 also answers a request
            // from 7 to 3.
            MathHelper.Swap(ref startNodeId, ref destinationNodeId);
            isChanged = true;

            for (int i = 0; i < _routes.Count; i++)
            {
                Route r = _routes[i];
                if (r.startNodeId == startNodeId && r.destinationNodeId == destinationNodeId)
                    route = r;
            }
        }

        if (route != null)
        {
            // Returns a copy, reversed only when it was found in the swapped direction and its
            // ends differ; GetRoute(7,3) on a stored route from 3 to 7 gives the reversed copy.
            Route _route = new Route(route);
			if (startNodeId != destinationNodeId && isChanged) 
			{
				_route.Reverse();
			}
			return _route;
        }

        return null;
    }
}
