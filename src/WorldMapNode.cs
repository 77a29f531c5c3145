/*
 * Represents one world map node, which can serve as a graph vertex for route finding and can carry
 * a station (town). Its Factory builds the node from a context and also creates a town when the
 * context names one. Saved state is applied later through ApplyModifiers, which can create a town
 * on demand, and GetModifier captures the state again. NPC towns are attached and removed at run
 * time through CreateNpcTown and ClearNpcTown. Neighbours are built lazily from the way-cell list,
 * and a neighbour is returned only when the way to it is unlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldMapNode : TypedModel<WorldMapNodeContext, WorldMapNode>, IWalkable, IPositionProvider
{
    public Vector3 npcPos;

	/// <summary>
	/// Neighbour cache built on the first GetAdjacent or GetAdjacentCount call; it is excluded from
	/// serialization, so it is null after loading and gets rebuilt on the next query. Its order
	/// follows the way-cell list order.
	/// </summary>
	[NonSerialized] private List<IWalkable> _adjancedNodes;

    public class Factory : BaseFactory<WorldMapNode, WorldMapNodeView, WorldMapNodeController, WorldMapNodeContext, WorldMapNodeHolder, WorldMapNode.Factory>
	{
        protected override WorldMapNode InternalCreateModel(WorldMapNodeContext context)
		{
            WorldMapNode node = new WorldMapNode().InitWithContextMain(context);
			// The node gets a town only when a town context exists and its name is not the empty
			// string; otherwise IsEmpty stays true.
			if (context.townContext != null && context.townContext.name != string.Empty)
			{
                WorldMapTown town = WorldMapTown.Factory.Instance.CreateModel(context.townContext);
				// ParentId ties the town to this node; the town compares it with the current node
				// id in Update, PlayerIsInside and UpdateCaption.
				town.ParentId = node.Id;
                node.Town = town;
			}
            return node;
		}
	}

	public WorldMapTown Town { get; private set; }

    /// <summary>
    /// IsRealTown and IsNpcTown never hold together, and both are false for an empty node.
    /// </summary>
    public bool IsRealTown
	{
		get { return Town != null && !Town.IsNpcTown; }
	}

	public bool IsNpcTown
	{
		get { return Town != null && Town.IsNpcTown; }
	}

	public bool IsEmpty
	{
		get { return Town == null; }
	}

	public bool IsDirty { get; set; }

    protected override WorldMapNode InitWithContext(WorldMapNodeContext context)
	{
		Id = context.id;
		Position = context.position;
        npcPos = context.npcPos;

		// Every spline of the context is appended to the static route list, so initializing the
		// same node again would add its routes a second time.
		for (int i = 0, cnt = context.splineList.Count; i < cnt; i++)
		{
			WorldMapSplineManager.routeList.Add(new RoutePart(context.splineList[i]));
		}
		return this;
	}

	/// <summary>
	///     Применяе модификаторы к существующей модели.
	///     Если Town == null, а townplay.Context != null, создает новый town и назначает ему полученный модификатор.
	/// </summary>
	/// <param name="modContext"></param>
	public void ApplyModifiers(WorldMapNodeModifiersContext modContext)
	{
		// A null context leaves the node unchanged, and a null town modifier keeps whatever town
		// the XML context produced.
		if (modContext == null) return;

		// Если модификаторов для станции нет, то оставляем станцию по умолчанию
        if (modContext.townModifierContext != null)
        {
			// Обычно такого не может быть, потому что сохранения происходят в городах, если Xml отличается от сохраненки
			// Но в XmlPreloadHub можно сгенерировать равновероятные станции, и тогда, для новой игры их не будет
            if (Town == null)
			{
				// A blank context typed as an NPC station gives Town.ApplyModifiers an object to
				// write the saved state into.
				WorldMapTownContext c = new WorldMapTownContext();
				c.stationType = EStationType.NPCStation;
				Town = WorldMapTown.Factory.Instance.CreateModel(c);
				Town.ParentId = Id;
			}

            Town.ApplyModifiers(modContext.townModifierContext);
		}
	}

    public WorldMapNodeModifiersContext GetModifier()
    {
        // The id is always set, but the town part is filled only for a non-empty node;
        // ApplyModifiers then skips the null town modifier on load.
        var modifier = new WorldMapNodeModifiersContext { id = Id };
		if (!IsEmpty)
            modifier.townModifierContext = Town.GetModifiersContext();
        return modifier;
    }


	public override void Destroy()
	{
        // The town is torn down before the node's own base cleanup.
        if (Town != null)
            Town.Destroy();
 		base.Destroy();
	}
	public override void DestroyViewController()
	{
		// Only real towns have their view and controller destroyed here; NPC towns are left to
		// other code.
		if (IsRealTown)
			Town.DestroyViewController();
 		base.DestroyViewController();
	}

    public override string ToString()
	{
		string s = "Node " + Id;
        if (Town != null)
			s += ". Town " + Town.Name;
		return s;
	}

    public void CreateNpcTown(WMNpcContext npcContext)
    {
        WorldMapTownContext context = npcContext.TownContext;
        // The station type is forced to NPCStation before the factory reads the context, so
        // InitWithContext picks the NPC station mode and URI.
        context.stationType = EStationType.NPCStation;
        Town = WorldMapTown.Factory.Instance.CreateNpcTownModel(context, npcContext.shortDescription);
        Town.ParentId = Id;
        // The government reference is built from the organization named in the NPC context,
        // replacing the one copied from the town context.
        Town.government = new OrganizationRef(npcContext.organization);
    }
    public void ClearNpcTown()
    {
        // The town is destroyed before the reference is cleared, which makes IsEmpty true again.
        if (Town!=null)
        {
            Town.Destroy();
        }
        Town = null;
    }

    public void Update()
    {
        if (Town != null)
            Town.Update();            
    }

	public Vector3 GetWorldPosition()
	{
		return Position;
	}

	/// <summary>
	/// Returns the same node position as GetWorldPosition.
	/// </summary>
	public Vector3 GetDummyWorldPosition()
	{
		return Position;
	}

	#region Implementation of IWalkable

	/// <summary>
	/// Exposes the model id to graph code through the interface.
	/// </summary>
	int IWalkable.Id { get { return Id; } }

	/// <summary>
	/// Returns neighbour i from the cache, or null when the way between the two nodes has no data
	/// or is still locked. The count from GetAdjacentCount includes locked neighbours, so callers
	/// looping over it must handle null.
	/// </summary>
	public IWalkable GetAdjacent(int i, EGraphKind graphKind = EGraphKind.Bidriectional)
	{
		if (_adjancedNodes == null)
			InitAdjacent(WorldMap.WayMapMatrix._wayCellList);

		if (_adjancedNodes != null)
		{
			IWalkable w = _adjancedNodes[i];

			// Way data is looked up by the pair (this node id, neighbour id).
			WayCellData wd = Game.wmNodeManager.WaysData.Get(Id, w.Id);
			if (wd != null && wd.IsUnlocked)
			{
				return w;
			}
		}
		return null;
	}

	public void InitAdjacent(List<WayCell> wayCellList)
	{
		// Each call starts a fresh list, so calling it again replaces the cache rather than
		// appending.
		_adjancedNodes = new List<IWalkable>();
		var cells = wayCellList;
		for (var i = 0; i < cells.Count; i++)
		{
			var cell = cells[i];
			// A way cell is an unordered pair of node ids; for node 7, cell (3,7) yields neighbour
			// 3 and cell (7,9) yields neighbour 9.
			if ((cell.x == Id) || (cell.y == Id))
			{
				var adjId = (cell.x == Id) ? cell.y : cell.x;
				WorldMapNode adjN = Game.wmNodeManager.GetNode(adjId);
				_adjancedNodes.Add(adjN);
			}
		}
	}

	/// <summary>
	/// Counts every cached neighbour, locked or not, building the cache first if needed.
	/// </summary>
	public int GetAdjacentCount(EGraphKind graphKind = EGraphKind.Bidriectional)
	{
		if (_adjancedNodes == null)
			InitAdjacent(WorldMap.WayMapMatrix._wayCellList);
		if (_adjancedNodes != null)
			return _adjancedNodes.Count;
		return 0;
	}

	#endregion
}
