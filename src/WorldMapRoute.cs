/*
 * Tracks a train's path across the world map as a list of node IDs and moves a position along it
 * one segment at a time. A route is built from saved data or from a found path, and FillWaypoints
 * then rebuilds the list of town nodes on it and the total distance from the way matrix.
 * StartMoving or ContinueMoving must come before Advance: they set the marker that makes the next
 * Advance set up the spline or timing of the segment it starts. When a segment ends, Advance steps
 * the index, and on reaching a town it drops the nodes already passed. ProceedNode, AddWaypoint
 * and StopMoving edit the node list, while ShowRoute and HideRoute switch the drawn segments on
 * and off.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class WorldMapRoute
{
    public List<WorldMapWay> ways;
    /// <summary>
    /// Town node IDs on the route after its first node, rebuilt by FillWaypoints; Distance and
    /// StopMoving are derived from it.
    /// </summary>
    public List<int> waypointsID;

    /// <summary>
    /// Extra nodes where NeedStopInNode also reports a stop besides the destination; edited through
    /// StopInNode.
    /// </summary>
    private readonly List<int> _stopWaypointList;
    private readonly bool _drawPath;
    /// <summary>
    /// Index into RouteNodes of the node the train last reached; the segment being travelled runs
    /// from here to index + 1.
    /// </summary>
    private int _currentRouteIndex;
    private int _currentNodeID;
    private Vector3 _lastPosition;
    private Vector3 _lastDirection;
    /// <summary>
    /// When set, the next Advance call sets up the timing for the segment it starts; StartMoving,
    /// ContinueMoving and the end of each segment set it.
    /// </summary>
    private bool _initMarker;
    /// <summary>
    /// Elapsed time on the current segment; divided by _fullMoveTime it gives the 0..1 progress.
    /// </summary>
    private float _currentMoveTime;
    private float _fullMoveTime;

    public WorldMapRoute (RouteSaveData savedRoute, bool drawPath = true)
    {
        // Both lists are copied, so later edits to the route do not change the save data.
        RouteNodes = new List<int> (savedRoute.way);
        _stopWaypointList = new List<int> (savedRoute.stopNodes);
        _currentRouteIndex = savedRoute.currentRouteIndex;
        Distance = savedRoute.distance;
        _drawPath = drawPath;
        // The stored yaw is turned back into a facing, so GetCurrentDirection is valid before the
        // first Advance.
        _lastDirection = MathHelper.YawToDirection(savedRoute.trainAngle);
        ways = new List<WorldMapWay>();

        StartNodeID = savedRoute.startNodeId;
        LastTownNodeID = savedRoute.lastTownNodeId;

        // An empty saved way means the train is standing still; the current node and the
        // destination then fall back to the start node.
        if (RouteNodes.Count > 0)
        {
            // GetSaveData writes the way from the current node on with index 0, so a route loaded
            // from such a save starts on its first node.
            _currentNodeID = RouteNodes[_currentRouteIndex];
            DestinationNodeID = RouteNodes[RouteNodes.Count-1];
        }
        else
        {
            _currentNodeID = savedRoute.startNodeId;
            DestinationNodeID = savedRoute.startNodeId;
        }

        // FillWaypoints recomputes Distance from the nodes, replacing the value read from the
        // save.
        FillWaypoints();
    }

    public WorldMapRoute (Route route, bool drawPath = true)
    {
        _drawPath = drawPath;
        
        RouteNodes = new List<int> (route.nodes);
        _stopWaypointList = new List<int>();
        ways = new List<WorldMapWay>();

        // A fresh route begins at its start node, which also counts as the last town passed.
        _currentNodeID = StartNodeID = LastTownNodeID = route.startNodeId;
        DestinationNodeID = route.destinationNodeId;

        FillWaypoints();
    }

    public float Distance { get; private set; }
    public int StartNodeID { get; private set; }
    public int LastTownNodeID { get; private set; }
    public int DestinationNodeID { get; private set; }
    public List<int> RouteNodes { get; private set; }

    public int CurrentNodeID
    {
        get
        {
            return _currentNodeID;
        }
    }

    public Spline CurrentSpline
    {
        get;
        private set;
    }

    public Action<WorldMapNode> OnNodeReached { get; set; }

    /// <summary>
    /// When the train stands on its destination, saves an empty, stationary route starting there.
    /// Otherwise it saves only the nodes from the current index on, with index 0. Example: nodes
    /// [4,7,9,12] at index 2 save way [9,12].
    /// </summary>
    public RouteSaveData GetSaveData ()
    {
        RouteSaveData data = new RouteSaveData ();
        
        data.currentRouteIndex = 0;

        if (_currentNodeID == DestinationNodeID)
        {
            data.startNodeId = DestinationNodeID;
            data.lastTownNodeId = DestinationNodeID;
            data.way = new List<int>();
            data.stopNodes = new List<int>();
            data.isMoving = false;
            data.distance = 0;
        }
        else
        {
            data.startNodeId = StartNodeID;
            data.lastTownNodeId = LastTownNodeID;
            data.way = new List<int> (RouteNodes.GetRange (_currentRouteIndex, RouteNodes.Count - _currentRouteIndex));
            data.stopNodes = new List<int>(_stopWaypointList);

            // A one-node route cannot be moving; otherwise it is moving while the index has not
            // reached the last node.
            if (RouteNodes.Count > 1)
            {
                data.isMoving = _currentRouteIndex < RouteNodes.Count - 1;
            }
            else
            {
                data.isMoving = false;
            }

            data.distance = Distance;
        }

        data.trainAngle = MathHelper.DirectionToYaw(_lastDirection);
        
        return data;
    }

    /// <summary>
    /// Moves along the segment from RouteNodes[index] to RouteNodes[index+1] by dt. Progress is
    /// elapsed time over the segment's full time. With the interpolation method the full time is
    /// 1/speed, so every segment takes equally long whatever its length; otherwise it is spline
    /// length / speed, e.g. length 20 at speed 4 takes 5 seconds. A speed of 0 or less uses the
    /// map's train token speed.
    /// </summary>
    public void Advance (float dt, float speed = 0, bool useInterpolationMethod = false, WorldMapWayGraph graph = null)
    {
        if (_currentRouteIndex < RouteNodes.Count) {
            _currentNodeID = RouteNodes [_currentRouteIndex];
            var nextNodeID = RouteNodes [_currentRouteIndex + 1];

            // Segment setup runs once per segment; if no spline links the two nodes it only logs a
            // warning and leaves CurrentSpline and the timing unchanged.
            if (_initMarker) {
                if (useInterpolationMethod) {
                    float moveSpeed = speed <= 0 ? WorldMap.instance.TrainTokenSpeed : speed;
                    _fullMoveTime = 1 / moveSpeed;
                    _currentMoveTime = 0;
                } else {
                    RoutePart part = WorldMapSplineManager.GetPart(_currentNodeID, nextNodeID, false);
                    if (part != null) {
                        CurrentSpline = part.spline;
                        float moveSpeed = speed <= 0 ? WorldMap.instance.TrainTokenSpeed : speed;
                        _fullMoveTime = CurrentSpline.Length () / moveSpeed;
                        _currentMoveTime = 0;
                    } else {
                        Debug.LogWarning ("spline between nodes " + _currentNodeID + " and " + nextNodeID + " is missing!");
                    }
                }
                
                _initMarker = false;
            }

            _currentMoveTime = _currentMoveTime + dt;

            // Example: 2.5 seconds into a 5 second segment gives 0.5; overshoot is clamped to 1.
            float currentMoveTime = Mathf.Clamp (_currentMoveTime / _fullMoveTime, 0, 1);

            if (useInterpolationMethod) {
                // The interpolation method moves in a straight line between the two node positions
                // from the graph and leaves the direction as it was; without a graph the position
                // is not updated.
                if (graph != null) {
                    WorldMapNodeContext parentNodeContext = graph.GetNodeContext (_currentNodeID);
                    WorldMapNodeContext childNodeContext = graph.GetNodeContext (nextNodeID);
                    this._lastPosition = Vector3.Lerp (parentNodeContext.position, childNodeContext.position, currentMoveTime);
                }
            } else if (CurrentSpline != null) {
                this._lastPosition = CurrentSpline.Evaluate (currentMoveTime);
                this._lastDirection = CurrentSpline.Direction (currentMoveTime);
            } else {
                Debug.LogError ("CrrrentSpline is null");
            }

            // On finishing a segment the drawn piece behind the train is hidden, the index moves
            // on, and the marker is set so the next call sets up the following segment.
            if (currentMoveTime >= 1) {
                if (_drawPath) {
                    HideRoutePart (_currentNodeID, nextNodeID);
                }

                _currentRouteIndex++;

                _initMarker = true;
                _currentMoveTime = 0;

                _currentNodeID = RouteNodes [_currentRouteIndex];

                // Town cropping and the node-reached callback run only in spline mode.
                if (!useInterpolationMethod) {
                    WorldMapNode wmNode = Game.wmNodeManager.GetNode (RouteNodes [_currentRouteIndex]);
                    if (wmNode.IsRealTown) {
                        LastTownNodeID = wmNode.Id;
                        // Drops the passed nodes so the route restarts at this town with index 0.
                        CropRoute (wmNode);
                    }
                    if (this.OnNodeReached != null) {
                        this.OnNodeReached (wmNode);
                    }
                }
            }
        }
    }

    public Vector3 GetCurrentPosition()
    {
        return _lastPosition;
    }

    public Vector3 GetCurrentDirection ()
    {
        return _lastDirection;
    }

    /// <summary>
    /// Turns the route into a stationary one at the current node. The drawn path is hidden before
    /// the nodes are cleared, because HideRoute looks its pieces up from RouteNodes.
    /// </summary>
    public void Reset()
    {
        LastTownNodeID = DestinationNodeID = CurrentNodeID;
        HideRoute();

        RouteNodes.Clear();
        _stopWaypointList.Clear();
        FillWaypoints();
    }
    
    /// <summary>
    /// False for an empty route and when the train is already on the last node.
    /// </summary>
    public bool CanMove()
    {
        return RouteNodes != null && 
           RouteNodes.Count > 0 && 
           _currentRouteIndex != RouteNodes.Count - 1;
    }

    /// <summary>
    /// Picking a node already on the route cuts the route back there instead of extending it.
    /// Picking the start node empties the route. Otherwise the route is cut back to the last town
    /// before the chosen node, or to the start node if there is none, and a new path from that town
    /// to the chosen node is appended. A node not on the route is added as a new waypoint.
    /// </summary>
    public void ProceedNode (int nodeID)
    {
        bool isWaypointInRoute = RouteNodes.Contains(nodeID);

        if (isWaypointInRoute)
        {
            if (nodeID == StartNodeID)
            {
                RouteNodes.Clear();
                DestinationNodeID = (StartNodeID);
            }
            else
            {
                int currentNode = StartNodeID;
                int currentNodeIndex = RouteNodes.IndexOf(nodeID);

                // Scans backwards from the node before the chosen one down to index 1; index 0 is
                // not checked, which leaves the start node as the fallback.
                for (int i = currentNodeIndex - 1; i > 0; i--)
                {
                    WorldMapNode node = Game.wmNodeManager.GetNode(RouteNodes[i]);
                    if (node.IsRealTown)
                    {
                        currentNode = node.Id;
                        break;
                    }
                }

                List<int> tmp = new List<int>(RouteNodes);

                RouteNodes = new List<int>();

                // Keeps the nodes before the first occurrence of that town, e.g. [1,5,8,3,6] with
                // town 8 keeps [1,5], and the path from 8 is appended after them.
                for (int i = 0; i < tmp.Count; i++)
                {
                    if (tmp[i] != currentNode)
                        RouteNodes.Add(tmp[i]);
                    else
                        break;
                }

                WorldMapNode currentWorldMapNode = Game.wmNodeManager.GetNode(currentNode);
                WorldMapNode nextWorldMapNode = Game.wmNodeManager.GetNode(nodeID);

                Route route = WorldMapHelper.GetRoute(currentWorldMapNode, nextWorldMapNode, EGraphKind.Bidriectional);

                // With no path found, the route stays cut back and the destination is unchanged.
                if (route != null)
                {
                    RouteNodes.AddRange(route.nodes);
                    DestinationNodeID = (nodeID);
                }
            }
        }
        else
        {
            AddWaypoint(nodeID);
        }

        FillWaypoints();
    }

    /// <summary>
    /// Extends the route from its current destination to the given node and makes that node the
    /// destination. The path's first node is dropped when it repeats the destination, so the
    /// joining node is not listed twice; at the start node it is kept, so an empty route gains its
    /// first node.
    /// </summary>
    public void AddWaypoint(int waypointNodeID)
    {
        WorldMapNode currentWorldMapNode = Game.wmNodeManager.GetNode(DestinationNodeID);
        WorldMapNode nextWorldMapNode = Game.wmNodeManager.GetNode(waypointNodeID);
        
        Route route = WorldMapHelper.GetRoute(currentWorldMapNode, nextWorldMapNode, EGraphKind.Bidriectional);

        if (route != null && route.nodes.Count > 0)
        {
            if (DestinationNodeID == route.nodes[0] && DestinationNodeID != StartNodeID ) {
                route.nodes.RemoveAt (0);
            }
            RouteNodes.AddRange(route.nodes);
            DestinationNodeID = (waypointNodeID);
        }
    }

    /// <summary>
    /// Sums Distance as way lengths from the start node to the first town, then between each pair
    /// of towns. Example: start 1 and towns [4,9] give length(1,4) + length(4,9). With no towns
    /// Distance is 0, and without a node manager the town list stays empty.
    /// </summary>
    private void FillWaypoints()
    {
        waypointsID = new List<int>();

        if (Game.wmNodeManager != null)
        {
            for (int i = 1; i < RouteNodes.Count; i++)
            {
                int routeNodeID = RouteNodes[i];

                WorldMapNode wmNode = Game.wmNodeManager.GetNode(routeNodeID);


                if ( wmNode.IsRealTown )
                {
                    waypointsID.Add(wmNode.Id);
                }
            }
        }
        Distance = 0;
        if ( waypointsID.Count > 0 ) {
            Distance += WorldMap.WayMapMatrix.Get (StartNodeID, waypointsID [0]).length;
            for ( int i = 0; i < waypointsID.Count - 1;  i ++ ) {
                Distance += WorldMap.WayMapMatrix.Get (waypointsID [i] , waypointsID[i + 1]).length;
            }
        }
    }

    /// <summary>
    /// Resolves the town IDs from FillWaypoints into node objects, in route order.
    /// </summary>
    public List<WorldMapNode> GetWaypoints()
    {
        List<WorldMapNode> result = new List<WorldMapNode>();
        
        for (int i = 0; i < waypointsID.Count; i++)
        {
            int routeNodeID = waypointsID[i];

            WorldMapNode wmNode = Game.wmNodeManager.GetNode(routeNodeID);

            result.Add(wmNode);
        }

        return result;
    }

    /// <summary>
    /// Makes the town the new start and removes every node before the current index, then resets
    /// the index to 0 so it still points at the same node.
    /// </summary>
    private void CropRoute(WorldMapNode node)
    {
        StartNodeID = node.Id;
        RouteNodes.RemoveRange(0, _currentRouteIndex);
        _currentRouteIndex = 0;

        FillWaypoints();
    }

    public void StartMoving()
    {
        _initMarker = true;

        if (_drawPath)
        {
            HideRoute();
        }
    }

    /// <summary>
    /// Cuts the trip short at the next town ahead. The route is reset and rebuilt from the start
    /// node to the first town waypoint, then the current node is looked up on it. Nothing happens
    /// when no town lies ahead.
    /// </summary>
    public void StopMoving()
    {
        int newDestinationWaypointID = -1;

        if (waypointsID.Count > 0)
        {
            newDestinationWaypointID = waypointsID[0];
        }

        if (newDestinationWaypointID != -1)
        {
            if (_drawPath)
            {
                HideRoute();
            }

            Reset();
            // Reset left the destination at the current node; moving it back to the start node
            // makes AddWaypoint search from the last town.
            DestinationNodeID = (StartNodeID);
            AddWaypoint(newDestinationWaypointID);

            FillWaypoints();

            // Places the train back on the rebuilt path; if the current node is not on it, the
            // path is searched again from the current node.
            _currentRouteIndex = RouteNodes.IndexOf(CurrentNodeID);

            if (_currentRouteIndex < 0)
            {
                Reset();
                Route route = WorldMapHelper.GetRoute(Game.wmNodeManager.GetNode(CurrentNodeID), Game.wmNodeManager.GetNode(newDestinationWaypointID), EGraphKind.Bidriectional);
                if (route != null)
                {
                    RouteNodes.AddRange(route.nodes);
                    DestinationNodeID = (newDestinationWaypointID);
                }
                FillWaypoints();
                // Math.Max keeps the index at 0 when the current node is still not found, for
                // example when no path was found and the route is empty.
                _currentRouteIndex = Math.Max(0, RouteNodes.IndexOf(CurrentNodeID));
            }

            if (_drawPath)
            {
                HideRoute();
            }
        }
    }

    /// <summary>
    /// Like StartMoving, but the caller can keep the drawn path by passing false.
    /// </summary>
    public void ContinueMoving(bool updateRoute = true)
    {
        _initMarker = true;
        if (_drawPath && updateRoute)
        {
            HideRoute();
        }
    }

    /// <summary>
    /// True for the destination and for any node marked with StopInNode.
    /// </summary>
    public bool NeedStopInNode (int nodeId) {
        if ( nodeId == DestinationNodeID ) {
            return true;
        }
        foreach ( int boardingNode in _stopWaypointList ) {
            if ( nodeId == boardingNode ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adding the same node twice stores it twice, and removing drops one copy at a time.
    /// </summary>
    public void StopInNode(int nodeId, bool stop)
    {
        if (stop)
        {
            _stopWaypointList.Add(nodeId); 
        }
        else
        {
            _stopWaypointList.Remove(nodeId);
        }
    }

    /// <summary>
    /// The piece is looked up with loading on, so a piece that has not been loaded yet is created
    /// first and then hidden.
    /// </summary>
    public void HideRoutePart(int nodeId, int destinationNode)
    {
        RoutePart part = WorldMapSplineManager.GetPart(nodeId, destinationNode, true);
        if (part != null && part.part != null)
        {
            part.part.SetActive(false);
        }
    }

	/// <summary>
	/// Hides the drawn piece for each pair of neighbouring nodes, loading any piece that has not
	/// been loaded yet.
	/// </summary>
	public void HideRoute()
    {
		for (int i = 0; i < (RouteNodes.Count - 1) ; i++)
        {
            RoutePart part = WorldMapSplineManager.GetPart(RouteNodes[i], RouteNodes[i + 1], true);
            if (part != null && part.part != null)
            {
                part.part.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Shows the drawn piece for each pair of neighbouring nodes. The texture scroll speed and
	/// scale flip sign when the route runs against the spline, that is, when the first node is the
	/// spline's target.
	/// </summary>
	public void ShowRoute()
	{
		for (int i = 0; i < (RouteNodes.Count - 1) ; i++)
		{
			int nodeID1 = RouteNodes[i];
			int nodeID2 = RouteNodes[i + 1];
			
			RoutePart part = WorldMapSplineManager.GetPart(nodeID1, nodeID2, true);
			if (part != null && part.part != null)
			{

				bool right = nodeID1 == part.spline.targetId;

                MeshRenderer meshRenderer = part.part.GetComponent<MeshRenderer>();

                if (meshRenderer != null)
                {
                    meshRenderer.material.SetInt("X Scroll Speed", right ? -30 : 30);
                    meshRenderer.material.mainTextureScale = new Vector2(right ? -5 : 5, 1);
                }
                
				part.part.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Lists the nodes with the current node in parentheses, e.g. [3, (5), 8].
    /// </summary>
    public override string ToString()
    {
        string result = "[";

        for (int i = 0; i < RouteNodes.Count; i++)
        {
            string str = string.Empty;

            if (_currentNodeID == RouteNodes[i])
            {
                str += "(" + RouteNodes[i] + ")";
            }
            else
            {
                str += RouteNodes[i];
            }

            if (i != RouteNodes.Count - 1)
            {
                str += ", ";
            }

            result += str;
        }

        result += "]";

        return result;
    }
}
