/*
 * Owns the world map's node graph and the player's position on it. Load rebuilds NodeMap from the
 * static node contexts plus saved per-node modifiers, and merges the saved ways with freshly
 * generated ones; GetSaveData writes the same state back. GetInitData sets up a new game: it
 * creates temporary nodes, randomizes their economies, jails and coal companies, and keeps only
 * their modifiers. Route queries read WorldMap.RouteMatrix, and span counts stay cached until the
 * next Load. The list of enabled towns is built lazily and dropped whenever a feature toggles or a
 * save loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
public class WMNodeManager : IFeatureToggleObserver, ITimeDayUpdateable
{
	/// <summary>
	/// Serializable snapshot produced by GetSaveData or GetInitData and consumed by Load.
	/// </summary>
	[Serializable]
	public class Data
	{
		public bool repeatConversationInNode;
		public int currentNodeId;
		public int nextTownNodeId;
		public int lastVisitedTownId;
		public string LastVisitedStationSceneName;
		public string currentStationCaption;
		public RouteSaveData route;
		public WorldMapWaysData waysData;
		public List<WorldMapNodeModifiersContext> nodeModifierList;
	}
	private const string debugInfoFileName = "EconomyDebugInfo.txt";
	private int _currentNodeId;
	private int _lastVisitedTownId;
	private List<WorldMapTown> _allTownList;
	private List<WorldMapTown> _townList;
	/// <summary>
	/// Open only during GetInitData when the debug flag is set; the static WriteLine writes to it
	/// only then.
	/// </summary>
	private static StreamWriter _streamWriterDebugInfo;
	/// <summary>
	/// Span counts keyed by nodeA * 1000000 + nodeB, so each direction is cached separately; Load
	/// clears it.
	/// </summary>
	private readonly Dictionary<int, int> _spansMap = new Dictionary<int, int>();
	public string LastVisitedStationSceneName { get; set; }
	public Dictionary<int, WorldMapNode> NodeMap { get; private set; }
	public int NextTownNodeId { get; set; }
	/// <summary>
	/// Built lazily from _allTownList with disabled towns filtered out, and rebuilt after Load or a
	/// feature callback nulls _townList. A copy is returned, so callers such as TownsByRadius can
	/// remove entries without touching the cache.
	/// </summary>
	public List<WorldMapTown> TownList
	{
		get
		{
			if (this._townList == null)
			{
				this._townList = new List<WorldMapTown>();
				foreach (WorldMapTown town in this._allTownList)
				{
					if (town.IsEnabled)
					{
						this._townList.Add(town);
					}
					else
					{
						Debug.Log("Town " + town.Name + " is disabled");
					}
				}
			}
			return new List<WorldMapTown>(this._townList);
		}
	}
	public List<WorldMapTown> TownListSorted
	{
		get
		{
			List<WorldMapTown> list = new List<WorldMapTown>(this.TownList);
			list.Sort(new Comparison<WorldMapTown>(WMNodeManager.ComparisonByTownName));
			return list;
		}
	}
	public WorldMapTown CurrentTown
	{
		get
		{
			WorldMapNode node = this.GetNode(this._currentNodeId);
			return (node == null) ? null : node.Town;
		}
	}
	public RouteSaveData Route { get; set; }
	public WorldMapWaysData WaysData { get; set; }
	public bool RepeatConversationInNode { get; set; }
	public int CurrentNodeId
	{
		get
		{
			return this._currentNodeId;
		}
		// Assigning the same id does nothing. Contraband is invalidated before the id changes.
		// Then captions are recomputed for the new node, the UI refreshes outside unit tests and
		// the conversation is flagged to repeat. Load writes the field directly, so none of this
		// runs on load.
		set
		{
			if (this._currentNodeId == value)
			{
				return;
			}
			if (Game.economyManager != null)
			{
				Game.economyManager.contraband.Invalidate();
			}
			this._currentNodeId = value;
			this.UpdateAllCaptionState(this._currentNodeId);
			if (!Game.IsUnitTestRunning)
			{
				UIManager.instance.UpdateUI();
			}
			this.RepeatConversationInNode = true;
		}
	}
	public int LastVisitedTownId
	{
		// While the current node is a real town, it is reported as the last visited one regardless
		// of the stored field.
		get
		{
			return Game.wmNpcManager.IsRealTownNode(this.CurrentNodeId) ? this.CurrentNodeId : this._lastVisitedTownId;
		}
		// The early-out compares against the stored id, but what gets stored is the town's
		// ParentId. Ids that do not resolve to a real town are ignored, and the visit statistic is
		// sent only in world map or station mode.
		set
		{
			if (this._lastVisitedTownId == value)
			{
				return;
			}
			WorldMapTown town = Game.wmNodeManager.GetTown(value);
			if (town != null)
			{
				this._lastVisitedTownId = town.ParentId;
				if (Game.IsWorldMap || Game.IsStation)
				{
					Game.statisticManager.SendEvent(EStatKey.VisitStation, town.Name);
				}
			}
		}
	}
	public string CurrentStationCaption
	{
		get
		{
			// Falls back to "On the way" unless the player is inside the current node's town.
			WorldMapNode node = Game.wmNodeManager.GetNode(this.CurrentNodeId);
			if (node != null && node.Town != null && node.Town.PlayerIsInside)
			{
				return node.Town.Name;
			}
			return "On the way";
		}
	}
	public WMNodeManager()
	{
		// Registers for daily town updates and for the DLC adventure feature, whose callbacks
		// reset the town cache.
		Game.timeLine.RegisterOneDayListener(this);
		Game.featureManager.RegisterFeatureObserver(Game.player.DLC_1_AdventureStarted, this);
	}
	public WorldMapTown GetLastVisitedTown()
	{
		int townId = WorldMap.TownIdByName(this.LastVisitedStationSceneName);
		if (townId != -1)
		{
			return this.GetTown(townId);
		}
		return null;
	}
	public List<string> TownNames
	{
		get
		{
			List<string> names = new List<string>();
			foreach (WorldMapTown town in this.TownList)
			{
				names.Add(town.Name);
			}
			return names;
		}
	}
	public List<int> TownIds
	{
		get
		{
			List<int> ids = new List<int>();
			foreach (WorldMapTown town in this.TownList)
			{
				ids.Add(town.ParentId);
			}
			return ids;
		}
	}
	public static int ComparisonByTownName(WorldMapTown itemA, WorldMapTown itemB)
	{
		return string.CompareOrdinal(itemA.Name, itemB.Name);
	}
	/// <summary>
	/// Counts town-to-town hops along the matrix route, or returns -1 when a way on it is not
	/// unlockable or the route is unknown. Example, route [A, x, B, C] with A, B and C real towns:
	/// A sets lastTownId; x checks way A–x; B checks A–B and makes spans 1; C checks B–C and makes
	/// spans 2. Blocked results are cached, unknown routes are not.
	/// </summary>
	public int SpansBetween(int nodeA, int nodeB)
	{
		if (nodeA == nodeB)
		{
			return 0;
		}
		// For example, nodes 3 and 12 give key 3000012.
		int key = nodeA * 1000000 + nodeB;
		if (this._spansMap.ContainsKey(key))
		{
			return this._spansMap[key];
		}
		Route route = WorldMap.RouteMatrix.GetRoute(nodeA, nodeB);
		if (route == null)
		{
			Debug.LogError("Unknown node id used");
			return -1;
		}
		int spans = 0;
		int lastTownId = -1;
		// Nodes before the first real town are only looked up, never counted.
		foreach (int routeNodeId in route.nodes)
		{
			WorldMapNode node = this.GetNode(routeNodeId);
			// Ways are looked up only between consecutive real towns; lastTownId tracks the last one.
			if (lastTownId != -1)
			{
				WayCellData wayCellData = this.WaysData.Get(lastTownId, routeNodeId);
				if (wayCellData != null && !wayCellData.isUnlockAllowed)
				{
					spans = -1;
					break;
				}
				if (node.IsRealTown)
				{
					spans++;
				}
			}
			if (node.IsRealTown)
			{
				lastTownId = routeNodeId;
			}
		}
		this._spansMap.Add(key, spans);
		return spans;
	}
	/// <summary>
	/// Walks a route that contains the node, taking the last real town up to the node and the first
	/// one after it. If the node is itself a town, it becomes townBefore and the walk stops, so the
	/// result is just that node. A node past the last town on the route yields only the town before
	/// it.
	/// </summary>
	public List<int> NearestTowns(int nodeId)
	{
		List<int> towns = new List<int>();
		Route routeContainNode = WorldMap.RouteMatrix.GetRouteContainNode(nodeId);
		if (routeContainNode == null)
		{
			Debug.LogError("No route found containing node id " + nodeId);
			return towns;
		}
		int townBefore = -1;
		bool nodePassed = false;
		int townAfter = -1;
		foreach (int routeNodeId in routeContainNode.nodes)
		{
			WorldMapNode node = this.GetNode(routeNodeId);
			if (node.IsRealTown)
			{
				if (!nodePassed)
				{
					townBefore = routeNodeId;
				}
				else
				{
					townAfter = routeNodeId;
					break;
				}
			}
			if (routeNodeId == nodeId)
			{
				nodePassed = true;
				if (node.IsRealTown)
				{
					break;
				}
			}
		}
		if (townBefore != -1)
		{
			towns.Add(townBefore);
		}
		if (townAfter != -1)
		{
			towns.Add(townAfter);
		}
		return towns;
	}
	/// <summary>
	/// Converts the route's world-map length to miles; returns 0 for identical nodes and -1 for an
	/// unknown pair.
	/// </summary>
	public float DistanceBetweenTownsInMiles(int nodeA, int nodeB)
	{
		if (nodeA == nodeB)
		{
			return 0f;
		}
		Route route = WorldMap.RouteMatrix.GetRoute(nodeA, nodeB);
		if (route == null)
		{
			Debug.LogError(string.Format("Unknown node id used: nodeA {0}, nodeB {1}", nodeA, nodeB));
			return -1f;
		}
		return route.distance * MathHelper.CnvWorldMapLenghtToMile;
	}
	/// <summary>
	/// Returns town ids whose span count from nodeId lies in [minRadius, maxRadius]; nodeId itself
	/// is added only when minRadius is zero or less. Blocked routes score -1, which falls outside
	/// any non-negative minimum. Example: minRadius 1 and maxRadius 2 keep towns one or two town
	/// hops away.
	/// </summary>
	public List<int> TownsByRadius(int nodeId, int maxRadius, int minRadius = 1)
	{
		List<int> towns = new List<int>();
		if (maxRadius < minRadius)
		{
			return towns;
		}
		if (minRadius <= 0)
		{
			towns.Add(nodeId);
		}
		List<int> townIds = this.TownIds;
		townIds.Remove(nodeId);
		foreach (int townId in townIds)
		{
			int spans = this.SpansBetween(nodeId, townId);
			if (spans >= minRadius && spans <= maxRadius)
			{
				towns.Add(townId);
			}
		}
		return towns;
	}
	public int RndTown
	{
		get
		{
			List<int> townIds = this.TownIds;
			return townIds[Game.random.Range(0, townIds.Count)];
		}
	}
	public WorldMapNode CurrentNode
	{
		get
		{
			return this.GetNode(this.CurrentNodeId);
		}
	}
	public WorldMapNode GetNode(int id)
	{
		return (!this.NodeMap.ContainsKey(id)) ? null : this.NodeMap[id];
	}
	public WorldMapTown GetTown(int id)
	{
		WorldMapNode node = this.GetNode(id);
		if (node == null || !node.IsRealTown)
		{
			return null;
		}
		return node.Town;
	}
	public WorldMapTown GetTown(string townName)
	{
		return this.GetTown(WorldMap.TownIdByName(townName));
	}
	/// <summary>
	/// Editor helper: scans the node views under the editor root and returns the highest context id
	/// plus one, or 1 when there are none.
	/// </summary>
	public static int GetNextId()
	{
		GameObject rootNodeEditor = WorldMapEditor.instance.rootNodeEditor;
		int maxId = 0;
		int childCount = rootNodeEditor.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			WorldMapNodeEditorView nodeView = rootNodeEditor.transform.GetChild(i).GetComponent<WorldMapNodeEditorView>();
			if (nodeView != null && maxId < nodeView.context.id)
			{
				maxId = nodeView.context.id;
			}
		}
		return ++maxId;
	}
	public void UpdateAllCaptionState(int playerNodeId)
	{
		// The train's maximum range is converted from meters to world-map length before being
		// passed, with the player's node, to each enabled town's caption update.
		float maxWorldMapDistance = Train.userTrain.MaxPosibleDistance * MathHelper.CnvMeterToWorldMapLenght;
		foreach (WorldMapTown town in this.TownList)
		{
			town.UpdateCaption(playerNodeId, maxWorldMapDistance);
		}
	}
	public void DestroyViewControllers()
	{
		foreach (KeyValuePair<int, WorldMapNode> entry in this.NodeMap)
		{
			entry.Value.DestroyViewController();
		}
	}
	public void CreateNpcTown(int nodeId, WMNpcContext npcContext)
	{
		if (npcContext == null)
		{
			return;
		}
		WorldMapNode node = Game.wmNodeManager.GetNode(nodeId);
		if (node == null)
		{
			return;
		}
		node.CreateNpcTown(npcContext);
	}
	public void ApplyHistoryEvent(HistoryEvent historyEvent)
	{
		this.ApplyNewFraction(historyEvent);
	}
	/// <summary>
	/// A null list does nothing, and ids that are not real towns are skipped.
	/// </summary>
	private void ApplyNewFraction(HistoryEvent historyEvent)
	{
		List<int> townIdForChangeFractionList = historyEvent.TownIdForChangeFractionList;
		if (townIdForChangeFractionList == null)
		{
			return;
		}
		int i = 0;
		int count = townIdForChangeFractionList.Count;
		while (i < count)
		{
			int townId = townIdForChangeFractionList[i];
			WorldMapTown town = Game.wmNodeManager.GetTown(townId);
			if (town != null)
			{
				town.SetFraction(historyEvent.NewFraction);
			}
			i++;
		}
	}
	public void OnDayUpdate(int days)
	{
		foreach (WorldMapTown town in this.TownList)
		{
			town.Update();
		}
	}
	/// <summary>
	/// Both feature callbacks only drop the town cache, so the next TownList read filters by
	/// IsEnabled again.
	/// </summary>
	public void OnFeatureInit(FeatureRef key, bool value)
	{
		this._townList = null;
	}
	public void OnFeatureToggled(FeatureRef key, bool newValue)
	{
		this._townList = null;
	}
	/// <summary>
	/// Nodes created here are temporary: each one is destroyed once its modifier is captured, so
	/// only the modifier list reaches the new data. Economies are randomized before jails are
	/// assigned. The debug writer, when enabled, stays open across this setup so static WriteLine
	/// calls can reach it.
	/// </summary>
	public static WMNodeManager.Data GetInitData(Difficulties difficulties, string initialSceneName)
	{
		WMNodeManager.Data data = new WMNodeManager.Data();
		// lastVisitedTownId and currentStationCaption keep these defaults, while currentNodeId and
		// the scene name are replaced from initialSceneName at the end.
		data.currentNodeId = 5;
		data.lastVisitedTownId = 5;
		data.nextTownNodeId = -1;
		data.LastVisitedStationSceneName = "Portland";
		data.currentStationCaption = "Portland";
		data.nodeModifierList = new List<WorldMapNodeModifiersContext>();
		data.waysData = WorldMapWaysData.GetInitData();
		SpecialModifiersEconomyContext context = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context;
		bool showDebugInfoRndGoodsPermutation = BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.ShowDebugInfoRndGoodsPermutation;
		if (showDebugInfoRndGoodsPermutation)
		{
			WMNodeManager._streamWriterDebugInfo = new StreamWriter(WMNodeManager.debugInfoFileName);
			WMNodeManager._streamWriterDebugInfo.WriteLine(DateTime.Now);
			WMNodeManager._streamWriterDebugInfo.WriteLine("RateByMaxQuantityInTown: {0}\n", context.rateByMaxQuantityInTown);
		}
		List<WorldMapNodeContext> nodeContextList = WorldMap.NodeContextList;
		List<WorldMapNode> nodes = new List<WorldMapNode>();
		List<WorldMapNode> townNodes = new List<WorldMapNode>();
		foreach (WorldMapNodeContext nodeContext in nodeContextList)
		{
			WorldMapNode worldMapNode = WorldMapNode.Factory.Instance.CreateModel(nodeContext);
			nodes.Add(worldMapNode);
			if (worldMapNode.IsRealTown)
			{
				townNodes.Add(worldMapNode);
			}
		}
		List<int> rndTownIdListForCoalMain = WMNodeManager.GetRndTownIdListForCoalMain(townNodes);
		foreach (WorldMapNode townNode in townNodes)
		{
			Economy economy = townNode.Town.Economy;
			economy.Randomize(difficulties.Koef01);
			bool isTownCoalMain = rndTownIdListForCoalMain.Contains(townNode.Id);
			economy.FillStationCompanyList(isTownCoalMain);
		}
		List<WorldMapNode> jailTownNodes = new List<WorldMapNode>();
		foreach (WorldMapNode townNode in townNodes)
		{
			if (townNode.Town.IsJailPresent)
			{
				jailTownNodes.Add(townNode);
			}
		}
		// Jail-capable towns are shuffled, then the first min(count, countJailInGame) get a jail;
		// for example, 5 candidates and a limit of 3 give 3 jails.
		MathHelper.RndPermutation(jailTownNodes);
		int jailCount = Mathf.Min(jailTownNodes.Count, JailManager.Holder.countJailInGame);
		for (int i = 0; i < jailCount; i++)
		{
			WorldMapTown town = jailTownNodes[i].Town;
			town.CreateJail(null);
		}
		foreach (WorldMapNode node in nodes)
		{
			data.nodeModifierList.Add(node.GetModifier());
			node.Destroy();
		}
		if (showDebugInfoRndGoodsPermutation && WMNodeManager._streamWriterDebugInfo != null)
		{
			WMNodeManager._streamWriterDebugInfo.Close();
			WMNodeManager._streamWriterDebugInfo = null;
		}
		data.currentNodeId = WorldMap.TownIdByName(initialSceneName);
		data.LastVisitedStationSceneName = initialSceneName;
		return data;
	}
	/// <summary>
	/// Generates a whole fresh init data set but applies its town modifiers only to enabled towns
	/// flagged Dlc1, leaving the other towns' state untouched.
	/// </summary>
	public void ApplyDLC1Changes()
	{
		List<WorldMapTown> dlc1Towns = this.TownList.FindAll((WorldMapTown town) => (town.ContentFlag & EGameContentFlags.Dlc1) != EGameContentFlags.None).ToList<WorldMapTown>();
		WMNodeManager.Data initData = WMNodeManager.GetInitData(Game.player.Difficulties, this.LastVisitedStationSceneName);
		foreach (WorldMapTown onlyDLC1Primitive in dlc1Towns)
		{
			WorldMapNodeModifiersContext worldMapNodeModifiersContext = initData.nodeModifierList.Find((WorldMapNodeModifiersContext m) => m.id == onlyDLC1Primitive.ParentId);
			if (worldMapNodeModifiersContext != null)
			{
				onlyDLC1Primitive.ApplyModifiers(worldMapNodeModifiersContext.townModifierContext);
			}
		}
	}
	/// <summary>
	/// Shuffles all the given node ids and takes the first maxCoalMainCompanyInGame of them.
	/// </summary>
	public static List<int> GetRndTownIdListForCoalMain(IEnumerable<WorldMapNode> nodeList)
	{
		List<int> townIds = new List<int>();
		foreach (WorldMapNode node in nodeList)
		{
			townIds.Add(node.Id);
		}
		MathHelper.RndPermutation(townIds);
		List<int> coalMainTownIds = new List<int>();
		SpecialModifiersEconomyContext context = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context;
		int i = 0;
		int maxCoalMainCompanyInGame = context.maxCoalMainCompanyInGame;
		while (i < maxCoalMainCompanyInGame)
		{
			coalMainTownIds.Add(townIds[i]);
			i++;
		}
		return coalMainTownIds;
	}
	public WMNodeManager.Data GetSaveData()
	{
		WMNodeManager.Data data = new WMNodeManager.Data();
		data.currentNodeId = this._currentNodeId;
		data.nextTownNodeId = this.NextTownNodeId;
		// Saves the raw field, not the getter that substitutes the current town.
		data.lastVisitedTownId = this._lastVisitedTownId;
		data.LastVisitedStationSceneName = this.LastVisitedStationSceneName;
		data.currentStationCaption = this.CurrentStationCaption;
		// With a live world map the route is refreshed from it; otherwise the last loaded or saved
		// Route is written again.
		if (WorldMap.instance != null && WorldMap.instance.Route != null)
		{
			this.Route = WorldMap.instance.Route.GetSaveData();
		}
		data.route = this.Route;
		data.waysData = this.WaysData;
		data.repeatConversationInNode = this.RepeatConversationInNode;
		data.nodeModifierList = new List<WorldMapNodeModifiersContext>();
		foreach (KeyValuePair<int, WorldMapNode> entry in this.NodeMap)
		{
			data.nodeModifierList.Add(entry.Value.GetModifier());
		}
		return data;
	}
	public void Load(SaveGameData saveData)
	{
		// Old nodes are destroyed before new ones are built from the static contexts plus their
		// saved modifiers.
		this._spansMap.Clear();
		if (this.NodeMap != null)
		{
			foreach (WorldMapNode node in this.NodeMap.Values)
			{
				node.Destroy();
			}
		}
		WMNodeManager.Data wmNodeManagerData = saveData.wmNodeManagerData;
		List<WorldMapNodeContext> nodeContextList = WorldMap.NodeContextList;
		Dictionary<int, WorldMapNodeModifiersContext> modifiersById = new Dictionary<int, WorldMapNodeModifiersContext>();
		foreach (WorldMapNodeModifiersContext modifier in wmNodeManagerData.nodeModifierList)
		{
			// When several saved modifiers share an id, only the first is applied.
			if (!modifiersById.ContainsKey(modifier.id))
			{
				modifiersById.Add(modifier.id, modifier);
			}
		}
		this._allTownList = new List<WorldMapTown>();
		this._townList = null;
		this.NodeMap = new Dictionary<int, WorldMapNode>();
		foreach (WorldMapNodeContext nodeContext in nodeContextList)
		{
			WorldMapNode worldMapNode = WorldMapNode.Factory.Instance.CreateModel(nodeContext);
			if (modifiersById.ContainsKey(nodeContext.id))
			{
				worldMapNode.ApplyModifiers(modifiersById[nodeContext.id]);
			}
			this.NodeMap.Add(worldMapNode.Id, worldMapNode);
			if (worldMapNode.IsRealTown)
			{
				this._allTownList.Add(worldMapNode.Town);
			}
		}
		this._currentNodeId = wmNodeManagerData.currentNodeId;
		this.NextTownNodeId = wmNodeManagerData.nextTownNodeId;
		// Goes through the setter, so it resolves the town, stores its ParentId and may send the
		// visit statistic.
		this.LastVisitedTownId = wmNodeManagerData.lastVisitedTownId;
		this.LastVisitedStationSceneName = wmNodeManagerData.LastVisitedStationSceneName;
		this.Route = wmNodeManagerData.route;
		this.RepeatConversationInNode = wmNodeManagerData.repeatConversationInNode;
		this.WaysData = wmNodeManagerData.waysData;
		// Reconciles the saved ways with the current definitions by name. Matching cells take the
		// current unlock price and usage but keep their other saved fields, and missing cells are
		// added as copies. Saved cells no longer defined are collected and then removed in a
		// separate pass, so the list is never modified while it is enumerated.
		WorldMapWaysData initData = WorldMapWaysData.GetInitData();
		foreach (WayCellData currentCell in initData.cellListData)
		{
			WayCellData savedCell = this.WaysData.cellListData.Find((WayCellData cellData) => cellData.name == currentCell.name);
			if (savedCell != null)
			{
				savedCell.unlockPrice = currentCell.unlockPrice;
				savedCell.usage = new GameUsage(currentCell.usage);
			}
			else
			{
				this.WaysData.cellListData.Add(new WayCellData(currentCell));
			}
		}
		List<WayCellData> removedCells = new List<WayCellData>();
		foreach (WayCellData currentCell in this.WaysData.cellListData)
		{
			WayCellData initCell = initData.cellListData.Find((WayCellData cellData) => cellData.name == currentCell.name);
			if (initCell == null)
			{
				removedCells.Add(currentCell);
			}
		}
		foreach (WayCellData cell in removedCells)
		{
			this.WaysData.cellListData.Remove(cell);
		}
		this.WaysData.Reset();
	}
	/// <summary>
	/// Writes only while the GetInitData debug writer is open; otherwise the text is dropped.
	/// </summary>
	public static void WriteLine(string text)
	{
		if (WMNodeManager._streamWriterDebugInfo != null)
		{
			WMNodeManager._streamWriterDebugInfo.WriteLine(text);
		}
	}
}
