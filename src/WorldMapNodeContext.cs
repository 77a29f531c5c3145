/*
 * One world map node that pathfinding can walk through IWalkable. It stores an id, position,
 * rotation and town data when the node is a town, and its links as parallel lists of target ids
 * and splines. The editor-view constructor turns a placed node view into this context, copying its
 * town context and link splines. Graph neighbours are built lazily on the first GetAdjacent or
 * GetAdjacentCount call, from every way cell that touches this id. IsTown reads a separate flag
 * while unit tests run.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class WorldMapNodeContext : BaseContext, IWalkable, IPositionProvider
{
    public int id;

    public string name;

    public WorldMapTownContext townContext;
    [SerializeField]
    [JsonProperty]
    private bool _isTown;

    [HideInInspector]
    public bool isTownForUnitTest;

    /// <summary>
    /// Neighbour cache; it is not serialized, so it is rebuilt after loading.
    /// </summary>
    [NonSerialized]
    private List<IWalkable> _adjancedNodes;
    
    // Для задания точек поворота существующих дорог, т.е. будущих рельсов.

    public List<int> nodeList = new List<int>();
    /// <summary>
    /// splineList[i] is the spline leading to nodeList[i]; the editor-view constructor fills both
    /// lists together.
    /// </summary>
    public List<Spline> splineList = new List<Spline>();

    [HideInInspector]
    public Vector3 position;

    [HideInInspector]
    public Vector3 eulerAngles;

    [HideInInspector]
    public Vector3 npcPos;

    public List<WorldMapWay> wayList = new List<WorldMapWay>();

    public WorldMapNodeContext()
    {
        viewUri = new string[] { "Database/System/WorldMap/WM_Node_View_Default" };
    }

    public WorldMapNodeContext(int id, Vector3 position, bool isTown = false)
        : this()
    {
        this.id = id;
        this.position = position;
        // This constructor never sets _isTown; only the test flag is set, and only while unit
        // tests run, so the node is a town only in tests.
        if (isTown)
        {
            isTownForUnitTest = Game.IsUnitTestRunning;
        }
    }

    public WorldMapNodeContext(WorldMapNodeEditorView nodeView) 
        : this()
    {
        var nodeContext = nodeView.context;
        var t = nodeView.transform;

        id = nodeContext.id;
        npcPos = nodeContext.npcViewPos;

        position = t.position;
        eulerAngles = t.eulerAngles;

        // Если для этой вьюхи указана модель города
        if (nodeContext.townHolder != null)
        {
            _isTown = true;

            // townContext starts from the holder's GetCopy and then takes this view's URI, prefab,
            // transform and marker positions.
            townContext = nodeContext.townHolder.Context.GetCopy();
            
            townContext.viewUri = nodeContext.viewUri;
            townContext.viewPrefab = new[] {nodeContext.GetViewPrefab(0)};

            townContext.SetTransform(t);
            townContext.flagPos = nodeContext.flagViewPos;
            townContext.smokePos = nodeContext.smokeViewPos;
            townContext.buildingIconPos = nodeContext.buildingIconPos;

            name = nodeContext.townHolder.Context.name;
        }
        else
        {
            // Non-town nodes are named from their id, for example N_12.
            name = "N_" + nodeContext.id;
        }

        var routesTransform = t.FindChild("RoutePartsRoot");
        if(routesTransform != null)
        {
            
        }

        // Each link adds its target id and its spline at the same index.
        foreach (NodeLink nodeLink in nodeView.nodeLinkList)
        {
            splineList.Add(nodeLink.spline);
            nodeList.Add(nodeLink.targetNode.context.id);
        }
    }

    /// <summary>
    /// Requires townContext to be set. Empties the carriages, replaces both repair services, sets
    /// the price modifier to 1 and the coal quantity to 999.
    /// </summary>
    public void Clear()
    {
        townContext.townCarriagesData.Clear();
        townContext.hospitalServiceContext = new RepairServiceContext();
        townContext.depotServiceContext = new RepairServiceContext();

        EconomyEntityContext economyEntityContext = townContext.economyEntityContext;
        economyEntityContext.priceModifier = 1.0f;
        economyEntityContext[EEconomyGoodsType.Coal].Quantity = 999;
    }

	public bool IsTown
	{
		get
		{
		    return Game.IsUnitTestRunning ? isTownForUnitTest : _isTown;
		}
	}

    public bool HasNotChild()
    {
        return nodeList.Count == 0;
    }

    public void FillWayList()
    {
        // Only town nodes collect ways. Each linked id becomes a way that is kept only if it joins
        // two towns, and new ways are appended to existing entries.
        if (!IsTown)
        {
            return;
        }

        foreach (int id in nodeList)
        {
            var way = new WorldMapWay(id, this.id);
            if (way.isWayBetweenTwoTowns)
            {
                wayList.Add(way);
            }
        }
    }

    public void PrintWayList()
    {
        // Debug output; a node whose single way lists node ids 4 and 7 logs them as [4, 7].
        string str = "Id " + id + ",\t";
        str += "Ways: ";

        foreach (WorldMapWay way in wayList)
        {
            str += "[";
            for (int i = 0; i < way.nodeIdList.Count; i++)
            {
                str += way.nodeIdList[i];
                if (i != way.nodeIdList.Count - 1)
                {
                    str += ", ";
                }
            }
            str += "], ";
        }

        Debug.Log(str);
    }

	public int Id
	{
		get
		{
			return id;
		}
	}

    public Vector3 Position
    {
        get
        {
            return GetWorldPosition();
        }
    }

    public Vector3 GetWorldPosition()
    {
        return position;
    }

	/// <summary>
	/// Пространство города-островка для A* графа
	/// </summary>
	/// <returns></returns>
	public Vector3 GetDummyWorldPosition()
	{
		return position;
	}



	/// <summary>
	/// Builds neighbours on first use; i must be below GetAdjacentCount, or the list indexer
	/// throws.
	/// </summary>
	public IWalkable GetAdjacent(int i, EGraphKind graphKind = EGraphKind.Bidriectional)
	{
        if (_adjancedNodes == null)
	    {
            InitAdjacent(WorldMap.WayMapMatrix._wayCellList);
	    }

	    if (_adjancedNodes != null)
	    {
            return _adjancedNodes[i];
        }

	    return null;
	}

    public void InitAdjacent(List<WayCell> wayCellList)
    {
        // Rebuilds the list from scratch: each cell with this id at either end adds the node at
        // the other end. For node 5, cells (2,5) and (5,9) give neighbours 2 and 9, and duplicate
        // cells give duplicate neighbours.
        _adjancedNodes = new List<IWalkable>();

        var list = wayCellList;

        for (int i = 0; i < list.Count; i++)
        {
            var cell = list[i];
            if (cell.x == Id || cell.y == Id)
            {
                int index = cell.x == Id ? cell.y : cell.x;
                WorldMapNodeContext node = WorldMapWayGraph.instance.GetNodeContext(index);
                _adjancedNodes.Add(node);
            }
        }
    }


	/// <summary>
	/// Triggers the same lazy build as GetAdjacent, so both see one neighbour list.
	/// </summary>
	public int GetAdjacentCount(EGraphKind graphKind = EGraphKind.Bidriectional)
    {
        if (_adjancedNodes == null)
        {
            InitAdjacent(WorldMap.WayMapMatrix._wayCellList);
        }

        if (_adjancedNodes != null)
        {
            return _adjancedNodes.Count;
        }

        return 0;
    }
}
