/*
 * Runs the station scene's lifecycle. Awake sets the scene type and initialises the component
 * loader. Start initialises the shared input and character systems, decides whether this is a real
 * station or an NPC town, builds the Station model from the town's URI, spawns items and people,
 * restores the station mode, and resumes the game. StartUI runs the town-entry economy, quest and
 * mail steps, then saves when allowed. Update ticks the managers unless the world map overlay is
 * showing. Fini writes the station mode back to the town, saves carriage data for real stations,
 * and tears down what Start created.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StationSceneController : BaseGameScene<StationSceneController>
{
    public LevelComponentLoader componentLoader;
    public DayTime _dayTime;

    [HideInInspector] public List<CharacterLobbyView> npcList;

    private Station _model;

    public bool IsRealStation { get; private set; }

    protected override void OnAwakeScene()
    {
        Game.SceneType = ESceneType.Station;

        npcList = new List<CharacterLobbyView>();

        componentLoader.Init();
    }

    protected override void OnAwakeUI()
    {
        var dayTimeTr = GameObject.Find("SunM");
        if (dayTimeTr != null)
            _dayTime = dayTimeTr.GetComponent<DayTime>();
    }

    protected override void OnStartScene()
    {
        Game.soundManager.Init();

        ModelInterpolator.Init();

        SimpleCharacterMover.Init();

        InputManagerHelper.Reset();

        ClickVisitorHolder.Init(EClickVisitorState.StationClickVisitor);

        ActionVisitorHolder.SetDefaultActionVisitor(ActionVisitorProvider.GetDefaultActionVisitor());

        SelectionVisitorHolder.SetDefaultSelectionVisitor(SelectionVisitorProvider.GetGetDefaultSelectionVisitor());

        Singleton<CharacterManager>.Init();

        ItemHelper.Init();

        var wmNode = Game.wmNodeManager.CurrentNode;
        // In an NPC town the last visited scene name is the active scene's name; otherwise it is
        // the town's name and the scene counts as a real station.
        if (wmNode.IsNpcTown)
        {
            Game.wmNodeManager.LastVisitedStationSceneName = SceneManager.GetActiveScene().name;
        }
        else
        {
            IsRealStation = true;
            Game.wmNodeManager.LastVisitedStationSceneName = Game.wmNodeManager.CurrentTown.Name;
        }

        WorldMapTown town = Game.wmNodeManager.CurrentTown;
        town.IsDirty = true;
        // The town is marked dirty before the station model is built from its URI; the result may
        // be null, and later steps check for that.
        _model = Station.Factory.Instance.CreateModelFromUri(town.StationContextHolderURI);

        if (SpecialModifiersDebugFlags.Context.worldMapTest)
        {
            WorldMapSwitcher.Instance.LastEnteredTownId = town.ParentId;
        }
        Game.wmNodeManager.LastVisitedTownId = town.ParentId;

        // _model may be null if creation from the URI fails, and later steps guard for that.
        // OnUpdateScene guards for it as well.
        if (_model != null)
        {
            StationView stationView;
            StationController stationController;
            Station.Factory.Instance.CreateViewController(_model, out stationView, out stationController, true);

            _model.Init(town);
        }

        Game.itemManager.UpdateTownEconomyPiles(false);
        Game.itemManager.SpawnViewsForTownPlatforms();
        Game.questManager.UpdateQuestsInTown(-1, false);
        Game.personPool.SpawnPersonViewsInTrain();

        // A real station spawns platform people and the team and passengers in town; an NPC town
        // spawns only the NPC platform for the player's current node.
        if (IsRealStation)
        {
            Game.personPool.SpawnPersonViewsOnPlatforms();
            List<Person> personsOnStation = Game.personPool.TeamAndPassengersInTown(-1);
            foreach (Person person in personsOnStation)
            {
                person.SpawnCharacter(false);
            }
        }
        else
        {
            var npc = Game.wmNpcManager.GetNpcHoldedNode(Game.player.CurrentNodeId);
            Game.personPool.SpawnPersonViewsOnNpcPlatform(npc);
        }

        if (_model != null)
        {
            // Restores the mode that OnFiniScene stored on the town when the station was last
            // left.
            _model.StationMode = town.StationMode;
        }

        // Refills happen only in real towns, which IsRealTown tests separately from IsNpcTown
        // above.
        if (wmNode.IsRealTown)
        {
            if (_model != null)
            {
                _model.RefillCharactersConsumableItems();
                _model.RefillTrainConsumables();
            }
        }

        OnEnterTownStatistics();

        if (SpecialModifiersDebugFlags.Context.worldMapTest)
        {
            if (WorldMapSwitcher.Instance.IsVisible)
            {
                WorldMapSwitcher.Instance.Show();
            }
            else
            {
                WorldMapSwitcher.Instance.Hide(true);
            }
        }

        BaseInputManager.CheckMainCamera();

        if (Train.userTrain != null)
        {
            foreach (Carriage carriage in Train.userTrain.Carriages)
            {
                carriage.RepairHealZone();
            }
        }

        Game.Resume();
    }

    protected override void OnStartUI()
    {
        UIManager.instance.OnEnterStation();

        // Saves unless the scene was just entered from loaded data, except when that was a new
        // game. Loaded data alone gives false; loaded data with a new game gives true.
        bool needSave = !Game.JustAppliedLoadedData || Game.JustStartedNewGame;

        var wmNode = Game.wmNodeManager.CurrentNode;

        // When the contraband step reports that it acted in a real town, the save is cancelled.
        if (wmNode != null && wmNode.IsRealTown && Game.economyManager.contraband.PerformActionsInTown(Game.wmNodeManager.CurrentTown))
        {
            needSave = false;
        }

        Singleton<StationCrewManager>.instance.PostLoadInitialization();

        if (Options.AutomaticallyBuyCoal)
        {
            Game.economyManager.BuyCoalFullTender(Game.wmNodeManager.CurrentTown);
        }

        Game.featureManager.OnEnterTown();

        Game.questManager.Update(true);
        Game.personPool.Update();

        Game.orgManager.OnHourUpdate(0);
        Game.mailManager.OnEnterTown();

        if (needSave)
        {
            Game.SaveInTown();
        }
    }

    public void UpdateDayTime()
    {
        if (_dayTime != null)
            _dayTime.Update();
    }

    protected override void OnUpdateScene(float dt)
    {
        // While the world map overlay is visible, only the map is updated and every station system
        // below is skipped for that frame.
        if (SpecialModifiersDebugFlags.Context.worldMapTest)
            if (WorldMapSwitcher.Instance.IsVisible)
            {
                WorldMapSwitcher.Instance.Update();
                return;
            }

        // A zero or negative dt skips all ticks, so the managers and model stand still.
        if (dt > 0)
        {
            ModelInterpolator.Update(dt);
            StationCarriageViewManager.Instance.UpdateManager();
            CarriageManager.instance.Update(dt);
            FixManager.instance.Update(dt);
            CharacterManager.instance.Update(dt);
            if (_model != null)
                _model.Update(dt);
        }
    }

    protected override void OnGuiGameScene()
    {
        UIDebugPanel.DrawStationSceneDebugUI();
    }

    protected override void OnFiniScene()
    {
        SimpleCharacterMover.Fini();

        if (CursorManager.instance != null)
            CursorManager.instance.SetCursor(ECursorType.Default, false);

        Game.soundManager.FiniInScene();

        CharacterViewManager.Instance.isEnabled = false;
        StationCarriageViewManager.Instance.isEnabled = false;

        WorldMapTown town = Game.wmNodeManager.CurrentTown;
        if (town != null)
        {
            if (_model != null)
            {
                // Stored back so that the next OnStartScene restores the same station mode.
                town.StationMode = _model.StationMode;
            }
        }

        if (IsRealStation)
        {
            // Carriage data is saved only for real stations, not NPC towns.
            StationCarriageManager.instance.SaveData();
        }

        ModelInterpolator.Fini();

        if (_model != null)
            _model.UpdatePersonModifiers();

        if (CharacterManager.instance != null)
            CharacterManager.instance.DestroyNonPersonCharacters();

        Game.personPool.RemoveCharacters();

        OnLeaveTownStatistics();

        Game.itemManager.DestroyItemViews();
        if (_model != null)
            _model.Destroy();

        // Cleared after Destroy so that any later OnUpdateScene call skips the model.
        _model = null;
        Singleton<CharacterManager>.Fini();

        StationCameraController.Fini();
        Preloader.Unload();

        componentLoader.Destroy();

        ClickVisitorHolder.Fini();
        DragVisitorHolder.Fini();

        SelectionVisitorHolder.CurrentSelectionVisitor.Reset();

        SmartObjectsManager.DestroyAll();

        foreach (var npc in npcList)
        {
            npc.Destroy();
        }
    }

    protected override void OnFiniUI()
    {
        ItemHelper.Fini();

        UIManager.instance.OnLeaveStation();
    }

    /// <summary>
    /// Empty hooks called on entering and leaving the town.
    /// </summary>
    private void OnEnterTownStatistics()
    {
    }

    private void OnLeaveTownStatistics()
    {
    }
}
