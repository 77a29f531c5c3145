/*
 * Triggers level events as the train passes a marker on the track. Init copies the context. Each
 * Update measures the distance from the locomotive front to the marker (from the last carriage's
 * rear for FreeSpaceEnd), and once State's condition holds the marker flags itself executed and
 * calls Run once. Run defaults to Execute, which spawns a mini-game, a railroad obstacle and a
 * mission at one railroad point ahead of the locomotive and hands the mini-game id to the other
 * two. The Factory builds markers with or without a view and registers a bounding-box world
 * object.
 */
using System.Runtime.CompilerServices;
using GameLogic;
using UnityEngine;
public class EventMarker : TypedModel<EventMarkerContext, EventMarker>
{
    private int _missionParentId;

    /// <summary>
    /// Each new marker takes the next id at construction, before any context is applied; the test
    /// factory may replace Run afterwards.
    /// </summary>
    public EventMarker()
    {
        Run = Execute;
        this.Id = NextId;
    }

    public RailroadObstacleHolder RoadObstacle { get; private set; }

    public MiniGameKeeper MiniGameKeeper { get; private set; }

    public LevelMissionHolder Mission { get; private set; }

    public bool EnableCollision { get; private set; }

    public bool SpawnEnable { get; private set; }

    public float RoadObstacleDistance { get; private set; }

    public float BoundWidth { get; private set; }

    public float BoundLength { get; private set; }

    public float BoundVerOffset { get; private set; }

    public float BoundHorOffset { get; private set; }

    public string ObstacleName { get; private set; }

    public string ObstacleDistanceName { get; private set; }

    public string MiniGameName { get; private set; }

    public string boundHorOffsetName { get; private set; }

    public string MissionName { get; private set; }
    public bool IsExecuted { get; private set; }

    public DelegateRun Run { get; private set; }

    protected override EventMarker InitWithContext(EventMarkerContext context)
    {
        RoadObstacle = context.roadObstacle;
        this.MiniGameKeeper = context.GetMiniGameKeeper();
        _missionParentId = context.parentMissionIdForNewMission;
        Mission = context.missionHolder;
        SpawnEnable = context.spawnEnable;
        EnableCollision = context.enableCollision;
        RoadObstacleDistance = context.roadObstacleDistance;
        BoundWidth = context.boundWidth;
        BoundLength = context.boundLength;
        BoundVerOffset = context.boundVerOffset;
        BoundHorOffset = context.boundHorOffset;
        State = context.state;
        // Crop keeps the text before the first '(', so a name such as "Rock (Holder)" becomes
        // "Rock " with its trailing space; a missing holder reads "none".
        ObstacleName = RoadObstacle != null ? Crop(RoadObstacle.ToString()) : "none";
        MiniGameName = this.MiniGameKeeper != null
            ? this.MiniGameKeeper.miniGameName
            : "none";
        MissionName = Mission != null ? Crop(Mission.ToString()) : "none";
        // The "0" format rounds to a whole number, so 12.6 becomes "13".
        boundHorOffsetName = BoundHorOffset.ToString("0");
        ObstacleDistanceName = RoadObstacleDistance.ToString("0");
        return this;
    }

    private static string Crop(string s)
    {
        string[] arr = s.Split('(');
        return arr.Length > 0 ? arr[0] : "none";
    }

    public void Execute()
    {
        // A marker with spawning disabled still counts as executed, because Update sets IsExecuted
        // before calling Run.
        if (!SpawnEnable)
            return;

        Vector3 position, direction;
        // Spawn point is the marker's obstacle distance plus its horizontal bound offset along the
        // track; mini-game and obstacle share it.
        RailroadHelper.GetRailroadTransform(
            offset: RoadObstacleDistance + BoundHorOffset,
            position: out position,
            direction: out direction,
            locomotiveRelative: true,
            length: 5.0f);
        // Stays null when there is no keeper, the GUID has no URI, or creation fails; the obstacle
        // and mission are then not tied to any mini-game.
        MiniGame miniGame = null;
        if (this.MiniGameKeeper != null)
        {
            string uri = Singleton<MiniGameDatabase>.instance.GetUriByGuid(this.MiniGameKeeper.miniGameGuid);
            if (!string.IsNullOrEmpty(uri))
            {
                miniGame = MiniGame.Factory.Instance.CreateMVCFromUri(uri, true);
                if (miniGame != null)
                {
                    Singleton<MiniGameManager>.instance.Add(miniGame);
                    miniGame.Position = position;
                    miniGame.Direction = direction;
                    // The scheme comes from the level difficulty before the objects are created,
                    // and UpdateBounds runs last so the bounds cover those objects.
                    miniGame.GenerateMiniGameObjectsScheme(Singleton<LevelStartupDataHolder>.instance.Difficulty);
                    miniGame.CreateMiniGameObjects(true);
                    miniGame.UpdateBounds();
                    
                    // Outside mountain areas, every active scene object with the mine object's
                    // name is hidden; with no area for the player's node nothing is hidden.
                    // FindObjectsOfType walks every Transform in the scene.
                    WMNpcArea area = Game.wmNpcManager.GetAreaByNodeId(Game.player.CurrentNodeId);
                    if (area != null && area.landscapeType != ENpcAreaLandscape.Mountain)
                    {
                        Transform[] list = Object.FindObjectsOfType<Transform>();
                        foreach (Transform item in list)
                        {
                            if (item.gameObject.name == SpecialModifiersGUI.Context.mineObjectName)
                            {
                                item.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("Mini Game: " + this.MiniGameKeeper.miniGameName + " Guid: " + this.MiniGameKeeper.miniGameGuid + " is not valid");
            }
        }
        if (RoadObstacle != null)
        {
            // A fresh model is built from the holder's context, so each execution spawns a new
            // obstacle; Prepare links it to the mini-game before its view and controller exist.
            var obstacle = RailroadObstacle.Factory.Instance.CreateModel(RoadObstacle.Context);
            obstacle.Position = position;
            obstacle.ObstacleRailroadDirection = direction;
            if (miniGame != null)
            {
                obstacle.Prepare(miniGame.Id);
            }
            RailroadObstacle.Factory.Instance.CreateVCFromModel(obstacle);
        }
        if (Mission != null)
        {
            if (miniGame != null)
            {
                // The mini-game id goes into the context before Load builds the mission from it.
                Mission.context.PrepareContext(miniGame.Id);
            }
            var holder = Mission.context.Load(true, null);
            var mainMission = holder;
            // Each composite mission becomes a child of the first entry of _missionOrLogic, under
            // the parent id from the context; that list needs an entry whenever composite missions
            // exist.
            foreach (var item in mainMission.compositeMissions)
            {
                Singleton<MissionManager>.instance.AddChildMission(item, mainMission._missionOrLogic[0], _missionParentId);
            }
        }
    }

    public EventMarkerContext.EState State { get; private set; }

    /// <summary>
    /// Does nothing while there is no user train or locomotive, and nothing at all once the marker
    /// has fired.
    /// </summary>
    public override void Update(float dt)
    {
        var train = Train.userTrain;
        if (train == null || train.Locomotive == null)
            return;
        if (IsExecuted)
            return;

        // The locomotive's railroad-relative front is shifted by the railroad's own position so it
        // can be compared with the marker's world Position.
        Vector3 railRoadPosition = train.Locomotive.Data.RailroadFrontPosition + Singleton<Landscape>.instance.Railroad.Position;
        float dist = Vector3.Distance(railRoadPosition, Position);

        bool executeTrigger = false;
        var miniGameManager = Singleton<MiniGameManager>.instance;

        switch (State)
        {
            case EventMarkerContext.EState.Normal:
                if (dist < 50.0f)
                {
                    // Within 50 units it fires once the marker's x is behind the locomotive front
                    // or the gap is under 5 units. At 30 units with marker x 100 and front x 110
                    // it fires; with marker x 120 it waits.
                    executeTrigger = Position.x - railRoadPosition.x < 0 || dist < 5.0f;
                }

                break;
            case EventMarkerContext.EState.FreeSpaceStart:
                executeTrigger = dist < 1.0f;
                if (miniGameManager != null)
                {
                    // A drop below the previously recorded distance means the train is closing in;
                    // the marker's position and the railroad direction ahead of the locomotive are
                    // then stored.
                    if (miniGameManager.FreeSpaceDistance > dist)
                    {
                        Vector3 position, direction;
                        RailroadHelper.GetRailroadTransform(
                            offset: RoadObstacleDistance + BoundHorOffset,
                            position: out position,
                            direction: out direction,
                            locomotiveRelative: true,
                            length: 5.0f);
                        miniGameManager.FreeSpacePosition = Position;
                        miniGameManager.FreeSpaceDirection = direction;
                    }

                    miniGameManager.FreeSpaceDistance = dist;
                    // Free space is flagged as soon within 25 units and as reached within 1 unit.
                    miniGameManager.IsFreeSpaceSoon = (dist < 25.0f);
                    if (executeTrigger)
                    {
                        miniGameManager.IsFreeSpace = true;
                        Debug.Log("FreeSpaceStart");
                    }
                }

                break;
            case EventMarkerContext.EState.FreeSpaceEnd:
                // Distance here runs from the last carriage's rear, so free space ends only once
                // the whole train has passed the marker.
                railRoadPosition = train.LastCarriage.Data.RailroadRearPosition + Singleton<Landscape>.instance.Railroad.Position;
                dist = Vector3.Distance(railRoadPosition, Position);
                executeTrigger = dist < 1.0f;
                if (miniGameManager != null && executeTrigger)
                {
                    miniGameManager.IsFreeSpaceSoon = false;
                    miniGameManager.IsFreeSpace = false;
                    Debug.Log("FreeSpaceEnd");
                }

                break;
        }

        if (executeTrigger)
        {
            if (State == EventMarkerContext.EState.FreeSpaceStart)
            {
                // -1e6 is below any distance, so the next FreeSpaceStart marker stores no position
                // on its first recorded frame.
                miniGameManager.FreeSpaceDistance = -1e6f;
            }

            // Set before Run, so the marker never fires twice, even when Run throws.
            IsExecuted = true;
            if (Run != null)
                Run();
        }
    }

    public class Factory
        : BaseFactory<EventMarker, EventMarkerView, EventMarkerController, EventMarkerContext, EventMarkerHolder, EventMarker.Factory>
    {
        protected override EventMarker InternalCreateModel(EventMarkerContext context)
        {
            return new EventMarker().InitWithContextMain(context);
        }

        public override bool CreateViewController(EventMarker eventMarker, out EventMarkerView view,
            out EventMarkerController controller, GameObject go, int index = 0, EventMarkerContext context = null)
        {
            // Returns false with a null view and controller when the GameObject has no
            // EventMarkerView; otherwise the marker takes the GameObject's position.
            controller = null;
            view = go.GetComponent<EventMarkerView>();
            if (view == null)
                return false;
            eventMarker.Position = go.transform.position;
            view.InitView(eventMarker, null);
            controller = CreateController(eventMarker, view, go);
            return true;
        }

        public EventMarker CreateEventMarker(EventMarkerContext context, GameObject go, GameObject rootObject)
        {
            EventMarker model = new EventMarker().InitWithContextMain(context);
            EventMarkerView view;
            EventMarkerController controller;
            CreateViewController(model, out view, out controller, go, 0, null);
            // Expects go to carry an EventMarkerView whose transform has a parent; that parent is
            // moved under rootObject.
            view.transform.parent.parent = rootObject.transform;
            CreateBoundingBox(model, go);
            return model;
        }

        public EventMarker CreateEventMarkerWithoutView(EventMarkerContext context)
        {
            // Such a marker has no view and no bounding box, so no world object is registered for
            // it.
            EventMarker model = new EventMarker().InitWithContextMain(context);
            return model;
        }

        public EventMarker CreateEventMarkerForTest(DelegateRun run, EventMarkerContext context)
        {
            EventMarker model = new EventMarker().InitWithContextMain(context);
            // Run is swapped for the supplied delegate after init, and the bounding box is built
            // without a GameObject.
            model.Run = run;
            CreateBoundingBox(model);
            return model;
        }

        private void CreateBoundingBox(EventMarker em, GameObject go = null)
        {
            GameObject wall = null;
            float length = em.BoundLength;
            float width = em.BoundWidth;
            float gameObjectAngleEulerRad = (go == null) ? 0 : go.transform.eulerAngles.y * Mathf.Deg2Rad;

            // With no GameObject the angle is 0. The box centre sits half its length plus
            // BoundHorOffset along the rotated x axis and BoundVerOffset across it. At angle 0
            // with length 10, vertical offset 2 and horizontal offset 3, deltaX = 5 + 3 = 8 and
            // deltaZ = 2, placing the box at x - 8, z + 2.
            float deltaX = length * Mathf.Cos(gameObjectAngleEulerRad) / 2.0f;
            float deltaZ = length * Mathf.Sin(gameObjectAngleEulerRad) / 2.0f;

            deltaX -= em.BoundVerOffset * Mathf.Sin(gameObjectAngleEulerRad);
            deltaZ += em.BoundVerOffset * Mathf.Cos(gameObjectAngleEulerRad);
            deltaX += em.BoundHorOffset * Mathf.Cos(gameObjectAngleEulerRad);
            deltaZ += em.BoundHorOffset * Mathf.Sin(gameObjectAngleEulerRad);

            if (go != null)
            {
                wall = new GameObject("boundBoxObject");
                wall.transform.rotation = go.transform.rotation;
                // The box is 7 units tall, with length along local x and width along local z.
                wall.transform.localScale = new Vector3(length, 7.0f, width);
                wall.transform.position = em.Position - new Vector3(deltaX, 0.0f, -deltaZ);

            }
            WorldObject worldObject = WorldObject.Factory.Instance.CreateStationaryObjectForEventMarker(em, wall);
            if (go == null)
            {
                // Without a GameObject, the size goes onto the world object's localScale instead.
                worldObject.localScale = new Vector3(length, 7.0f, width);
            }
            
            if (worldObject != null)
            {
                Singleton<WorldObjectManager>.instance.Add(worldObject);
            }
        }
    }
}
