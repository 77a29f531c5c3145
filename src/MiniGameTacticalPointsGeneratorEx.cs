/*
 * Builds the tactical point items for a mini game from level-indexed generation rules. A
 * constructor loads or receives the rules and picks one level once, from the player level and the
 * selection kind. SetInitialData then sorts the map's waypoint nodes: nodes with a fixed URI
 * become items at once, and nodes marked as generated go into per-zone-kind pools.
 * GenerateTacticalPointItems walks the selected level's rules, draws random nodes from the zones
 * each rule names, removes them from the pools and appends items, so SetInitialData has to run
 * before each generation.
 */
using System.Collections.Generic;
using UnityEngine;

public class MiniGameTacticalPointsGeneratorEx
{
    /// <summary>
    /// Used in place of a null library URI for a generated point, but only when the
    /// generatedDefaultTpIfEmpty flag is set.
    /// </summary>
    public const string DefaultTpToGenerate = "Database/System/TacticalPoints/Model/ShootingPointContext";
    /// <summary>
    /// Assigned in SetInitialData to every non-generated train-exit node, replacing whatever URI
    /// that node had.
    /// </summary>
    public const string TrainExitTp = "Database/System/TacticalPoints/Model/TrainExitContext";

    private const int MaxPercentage = 100;

    private ELevelSelectionKind _levelSelectionKind;

    private ITacticalPointsProvider _library;

    private readonly int _validLevelsCount = 0;
    private readonly int _totalLevelsCount = 0;
    private readonly int[] _validLevelsIndices;

    private int _selectedLevel;

    /// <summary>
    /// Per level, the fill amount for each rule, indexed in parallel with _tacticalPointRules, so
    /// _generatedFill[l][i] belongs to _tacticalPointRules[l][i].
    /// </summary>
    private readonly int[][] _generatedFill;
    private readonly TacticalPointGenerationRule[][] _tacticalPointRules;
    /// <summary>
    /// Lookup data that MiniGameGenerationHelper.GetIndex uses to map a level and a point kind to a
    /// rule position.
    /// </summary>
    private readonly int[][] _tacticalPointRulesIndices;

    private List<WaypointEditorTacticalPoint> _availablePoints;

    private bool _generatedDefaultTpIfEmpty;
    public readonly bool _isPercentage;

    private List<TacticalPointItem> _intermediateGeneratedItems;
    /// <summary>
    /// One node pool per zone kind, indexed by the kind's integer value. Slots stay null for kinds
    /// that no zone uses, and generation removes each node it draws.
    /// </summary>
    private List<WaypointNode>[] _availableNodesByZones;

    private int _playerLevel;
    private int _totalAvailableNodesCount;

    /// <summary>
    /// Reused buffer returned by GetFilteredAvailableZonesForKind. Each call clears it, so a
    /// returned list holds only until the next call.
    /// </summary>
    private List<WaypointNode> _tempAvailableNodesForKind = new List<WaypointNode>();

    /// <summary>
    /// Sets the library that generation draws URIs from; without a library, generated items keep
    /// the URI stored in the node's editor data.
    /// </summary>
    public MiniGameTacticalPointsGeneratorEx(string path, ITacticalPointsProvider library, ELevelSelectionKind kind = ELevelSelectionKind.Exact,
            int level = 0, bool generatedDefaultTpIfEmpty = false, bool isPercentage = false)
            : this(path, kind, level, generatedDefaultTpIfEmpty, isPercentage)
    {
        _library = library;
    }
    public MiniGameTacticalPointsGeneratorEx(MiniGameGenerationRule[] rules, ELevelSelectionKind kind = ELevelSelectionKind.Exact, int level = 0, bool generatedDefaultTpIfEmpty = false, bool isPercentage = false) :
        this(MiniGameGenerationHelper.FillStructuresByRules(rules, CompareTPGenerationRules), kind, level, generatedDefaultTpIfEmpty, isPercentage)
    {
    }

    public MiniGameTacticalPointsGeneratorEx(string path, ELevelSelectionKind kind = ELevelSelectionKind.Exact, int level = 0, bool generatedDefaultTpIfEmpty = false, bool isPercentage = false)  :
        this(MiniGameGenerationHelper.LoadRulesAndFillStructures(path, CompareTPGenerationRules), kind, level, generatedDefaultTpIfEmpty, isPercentage)
    {
    }

    /// <summary>
    /// All public constructors end here; a negative selected level is only logged, and generation
    /// then returns only the fixed items.
    /// </summary>
    private MiniGameTacticalPointsGeneratorEx(MiniGameGenerationHelperOut helper, ELevelSelectionKind kind = ELevelSelectionKind.Exact, int level = 0, bool generatedDefaultTpIfEmpty = false, bool isPercentage = false)
    {
        _generatedDefaultTpIfEmpty = generatedDefaultTpIfEmpty;
        _playerLevel = level;
        _levelSelectionKind = kind;
        _validLevelsCount = helper.validLevelsCount;
        _totalLevelsCount = helper.totalLevelsCount;
        _validLevelsIndices = helper.validLevelsIndices;
        _isPercentage = isPercentage;

        _generatedFill = helper.generatedFillPercengate;
        _tacticalPointRules = helper.tacticalPointRules;
        _tacticalPointRulesIndices = helper.tacticalPointRulesIndices;

        // Computed once here. Later changes to LevelSelectionKind, or to the player level through
        // SetInitialData, do not recompute it.
        _selectedLevel = GetValidLevel(level, _levelSelectionKind);
        if (_selectedLevel < 0)
        {
            UnityEngine.Debug.LogErrorFormat("Have not found appropriate level for user level {0} and selection kind {1}", level, _levelSelectionKind);
        }
    }

    public ITacticalPointsProvider Library
    {
        get { return _library; }
        set { _library = value; }
    }

    public ELevelSelectionKind LevelSelectionKind
    {
        get { return _levelSelectionKind; }
        set { _levelSelectionKind = value; }
    }

    public int[] ValidLevelsIndices
    {
        get { return _validLevelsIndices; }
    }

    public int ValidLevelsCount
    {
        get { return _validLevelsCount; }
    }

    public int TotalLevelsCount
    {
        get { return _totalLevelsCount; }
    }

    public bool IsPercentage
    {
        get { return _isPercentage; }
    }

    /// <summary>
    /// Comparison passed to the helper that puts the larger fillFrom first: fillFrom 10 against 5
    /// returns -1, and equal values return 0.
    /// </summary>
    public static int CompareTPGenerationRules(TacticalPointGenerationRule x, TacticalPointGenerationRule y)
    {
        int xF = x.fillFrom;
        int yF = y.fillFrom;

        if (xF == yF)
        {
            return 0;
        }
        return (xF > yF) ? -1 : 1;
    }

    /// <summary>
    /// Each lookup below finds the rule position in the same way and returns 0, or Invalid for
    /// zones, when the level has no rule of that kind.
    /// </summary>
    public int GetGeneratedFill(int level, ETacticalPointKind kind)
    {
        int structureIndex = MiniGameGenerationHelper.GetIndex(_tacticalPointRulesIndices, level, kind);
        return (structureIndex < 0) ? 0 : _generatedFill[level][structureIndex];
    }

    public int GetInitialFillFrom(int level, ETacticalPointKind kind)
    {
        int structureIndex = MiniGameGenerationHelper.GetIndex(_tacticalPointRulesIndices, level, kind);
        return (structureIndex < 0) ? 0 : _tacticalPointRules[level][structureIndex].fillFrom;
    }

    public int GetInitialFillTo(int level, ETacticalPointKind kind)
    {
        int structureIndex = MiniGameGenerationHelper.GetIndex(_tacticalPointRulesIndices, level, kind);
        return (structureIndex < 0) ? 0 : _tacticalPointRules[level][structureIndex].fillTo;
    }

    public int GetDifficultyLevelFrom(int level, ETacticalPointKind kind)
    {
        int structureIndex = MiniGameGenerationHelper.GetIndex(_tacticalPointRulesIndices, level, kind);
        return (structureIndex < 0) ? 0 : _tacticalPointRules[level][structureIndex].levelFrom;
    }

    public int GetDifficultyLevelTo(int level, ETacticalPointKind kind)
    {
        int structureIndex = MiniGameGenerationHelper.GetIndex(_tacticalPointRulesIndices, level, kind);
        return (structureIndex < 0) ? 0 : _tacticalPointRules[level][structureIndex].levelTo;
    }

    public EMiniGameZoneKind GetFillZone(int level, ETacticalPointKind kind, int index)
    {
        int structureIndex = MiniGameGenerationHelper.GetIndex(_tacticalPointRulesIndices, level, kind);
        return (structureIndex < 0 || _tacticalPointRules[level][structureIndex].zonesSequence == null) ? EMiniGameZoneKind.Invalid : _tacticalPointRules[level][structureIndex].zonesSequence[index];
    }

    public int GetValidLevel(int requestedLevel, ELevelSelectionKind kind = ELevelSelectionKind.Exact)
    {
        return MiniGameGenerationHelper.GetValidLevel(_totalLevelsCount, _validLevelsIndices, requestedLevel, kind);
    }

    public int GetSelectedLevel()
    {
        return _selectedLevel;
    }

    /// <summary>
    /// A null or empty node array returns at once and leaves the earlier pools and items as they
    /// were. A negative playerLevel keeps the stored level.
    /// </summary>
    public void SetInitialData(MiniGameZone[] zones, WaypointNode[] nodes, int playerLevel = -1)
    {
        if (nodes == null || nodes.Length <= 0) { return; }

        _totalAvailableNodesCount = 0;
        if (playerLevel >= 0) { _playerLevel = playerLevel; }

        // Reset on every call, so fixed items from an earlier call are dropped.
        if (_intermediateGeneratedItems == null) { _intermediateGeneratedItems = new List<TacticalPointItem>(); }
        else { _intermediateGeneratedItems.Clear(); }

        // Pools are rebuilt from scratch, which undoes any draws made by an earlier generation.
        _availableNodesByZones = new List<WaypointNode>[System.Enum.GetNames(typeof(EMiniGameZoneKind)).Length];

        for (int i = 0, count = zones.Length; i < count; ++i)
        {
            MiniGameZone zone = zones[i];
            List<int> waypoints = zone.waypointsIndices;
            int numWaypoints = (waypoints == null) ? 0 : waypoints.Count;

            int zoneKindIndex = (int) zone.kind;
            List<WaypointNode> availabeNodes = _availableNodesByZones[zoneKindIndex];
            if (availabeNodes == null) { availabeNodes = _availableNodesByZones[zoneKindIndex] = new List<WaypointNode>(); }

            for (int j = 0; j < numWaypoints; ++j)
            {
                // Zone waypoint entries are indices into nodes, and that index becomes the node's
                // miniGameNodeId, which later identifies the item.
                int nodeMiniGameIndex = waypoints[j];
                WaypointNode node = nodes[nodeMiniGameIndex];
                WaypointEditorTacticalPoint tpEditorContext = node.tacticalPointEditorContext;
                if (tpEditorContext != null)
                {
                    // The id is written before the level filter runs, so nodes that are skipped
                    // for level still receive it.
                    node.tacticalPointEditorContext.miniGameNodeId = nodeMiniGameIndex;
                    // Nodes whose fromLevel is above the player level become neither fixed items
                    // nor pool entries; player level 3 skips a node with fromLevel 5.
                    if (_playerLevel < tpEditorContext.fromLevel)
                    {
                        continue;
                    }

                    if (!tpEditorContext.isGenerated)
                    {
                        if (tpEditorContext.isTrainExit)
                        {
                            tpEditorContext.tacticalPointUri = TrainExitTp;
                        }

                        // A fixed node whose URI is null or empty produces no item.
                        if (!string.IsNullOrEmpty(tpEditorContext.tacticalPointUri))
                        {
                            AddIntermediateTacticalPointItem(nodeMiniGameIndex, tpEditorContext);
                        }
                    }
                    else
                    {
                        // A generated node enters only the pool of the zone kind whose zone lists
                        // it.
                        availabeNodes.Add(node);
                    }
                }
            }

            _totalAvailableNodesCount += availabeNodes.Count;
        }

    }

    /// <summary>
    /// Returns the live pool rather than a copy, so changes to it affect later generation; null
    /// before SetInitialData or for a kind with no zone.
    /// </summary>
    public List<WaypointNode> GetAvailablePointsByZones(EMiniGameZoneKind zone)
    {
        if(_availableNodesByZones == null)
        {
            return null;
        }

        return _availableNodesByZones[(int) zone];
    }

    /// <summary>
    /// Draws a node from the zone's pool and removes it; returns null when the pool is missing or
    /// empty.
    /// </summary>
    public WaypointNode GetRandomPointInZone(EMiniGameZoneKind zone)
    {
        List<WaypointNode> availabeNodes = _availableNodesByZones[(int)zone];
        int numNodes;
        if (availabeNodes == null || (numNodes = availabeNodes.Count) <= 0) { return null; }

        // The upper bound is numNodes - 1; whether the last node can be picked depends on whether
        // GameRandom.random.Range is exclusive at the top.
        int nodeIndex = GameRandom.random.Range(0, numNodes - 1);
        WaypointNode node = availabeNodes[nodeIndex];
        availabeNodes.RemoveAt(nodeIndex);
        return node;
    }

    /// <summary>
    /// Removes the chosen node from both the filtered buffer and the source pool, so neither later
    /// draws for this rule nor later rules can pick it again.
    /// </summary>
    public WaypointNode GetRandomPointFromFilteredArray(List<WaypointNode> filteredArray, List<WaypointNode> originalArray)
    {
        int numNodes;
        if (filteredArray == null || (numNodes = filteredArray.Count) <= 0) { return null; }

        int nodeIndex = GameRandom.random.Range(0, numNodes - 1);
        WaypointNode node = filteredArray[nodeIndex];
        filteredArray.RemoveAt(nodeIndex);
        originalArray.Remove(node);
        return node;
    }

    public int GetAvailablePointsCountByZones(EMiniGameZoneKind zone)
    {
        if (_availableNodesByZones == null)
        {
            return 0;
        }

        List<WaypointNode> nodes = _availableNodesByZones[(int) zone];
        return nodes == null ? 0 : nodes.Count;
    }

    public List<TacticalPointItem> GetIntermediateGeneratedItems()
    {
        return _intermediateGeneratedItems;
    }

    /// <summary>
    /// Keeps the pool's nodes that allow this point kind. A node is dropped only when its disable
    /// switch is on and its flag for this kind is set.
    /// </summary>
    public List<WaypointNode> GetFilteredAvailableZonesForKind(ETacticalPointKind kind, List<WaypointNode> originalNodes)
    {
        int numOriginalNodes;
        if (originalNodes == null || (numOriginalNodes = originalNodes.Count) <= 0) { return null; }

        _tempAvailableNodesForKind.Clear();

        for (int i = 0; i < numOriginalNodes; ++i)
        {
            WaypointNode node = originalNodes[i];

            WaypointEditorTacticalPoint tpContext = node.tacticalPointEditorContext;
            if (tpContext.disableTPKindsEnabled && tpContext.disabledTPKinds[MiniGameGenerationHelper.ToIndex(kind)])
            {
                continue;
            }
            _tempAvailableNodesForKind.Add(node);
        }

        return _tempAvailableNodesForKind;
    }
    public TacticalPointItem[] GenerateTacticalPointItems()
    {
        // Both stay null until SetInitialData has run with nodes, so nothing is generated before
        // that.
        if (_intermediateGeneratedItems == null || _availableNodesByZones == null)
        {
            return null;
        }

        // With no pooled nodes or no valid level, only the fixed items from SetInitialData are
        // returned.
        if (_totalAvailableNodesCount > 0 && _selectedLevel >= 0)
        {
            TacticalPointGenerationRule[] rules = _tacticalPointRules[_selectedLevel]; //rules for fill
            int totalUsedNodes = 0;
            for (int i = 0, numRules = rules.Length; i < numRules; ++i)//iterate all rules
            {
                TacticalPointGenerationRule currentRule = rules[i];

                int fillNums = _generatedFill[_selectedLevel][i];
                // Rules with a zero or negative fill for this level add nothing.
                if (fillNums <= 0)
                {
                    continue;
                }

                // Stops once earlier rules have used as many nodes as were counted as available.
                if(totalUsedNodes >= _totalAvailableNodesCount)
                {
                    break;
                }

                // Percent mode does integer math before the float conversion: 37 nodes at fill 25
                // gives 37*25/100 = 9. Count mode caps the fill at the available count: fill 5
                // with 3 nodes gives 3.
                float actualFillNums = _isPercentage ?
                    (_totalAvailableNodesCount * fillNums / MaxPercentage) :
                    Min(fillNums, _totalAvailableNodesCount);

                EMiniGameZoneKind[] requestedZones = currentRule.zonesSequence;
                int usedNodes = 0;

                // Zones are tried in the rule's order; a later zone is reached only when earlier
                // ones run out before the target is met.
                for (int j = 0, numZones = requestedZones.Length; j < numZones && usedNodes < actualFillNums; ++j)
                {
                    EMiniGameZoneKind requestedZoneKind = requestedZones[j];
                    if(requestedZoneKind == EMiniGameZoneKind.Invalid)
                    {
                        continue;
                    }

                    List<WaypointNode> availableNodes = _availableNodesByZones[(int)requestedZoneKind];
                    // The filter is rebuilt for each zone because the shared buffer is overwritten
                    // on every call.
                    List<WaypointNode> filteredAvailableNodes = GetFilteredAvailableZonesForKind(currentRule.kind, availableNodes);
                    if (filteredAvailableNodes == null)
                    {
                        continue;
                    }
                    WaypointNode point = null;
                    // Draws until the filtered pool is empty or the rule's target is met.
                    do
                    {
                        point = GetRandomPointFromFilteredArray(filteredAvailableNodes, availableNodes);
                        if (point != null)
                        {
                            WaypointEditorTacticalPoint tpContext = point.tacticalPointEditorContext;
                            // The rule is passed so that the URI comes from the library, chosen by
                            // the rule's kind and difficulty range.
                            AddIntermediateTacticalPointItem(tpContext.miniGameNodeId, tpContext, currentRule);
                            ++usedNodes;

                        }
                    }
                    while (point != null && usedNodes < actualFillNums);
                }

                totalUsedNodes += usedNodes;
            }
        }
        // Fixed items from SetInitialData come first, then generated items in rule order.
        return _intermediateGeneratedItems.ToArray();
    }

    private float Min(float a, float b)
    {
        return a > b ? b : a;
    }

    /// <summary>
    /// With both a rule and a library, the URI is drawn at random from the library for the rule's
    /// kind and level range; otherwise the editor URI is used. The default URI replaces only a null
    /// library result, not an empty string.
    /// </summary>
    private void AddIntermediateTacticalPointItem(int nodeIndex, WaypointEditorTacticalPoint tpEditorContext, TacticalPointGenerationRule useRuleToGenerateUri = null)
    {
        bool generate = useRuleToGenerateUri != null && _library != null;
        string uri = generate ? _library.GetRandomTpUriOfKind(useRuleToGenerateUri.kind, useRuleToGenerateUri.levelFrom, useRuleToGenerateUri.levelTo) : tpEditorContext.tacticalPointUri;

        _intermediateGeneratedItems.Add(new TacticalPointItem()
        {
            nodeMiniGameId = nodeIndex,
            tacticalPointUri = (generate && uri == null && _generatedDefaultTpIfEmpty) ? DefaultTpToGenerate : uri,
            accessbility = tpEditorContext.accessibility,
            offset = tpEditorContext.offset,
            angle = tpEditorContext.angle
        });
    }
}
