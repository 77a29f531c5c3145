/*
 * Runs the action scene from load to teardown on top of BaseGameScene's lifecycle. Awake runs the
 * first component loader. Start looks up the scene context, starts the managers in a fixed order,
 * spawns persons, puts the camera on the train and sets its start speed. The first scene update
 * builds the UI and missions and subscribes GameWin and GameLoss. Later frames tick the camera on
 * real time, the train with any dt, and the other managers only while dt is positive. Win or loss
 * sets the game state once, settles the persons and shows the matching dialog, and OnFiniScene
 * shuts the managers down again.
 */
using UnityEngine;
using System.Collections;
using GameLogic;
using GOAP;
using Damage;
using Damage.ProjectileBlocks;
using JetBrains.Annotations;

public class ActionSceneController : BaseGameScene<ActionSceneController>
{
    #region Constants

    /// <summary>
    /// Number of nodes WalkableNodesPool is created with in OnStartScene.
    /// </summary>
    public const int DefaultWalkablePoolSize = 300;

    #endregion

    #region Effects Data

    [UsedImplicitly]
    public GameLogic.LevelMissionHolder levelMission;
    /// <summary>
    /// Multiplies the train's maximum speed to give its starting speed, and is also the starting
    /// value of the train control slider.
    /// </summary>
    [UsedImplicitly, SerializeField]
    public float startPower;
    [UsedImplicitly]
    public EventMarkerHolder eventMarkerHolder;
    /// <summary>
    /// Three loaders run in turn: this one in Awake, the next in OnStartScene, the last in
    /// OnStartUI. OnFiniScene destroys them in the opposite order.
    /// </summary>
    [UsedImplicitly, SerializeField]
    public LevelComponentLoader levelComponentLoaderAwake;
    [UsedImplicitly, SerializeField]
    public LevelComponentLoader levelComponentLoader;
    [UsedImplicitly, SerializeField]
    public LevelComponentLoader levelComponentLoaderAfterStart;
    #endregion

    #region Statistics

    /// <summary>
    /// Replaced with a new instance on every scene start; collects persons lost at victory and is
    /// handed to the victory dialog.
    /// </summary>
    [UsedImplicitly]
    public FightSceneStatistics statistics;

    #endregion


    /// <summary>
    /// Null until OnStartScene has run.
    /// </summary>
    public GameSceneContext SceneContext { get; private set; }

    protected override void OnAwakeGameSceneFirst()
    {
        // Runs before the base Awake records this scene as Game.Instance.currentScene and before
        // OnAwakeScene.
        levelComponentLoaderAwake.Init();
    }

    protected override void OnAwakeScene()
    {
        Game.SceneType = ESceneType.Action;
    }

    protected override void OnAwakeUI()
    {

    }

    protected override void OnStartScene()
    {
        // The context is chosen by the level URI held in LevelStartupDataHolder, the same URI
        // LevelInitialLoader used to load the level prefab.
        SceneContext = Game.sceneDescription.GetSceneContext(Singleton<LevelStartupDataHolder>.instance.StartUpDataURI);
        DragVisitorFactory.SetProvider(new GameDragVisitorProvider());
        levelComponentLoader.Init();
        Singleton<ActionCursorManager>.Init();

        InputManagerHelper.Reset();

        Game.soundManager.Init();
        ClickVisitorHolder.Init(EClickVisitorState.GameClickVisitor);
        ActionVisitorHolder.SetDefaultActionVisitor(ActionVisitorProvider.GetDefaultActionVisitor());
        SelectionVisitorHolder.SetDefaultSelectionVisitor(SelectionVisitorProvider.GetGetDefaultSelectionVisitor());

        Singleton<BlockProjectileManager>.Init();
        // Each pool manager gets its init callback for newly created items straight after its own
        // Init, before any projectile or effect can be made.
        Singleton<BlockProjectileManager>.instance.SetOnNewProjectileDelegate(BlockProjectileManager.ProjectileInit);
        Singleton<EffectsManager>.Init();
        Singleton<EffectsManager>.instance.SetOnNewEffectDelegate(GameBootstrap.EffectInit);
        
        Singleton<Planner>.Init();

        Singleton<FireManager>.Init();
        Singleton<TransportManager>.Init();

        WalkableNodesPool.Init(DefaultWalkablePoolSize);
        TypedModel<TacticalPointContext, TacticalPoint>.InitId(0);

        Singleton<TacticalPointManager>.Init();
        Singleton<MiniGameManager>.Init();
        Singleton<CharacterManager>.Init();
        Singleton<WorldObjectManager>.Init();
        Singleton<ViewObjectManager>.Init();
        Singleton<EventMarkerManager>.Init();

        GameBootstrap.InitTrain(Train.userTrain);
        
        Singleton<ParticlePool>.Init();

        ItemHelper.Init();
        
        Game.personPool.SpawnPersons();

	    Singleton<TrainShakeManager>.Init();
		Singleton<RailroadObstacleManager>.Init();

		Game.questManager.Update(false);
        Game.personPool.UpdateDeadPersons();

        // With SetDirectPosition on, one manager update with dt 1 puts the camera directly on its
        // target; switching it off afterwards restores normal camera movement. The target is the
        // locomotive moved back by half the train length on x: a 40-unit train with its locomotive
        // at (100,0,5) gives (80,0,5).
        if (CameraManager.CameraLocomotion != null)
        {
            CameraManager.CameraLocomotion.SetDirectPosition = true;
            Vector3 trainCamerePositionSpecialOffset = new Vector3(Train.userTrain.Length / 2, 0, 0);
            CameraManager.CameraLocomotion.SetTarget(Train.userTrain.Locomotive.Position - trainCamerePositionSpecialOffset);
            CameraManager.Instance.UpdateManager(1);
            CameraManager.CameraLocomotion.SetDirectPosition = false;
        }

        else
        {
            // Without a locomotion camera the scene starts with the camera left where it is.
            Debug.LogWarning("CameraManager.CameraLocomotion is null!");
        }

        statistics = new FightSceneStatistics();

        var t = Train.userTrain;
        var power = startPower;
        // For example, a startPower of 0.5 and a maximum speed of 20 give a starting speed of 10.
        t.SetInstantaneousSpeed(power * t.Movement.MaxSpeed);

        // The world map switcher is hidden only when the worldMapTest debug flag is set.
        if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.worldMapTest)
            WorldMapSwitcher.Instance.Hide(false);

        //Report Automation
        ReportManager reportManager;
        // Camera.main is dereferenced, so the scene needs a camera tagged MainCamera at this
        // point.
        reportManager = Camera.main.gameObject.AddComponent<ReportManager>();
        //End Report Automation
    }

    /// <summary>
    /// Called by BaseGameScene on the first UpdateScene after Start, so every manager from
    /// OnStartScene already exists.
    /// </summary>
    protected override void OnStartUI()
    {
        UIManager.instance.OnEnterActionScene();
        UIManager.instance.CharacterPanel.Rebuild();
        UIManager.instance.ActionPanelView.Prepare();
        UIManager.instance.MiniMap.Show(true);
        UIManager.instance.TrainControlPanel.SetStartSliderValue(startPower);

        Singleton<MissionManager>.Init();
        UIManager.instance.MissionManagerView.Init();

        // Without a level mission the main mission is never set up, while the win and loss
        // handlers below are still subscribed.
        if (levelMission != null)
        {
            Singleton<MissionManager>.instance.InitMainMission(levelMission.context);
            Singleton<MissionManager>.instance.LoadAdditionalMissions();
        }

        // Both handlers remove themselves after their first call, so each outcome is handled once
        // per scene.
        Singleton<MissionManager>.instance.OnAllMissionComplete += GameWin;
        Singleton<MissionManager>.instance.OnCriticalMissionFailed += GameLoss;

        levelComponentLoaderAfterStart.Init();
        Singleton<EventMarkerManager>.instance.CheckPresetData(eventMarkerHolder);
    }

    /// <summary>
    /// Tears down what OnStartScene and OnStartUI built. Non-person characters are destroyed before
    /// the person pool removes its characters, and the fire manager is cleared before it is
    /// finalized.
    /// </summary>
    protected override void OnFiniScene()
    {
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);

        if (Singleton<CharacterManager>.instance != null)
            Singleton<CharacterManager>.instance.DestroyNonPersonCharacters();
        
        Game.personPool.RemoveCharacters();
        Train.userTrain.IsBrakingByObstacle = false;
        Train.userTrain.DestroyViewController();
        Singleton<Landscape>.Fini();
        Preloader.Unload();
        Singleton<TransportManager>.Fini();
        Singleton<WorldObjectManager>.Fini();
        Singleton<ViewObjectManager>.Fini();
        Singleton<MiniGameManager>.Fini();
        Singleton<EventMarkerManager>.Fini();
        
        if (Singleton<FireManager>.instance != null)
            Singleton<FireManager>.instance.Clear();

        Singleton<FireManager>.Fini();
        Singleton<TacticalPointManager>.Fini();
        Singleton<CharacterManager>.Fini();

        // Checked for null because CarriageManager is not started in this class.
        if (Singleton<CarriageManager>.instance != null)
            Singleton<CarriageManager>.instance.DestroyDeadCarriages();
        
        ClickVisitorHolder.Fini();
        SelectionVisitorHolder.CurrentSelectionVisitor.Reset();
        DragVisitorHolder.Fini();
        Singleton<Planner>.Fini();
        Singleton<ActionCursorManager>.Fini();

        Game.soundManager.FiniInScene();
        
        Singleton<BlockProjectileManager>.Fini();
        Singleton<EffectsManager>.Fini();

        Singleton<RailroadObstacleManager>.Fini();
        
        Singleton<TrainShakeManager>.Fini();

        Singleton<ParticlePool>.Fini();
        RenderingHelper.Fini();

        Singleton<MissionManager>.Fini();
        ItemHelper.Fini();

        // Loaders are destroyed in the opposite order to their Init calls.
        levelComponentLoaderAfterStart.Destroy();
        levelComponentLoader.Destroy();
        levelComponentLoaderAwake.Destroy();

        TacticalPointSlot.Fini();
        SmartObjectsManager.DestroyAll();

        // Undoes the Game.StopTime that the delayed win and loss coroutines call.
        Game.ResumeTime();
    }

    protected override void OnFiniUI()
    {
        UIManager.instance.MissionManagerView.ClearMissionView();
        UIManager.instance.OnLeaveActionScene();
    }

    /// <summary>
    /// The camera uses Game.RealDeltaTime so it keeps moving while game time is stopped (dt 0). The
    /// train is updated even at dt 0, and the other managers only while dt is positive.
    /// </summary>
    protected override void OnUpdateScene(float dt)
    {
        if (CameraManager.CameraLocomotion != null)
            CameraManager.Instance.UpdateManager(Game.RealDeltaTime);
    
        if (dt > 0)
        {
            Planner.instance.Update(dt);
			Landscape.instance.Update(dt);
        }
        
        if (Train.userTrain != null)
            Train.userTrain.Update(dt);

        if (dt > 0)
        {
			CarriageManager.instance.Update(dt);
            FireManager.instance.Update(dt);
            FixManager.instance.Update(dt);
            CharacterManager.instance.Update(dt);
            Singleton<ActionCursorManager>.instance.Update(dt);
			Singleton<TrainShakeManager>.instance.Update(dt);
			Singleton<TacticalPointManager>.instance.Update(dt);
            Singleton<MiniGameManager>.instance.Update(dt);
            Singleton<TransportManager>.instance.Update(dt);
            
            Singleton<BlockProjectileManager>.instance.Update(dt);
            Singleton<EffectsManager>.instance.Update(dt);

            Singleton<WorldObjectManager>.instance.Update(dt);
            Singleton<ViewObjectManager>.instance.Update(dt);
            Singleton<EventMarkerManager>.instance.Update(dt);

            // Missions are no longer evaluated once the game has finished, so a win and a loss
            // cannot both fire afterwards.
            if (!Game.IsGameFinished())
                Singleton<MissionManager>.instance.Update(dt);

            Singleton<RailroadObstacleManager>.instance.Update(dt);
        }
    }

    protected override void OnGuiGameScene()
    {
    }

    /// <summary>
    /// Applies the victory at once, waits the configured GUI delay, then stops game time.
    /// </summary>
    IEnumerator InternalDelayedWin()
    {
        InternalCompleteGame();
        yield return new WaitForSeconds(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.actionSceneCompleteTimer);
        Game.StopTime();
        yield return null;
    }

    /// <summary>
    /// Applies the defeat at once, waits the same GUI delay as a win, then stops game time.
    /// </summary>
    IEnumerator InternalDelayedLose()
    {
        InternalLoseGame();
        yield return new WaitForSeconds(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.actionSceneCompleteTimer);
        Game.StopTime();
        yield return null;
    }

    /// <summary>
    /// Invoked by MissionManager when all missions complete. The state check stops the outcome from
    /// running twice. With force the victory runs at once and game time is not stopped. The handler
    /// unsubscribes even when the state was already GameWin.
    /// </summary>
    public void GameWin(bool force)
    {
        if (Game.State != EGameState.GameWin)
        {
            Game.State = EGameState.GameWin;
            if (force)
                InternalCompleteGame();
            else
                StartCoroutine(InternalDelayedWin());
        }
        Singleton<MissionManager>.instance.OnAllMissionComplete -= GameWin;
    }

    /// <summary>
    /// Mirrors GameWin for a critical mission failure: the outcome runs once, force skips the delay
    /// and the time stop, and the handler always unsubscribes.
    /// </summary>
    public void GameLoss(bool force)
    {
        if (Game.State != EGameState.GameLose)
        {
            Game.State = EGameState.GameLose;
            if (force)
                InternalLoseGame();
            else
                StartCoroutine(InternalDelayedLose());
        }
        Singleton<MissionManager>.instance.OnCriticalMissionFailed -= GameLoss;
    }

    /// <summary>
    /// Settles every friendly character that was not removed. One still connected to the train
    /// writes its state back to its pooled person and updates that person's location. One left
    /// behind is recorded as lost and killed in the pool. Characters with no matching person are
    /// skipped.
    /// </summary>
    void InternalCompleteGame()
    {
        Game.statisticManager.SendEvent(EStatKey.BattleResult, EStatVal.BattleResultWin);

        var characters = Singleton<CharacterManager>.instance.Entities();
        foreach (var ch in characters)
        {
            if (ch != null && !ch.IsRemoved && !ch.IsEnemy)
            {
                if (ch.IsConnectedToTrain)
                {
                    var person = Game.personPool.PersonById(ch.UID);

                    if (person != null)
                    {
                        person.ApplyCharacter();
                        Game.personPool.UpdateLocation(ch);
                    }
                }
                else
                {
                    var person = Game.personPool.PersonById(ch.UID);
                    if (person != null)
                    {
                        statistics.OnPersonRemoved(person, EPersonStatState.Lost);
                        Game.personPool.OnPersonKilled(person);
                    }
                }
            }
        }

        var subMission = Singleton<MissionManager>.instance.MainMission.SubmissionOfType(EMissionType.TimeLeftMission);
        // A TimeLeftMission submission marks a courier task: it gets a task-complete dialog
        // instead of the statistics dialog.
        if (subMission == null)
        {
            
            UIManager.instance.DialogActionStatistic.Caption = SystemClassExtension.Localize("Victory", ELCategory.GameLogic);
            UIManager.instance.Dimmer.PauseGameTime = false;
            UIManager.instance.DialogActionStatistic.Show(statistics);
            UIManager.instance.Dimmer.PauseGameTime = true;
            Game.wmNpcManager.UpdateAfterActionScene();
        }
        else
        {
            UIManager.instance.InfoDialog.Show(SystemClassExtension.Localize("Courier Task", ELCategory.GameLogic), SystemClassExtension.Localize("Task Complete", ELCategory.GameLogic), SystemClassExtension.Localize("Congratulations! You managed to get to finish in time", ELCategory.GameLogic), SystemClassExtension.Localize("Continue", ELCategory.GameLogic), null, null, delegate(bool yes, int value)
            {
                // A NextTownNodeId of -1 means there is no next town, so the world map scene is
                // loaded instead of teleporting.
                if (Game.wmNodeManager.NextTownNodeId != -1)
                    Game.player.Teleport(Game.wmNodeManager.NextTownNodeId);
                else
                    NUScreenLoader.LoadScene(BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.WorldMapSceneName);

                Game.wmNpcManager.UpdateAfterActionScene();
            });
        }
    }

    /// <summary>
    /// Chooses the defeat screen. A failed courier task whose save-character missions are complete
    /// gets its own dialog. With none complete, NoSaves difficulty ends in the game-over dialog.
    /// Every other case, including a courier task that has not failed, reaches the load-or-loss
    /// dialog.
    /// </summary>
    void InternalLoseGame()
    {
        Game.statisticManager.SendEvent(EStatKey.BattleResult, EStatVal.BattleResultLose);

        var saveMissions = Singleton<MissionManager>.instance.MainMission.SubmissionsOfType(EMissionType.SaveCharacter);
        var walterIsAlive = false;
        // The flag is true if any SaveCharacter submission is complete; an empty list leaves it
        // false.
        saveMissions.ForEach(mission => walterIsAlive |= mission.IsComplete());

        if (walterIsAlive)
        {
            var subMission = Singleton<MissionManager>.instance.MainMission.SubmissionOfType(EMissionType.TimeLeftMission);
            if (subMission != null && subMission.IsFailed())
            {
                UIManager.instance.InfoDialog.Show(SystemClassExtension.Localize("Courier Task", ELCategory.GameLogic), SystemClassExtension.Localize("Task Failed", ELCategory.GameLogic), SystemClassExtension.Localize("Sorry. You could not manage to get to finish in time", ELCategory.GameLogic), SystemClassExtension.Localize("Continue", ELCategory.GameLogic), null, null, delegate(bool yes, int value)
                {
                    if (Game.wmNodeManager.NextTownNodeId != -1)
                    {
                        // Going on to the next town after a failed courier task costs 0.3333 of a
                        // day, about eight hours; loading the world map costs nothing.
                        Game.timeLine.AddDays(0.3333f);
                        Game.player.Teleport(Game.wmNodeManager.NextTownNodeId);
                    }
                    else
                        NUScreenLoader.LoadScene(BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.WorldMapSceneName);
                });
                return;
            }
        }
        else if (Game.player.DifficultyFlags.HasFlag(EHardcoreOptions.NoSaves))
        {
            UIManager.instance.GameOverDialog.Show(NUGameOverDialog.EType.WalterKilled);
            return;
        }

        UIManager.instance.Dimmer.PauseGameTime = false;
        UIHelper.ShowLoadGameOrLossDialog();
        UIManager.instance.Dimmer.PauseGameTime = true;
    }
}
