/*
 * Runs the world-map model: it moves the player's train marker along a route, charges time, coal,
 * mileage and breakages for each stretch travelled, and handles what happens when the marker
 * reaches a node. Static lookups built once from the world-map holder map town ids to names and
 * give the span table of the first map. Each frame, Update advances the Route while the state is
 * WorldMapMarkerMove; the Route calls back into OnNodeReached, which branches to town arrival or
 * to an NPC meeting. An NPC meeting fills dialog parameters and stores the scenes picked for trade
 * or fight in instance fields, and the dialog's result callback later loads one of those scenes.
 * StartMoving, ContinueMoving and ChangeState switch between the stop and move states, and every
 * switch refreshes the UI.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Text;

#region WorldMap
public class WorldMap : TypedModel<WorldMapContext, WorldMap>
{
    /// <summary>
    /// Private so that only the nested Factory builds the model; the newest instance is published
    /// in the static instance property, which Destroy clears.
    /// </summary>
    private WorldMap()
    {
        instance = this;
    }

    /// <summary>
    /// Runs once, before the first use of the type, and loads the holder prefab through Holder.
    /// Only town nodes enter the two name/id maps, and the indexer keeps the last node when a name
    /// or id repeats. The span table uses Add, which throws if a key equal to an existing one is
    /// added.
    /// </summary>
    static WorldMap()
    {
        _townIdToName = new Dictionary<int, string>();
        _townNameToId = new Dictionary<string, int>();
        _town1Spans = new Dictionary<SpanRef, string>();

        var li = Holder.Context.worldMapNodeList;
        foreach (var node in li)
        {
            if (node.IsTown)
            {
                _townNameToId[node.name] = node.id;
                _townIdToName[node.id] = node.name;
            }
        }

        var wayMaps = WorldMapWaysData.GetInitData();
        foreach (var item in wayMaps.cellListData)
        {
            _town1Spans.Add(new SpanRef(item.from, item.to), item.name);
        }
    }

    public static WorldMap instance { get; private set; }

    /// <summary>
    /// Map speed of the train marker, in map units per second. The base token speed is scaled up by
    /// the locomotive's max speed as a share of the configured maxSpeedMph. For example, a 40 mph
    /// locomotive against maxSpeedMph 80 gives turboCharge 0.5, so the marker moves at 1.5 times
    /// the base speed. With no user train, the base speed is used unchanged.
    /// </summary>
    public float TrainTokenSpeed
    {
        get
        {
            var trainModifiers = SpecialModifiersTrain.Context;

            // Turbo charge the train speed based on the locomotive's max speed in mph
            float turboCharge = 0f;
            Train train = Train.userTrain;
            if (train != null)
                turboCharge = train.Movement.MaxSpeed * MathHelper.CnvMeterPerSecToMilePerHour / trainModifiers.maxSpeedMph;

            float speedOnMap = trainModifiers.trainTokenSpeed * (1f + turboCharge);
            return speedOnMap;
        }
    }

    /// <summary>
    /// Scenes and NPC name picked by ShowConversation or RunRacing. They are read later by the
    /// dialog-result handlers (OnClickRunFightScene, OnClickRunStationScene), so they must be set
    /// before those run.
    /// </summary>
    private string _sceneForFight;
    private string _sceneForFightObstacle;
    private string _sceneForFightChase;

    private string _sceneForTrade;

    private string _currentNpcName;

    /// <summary>
    /// Both are filled lazily and then kept for the process lifetime, since they are static.
    /// </summary>
    private static WorldMapContext _wmContext;
    private static WorldMapHolder _wmHolder;
    private static readonly Dictionary<int, string> _townIdToName;
    private static readonly Dictionary<string, int> _townNameToId;
    private static readonly Dictionary<SpanRef, string> _town1Spans;

    /// <summary>
    /// Loads the saved world-map prefab on first access and caches its holder component. Returns
    /// null while the prefab cannot be loaded, and tries again on the next access.
    /// </summary>
    public static WorldMapHolder Holder
    {
        get
        {
            if (_wmHolder == null)
            {
                GameObject go = Preloader.LoadPrefab("Database/System/WorldMap/WorldMapSaved", string.Empty);
                if (go == null)
                {
                    return null;
                }

                _wmHolder = go.GetComponent<WorldMapHolder>();
            }

            return _wmHolder;
        }
    }

    /// <summary>
    /// Cached after the first successful read. It depends on Holder, so it fails when the prefab is
    /// missing.
    /// </summary>
    private static WorldMapContext Context { get { return _wmContext ?? (_wmContext = Holder.Context); } }

    /// <summary>
    /// Miles travelled that have not yet been reported to the COVER_X_MILES stat; see
    /// UpdateAchievementMileage.
    /// </summary>
    private float _cachedMileage;

    /// <summary>
    /// World position and facing of the train marker. They are set on init, by UpdateLogic and each
    /// moving frame in Update.
    /// </summary>
    public Vector3 TrainMarkerPosition { get; private set; }

    public Quaternion TrainMarkerDirection { get; private set; }

    /// <summary>
    /// Показывает что сейчас идет переход в интерфейс "Town"
    /// <remarks>При переходе на карту, если (IsEnterToTown == true), то
    /// WorldMapSwitcher остается невидимым и ожидает перехода в город.
    /// Если же город не назначен, то WorldMapSwitcher становится видимым.</remarks>
    /// <para>При обычной навигации (выбор Найти маршрут) IsEnterToTown == false
    /// и WorldMapSwitcher становится видимым.</para>
    /// </summary>
    public static bool IsEnterToTown { get; set; }

    /// <summary>
    /// Идет перемещение
    /// </summary>
    public bool IsTrainMoving
    {
        get { return PrimaryState == BaseState.Factory.WorldMapMarkerMove; }
    }

    #region Properties
    /// <summary>
    /// Pass-through views of the cached context. Each one needs Holder to have loaded.
    /// </summary>
    public static List<WorldMapNodeContext> NodeContextList
    {
        get { return Context.worldMapNodeList; }
    }

    public static List<WMHarborContext> WMHarborContextList
    {
        get { return Context.wmHarborContextList; }
    }

    public static WorldMapWayMatrix WayMapMatrix
    {
        get { return Context.wayMapMatrix; }
    }

    public static WorldMapRouteMatrix RouteMatrix
    {
        get { return Context.routeMatrix; }
    }

	//all town
	/// <summary>
	/// Gets the all town names.
	/// </summary>
	/// <value>The all town names.</value>
	public static List<string> AllTownNames { get
	    {
            // A new list on each call, so changing it does not change the lookup.
            return new List<string>(_townNameToId.Keys);
	    } }

	public static List<int> AllTownIds { get
        {
            return new List<int>(_townNameToId.Values);
        } }

    /// <summary>
    /// Get towns spans for the 1st game map.
    /// </summary>
    public static Dictionary<SpanRef, string> Town1Spans
    {
        get { return _town1Spans; }
    }
    #endregion

    /// <summary>
    /// Returns -1 when the node manager does not exist yet, so callers must treat negative values
    /// as "unknown", not as a distance.
    /// </summary>
    public static float GetDistanceBetweenTownsInMiles(int nodeA, int nodeB)
    {
        if (Game.wmNodeManager == null) return -1;
        return Game.wmNodeManager.DistanceBetweenTownsInMiles(nodeA, nodeB);
    }

    /// <summary>
    /// Returns null for an id that is not a town node.
    /// </summary>
    public static string TownNameById(int nodeId)
    {
        return _townIdToName.ContainsKey(nodeId) ? _townIdToName[nodeId] : null;
    }

    /// <summary>
    /// Returns -1 for null, empty or unknown names.
    /// </summary>
    public static int TownIdByName(string townName)
    {
        if (string.IsNullOrEmpty(townName)) return -1;
        return _townNameToId.ContainsKey(townName) ? _townNameToId[townName] : -1;
    }

    /// <summary>
    ///     <para>Selected route to town with npc.</para>
    /// </summary>
    public WorldMapRoute Route
    {
        get { return _route; }
        // Swapping routes moves the node-reached callback: the old route is unhooked so it can no
        // longer call into this model, and the new one is wired to OnNodeReached. Setting null, as
        // Destroy does, only unhooks.
        set
        {
            if (_route != null)
            {
                _route.OnNodeReached = null;
            }

            _route = value;

            if (_route != null)
            {
                _route.OnNodeReached = OnNodeReached;
            }
        }
    }

    private WorldMapRoute _route;
    /// <summary>
    /// The lowest breakage-reduction factor found in the crew when moving starts. It is passed to
    /// the breakage manager on each moving frame, and 1.0 means no reduction.
    /// </summary>
    private float _breakageProbabilityReductionCoefficient = 1.0f;

    /// <summary>
    /// Every action scene is loaded under this scene name. The actual fight data travels separately
    /// through LevelStartupDataHolder.StartUpDataURI.
    /// </summary>
    public const string DefaultActionScene = "MainActionScene";

    /// <summary>
    /// Places the marker on the node that matches the player's current node id. The list comes from
    /// the static context, not from the passed context. If no node matches, the position keeps its
    /// default value.
    /// </summary>
    protected override WorldMap InitWithContext(WorldMapContext context)
    {
        var nodelist = NodeContextList;
        for (int i = 0; i < nodelist.Count; i++)
        {
            if (nodelist[i].id == Game.player.CurrentNodeId)
            {
                TrainMarkerPosition = nodelist[i].position;
                break;
            }
        }

        return this;
    }

    /// <summary>
    /// Restores movement after the world map is re-entered. It forces the stop state, rebuilds the
    /// route from the node manager's saved route data, and turns the marker toward the route
    /// direction.
    /// </summary>
    public void UpdateLogic()
    {
        ChangeState(BaseState.Factory.WorldMapMarkerStop);
        if (Game.wmNodeManager.Route != null)
        {
            Route = new WorldMapRoute(Game.wmNodeManager.Route);

            TrainMarkerDirection = Quaternion.LookRotation(Route.GetCurrentDirection()) * Quaternion.AngleAxis(-90, Vector3.up);

            if (Route.CanMove())
            {
                WorldMapNode node = Game.wmNodeManager.GetNode(Route.CurrentNodeID);

                // On a non-town node the stop is either replayed, reopening the NPC conversation
                // through OnNodeReached, or skipped by resuming travel and charging the time spent
                // at the node. RepeatConversationInNode is cleared when the player picks the
                // station scene.
                if (!node.IsRealTown)
                {
                    if (Game.wmNodeManager.RepeatConversationInNode)
                    {
                        OnNodeReached(node);
                    }
                    else
                    {
                        ContinueMoving(true);
                        SkipTimeAfterTown();
                    }
                }

                UIManager.instance.RouteDialog.SetRoute(Route);
                UIManager.instance.RouteDialog.Show();
            }
        }
    }

    /// <summary>
    /// Charges coal only while the world-map scene exists, the train has a locomotive with an
    /// engine, and the marker is moving. Burned mass is distance in meters times the engine's
    /// kg-per-meter rate for the current train mass and world-map consumption rate. The result is
    /// subtracted straight from the tender.
    /// </summary>
    void ConsumeCoal(float distanceMeter)
    {
        if (BaseGameScene<WorldMapScene>.instance == null)
        {
            Debug.LogWarning("Hmm...");

            return;
        }

        if (Train.userTrain != null)
        {
            if (Train.userTrain.Locomotive != null)
            {
                if (Train.userTrain.Locomotive.Engine != null)
                {
                    if (PrimaryState == BaseState.Factory.WorldMapMarkerMove)
                    {
                        Train train = Train.userTrain;
                        TrainEngine engine = Train.userTrain.Locomotive.Engine;

                        float coal = distanceMeter * engine.GetSpendedCoalKgPerMeter(train.Mass, Train.userTrain.wmCoalConsumptionRate);
                        train.Tender.CoalMass -= coal;

                        UIManager.instance.PanelTop.UpdateTrainMovementDependingValues();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Called by the Route for each node it reaches. The current node id is recorded first, so that
    /// the town and NPC handlers, and ContinueMoving, work on this node.
    /// </summary>
    void OnNodeReached(WorldMapNode node)
    {
        Game.wmNodeManager.CurrentNodeId = node.Id;

        // Reaching the destination resets the route and hides the route dialog. After that, the
        // next-town id falls back to -1 unless waypoints remain.
        if (node.Id == Route.DestinationNodeID)
        {
            Route.Reset();
            UIManager.instance.RouteDialog.SetHideState(true);
        }

        Game.wmNodeManager.NextTownNodeId = Route.waypointsID.Count > 0 ? Route.waypointsID[0] : -1;
        UIManager.instance.RouteDialog.SetRoute(Route);

        UIManager.instance.PanelTop.UpdateTime(true);

        if (node.IsRealTown)
        {
            ReachNodeTown(node);
        }
        else
        {
            ReachNodeNpc(node.Id);
        }
    }

    /// <summary>
    /// Stops only when the route asks for a stop here and the town has a station scene; otherwise
    /// nothing happens and the marker keeps its current state. The route is written back to the
    /// node manager as save data before the contraband check, which may save the game.
    /// </summary>
    void ReachNodeTown(WorldMapNode node)
    {
        var town = node.Town;
        if (Route.NeedStopInNode(node.Id) && town.HasStationScene())
        {
            Game.wmNodeManager.LastVisitedTownId = node.Id;
            Game.wmNodeManager.Route = Route == null ? null : Route.GetSaveData();
            // The game is saved on arrival only when Contraband.CheckNode returns true for this
            // node.
            if (Contraband.CheckNode(node.Id))
            {
                Game.SaveOnTownReached();
            }

            if (Options.AutomaticallyEnterTown)
            {
                EnterToTown(node.Id);
            }
        }
    }

    /// <summary>
    /// Debug flags can log the visit or skip the stop entirely. With no NPC, or an NPC not on the
    /// road, a random accident may stop the marker; otherwise the route is stored and the
    /// conversation opens, and that conversation sets the stop state.
    /// </summary>
    private void ReachNodeNpc(int nodeId)
    {
        var debugFlags = SpecialModifiersDebugFlags.Context;

        if (debugFlags.ShowWorldMapDebugInfo)
        {
            Debug.Log("Visited node " + nodeId);
        }

        if (debugFlags.DisableStopInNpcNode)
        {
            ContinueMoving(true);
            return;
        }

        var npc = Game.wmNpcManager.GetNpcHoldedNode(nodeId);
        if (npc == null || !npc.IsOnRoad)
        {
            if (AccidentManager.RunRandomAccident(Route))
            {
                ChangeState(BaseState.Factory.WorldMapMarkerStop);
            }
        }
        else
        {
            Game.wmNodeManager.Route = Route == null ? null : Route.GetSaveData();
            if (Contraband.CheckNode(nodeId))
            {
                Game.SaveOnTownReached();
            }

            ShowConversation(npc);

        }
    }

    /// <summary>
    /// Stops the marker and picks the NPC's racing scene. When that is empty, it falls back to an
    /// obstacle scene chosen for the player's level. The local DialogResult is invoked at once with
    /// true, and its result argument is not read.
    /// </summary>
    void RunRacing(WMNpc npc)
    {
        ChangeState(BaseState.Factory.WorldMapMarkerStop);

        _currentNpcName = npc.name;

        DialogResult newdg = (result) =>
            {
                _sceneForFight = npc.CurrentSceneRacing.action;
                if (string.IsNullOrEmpty(_sceneForFight))
                {
                    int level = Game.player.Level;
                    _sceneForFight = npc.GetActionScene(level, WMNpc.EActionSceneType.Obstacle, true);
                }

                OnClickRunFightScene();
            };
        newdg(true);
    }

    /// <summary>
    /// Runs a fight with a scene chosen by the caller, skipping the NPC scene lookup.
    /// </summary>
    public void RunRacing(string actionScene)
    {
        _sceneForFight = actionScene;
        OnClickRunFightScene();
    }

    /// <summary>
    /// Prepares the NPC's first person as the dialog speaker. It sets organization, dialog asset
    /// and portrait (only when the conversation sprite has an object), and merges the person's
    /// existing dialog arguments into a copy built from the conversation's arguments.
    /// </summary>
    public void ShowConversation(WMNpc npc)
    {
        ChangeState(BaseState.Factory.WorldMapMarkerStop);

        Person person = Game.personPool.PersonById(npc.Persons[0].personUID);
        person.org = npc.organization;
        person.dialog = new TextAssetRef(npc.conversation.dialogData);
        WariantFList wdlg = new WariantFList(npc.conversation.dialogWArgs);
        if (person.dialogWArgs != null) wdlg.Merge(person.dialogWArgs);
        person.dialogWArgs = wdlg;
        if (npc.conversation.sprite.obj != null)
        {
            person.portrait = npc.conversation.sprite;
        }

        _currentNpcName = npc.name;
        _sceneForTrade = npc.CurrentScene.station;
        _sceneForFight = npc.CurrentScene.action;
        _sceneForFightObstacle = npc.CurrentSceneObstacle.action;
        _sceneForFightChase = npc.CurrentSceneChase.action;

        // Maps the organization's attitude to a price blend factor v in 0..1, where 1 means the
        // maximum pass price. For example, attitude -0.6 gives clamp 0.6, then (0.6-0.2)/0.8 =
        // 0.5. Attitude 0.2 gives 1-(0.4/0.8) = 0.5, and anything above 0.6 gives 0, the minimum
        // price.
        float v = npc.organization.Attitude(0);

        if (v <= -0.2f)
        {
            v = Mathf.Clamp(-v, 0.2f, 1.0f);
            v = (v - 0.2f) / 0.8f;
        }
        else if (v <= 0.6f)
        {
            v = 1 - (v + 0.2f) / 0.8f;
        }
        else
        {
            v = 0f;
        }

        float priseNormalized = Mathf.Lerp(npc.passPriceMin, npc.passPriceMax, v);
        var modifiers = SpecialModifiers.Context;
        // The price grows linearly with game level. For example, a blended price of 100 with a
        // step of 0.1 at level 3 gives 130, and the hard price is that times passPriceHardKoeff.
        float passPrise = priseNormalized * (1.0f + modifiers.passPriceStepPerLevel * GameLevel.CurrentLevel);
        float passPriceHard = passPrise * modifiers.passPriceHardKoeff;

        // Truncates to a whole number, then drops the last digit. For example, 137.8 becomes 137,
        // then 13, then 130.
        passPrise = (int)passPrise / 10 * 10;
        passPriceHard = (int)passPriceHard / 10 * 10;

        if (person.dialogWArgs == null)
        {
            person.dialogWArgs = new WariantFList();
        }
        var dlgParams = person.dialogWArgs;

        // Uses the first attitude entry whose faction the NPC's organization belongs to. With no
        // match, a default-constructed DlgAttitudeParams supplies the values.
        var fps = modifiers.dlgAttitudeParams;
        var atitude = new DlgAttitudeParams();
        foreach (var item in fps)
        {
            if (npc.organization.IsPartOf(item.faction))
            {
                atitude = item;
                break;
            }
        }

        dlgParams.Value<VValueInt>("passPrice1").value = (int)passPrise;
        dlgParams.Value<VValueInt>("passPrice2").value = (int)passPriceHard;
        dlgParams.Value<VValueInt>("attitudeAttack").value = atitude.dlgAttitudeByAttack;
        dlgParams.Value<VValueInt>("attitudeBandito").value = atitude.dlgAttitudeBandito;
        dlgParams.Value<VValueInt>("attitudeRun").value = atitude.dlgAttitudeByRun;
        dlgParams.Value<VValueInt>("attitudePay").value = atitude.dlgAttitudeByPay;
        dlgParams.Value<VValueBool>("hasChase").value = npc.HasBattleChase();
        dlgParams.Value<VValueBool>("hasAmbush").value = npc.HasBattleObstacle();

        // These return codes must match the cases of the switch in the dialog callback below: 0
        // skip, 1 trade, 2 chase, 3 ambush, 4 pay off.
        dlgParams.Value<VValueInt>("retSkip").value = 0;
        dlgParams.Value<VValueInt>("retTrade").value = 1;
        dlgParams.Value<VValueInt>("retChase").value = 2;
        dlgParams.Value<VValueInt>("retAmbush").value = 3;
        dlgParams.Value<VValueInt>("retPayOff").value = 4;

        // Contraband and wanted-person details are filled only when the NPC has an obstacle scene
        // and the player's current node is an NPC town. Otherwise those dialog values keep
        // whatever they held before.
        if (!string.IsNullOrEmpty(_sceneForFightObstacle))
        {
            var ctrb = Game.economyManager.contraband;
            var node = Game.wmNodeManager.GetNode(Game.player.CurrentNodeId);
            if (node.IsNpcTown)
            {
                var eco = node.Town.Economy;
                ctrb.CalculateProbability(eco);

                dlgParams.Value<VValueString>("contrabandFindProbability").value = UIHelper.PercentToString(ctrb.goodsProbability);
                dlgParams.Value<VValueBool>("contrabandCanBeFound").value = ctrb.goods.Count > 0;
                dlgParams.Value<VValueBool>("contrabandFound").value = ctrb.GoodsDetected;
                var contrabandGoodsNames = eco.ContrabandGoodsNames;
                string tmp = null;
                // Joins the localized goods names with a localized "or", for example "A or B or
                // C". The string starts as null, which concatenates as empty, and stays null when
                // there are no goods.
                foreach (var item in contrabandGoodsNames)
                {
                    if (!string.IsNullOrEmpty(tmp))
                    {
                        tmp = tmp + ' ' + "or".Localize() + ' ';
                    }
                    tmp = tmp + item.Localize(ELCategory.Items);
                }
                dlgParams.Value<VValueString>("contrabandGoods").value = tmp;

                var wantedPersonList = Contraband.WantedPersonNames(person.org);

                dlgParams.Value<VValueString>("wantedFindProbability").value = UIHelper.PercentToString(ctrb.wantedProbability);
                dlgParams.Value<VValueBool>("wantedCanBeFound").value = !string.IsNullOrEmpty(wantedPersonList);
                dlgParams.Value<VValueBool>("wantedFound").value = ctrb.WantedDetected;
                dlgParams.Value<VValueString>("wantedPersons").value = wantedPersonList;
            }
        }

        // Values must be written before ApplyValues and before the dialog is shown.
        dlgParams.ApplyValues();
        UIManager.instance.PersonDialog.Show(person, ETownBuilding.None, (result, value) =>
            {
                // Chase and ambush copy their stored scene into _sceneForFight before launching,
                // because OnClickRunFightScene reads only that field. Paying off resumes travel
                // the same way as skipping.
                switch (value)
                {
                    case 0:
                        Game.statisticManager.SendEvent(EStatKey.DialogPeacefulNpc, EStatVal.DlgSkipStatioin);
                        OnClickSkipScene();
                        break;
                    case 1:
                        Game.statisticManager.SendEvent(EStatKey.DialogPeacefulNpc, EStatVal.DlgEnterStation);
                        OnClickRunStationScene();
                        break;
                    case 2:
                        Game.statisticManager.SendEvent(EStatKey.DialogAggrNpc, EStatVal.DlgChase);
                        _sceneForFight = _sceneForFightChase;
                        OnClickRunFightScene();
                        break;
                    case 3:
                        Game.statisticManager.SendEvent(EStatKey.DialogAggrNpc, EStatVal.DlgAmbush);
                        _sceneForFight = _sceneForFightObstacle;
                        OnClickRunFightScene();
                        break;
                    case 4:
                        Game.statisticManager.SendEvent(EStatKey.DialogAggrNpc, EStatVal.DlgMoney);
                        OnClickSkipScene();
                        break;
                }
            });
    }

    /// <summary>
    /// Advances the game calendar by the days needed to cover the distance at the user train's max
    /// speed, then updates quests.
    /// </summary>
    void UpdateCurrentDate(float distanceMeter)
    {
        if (BaseGameScene<WorldMapScene>.instance == null)
        {
            Debug.LogWarning("Hmm...");

            return;
        }

        float days = Train.GetDaysInTheWay(distanceMeter, Train.userTrain.Movement.MaxSpeed);
        Game.timeLine.AddDays(days);

        Game.questManager.Update(false);
    }

    /// <summary>
    /// Every state change also refreshes the whole UI.
    /// </summary>
    void ChangeState(BaseState newState)
    {
        PrimaryState = newState;
        UIManager.instance.UpdateUI();
    }

    /// <summary>
    /// Charges time spent in the town being left and puts that town's station back into
    /// crew-manager mode, refreshing its cached goods. It then starts the route only when the
    /// marker is stopped and no town entry is pending. The current node id is set to -1 so the
    /// train counts as between nodes.
    /// </summary>
    public void StartMoving()
    {
        SkipTimeAfterTown();

        var currentNode = Game.wmNodeManager.GetNode(Game.player.CurrentNodeId);
        var currentTown = currentNode.Town;
        if (currentTown != null)
        {
            currentTown.StationMode = EStationMode.CrewManager;
            currentTown.Economy.UpdateCachedGoods();
        }

        if (PrimaryState == BaseState.Factory.WorldMapMarkerStop && !IsEnterToTown)
        {
            ChangeState(BaseState.Factory.WorldMapMarkerMove);
            Route.StartMoving();
            Game.wmNodeManager.CurrentNodeId = -1;
        }

        // Takes the smallest factor over the crew on the train, starting from 1.0. Values above 1
        // are ignored, and with an empty crew the factor stays 1.0. Crew without a character get
        // their factor from the shared DrivingSkill after applying their own modifiers.
        _breakageProbabilityReductionCoefficient = 1.0f;
        List<Person> person = Game.personPool.TeamInTrain();
        DrivingSkill ds = new DrivingSkill();
        DrivingSkillContext dsc = ds.GetSkillContextFromStorage();
        ds.InitWithContext(dsc);
        foreach (Person p in person)
        {
            float m = 1.0f;
            if (p.character != null)
            {
                m = p.character.DrivingSkill.BreakageProbabilityReductionCoefficient;
            }
            else
            {
                ds.ApplyModifiers(p.modifier.skillContext.drivingSkillContext);
                m = ds.BreakageProbabilityReductionCoefficient;
            }
            if (m < _breakageProbabilityReductionCoefficient)
                _breakageProbabilityReductionCoefficient = m;
        }

        UIManager.instance.UpdateUI();
    }

    /// <summary>
    /// Adds the configured hours for leaving a town, converted to days through
    /// MathHelper.CnvDaysToHours; NPC towns and real towns have separate settings. It does nothing
    /// when the current node has no town.
    /// </summary>
    void SkipTimeAfterTown()
    {
        var currentNode = Game.wmNodeManager.GetNode(Game.player.CurrentNodeId);
        var currentTown = currentNode.Town;
        if (currentTown == null) return;

        var modifiers = SpecialModifiers.Context;
        var skipTime = currentTown.IsNpcTown ? modifiers.skipTimeInNpcTown : modifiers.skipTimeInRealTown;
        float skipTimeInDays = skipTime / (float)MathHelper.CnvDaysToHours;
        Game.timeLine.AddDays(skipTimeInDays);
    }

    /// <summary>
    /// Restarts the route only from the stop state, and passes updateRoute on to the route. Whether
    /// or not the state changed, an NPC holding the current node is marked as met and the node is
    /// flagged dirty.
    /// </summary>
    public void ContinueMoving(bool updateRoute = true)
    {
        if (PrimaryState == BaseState.Factory.WorldMapMarkerStop)
        {
            ChangeState(BaseState.Factory.WorldMapMarkerMove);
            Route.ContinueMoving(updateRoute);
        }

        var npc = Game.wmNpcManager.GetNpcHoldedNode(Game.player.CurrentNodeId);
        if (npc != null)
        {
            npc.MakeMeeting();

            var node = Game.wmNodeManager.GetNode(Game.player.CurrentNodeId);
            if (node != null)
            {
                node.IsDirty = true;
            }
        }
    }

    /// <summary>
    /// Only asks the route to stop; the state is not changed here.
    /// </summary>
    public void StopMoving()
    {
        if (PrimaryState == BaseState.Factory.WorldMapMarkerMove)
        {
            Route.StopMoving();
        }
    }

    /// <summary>
    /// Nodes that are not real towns, or towns without a station scene name, are ignored without
    /// loading anything.
    /// </summary>
    public static void LoadLevel(int nodeId)
    {
        var node = Game.wmNodeManager.GetNode(nodeId);
        if (node == null)
        {
            return;
        }

        LoadSceneFromNode(node);
    }

    private static void LoadSceneFromNode(WorldMapNode node)
    {
        if (!node.IsRealTown)
            return;

        string sceneName = node.Town.stationSceneName;
        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }

        LoadSceneByName(sceneName);
    }

    /// <summary>
    /// An empty name does nothing. With isActionScene set, the passed name is replaced by
    /// DefaultActionScene, so callers must put the real scene id in the startup data first.
    /// </summary>
    public static void LoadSceneByName(string sceneName, bool isActionScene = false)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }

        if (isActionScene)
        {
            sceneName = DefaultActionScene;
        }

        NUScreenLoader.LoadScene(sceneName);
    }

    /// <summary>
    /// Converts meters to miles and reports the stat in whole threshold-sized steps, one step per
    /// call at most. For example, with a threshold of 10, a total of 9.5 plus 1.0 gives 10.5, so 10
    /// is reported and 0.5 is carried over.
    /// </summary>
    private void UpdateAchievementMileage(float meters)
    {
        var trainModifiers = SpecialModifiersTrain.Context;

        const float METERS_TO_MILES = 0.0006213712f;

        float MILES_TO_LET_SPEND = trainModifiers.checkMileageValue;

        _cachedMileage += meters * METERS_TO_MILES;

        if (_cachedMileage >= MILES_TO_LET_SPEND)
        {
            _cachedMileage -= MILES_TO_LET_SPEND;

            SALManager.IncrementStat(EStat.COVER_X_MILES, (int)MILES_TO_LET_SPEND);

            // Check if achievement "Travel to the moon" is available
            var carriages = Train.userTrain.Carriages;
            // The long-distance achievement is checked only when a mileage step was reported, and
            // only for locomotives whose own mileage in km has reached distanceToTheMoonKm.
            foreach (Carriage c in carriages)
            {
                bool isVeryFarAway = (c.Mileage * MathHelper.CnvMeterToKm) >= trainModifiers.distanceToTheMoonKm;
                if (c.IsLocomotive && isVeryFarAway)
                    SALManager.UnlockAchievement(EAchievement.TRAIN_COVER_380K_KM_BY_ONE_LOCO);
            }
        }
    }

    /// <summary>
    /// Runs only in the move state. Each frame converts the marker's travel into meters, then
    /// charges date, coal, train mileage, achievements and breakages for that same distance, and
    /// finally moves the marker. If the route cannot move, the model drops to the stop state.
    /// </summary>
    public override void Update(float dt)
    {
        if (PrimaryState != BaseState.Factory.WorldMapMarkerMove)
            return;

        if (Route != null && Route.CanMove())
        {
            Route.Advance(dt);

            float distReal = TrainTokenSpeed * dt;
            float distMeter = distReal * MathHelper.CnvWorldMapLenghtToMeter;

            UpdateCurrentDate(distMeter);

            ConsumeCoal(distMeter);

            Train.userTrain.UpdateMileage(distMeter);

            UpdateAchievementMileage(distMeter);

            var breakages = Train.userTrain.BreakageManager.Update(distMeter, _breakageProbabilityReductionCoefficient);
            if (breakages != null && breakages.Count > 0)
            {
                UIManager.instance.CarriageBreakage.Show(breakages);
            }

            if (Route != null)
            {
                TrainMarkerPosition = Route.GetCurrentPosition();
                Vector3 currentDirection = Route.GetCurrentDirection();
                // The extra -90° yaw about world up is added on top of facing the travel
                // direction, the same as in UpdateLogic.
                TrainMarkerDirection = Quaternion.LookRotation(currentDirection) * Quaternion.AngleAxis(-90, Vector3.up);
            }
        }
        else
        {
            ChangeState(BaseState.Factory.WorldMapMarkerStop);
        }
    }

    /// <summary>
    /// The pending-entry flag comes from the contraband check. While it is true, StartMoving will
    /// not switch to moving.
    /// </summary>
    private static void EnterToTown(int nodeID)
    {
        var debugFlags = SpecialModifiersDebugFlags.Context;
        if (debugFlags.worldMapTest)
        {
            WorldMapSwitcher.Instance.IsVisible = false;
        }

        IsEnterToTown = Contraband.ShowCheckResultsIfAnyBeforeEnterTown(nodeID);
    }

    /// <summary>
    /// Collects every reason that blocks leaving into one message instead of stopping at the first.
    /// Reasons are a missing hero, a missing locomotive, or, outside NPC towns, a train too heavy
    /// to pull. It shows a single popup and returns false when any check fails.
    /// </summary>
    public static bool CanPlayerLiveTown()
    {
        bool result = true;
        var hero = Game.personPool.Hero();
        StringBuilder msg = new StringBuilder();
        if (!hero.IsInTrain)
        {
            msg.Append("You cannot continue your adventure without your hero.\n{hero} must be in train.".Localize());
            msg.Replace("{hero}", hero.Name.SetColor(UIHelper.ClrHighlight));
            result = false;
        }

        var train = Train.userTrain;

        if (train.Locomotive == null)
        {
            msg.Append("\n");
            msg.Append("You cannot leave town without locomotive!".Localize());
            result = false;
        }

        if (!train.Movement.CanLeaveStation(train.Mass, train.Movement.MaxMassLeaveStation) &&
            !Game.wmNodeManager.CurrentTown.IsNpcTown)
        {
            // The shown limit is the leave-station mass minus the locomotives' own mass.
            float maxMassLeaveStation = train.Movement.MaxMassLeaveStation;
            float AllLocomotiveMass = train.AllLocomotiveMass;
            maxMassLeaveStation = maxMassLeaveStation - AllLocomotiveMass;

            msg.Append("\n");
            msg.Append(
                "Train mass {trainMass} is more than {trainMaxMass}. Please use other locomotive or reduce your train weight".Localize());
            msg.Replace("{trainMass}", UIHelper.ExtendedMassToString(train.Mass, true, default(Color), false, false).SetColor(UIHelper.clrNegativeDarkBG));
            msg.Replace("{trainMaxMass}", UIHelper.ExtendedMassToString(maxMassLeaveStation, false, default(Color), false, true).SetColor(UIHelper.ClrHighlight));

            result = false;
        }

        if (!result)
        {
            string caption = "Attention".Localize();
            string text = msg.ToString();
            UIManager.messagePool.AddMessage(
                caption, text, "Ok".Localize(), null, null);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Clearing the flag here lets the switcher show normally and lets StartMoving start the route.
    /// </summary>
    private static void EnterToWorldMap()
    {
        NUScreenLoader.LoadScene(SpecialModifiers.Context.WorldMapSceneName);
        IsEnterToTown = false;
    }

    /// <summary>
    /// The scene id goes to the startup data holder and the game is saved before the generic action
    /// scene loads. A missing scene is logged and the trip simply continues.
    /// </summary>
    void OnClickRunFightScene()
    {
        if (!string.IsNullOrEmpty(_sceneForFight))
        {
            Singleton<LevelStartupDataHolder>.instance.StartUpDataURI = _sceneForFight;
            Game.SaveBeforeAction();
            LoadSceneByName(_sceneForFight, true);
        }
        else
        {
            Debug.LogError("No fight scene defined for NPC " + _currentNpcName);
            OnClickSkipScene();
        }
    }

    void OnClickRunStationScene()
    {
        if (!string.IsNullOrEmpty(_sceneForTrade))
        {
            // Clearing this flag makes UpdateLogic resume travel, instead of replaying the
            // conversation, when the world map is entered again after trading.
            Game.wmNodeManager.RepeatConversationInNode = false;
            LoadSceneByName(_sceneForTrade);
        }
        else
        {
            Debug.LogError("No trade scene defined for NPC " + _currentNpcName);
            OnClickSkipScene();
        }
    }

    /// <summary>
    /// Resumes without updating the route, then refreshes the route dialog.
    /// </summary>
    void OnClickSkipScene()
    {
        ContinueMoving(false);

        UIManager.instance.RouteDialog.SetRoute(Route);
    }

    /// <summary>
    /// Unhooks the route callback and clears the static instance before the node view controllers
    /// and base state are torn down.
    /// </summary>
    public override void Destroy()
    {
        Route = null;
        instance = null;

        Game.wmNodeManager.DestroyViewControllers();

        base.Destroy();
    }

    /// <summary>
    /// A feature flag can hide this action completely. Under the world-map test flag it only
    /// toggles the switcher. Otherwise a station goes to the world map, making sure the station has
    /// a mode, and a stopped train on the world map enters the town at its current node.
    /// </summary>
    public static void EnterWorldMapOrTown()
    {
        if (!Game.featureManager.FeatureValue(new CustomWhatKey("WM_Button"), true))
        {
            // Кнопку запрещено показывать
            return;
        }

        var smdfhgf = SpecialModifiersDebugFlags.Context;
        if (smdfhgf.worldMapTest)
        {
            if (WorldMapSwitcher.Instance.IsVisible)
            {
                WorldMapSwitcher.Instance.Hide();
            }
            else
            {
                WorldMapSwitcher.Instance.Show();
            }
        }
        else if (Game.IsStation)
        {
            if (Station.Instance.StationMode == EStationMode.None)
            {
                Station.Instance.StationMode = EStationMode.CrewManager;
            }
            EnterToWorldMap();
        }
        else if (Game.IsWorldMap && !instance.IsTrainMoving)
        {
            EnterToTown(Game.wmNodeManager.CurrentNodeId);
        }
    }

    /// <summary>
    /// Builds the model through the private constructor and creates its view object under the
    /// world-map scene root.
    /// </summary>
    public class Factory : BaseFactory<WorldMap, WorldMapView, WorldMapController, WorldMapContext, WorldMapHolder, Factory>
    {
        protected override WorldMap InternalCreateModel(WorldMapContext context)
        {
            WorldMap model = new WorldMap();
            model = model.InitWithContextMain(context);
            return model;
        }

        public override bool CreateViewController(WorldMap model, out WorldMapView view, out WorldMapController controller, bool viewEnabled = true, int index = 0, WorldMapContext creationContext = null)
        {
            GameObject go = new GameObject();
            go.name = "WorldMapView";
            go.transform.SetParent(BaseGameScene<WorldMapScene>.instance.sceneObjectRootTr, false);

            view = go.GetComponent<WorldMapView>();
            if (view == null) view = go.AddComponent<WorldMapView>();
            // An explicit creation context wins over the one found by the model's ContextUri.
            WorldMapContext context = creationContext ?? GetContextFromUri(model.ContextUri);
            view.InitView(model, context);
            view.Index = index;
            // Always returns true; the view component is added when the new object lacks one.
            controller = CreateController(model, view, go);
            return true;
        }
    }
}
#endregion
