/*
 * Holds one mini game's waypoint graph, built from a MiniGameContext, and turns its grid
 * coordinates into world positions, either relative to its own Position and Direction or along the
 * railroad from the user train. InitWithContext resolves nodes, links, scenarios and an optional
 * tactical point generator. GenerateMiniGameObjectsScheme then fills the tactical point items, and
 * CreateMiniGameObjects builds the tactical points and obstacles from them, so these calls must
 * come in that order. Each Update advances the per-node enemy scenarios, spawning characters or
 * transports when their delay is reached and recording a SpawnStats entry. Searchers then call
 * FindTacticalPointPathFillData, which searches the created points, reserves a slot and builds a
 * walkable path through the shared node array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/*
 * Mini Game class.
 */
public class MiniGame : TypedModel<MiniGameContext, MiniGame>, IMiniGameRequestable, IWorldPositionProvider
{
    /// <summary>
    /// Local grid units per world unit: WorldPos divides grid offsets by this, so a node 40 units
    /// from the reference point lands 2 world units away.
    /// </summary>
    public const float GridScale = 20.0f;

    public class Factory : BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>
    {
        /// <summary>
        /// Optional callback run once per created model, after its initialization and before the
        /// factory returns it, so subscribers see nodes, scenarios and generators already built.
        /// </summary>
        public OnMiniGameInit OnMiniGameInit { get; set; }
        public Factory() : base() { }
        protected override MiniGame InternalCreateModel(MiniGameContext context)
        {
            MiniGame miniGame = new MiniGame().InitWithContextMain(context);
            if (OnMiniGameInit != null) OnMiniGameInit(miniGame);
            return miniGame;
        }

        public override bool CreateViewController(MiniGame model,
            out MiniGameView view,
            out MiniGameController controller,
            bool viewEnabled = true,
            int index = 0,
            MiniGameContext context = null)
        {
            bool res = base.CreateViewController(model, out view, out controller, viewEnabled, index);
            return res;
        }
    }

    /// <summary>
    /// Ambient sound taken from the context; within this class only InitWithContext assigns it.
    /// </summary>
    public SoundDesc AmbientMusic { get; private set; }

    //
    // Scenario.
    //
    private class ScenarioItem
    {
        /// <summary>
        /// Node whose enemies list this scenario plays back in order; index is the next entry to
        /// spawn, and startTime is the seconds accumulated by Update since the scenario began,
        /// which each entry's delayTime is compared against.
        /// </summary>
        public WaypointNode node;
        public int index;
        public float startTime;

        /// <summary>
        /// Queue of person ids, filled from the NPC holding the player's current node, that are
        /// spawned in place of freshly built characters or transport passengers; ids are consumed
        /// from the front.
        /// </summary>
        [HideInInspector]
        public readonly List<int> persons = new List<int>();

        public ScenarioItem()
        {
            LifetimeManager.SetValue(this, string.Empty);
        }

        /// <summary>
        /// Pops ids from the front until one names a living person without a character, spawns that
        /// character and returns the person. Ids that fail the check are dropped for good, and an
        /// empty queue yields null. Example: queue [5, 8] where 5 is dead spawns 8 and leaves the
        /// queue empty.
        /// </summary>
        public Person SpawnNextPersonIfAny()
        {
            Person person = null;
            while(persons.Count > 0)
            {
                int personId = persons[0];
                persons.RemoveAt(0);

                var aPerson = Game.personPool.PersonById(personId);
                if (aPerson == null || aPerson.character != null || aPerson.IsDead)
                {
                    continue;
                }

                aPerson.SpawnCharacter(true);
                person = aPerson;
                break;
            }
            return person;
        }
    }

    /// <summary>
    /// One entry per node that has enemies, built in InitWithContext in node order; Update advances
    /// them and Destroy drops the array.
    /// </summary>
    private ScenarioItem[] _scenarios = null;
    /// <summary>
    /// Nodes picked by context.rootNodesInd; they are the same objects held in _allNodes.
    /// </summary>
    private WaypointNode[] _rootNodes = null;
    /// <summary>
    /// At most one of the two generators is created by InitWithContext, chosen by
    /// context.useNewGenerator, and only when both the rules and library URIs are present; the Ex
    /// variant is used by GenerateTacticalPointItems whenever it is set.
    /// </summary>
    private MiniGameTacticalPointsGenerator _tpsGenerator;
    private MiniGameTacticalPointsGeneratorEx _tpsGeneratorEx;
    /// <summary>
    /// Every waypoint node; a node's position in this array equals its Id, and link indices,
    /// accessibility arrays and nodeMiniGameId all index into it.
    /// </summary>
    private WaypointNode[] _allNodes;
    /// <summary>
    /// Obstacle nodes, each with candidate obstacles; CreateObstacles places one per node while
    /// UpdateBounds measures every candidate.
    /// </summary>
    private ObstacleNode[] _obstacles;
    /// <summary>
    /// Zones indexed by each editor tactical point's zoneId when items are generated.
    /// </summary>
    private MiniGameZone[] _zones;
    /// <summary>
    /// Generated tactical point items; null until GenerateMiniGameObjectsScheme runs, and each
    /// item's point is set only by CreateTacticalPoints.
    /// </summary>
    private TacticalPointItem[] _tacticalPointsItems;

    /// <summary>
    /// Grid width and height from the context; WorldPos measures x back from the width and y from
    /// half the height.
    /// </summary>
    private int _width;
    private int _height;
    /// <summary>
    /// Grid offset added to x in WorldPos, shifting every converted position along the direction
    /// axis.
    /// </summary>
    private int _obstacleOffset;
    /// <summary>
    /// dt of the most recent Update call, kept even when Update returns early.
    /// </summary>
    private float _lastDt = 0;
    private bool _isFreeSpace;
    private bool _isDynamic;
    private bool _isUnitTest;
    private float _totalHP;
    private int _attackersCount;
    /// <summary>
    /// Scratch list reused by IdsArrayToWalkableArray to build paths without a new list per search;
    /// each call clears it.
    /// </summary>
    private readonly List<IWalkable> _path = new List<IWalkable>();

    /// <summary>
    /// Record of one spawn attempt appended by Update, holding what was created, where and when.
    /// </summary>
    public class SpawnStats
    {
        public float time;
        [NonLocalizable]
        public string name;
        [NonLocalizable]
        public string uri;
        [NonLocalizable]
        public string transportUri;
        public int id;
        public int parentId;
        public int scenarioId;
        public int enemyScenarioId;
        public bool isAI;
        public bool isTransport;
        public bool isQuest;
        public Vector3 position;
        public Vector3 direction;
        [NonLocalizable]
        public string representation;

        public SpawnStats()
        {

        }

        /// <summary>
        /// Builds the two-line text on first call and caches it in representation, so later field
        /// changes are not reflected unless representation is emptied. The first line lists
        /// identity fields, with transportUri only for transports, and the second lists flags,
        /// position, direction and time to three decimals.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(representation))
            {
                representation = string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6} \n",
                    name, uri, isTransport ? transportUri : string.Empty, scenarioId, enemyScenarioId, parentId, id);
                representation += string.Format("{0}, {1}, {2}, {3}, {4:F3} ",
                    isQuest, isAI, TestHelper.VectorString(position), TestHelper.VectorString(direction), time);
            }
            return representation;
        }
    }

    /// <summary>
    /// Gains one entry for each enemy entry that comes due in Update.
    /// </summary>
    private readonly List<SpawnStats> _spawnStats = new List<SpawnStats>();

    public float LastDt
    {
        get
        {
            return _lastDt;
        }
    }

    public List<SpawnStats> AllSpawnStats
    {
        get
        {
            return _spawnStats;
        }
    }

    public WaypointNode[] RootNodes
    {
        get
        {
            return _rootNodes;
        }
    }

    public WaypointNode[] AllNodes
    {
        get
        {
            return _allNodes;
        }
    }

    public TacticalPointItem[] TacticalPointItems
    {
        get
        {
            return _tacticalPointsItems;
        }
    }

    /// <summary>
    /// When true, WorldPos places points along the railroad relative to the user train's locomotive
    /// and UpdatePosition makes Position follow it; when false, points are placed relative to this
    /// model's own Position and Direction.
    /// </summary>
    public bool IsDynamic
    {
        get
        {
            return _isDynamic;
        }
        private set
        {
            _isDynamic = value;
        }
    }

    private Vector3 _directionToRailroad = Vector3.forward;
    public Vector3 DirectionToRailroad
    {
        get
        {
            return _directionToRailroad;
        }
        set
        {
            _directionToRailroad = value;
        }
    }

    /// <summary>
    /// Box around the world positions of all nodes and obstacle renderers; within this class only
    /// UpdateBounds sets it.
    /// </summary>
    public Bounds Bounds { get; private set; }

    /// <summary>
    /// When true, Update still creates models but skips views, controllers and waypoint targets;
    /// InitWithContext resets it to false.
    /// </summary>
    public bool IsUnitTest
    {
        get
        {
            return _isUnitTest;
        }
        set
        {
            _isUnitTest = value;
        }
    }

    /// <summary>
    /// Together with IsDynamic, a true value makes Update return before scenarios and position are
    /// processed.
    /// </summary>
    public bool IsFreeSpace
    {
        get
        {
            return _isFreeSpace;
        }
        set
        {
            _isFreeSpace = value;
        }
    }

    public MiniGameTacticalPointsGenerator TacticalPointsGenerator
    {
        get
        {
            return _tpsGenerator;
        }
        set
        {
            _tpsGenerator = value;
        }
    }

    public MiniGameTacticalPointsGeneratorEx TacticalPointsGeneratorEx
    {
        get
        {
            return _tpsGeneratorEx;
        }
        set
        {
            _tpsGeneratorEx = value;
        }
    }

    /// <summary>
    /// NPC holding the node the player is currently on, or null when there is no NPC manager;
    /// InitWithContext reads it to queue that NPC's armed persons.
    /// </summary>
    public WMNpc NPC
    {
        get
        {
            return Game.wmNpcManager != null ? Game.wmNpcManager.GetNpcHoldedNode(Game.player.CurrentNodeId) : null;
        }
    }

    /// <summary>
    /// Copies grid and flags from the context, builds the optional generator, resolves root nodes
    /// and link references, creates scenarios and queues NPC persons; nodes must be resolved here
    /// before any WorldPos or path call.
    /// </summary>
    protected override MiniGame InitWithContext(MiniGameContext context)
    {
        IsUnitTest = false;
        // Each model takes the next id.
        Id = NextId;

        _width = context.width;
        _height = context.height;
        ParentId = -1;
        IsDynamic = context.isDynamic;
        _obstacleOffset = context.obstacleOffset;
        AmbientMusic = context.ambient;
        _allNodes = context.allNodes.ToArray();
        _zones = context.zones.ToArray();

        // A missing rules or library asset becomes an empty URI, and either one being empty leaves
        // both generators null, so only editor URIs are used later.
        string generationRulesUri = context.genrationRules != null ? context.genrationRules.goURI : string.Empty;
        string tpLibraryUri = context.tacticalPointsLibrary != null ? context.tacticalPointsLibrary.goURI : string.Empty;
        if (!string.IsNullOrEmpty(generationRulesUri) && !string.IsNullOrEmpty(tpLibraryUri))
        {
            // Difficulty falls back to 0 when no startup data holder exists; only the Ex generator
            // receives it.
            int difficultyLevel = Singleton<LevelStartupDataHolder>.instance != null ? Singleton<LevelStartupDataHolder>.instance.Difficulty : 0;
            var tpLibrary = new TacticalPointsLibrary(tpLibraryUri);
            if (context.useNewGenerator)
                _tpsGeneratorEx = new MiniGameTacticalPointsGeneratorEx(generationRulesUri, tpLibrary, context.levelSelectionKind, difficultyLevel);
            else
                _tpsGenerator = new MiniGameTacticalPointsGenerator(generationRulesUri, tpLibrary, context.levelSelectionKind);
        }

        // Create root nodes.
        List<WaypointNode> rootNodesList = new List<WaypointNode>();
        // Root indices point into _allNodes; an index out of range throws here.
        List<int> rootNodesInd = context.rootNodesInd;
        for (int i = 0; i < rootNodesInd.Count; ++i)
        {
            rootNodesList.Add(_allNodes[rootNodesInd[i]]);
        }
        _rootNodes = rootNodesList.ToArray();

        // Initialize nodes.
        for (int i = 0, count = _allNodes.Length; i < count; ++i)
        {
            WaypointNode node = _allNodes[i];
            // Id is reassigned to the array index so later lookups by id can index _allNodes
            // directly.
            node.Id = i;
            node.Init(this);

            for (int j = 0, countJ = node.next.Count; j < countJ; ++j)
            {
                // Links are stored as indices and resolved to node references here; this needs the
                // whole array, which already exists from ToArray above.
                WaypointLink wpLink = node.next[j];
                wpLink.node = _allNodes[wpLink.nodeInd];
            }

            for (int j = 0, countJ = node.prev.Count; j < countJ; ++j)
            {
                WaypointLink wpLink = node.prev[j];
                wpLink.node = _allNodes[wpLink.nodeInd];
            }
        }

        // Init scenarios.
        List<ScenarioItem> scenarios = new List<ScenarioItem>();
        // A scenario is created only for nodes that have at least one enemy entry.
        for (int i = 0, count = _allNodes.Length; i < count; ++i)
        {
            WaypointNode node = _allNodes[i];
            if (node.enemies.Count > 0)
            {
                scenarios.Add(new ScenarioItem { node = node });
            }
        }

        _scenarios = scenarios.ToArray();

        // Init obstacles.
        _obstacles = context.obstacles.ToArray();

        WMNpc npc = NPC;
        if (npc != null)
        {
            // All of the NPC's persons go to the last scenario; with no scenarios they are not
            // queued at all.
            int len = _scenarios.Length;
            if (len > 0)
            {
                var scenario = _scenarios[len - 1];
                for (int i = 0, count = npc.Persons.Count; i < count; ++i)
                {
                    PersonRef personRef = npc.Persons[i];
                    Person person = Game.personPool.PersonById(personRef.personUID);

                    if (person != null)
                    {
                        // Only persons with a primary or secondary weapon type set (not -1) are
                        // queued; persons missing from the pool or without either are skipped.
                        if (person.modifier.primaryWeaponSaveData.itemTypeUID != -1 || person.modifier.secondaryWeaponSaveData.itemTypeUID != -1)
                        {
                            scenario.persons.Add(personRef.personUID);
                        }
                    }

                }
            }

        }

        return this;
    }

    /// <summary>
    /// Returns a generated URI only when a generator exists, the point is marked generated, its
    /// fromLevel is at or below the level and it is not a train exit. Train exits get the fixed
    /// train-exit context, and other points keep their editor URI, which may be empty. Example:
    /// fromLevel 3 with level 2 falls through to tacticalPointUri.
    /// </summary>
    public static string GetTacticalPointUri(WaypointEditorTacticalPoint tp, MiniGameTacticalPointsGenerator generator, int difficultyLevel)
    {
        if (generator != null && tp.isGenerated && tp.fromLevel <= difficultyLevel && !tp.isTrainExit)
        {
            // Per-point probabilities replace the rules only when overrideRulesProbabilities is
            // set; restOfPorbabilities is passed in either case.
            return generator.GenerateURIWithCustomLevelMatchingEx(difficultyLevel, tp.levelMatching, provideDefaultUriIfNull: true, newPorbabilities: tp.overrideRulesProbabilities ? tp.newProbabilities : null, probabilityRest: tp.restOfPorbabilities);
        }
        return tp.isTrainExit ? "Database/System/TacticalPoints/Model/TrainExitContext" : tp.tacticalPointUri;
    }

    /// <summary>
    /// Uses the Ex generator when present, feeding it zones, nodes and level first; otherwise walks
    /// the nodes with the older generator, which may be null.
    /// </summary>
    public static TacticalPointItem[] GenerateTacticalPointItems(WaypointNode[] nodes, MiniGameZone[] zones, int playerLevel, MiniGameTacticalPointsGenerator tpsGenerator, MiniGameTacticalPointsGeneratorEx tpsGeneratorEx)
    {      
        if (tpsGeneratorEx != null)
        {
            tpsGeneratorEx.SetInitialData(zones, nodes, playerLevel);
            return tpsGeneratorEx.GenerateTacticalPointItems();
        }

        return GenerateTacticalPointItemsCommon(nodes, zones, playerLevel, tpsGenerator);
    }
    
    private static TacticalPointItem[] GenerateTacticalPointItemsCommon(WaypointNode[] nodes, MiniGameZone[] zones, int playerLevel, MiniGameTacticalPointsGenerator tpsGenerator)
    {      

        List<TacticalPointItem> result = new List<TacticalPointItem>();
        // Zones are optional: with none, every item gets zone kind None instead of indexing zones
        // by zoneId.
        int zonesCount = zones == null ? 0 : zones.Length;

        for (int i = 0, count = nodes.Length; i < count; ++i)
        {
            WaypointNode node = nodes[i];
            WaypointEditorTacticalPoint tp = node.tacticalPointEditorContext;
            string uri = GetTacticalPointUri(tp, tpsGenerator, playerLevel);
            
            // Nodes whose URI comes out null or empty produce no item, so the item count can be
            // below the node count.
            if (!string.IsNullOrEmpty(uri))
            {
                // nodeMiniGameId stores the node's index in nodes so CreateTacticalPoints can find
                // it again in _allNodes.
                result.Add(new TacticalPointItem{ zoneKind = zonesCount > 0 ? zones[tp.zoneId].kind : EMiniGameZoneKind.None, nodeMiniGameId = i, tacticalPointUri = uri, accessbility = tp.accessibility, offset = tp.offset, angle = tp.angle });
            }
        }

        return result.ToArray();        
    }

    /// <summary>
    /// Update mini game bounds.
    /// </summary>
    public void UpdateBounds()
    {
        // hasBounds marks whether b holds real data; the first point or renderer box seeds it so
        // the default box at the origin is not merged in. With no nodes and no renderers, Bounds
        // ends as the default box.
        Bounds b = new Bounds();
        bool hasBounds = false;

        for (int i = 0, count = _allNodes.Length; i < count; ++i)
        {
            WaypointNode node = _allNodes[i];
            if (hasBounds)
            {
                b.Encapsulate(node.GetWorldPosition());
            }
            else
            {
                b = new Bounds(node.GetWorldPosition(), Vector3.zero);
                hasBounds = true;
            }
        }

        for (int i = 0, count = _obstacles.Length; i < count; ++i)
        {
            ObstacleNode obsNode = _obstacles[i];
            for (int j = 0; j < obsNode.obstacles.Count; j++)
            {
                Obstacle obs = obsNode.obstacles[j];
                if (obs.obj == null)
                {
                    continue;
                }

                WorldObjectHolder holder = obs.obj.GetComponent<WorldObjectHolder>();
                if (holder == null)
                {
                    continue;
                }

                BaseContext context = holder.GetContext();
                // All renderers of the obstacle's view prefab are read, inactive ones included,
                // and for every candidate obstacle of the node, not only the one CreateObstacles
                // picks.
                Renderer[] renderers = context.GetViewPrefab().GetComponentsInChildren<Renderer>(true);
                for (int k = 0, countK = renderers.Length; k < countK; ++k)
                {
                    Renderer r = renderers[k];
                    Bounds b0 = r.bounds;
                    // The prefab box keeps its size, but its x and z center are treated as a grid
                    // offset from the node and converted through WorldPos. Example: center
                    // (4,0,-2) on a node at (100,20) is converted from grid (104,18).
                    b0.center = WorldPos(new Vector2(b0.center.x, b0.center.z) + obsNode.position);
                    if (hasBounds)
                    {
                        b.Encapsulate(b0);
                    }
                    else
                    {
                        b = b0;
                        hasBounds = true;
                    }
                }
            }
        }
        Bounds = b;
    }

    /// <summary>
    /// Update WM node.
    /// </summary>
    /// <param name="dt">Time passed since the last call to this method.</param>
    public override void Update(float dt)
    {
        // Stored before the early return so LastDt reflects every call.
        _lastDt = dt;

        //OPTIMIZATION PART: 
        // this part is excluded from update with condition _isFreeSpace==true  && _isDynamic==true because we are leaving fixed-dynamic levels
        if (_isFreeSpace && _isDynamic) return;

        bool isUnitTest = _isUnitTest;

        // Scenarios.
        for (int i = 0, count = _scenarios.Length; i < count; ++i)
        {
            ScenarioItem scnItem = _scenarios[i];
            // startTime keeps counting for every scenario each frame, also after its last entry
            // has spawned.
            scnItem.startTime += dt;

            List<Enemy> enemies = scnItem.node.enemies;
            // At most one entry per scenario spawns per frame, and delayTime is compared with the
            // total time since the scenario began, not since the previous spawn. Example: delays 1
            // and 3 spawn at 1 s and 3 s.
            if (scnItem.index < enemies.Count)
            {
                Enemy en = enemies[scnItem.index];
                if (scnItem.startTime >= en.delayTime)
                {
                    SpawnStats spawnStats = new SpawnStats();
                    bool hasSomething = false;

                    //Debug
                    spawnStats.time = scnItem.startTime;
                    spawnStats.scenarioId = i;
                    spawnStats.enemyScenarioId = scnItem.index;

                    CharacterContext charContext = en.GetCharacterContext();
                    if (charContext != null)
                    {
                        // A queued person's existing character is used instead of building one
                        // from the context; such spawns are flagged isQuest.
                        Person person = scnItem.SpawnNextPersonIfAny();
                        Character character = person != null ? person.character : null;
                        spawnStats.uri = charContext.holderUri;

                        if (character == null)
                        {
                            character = Character.Factory.Instance.CreateModel(charContext);
                            character.IsEnemy = true;
                            // Enemy level is the current level plus one plus the fight-level
                            // difficulty; level 4 with a value of 2 develops the character to 7.
                            int level = GameLevel.CurrentLevel + 1 + (int)Game.player.DifficultyValue(EHardcoreOptions.FightLevel);
                            character.Develop(level, true);

                            //agressive change, add weapon item to character
                            if (charContext.rangeWeaponItem.itemID != -1)
                            {
                                // Weapons from the context are added only when their itemID is not
                                // -1, ranged to the primary holder and melee to the secondary.
                                character.PrimaryWeaponItemHolder.AddItem(Weapon.Factory.Instance.CreateWeaponItem(charContext.rangeWeaponItem));
                            }

                            if (charContext.meleeWeaponItem.itemID != -1)
                            {
                                character.SecondaryWeaponItemHolder.AddItem(Weapon.Factory.Instance.CreateWeaponItem(charContext.meleeWeaponItem));                                
                            }
                        }
                        else
                        {
                            spawnStats.isQuest = true;
                        }

                        spawnStats.name = character.Name;
                        spawnStats.isAI = character.IsAIControlled;

                        WaypointNode node = scnItem.node;
                        // Placed on the scenario node and, when the node has outgoing links,
                        // turned toward the first next node with the vertical part dropped;
                        // otherwise the direction is left as created.
                        character.Position = WorldPos(node.position);
                        if (node.next.Count > 0)
                        {
                            Vector3 dir = (WorldPos(node.next[0].node.position) - WorldPos(node.position)).normalized;
                            character.Direction = new Vector3(dir.x, 0, dir.z);
                        }

                        spawnStats.position = character.Position;
                        spawnStats.direction = character.Direction;

                        if (!isUnitTest)
                        {
                            Character.Factory.Instance.CreateVCFromModel(character);
                        }

                        // The check keeps a character from being added twice, since a reused quest
                        // character can take this path too.
                        if (!CharacterManager.instance.Has(character))
                        {
                            CharacterManager.instance.Add(character);
                        }

                        // MiniGameData ties the character to this model and its spawn node; the
                        // tactical point searches read the source node from it.
                        character.MiniGameData = new MiniGameData(this, Id, node);
                        character.EnableTrainEntering = en.enterTrain;
                        if (!isUnitTest)
                        {
                            // The waypoint target takes float.MaxValue as its distance argument
                            // and is skipped in unit tests along with the view.
                            character.WaypointTarget = GOAP.WaypointTarget.Instantiate(character, node, float.MaxValue, character);
                        }

                        spawnStats.id = character.Id;
                        spawnStats.parentId = character.ParentId;
                        spawnStats.name = character.Name;

                        hasSomething = true;
                    }

                    TransportContext transportContext = en.GetTransportContext();
                    if (transportContext != null)
                    {
                        WaypointNode node = scnItem.node;
                        TransportContext transportContextMutable = transportContext;
                        // Position is written into the context before the model is built so the
                        // transport appears on the scenario node.
                        transportContextMutable.position = WorldPos(node.position);
                                                
                        Character passanger = null;
                        if (transportContextMutable.Slots.Length > 0)
                        {
                            // Slot 0 is filled only when it declares a character prefab or URI; a
                            // queued person's character then takes that seat.
                            if (transportContextMutable.Slots[0].characterPrefab != null || !string.IsNullOrEmpty(transportContextMutable.Slots[0].characterUri))
                            {
                                Person person = scnItem.SpawnNextPersonIfAny();
                                if (person != null)
                                {
                                    transportContextMutable.Slots[0].character = person.character;
                                    spawnStats.isQuest = true;
                                }
                                passanger = transportContextMutable.Slots[0].character;
                                if (passanger != null)
                                {
                                    // Passenger and rider get MiniGameData with a null node,
                                    // unlike characters spawned on foot.
                                    passanger.MiniGameData = new MiniGameData(this, Id, null);
                                    passanger.IsEnemy = true;
                                }
                            }
                        }

                        Transport transport = Transport.Factory.Instance.CreateModel(transportContextMutable);
                        TransportManager.instance.Add(transport);

                        //this transport can have open rider's slot    
                        Character rider = transport.GetRider();
                        if (rider != null)
                        {
                            rider.MiniGameData = new MiniGameData(this, Id, null);
                        }                                                    
                        
                        transport.EnableTrainEntering = en.enterTrain;
                        // HorseRails binds the transport to the scenario node through the same
                        // waypoint target type used for characters.
                        transport.HorseRails = GOAP.WaypointTarget.Instantiate(transport, node);

                        if (!isUnitTest)
                        {
                            Transport.Factory.Instance.CreateVCFromModel(transport);
                        }

                        // When an entry has both a character and a transport context, these
                        // transport values overwrite the character's in the record.
                        spawnStats.isTransport = true;
                        spawnStats.transportUri = transportContext.holderUri;
                        spawnStats.name = transport.Name;
                        spawnStats.position = transport.Position;
                        spawnStats.direction = transport.Direction;
                        spawnStats.id = transport.Id;
                        spawnStats.parentId = transport.ParentId;
                        // A transport without a passenger is recorded as AI with an empty URI.
                        spawnStats.isAI = passanger != null ? passanger.IsAIControlled : true;
                        spawnStats.uri = passanger != null ? passanger.ContextUri : string.Empty;

                        if (transportContextMutable.Slots.Length > 0)
                        {
                            // Clears slot 0 after the transport is built so the context's slots
                            // array no longer holds the spawned character.
                            transportContextMutable.Slots[0].character = null; // transform ref to null
                        }
                        hasSomething = true;
                    }

                    // The index advances only if the entry had a character or transport context;
                    // otherwise the same entry comes due again next frame and another record is
                    // appended.
                    if (hasSomething)
                    {
                        scnItem.index++;
                    }
                    _spawnStats.Add(spawnStats);
                }
            }
        }

        // After spawning, Position follows the locomotive on dynamic mini games.
        UpdatePosition();
    }

    /// <summary>
    /// Returns Direction turned a quarter turn in the horizontal plane, picking the side that
    /// points from the node toward this model's Position. Example: Direction (1,0,0) gives
    /// (0,0,-1); for a node at (0,0,5) and Position at the origin the dot product is positive, so
    /// it stays, and for a node at (0,0,-5) it flips to (0,0,1). nodePosition is only read.
    /// </summary>
    public Vector3 DirectionToRailroadByNodePosition(ref Vector3 nodePosition)
    {
        Vector3 toPosNormalized = (Position - nodePosition).normalized;
        Vector3 dirNow = Direction;
        Vector3 dirTangent = new Vector3(dirNow.z, dirNow.y, -dirNow.x);

        float dotTo = Vector3.Dot(dirTangent, toPosNormalized);
        if (dotTo < 0)
        {
            dirTangent = new Vector3(-dirNow.z, dirNow.y, dirNow.x);
        }
        return dirTangent;
    }

    /// <summary>
    /// Update position.
    /// </summary>
    private void UpdatePosition()
    {
        // Only dynamic mini games move, and only while the user train and its locomotive exist;
        // otherwise Position is left as is.
        if (IsDynamic && Train.userTrain != null && Train.userTrain.Locomotive != null)
        {
            Position = Train.userTrain.Locomotive.Position;
        }
    }

    /// <summary>
    /// Get world position.
    /// </summary>
    /// <param name="localPos">Local position to process.</param>
    /// <returns>World position.</returns>
    public Vector3 WorldPos(Vector2 localPos)
    {
        // Maps grid x to a distance along the railroad measured from the locomotive and grid y to
        // a sideways offset from the track; returns the zero vector when there is no train.
        if (IsDynamic)
        {
            Vector3 pos = Vector3.zero;
            Train train = Train.userTrain;
            if (train != null && train.Locomotive != null)
            {
                Vector3 trainPos, trainDir;
                // Railroad offset is the locomotive offset plus its length plus the scaled grid x,
                // so a grid x of width minus obstacleOffset lands exactly at offset plus length.
                RailroadHelper.GetRailroadTransform(Train.userTrain.Locomotive.Data.RailroadOffset + Train.userTrain.Locomotive.Length + (localPos.x - _width + _obstacleOffset) / GridScale, out trainPos, out trainDir);

                Vector3 trainRight = new Vector3(-trainDir.z, 0, trainDir.x);
                pos = trainPos + trainRight * (-localPos.y + _height * 0.5f) / GridScale;

                // Also moves Position to the locomotive, so converting a point keeps the model in
                // step with the train.
                UpdatePosition();
            }
            return pos;
        }
        else
        {
            Vector3 dir = Direction;
            // Example with width 100, height 40, offset 0: grid (60, 10) gives x -2 and y 0.5,
            // that is 2 units back along Direction and half a unit along the right vector.
            float x = (localPos.x - _width + _obstacleOffset) / GridScale;
            float y = (-localPos.y + _height * 0.5f) / GridScale;

            // right is Direction turned in the horizontal plane; for Direction (1,0,0) it is
            // (0,0,1), so the example above ends at Position plus (-2, 0, 0.5).
            Vector3 right = new Vector3(-dir.z, dir.y, dir.x);
            Vector3 localPos3 = x * dir + y * right;
            // Height is dropped before Position is added, so results share Position's y.
            localPos3.y = 0;
            localPos3 += Position;

            return localPos3;
        }
    }

    /// <summary>
    /// Must run before CreateMiniGameObjects, since CreateTacticalPoints does nothing while the
    /// items array is null; calling it again replaces the items.
    /// </summary>
    public void GenerateMiniGameObjectsScheme(int level = 0)
    {
        _tacticalPointsItems = GenerateTacticalPointItems(_allNodes, _zones, level, _tpsGenerator, _tpsGeneratorEx);
    }

    /// <summary>
    /// Tactical points are created before obstacles; both convert positions through WorldPos and so
    /// depend on the current Position and Direction or train.
    /// </summary>
    public void CreateMiniGameObjects(bool createViewController = true)
    {
        CreateTacticalPoints(createViewController);
        CreateObstacles(createViewController);
    }

    /// <summary>
    /// Per-kind lists of created tactical points, filled by CreateTacticalPoints and read by
    /// IsAnyAvailableTpByKind.
    /// </summary>
    private Dictionary<ETacticalPointKind, List<TacticalPointItem>> _tpsKindsMap = new Dictionary<ETacticalPointKind, List<TacticalPointItem>>();

    /// <summary>
    /// Creates the list for a kind on first use and skips items already in it, so re-adding an item
    /// does not duplicate it.
    /// </summary>
    private void AddTacticalPointToKindsMap(TacticalPointItem item)
    {
        var kind = item.point.Kind;
        List<TacticalPointItem> list = null;
        if (!_tpsKindsMap.TryGetValue(kind, out list))
        {
            list = _tpsKindsMap[kind] = new List<TacticalPointItem>();
        }
        if (!list.Contains(item))
        {
            list.Add(item);
        } 
    }

    /// <summary>
    /// True as soon as one point of the kind has a visiting slot for the character and passes
    /// IsAccessible; false when the kind has no points or none qualifies.
    /// </summary>
    public bool IsAnyAvailableTpByKind(ETacticalPointKind kind, Character character)
    {
        List<TacticalPointItem> list = null;
        if (_tpsKindsMap == null || _tpsKindsMap.Count == 0 || !_tpsKindsMap.TryGetValue(kind, out list) 
            || list == null || list.Count == 0)
        {
            return false;
        }

        for (int i = 0, iCount = list.Count; i < iCount; ++i)
        {
            TacticalPoint tp = list[i].point;
            
            if (tp.FindSlotForCharacter(character, (int)ETacticalPointSlotKind.Visiting) == null || !IsAccessible(character, tp))
            {
                continue;
            }
            
            return true;
        }

        return false;
    }

    public void CreateTacticalPoints(bool createViewController)
    {
        if (_tacticalPointsItems != null)
        {
            for (int i = 0, count = _tacticalPointsItems.Length; i < count; ++i)
            {
                TacticalPointItem item = _tacticalPointsItems[i];
                // Resolves the item's node from nodeMiniGameId and links both ways: the item gets
                // the node, and the node gets the created point.
                WaypointNode node = item.node = _allNodes[item.nodeMiniGameId];

                TacticalPointContext context = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.GetContextFromUri(item.tacticalPointUri);
                if (context != null)
                {
                    // The shared context's angle is combined with the item's angle for model and
                    // view creation and restored afterwards, so the stored context keeps its own
                    // value for later lookups of the same URI.
                    float savedNodeAngle = context.angle;
                    context.angle = MathHelper.AngleIn360(item.angle + context.angle);
                    TacticalPoint tp = node.TacticalPoint = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.CreateModel(context);
                    tp.ParentNodeId = node.Id;
                    tp.MiniGameZone = item.zoneKind;
                    int editorTpId = node.tacticalPointEditorContext.id;
                    // The editor id is used when non-negative, otherwise the item's index in the
                    // array; FindTacticalPointPathFillData passes this value to the node's path
                    // lookups.
                    node.TacticalPointItemId = editorTpId >= 0 ? editorTpId : i;

                    if (createViewController)
                    {
                        BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.CreateVCFromModel(tp);                        
                    }
                    context.angle = savedNodeAngle;
                    Vector3 nodePosition = WorldPos(node.position);
                    // Position and orientation are applied after the view is created: node world
                    // position plus item offset, turned to the side facing this model's Position.
                    tp.Position = nodePosition + item.offset;
                    tp.AdjustToParentDirection(DirectionToRailroadByNodePosition(ref nodePosition));
                    item.point = tp;
                    AddTacticalPointToKindsMap(item);
                    Singleton<TacticalPointManager>.instance.Add(tp);
                }
                else
                {
                    // A URI with no context only logs; item.point stays unset for that item.
                    Debug.LogError("Not correct Tactical Point: " + item.tacticalPointUri + " " + i + " "+ node.position);
                }
            }
        }
    }

    /// <summary>
    /// Each obstacle node places one obstacle picked at random, so repeated runs can give different
    /// layouts. Obstacles with a null obj or without a WorldObjectHolder are skipped.
    /// </summary>
    public void CreateObstacles(bool createViewController)
    {
        // Vector3.Angle is unsigned, so this is 0 to 180 degrees; Direction (0,0,1) gives 90, and
        // an obstacle angle of 30 is then built at -60.
        float dirAngle = Vector3.Angle(Vector3.right, Direction);

        for (int i = 0, count = _obstacles.Length; i < count; ++i)
        {
            ObstacleNode obsNode = _obstacles[i];
            int obsLen = obsNode.obstacles.Count;
            if (obsLen > 0)
            {
                Obstacle obs = obsNode.obstacles[UnityEngine.Random.Range(0, obsLen)];
                if (obs.obj == null)
                {
                    continue;
                }

                WorldObjectHolder holder = obs.obj.GetComponent<WorldObjectHolder>();
                if (holder == null)
                {
                    continue;
                }

                // Use this kinda hack to apply both angles
                WorldObjectContext context = holder.Context;
                // The holder's context angle is changed only for CreateModel and restored straight
                // after.
                float savedAngle = context.angle;
                context.angle = obs.angle - dirAngle;

                WorldObject worldObject = WorldObject.Factory.Instance.CreateModel(context);
                context.angle = savedAngle;

                worldObject.IsShowing = false;
                //@OPTIMIZATION of disabled transform component for position updating
                Vector3 p = WorldPos(obsNode.position);
                // Obstacles sit at ground height 0 regardless of the converted y.
                p.y = 0;
                worldObject.Position = p;
                worldObject.IsShowing = true;

                Singleton<WorldObjectManager>.instance.Add(worldObject);

                WorldObjectView view;
                WorldObjectController controller;
                // Views are requested with viewEnabled false and then told to use local position
                // and refresh it; without createViewController only the model is registered.
                if (createViewController && WorldObject.Factory.Instance.CreateViewController(worldObject, out view, out controller, false))
                {
                    view.SetUseLocalPosition(true);
                    view.OnUpdatePosition();
                }
            }
        }
    }

    public int GetTacticalPointsCount()
    {
        return _tacticalPointsItems == null ? 0 : _tacticalPointsItems.Length;
    }

    public WaypointNode GetTacticalPointNode(int i)
    {
        return _tacticalPointsItems == null ? null : _tacticalPointsItems[i].node;
    }

    /// <summary>
    /// Returns the item's accessibility array, indexed by node id; the searches treat a positive
    /// entry as reachable from that node.
    /// </summary>
    public int[] GetTacticalPointAccesbilities(int i)
    {
        return _tacticalPointsItems == null ? null : _tacticalPointsItems[i].accessbility;
    }

    public int GetTacticalPointAccesbilityForNode(int tacticalPointId, int nodeId)
    {
        // Returns 0, which the searches read as not reachable, when items have not been generated.
        return _tacticalPointsItems != null ? _tacticalPointsItems[tacticalPointId].accessbility[nodeId] : 0;
    }

    public int GetWaypointNodesCount()
    {
        return _allNodes != null ? _allNodes.Length : 0;
    }

    public WaypointNode GetWaypointNode(int i)
    {
        return _allNodes == null ? null : _allNodes[i];
    }  

    /// <summary>
    /// Scans the generated items and returns the best node by kind priority and the search
    /// algorithm, writing the matching slot to slot; returns null with a null slot when nothing
    /// qualifies or items were never generated.
    /// </summary>
    public WaypointNode FindTacticalPointNode(NodeSearchProperties properties, out TacticalPointSlot slot)
    {
        var nodeAlgorithm = NodeSearchAlgorithms.GetAlgorithm(properties.searchKind);
        slot = null;
        WaypointNode selectedNode = null;

        MiniGameData miniGameData = properties.searcher.MiniGameData;
        int sourceNodeId = miniGameData.GetInitedNodeId();
        int[] priorities = properties.pointsKindsPriorities;
        var searcher = properties.searcher;
        if (_tacticalPointsItems != null) // TP designed on the level
        {
            for (int i = 0, count = _tacticalPointsItems.Length; i < count; ++i)
            {
                TacticalPointItem item = _tacticalPointsItems[i];
                TacticalPoint tp = item.point;
                var doesNodeFit = properties.searchPredicate;

                // Skips inactive points and those whose kind or side bit is absent from the masks;
                // a kindMask of 0 excludes everything.
                if (!tp.IsActive || ((int)tp.Kind & properties.kindMask) == 0 || ((int)tp.Side & properties.sideMaks) == 0)
                {
                    continue;
                }

                // A searcher without an inited node (-1) may reach every point; otherwise the
                // accessibility entry for its node must be positive.
                if (sourceNodeId == -1 || item.accessbility[sourceNodeId] > 0) // Tp is accessible from new node
                {
                    // The point the searcher currently holds is skipped unless
                    // includeNextSlotsInSelfOccupied is set.
                    if (!properties.includeNextSlotsInSelfOccupied && tp.Id == searcher.TacticalPointId) // skip search by tp on which character already located
                        continue;

                    // With inSlotAttachable set, only a slot already holding that object counts;
                    // otherwise a slot for the searcher is looked up with the given masks and
                    // occupancy flags.
                    TacticalPointSlot foundSlot = properties.inSlotAttachable != null ? tp.IsAttached(properties.inSlotAttachable) 
                        : tp.FindSlotForCharacter(properties.searcher, properties.slotKindMask, properties.includeOccupied, properties.includeSelfOccupied);
                    var newSlot = foundSlot;
                    if (foundSlot != null)
                    {
                        if (doesNodeFit == null || doesNodeFit(item, properties))
                        {
                            var oldNode = selectedNode;
                            var oldTP = selectedNode != null ? selectedNode.TacticalPoint : null;
                            var newTP = item.node.TacticalPoint;
                            // Priorities apply only when the array has one entry per tactical
                            // point kind and a node is already chosen: a lower-priority candidate
                            // is skipped, a higher one replaces the choice without the algorithm,
                            // and equal ones go to the algorithm. Example: kinds A=2, B=1, current
                            // choice B, candidate A takes over.
                            if (selectedNode != null && priorities != null && priorities.Length == NodeSearchAlgorithms.tacticalPointKindsCount)
                            {
                                var oldPriority = priorities[oldTP.KindIndex];
                                var newPriority = priorities[newTP.KindIndex];
                                if (oldPriority > newPriority)
                                    continue;
                                if (newPriority > oldPriority) // prefer TP with higher priority
                                {
                                    selectedNode = item.node;
                                }
                            }

                            if (oldNode == selectedNode || selectedNode == null) // run algorithm only for TPs with the same priority or if there the no selected node (first time).
                            {
                                // The algorithm gets the current choice (null on the first match)
                                // and the candidate, and returns the winner.
                                selectedNode = nodeAlgorithm(selectedNode, item.node, properties);
                            }

                            // The slot follows the choice only when it changed, so a candidate the
                            // algorithm rejects leaves the earlier slot.
                            if (oldNode != selectedNode)
                            {
                                slot = newSlot;
                            }
                        }
                    }
                }
            }
        }

        return selectedNode;
    }

    /// <summary>
    /// Finds the item holding tp and applies the same activity and source-node test as
    /// FindTacticalPointNode; false when tp is not among the items.
    /// </summary>
    public bool IsAccessible(Character searcher, TacticalPoint tp)
    {
        MiniGameData miniGameData = searcher.MiniGameData;
        int sourceNodeId = miniGameData.GetInitedNodeId();   

        for (int i = 0, count = _tacticalPointsItems.Length; i < count; ++i)
        {
            TacticalPointItem item = _tacticalPointsItems[i];
            if (tp != item.point)
                continue;

            if (tp.IsActive)
            {
                if (sourceNodeId == -1 || item.accessbility[sourceNodeId] > 0)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs the search and, for a new target, moves the searcher's slot reservation and builds a
    /// walkable path ending in the slot. When nothing is found, or the best point is the one the
    /// searcher already holds, the reserved slot is freed and the target cleared.
    /// </summary>
    public WaypointNode FindTacticalPointPathFillData(NodeSearchProperties properties, bool reserveIfSlotFree = true)
    {
        TacticalPointSlot slot = null;
        var selectedNode = FindTacticalPointNode(properties, out slot);
        var searcher = properties.searcher;
        MiniGameData miniGameData = searcher.MiniGameData;
        TacticalPoint targetTacticalPoint = selectedNode != null ? selectedNode.TacticalPoint : null;

        if (targetTacticalPoint != null && slot != null && targetTacticalPoint.Id != searcher.TacticalPointId)
        {
            int currentId = miniGameData.SlotId;
            int currentTpId = miniGameData.TacticalPointId;
            bool hasInit = true;
            bool slotChanged = false;

            // hasInit is true when the target point differs from the stored one; because of
            // short-circuiting, slotChanged is only evaluated when the point is the same. A
            // missing Target alone also forces a rebuild, without freeing the slot.
            if ((hasInit = currentTpId != targetTacticalPoint.Id) || (slotChanged = currentId != slot.SlotId) || miniGameData.Target == null)
            {
                if (slotChanged || hasInit)
                {
                    TacticalPointSlot.FreeReservedById(currentId, searcher); // free previous slot
                }
                // With reserveIfSlotFree false the ids are still recorded, but no reservation is
                // made.
                if (reserveIfSlotFree)
                {
                    slot.Reserve(properties.searcher); // reserve new slot even if tp has occupied since we can visit it
                }
                miniGameData.TacticalPointId = targetTacticalPoint.Id;
                miniGameData.SlotId = slot.SlotId;

                // The path starts from the searcher's inited node; a searcher on no node (id -1)
                // starts from the target's own node, so it goes straight to the point.
                var node = miniGameData.GetInitedNodeId() != -1 ? _allNodes[miniGameData.GetInitedNodeId()] : selectedNode;
                // The node's TacticalPointItemId, editor id or item index, selects the precomputed
                // path and distance from the start node.
                var targetTPNodeId = selectedNode.TacticalPointItemId;

                int[] tpPath = node.GetPathToTacticalPoint(targetTPNodeId);
                // The last path node is dropped when excludeDestinationCenterFromPath is set, and
                // the slot is appended as the final walkable.
                IWalkable[] path = IdsArrayToWalkableArray(_path, _allNodes, tpPath, slot, properties.excludeDestinationCenterFromPath);
                float tpDist = node.GetPathDistanceToTacticalPoint(targetTPNodeId);
                miniGameData.Target = GOAP.WalkableTarget.Instantiate(searcher, path, tpDist, searcher); // if the same target, current target will not be changed!!!
            }
        }
        else
        {
            int currentId = miniGameData.SlotId;
            // SlotId -1 means nothing is reserved, so nothing is freed.
            if (currentId != -1)
            {                
                TacticalPointSlot.FreeReservedById(currentId, searcher); // free previous slot
            }
            miniGameData.Target = null;
        }
        return selectedNode;
    }

    /// <summary>
    /// Converts node ids to nodes in order, optionally dropping the last id, and appends finish if
    /// given; the working list is cleared first and copied out, so the returned array survives the
    /// next call. Example: ids [3, 7, 9] with exclusion give [node 3, node 7, finish].
    /// </summary>
    private static IWalkable[] IdsArrayToWalkableArray(List<IWalkable> workingList, WaypointNode[] nodes, int[] ids, IWalkable finish = null, bool excludeDestinationCenterFromPath = false)
    {
        workingList.Clear();
        for (int i = 0, count = ids.Length; i < count; ++i)
        {
            if (excludeDestinationCenterFromPath && i == count - 1)
                continue;

            workingList.Add(nodes[ids[i]]);
        }

        if (finish != null)
        {
            workingList.Add(finish);
        }

        return workingList.ToArray();
    }

    /// <summary>
    /// Destroys the model.
    /// </summary>
    public override void Destroy()
    {
        // Nodes are destroyed first, then the arrays are dropped, so the count getters that check
        // for null return 0 afterwards.
        _path.Clear();
        foreach(var n in _allNodes)
        {
            n.Destroy();
        }
        _scenarios = null;
        _allNodes = null;
        _obstacles = null;
        _rootNodes = null;
        _tacticalPointsItems = null;
        base.Destroy();
    }
}
