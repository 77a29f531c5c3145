/*
 * Central game object: a single Instance plus static references to the managers, shared by the
 * whole program. Create builds the instance once, and its constructor runs Initialize to construct
 * the managers. Loading a save then goes through ApplyData, which tears down and rebuilds the
 * train and singletons before feeding each manager its part of the save data. Update runs every
 * frame: it measures real elapsed time and drives sound, statistics, the current scene, the
 * timeline and the UI. Pause and Resume swap the game state with a remembered previous one and
 * stop or restart Unity's time scale. The Save methods pick a slot type, for several of them from
 * the hardcore flags.
 */
using System.Collections;
using System.IO;

using UnityEngine;



public class Game
{
    #region Constants

    /// <summary>
    /// Resources path of the prefab instantiated by Create when the scene has no object named
    /// GameRoot.
    /// </summary>
    const string GameRootPrefabPath = "Database/System/GameRoot";

    #endregion
    #region Members

    /// <summary>
    /// Scene that DoUpdate ticks each frame with the game delta; it is skipped while null.
    /// </summary>
    public ISceneManageable currentScene;

    #endregion

    #region Fields

    public EGameComplexity complexity;

    /// <summary>
    /// The static manager references below are process-wide; Initialize replaces them with fresh
    /// objects and DestroyFromTests clears most of them back to null.
    /// </summary>
    public static GameSceneDescriptionLoader sceneDescription = null;

    public static HistoryEventManager historyEventManager = null;

    public static CustomLog customLog = null;

    public static GameTimeLine timeLine = null;

    public static AnnouncementManager announcementManager = null;
    public static QuestManager questManager = null;

    public static ItemManager itemManager = null;

    public static EconomyManager economyManager = null;

    public static Player player = null;

    public static WMNpcManager wmNpcManager = null;

    public static PersonPool personPool = null;

    public static WMNodeManager wmNodeManager = null;

    public static OrganizationManager orgManager = null;
    public static JailManager jailManager = null;

    public static MailManager mailManager = null;
    public static GEventManager geventManager = null;

    public static FeatureManager featureManager = null;

    public static ConversationManager conversationManager = null;

    public static WMShipManager wmShipManager = null;

    public static NUManager nuManager = null;

    public static SoundManager soundManager = null;

    public static OnGameCreate OnGameCreate { get; set; } = null;

    public static GameLevel gameLevel = null;

    public static StatisticManager statisticManager = null;

    public static StationDepoManager stationDepoManager = null;

    public static EasterEggManager easterEggManager = null;



    private static Rnd _random = null;
    /// <summary>
    /// Created on first read if nothing assigned it; Initialize also replaces it with a new Rnd,
    /// and ApplyData restores its state from the save.
    /// </summary>
    public static Rnd random
    {
        get
        {
            return _random ?? (_random = new Rnd());
        }
        set
        {
            _random = value;
        }
    }

    private readonly GameHolder _holder = null;

    /// <summary>
    /// Realtime stamp of the previous Update call, used to derive RealDeltaTime; zero until the
    /// first call.
    /// </summary>
    private float _previousTime;

    public string gameName;
    /// <summary>
    /// Identifies the current game's save slots; JustStartedApp treats an empty value as no game
    /// loaded.
    /// </summary>
    public string gameGuid;

    private static bool _isUnitTestRunning = false;

    public static bool AllowAsyncSave = true;

    public static bool showDebugInfo = false;
    public static bool showWMEntityDebugInfo = false;
    public static bool showTrainEngineStat = false;

    public static bool showCustomLog = false;
    public static bool showWMCameraDebugInfo = false;
    public static bool showUIRaycastingInfo = false;

    public static bool showDamageNumbers = true;

    public static bool isEntryStart = true;

    public static bool enableActionPause;

    /// <summary>
    /// Cached deep clone of the first save loaded by LoadForTests while unit tests run, so later
    /// tests start from the same data without reading the slot again.
    /// </summary>
    private static SaveGameData _saveDataForUnitTests = null;

    /// <summary>
    /// Backing field for SceneType; code reads and writes both forms.
    /// </summary>
    public static ESceneType sceneType;

    #endregion

    /// <summary>
    /// Sets Instance before Initialize and the singleton setup, so code run during construction can
    /// already reach Game.Instance; Options are loaded after the managers exist.
    /// </summary>
    public Game(GameHolder holder = null)
    {
        _holder = holder;
        Instance = this;

        ItemDataBase.Initialize();
        Initialize();

        Singleton<LevelStartupDataHolder>.Init();
        Singleton<MiniGameDatabase>.Init();

        Options.Load();

        Singleton<CursorManager>.Init();

        enableActionPause = true;
    }

    #region Properties

    public static Game Instance { get; private set; } = null;

    public GameHolder Holder
    {
        get
        {
            return _holder;
        }
    }

    public static float RealDeltaTime { get; private set; }

    /// <summary>
    /// Turning this on drops any cached test save data so the next LoadForTests reads the slot
    /// again; SetUnitTestRunning can keep the cache instead.
    /// </summary>
    public static bool IsUnitTestRunning
    {
        get { return _isUnitTestRunning; }
        set
        {
            _isUnitTestRunning = value;

            if (_isUnitTestRunning)
                _saveDataForUnitTests = null;
        }
    }

    /// <summary>
    /// In action scenes damage counts only while playing or paused, so no damage lands during win,
    /// lose or other states; every other scene type accepts damage.
    /// </summary>
    public static bool AllowAcceptDamage
    {
        get {
            if(sceneType == ESceneType.Action)
            {
                return _state == GameLogic.EGameState.GamePlay || _state == GameLogic.EGameState.GamePause;
            }
            else
            {
                return true; 
            }
        }
    }

    public static ESceneType SceneType
    {
        get { return sceneType; }
        set { sceneType = value; }
    }

    private static GameLogic.EGameState _state;
    private static GameLogic.EGameState _oldState;
    /// <summary>
    /// While paused, a new state is stored in _oldState instead of _state, so the pause stays on
    /// and Resume later restores the requested state. Example: paused from GamePlay, setting
    /// GameWin leaves _state at GamePause and Resume moves it to GameWin. Any real change clears
    /// both Just flags.
    /// </summary>
    public static GameLogic.EGameState State
    {
        get { return _state; }
        set
        {
            if (_state == value)
                return;

            if (_state == GameLogic.EGameState.GamePause)
            {
                _oldState = value;
            }
            else
            {
                _state = value;
            }

            JustStartedNewGame = false;
            JustAppliedLoadedData = false;
        }
    }

    public EGameProgress GameProgress { get; set; }

    /// <summary>
    /// Only PlayingSandbox counts as sandbox, so IsStoryLine is true for every other progress
    /// value, NotStarted and CampaignWon included.
    /// </summary>
    public bool IsSandBox
    {
        get
        {
            return GameProgress == EGameProgress.PlayingSandbox;
        }
    }
    public bool IsStoryLine
    {
        get
        {
            return !IsSandBox;
        }
    }

    public bool IsNormalEdition
    {
        get
        {
            return !IsTrainiumEdition;
        }
    }

    public bool IsTrainiumEdition
    {
        get;
        private set;
    }

    public bool NeedDLC1
    {
        get;
        private set;
    }

    public static bool showNodeHint;
    public static bool showNodeLinks;
    public static bool showSimpleNodes = true;
    public static bool showHPLabels = true;

    public int SaveDataVersion { get; private set; }

    public static bool JustAppliedLoadedData { get; private set; } = false;

    public static bool JustStartedNewGame { get; private set; } = false;

    /// <summary>
    /// True before any game exists or while its guid is still empty.
    /// </summary>
    public static bool JustStartedApp { get { return Instance == null || string.IsNullOrEmpty(Instance.gameGuid); } }

    private static bool _canUseHiResTextures;

    public static bool CanUseHiResTextures { get { return _canUseHiResTextures; } }

    /// <summary>
    /// Quality level 0 is used for hi-res textures and level 1 for half-res, the same mapping
    /// LaunchChecks applies.
    /// </summary>
    public static bool UseHiResTextures
    {
        get
        {
            return Options.UseHiResTextures;
        }
        set
        {
            QualitySettings.SetQualityLevel(value ? 0 : 1);
            Options.UseHiResTextures = value;
        }
    }

    /// <summary>
    /// Probes the hardware at startup and forces half-res textures when any limit is missed.
    /// </summary>
    public static void LaunchChecks()
    {
        // On Windows, a missing ProgramFiles(x86) variable means a 32-bit system, since 64-bit
        // Windows defines it.
        string env = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
        bool is32BitOs = SystemInfo.operatingSystem.Contains("Windows") && string.IsNullOrEmpty(env);

        int memSize = SystemInfo.systemMemorySize;
        int gpuMemSize = SystemInfo.graphicsMemorySize;
        int maxTexSize = SystemInfo.maxTextureSize;

        int minMaxTexSize = 16384;
        

        UnityEngine.Debug.Log($"Launch probe:  maxTexSize = {maxTexSize} ({minMaxTexSize})   gpuMemSize = {gpuMemSize} ({512})    sysMemSize = {memSize} ({4096})    is32BitOs = {is32BitOs} ({false})");

        _canUseHiResTextures = true;

        // Limits are a max texture size of 16384, 512 MB of video memory, 4096 MB of system memory
        // and a 64-bit OS. Example: a GPU with a maximum texture size of 8192 fails the first test
        // and disables hi-res, overriding the saved option.
        if(maxTexSize < minMaxTexSize || gpuMemSize < 512 || memSize < 4096 || is32BitOs)
        {
            _canUseHiResTextures = false;



            Options.UseHiResTextures = false;

            UnityEngine.Debug.Log("Probe result: switched to half-res textures :(");
        }

        // Runs whether the option was just forced off or was already off in the player's settings.
        if(!Options.UseHiResTextures)
            QualitySettings.SetQualityLevel(1);
    }

    /// <summary>
    /// Does nothing once an instance exists. Reuses a GameRoot already in the scene, otherwise
    /// instantiates the prefab and names it GameRoot so later lookups find it; if neither yields an
    /// object, no Game is created and OnGameCreate is not raised.
    /// </summary>
    public static void Create()
    {
        if (Instance != null)
            return;

        Application.runInBackground = Options.RunInBackground;

        GameObject go = GameObject.Find("GameRoot");

        if (go == null)
        {
            GameObject prefab = (GameObject)Resources.Load(GameRootPrefabPath, typeof(GameObject));
            if (prefab != null)
            {
                go = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
                if (go != null)
                    go.name = "GameRoot";
            }
        }

        if (go != null)
        {
            var holder = go.GetComponent<GameHolder>();

            Instance = new Game(holder);
            // The CustomLog is taken from the same object as the GameHolder.
            customLog = holder.GetComponent<CustomLog>();
            if (OnGameCreate != null)
                OnGameCreate(Instance);
        }
    }

    public static void SetUnitTestRunning(bool isRunning, bool clearSaveData = true)
    {
        _isUnitTestRunning = isRunning;

        if (_isUnitTestRunning && clearSaveData)
            _saveDataForUnitTests = null;
    }

    public static System.IO.StreamWriter dbs = null;

    /// <summary>
    /// Opens DebugLines.txt in the persistent data folder on first use, replacing its earlier
    /// contents, and flushes after each write.
    /// </summary>
    public static System.IO.StreamWriter DBS
    {
        get
        {
            if (dbs == null)
            {
                dbs = new System.IO.StreamWriter(Application.persistentDataPath + "/DebugLines.txt");
                dbs.AutoFlush = true;
            }

            return dbs;
        }
    }

    /// <summary>
    /// Replaces the manager references with new objects, dropping any state held by the previous
    /// ones; quest, mail and event managers come from their own Instance methods. The three
    /// singletons are initialised last, then sounds are loaded.
    /// </summary>
    public static void Initialize()
    {
        sceneDescription = new GameSceneDescriptionLoader();
        timeLine = new GameTimeLine();

        announcementManager = new AnnouncementManager();
        featureManager = new FeatureManager();

        questManager = QuestManager.Instance();
        itemManager = new ItemManager();
        economyManager = new EconomyManager();
        wmNpcManager = new WMNpcManager();
        personPool = new PersonPool();
        historyEventManager = new HistoryEventManager();
        player = new Player();
        orgManager = new OrganizationManager();
        wmNodeManager = new WMNodeManager();
        random = new Rnd();
        jailManager = new JailManager();

        mailManager = MailManager.Instance();

        geventManager = GEventManager.Instance();

        conversationManager = new ConversationManager();

        gameLevel = new GameLevel();

        wmShipManager = new WMShipManager();

        nuManager = new NUManager();

        soundManager = new SoundManager();

        statisticManager = new StatisticManager();

        stationDepoManager = new StationDepoManager();

        easterEggManager = new EasterEggManager();

        Singleton<CarriageManager>.Init();
        Singleton<SlotManager>.Init();
        Singleton<FixManager>.Init();

        soundManager.Load();
    }

    /// <summary>
    /// Loads the current slot for the game guid in Options and applies it. It returns the scene to
    /// open: the last visited station, or WorldMap when none is stored, or null when no slot or
    /// data is found.
    /// </summary>
    public static string LoadForTests()
    {
        SaveGameData saveData;
        SaveGameProvider.Slot slot = SaveGameProvider.FindSlot(Options.CurrentGameGuid, ESaveType.Current);

        if (slot == null)
            return null;

        // Under unit tests the first load is cloned into the cache, and each later call applies a
        // fresh deep clone, so one test's changes to the data never reach the next.
        if (IsUnitTestRunning)
        {
            if (_saveDataForUnitTests == null)
            {
                saveData = SaveGameProvider.LoadSlot(slot);
                _saveDataForUnitTests = (SaveGameData)Clonner.DeepClone(saveData);
            }
            else
            {
                saveData = (SaveGameData)Clonner.DeepClone(_saveDataForUnitTests);
            }
        }
        else
        {
            saveData = SaveGameProvider.LoadSlot(slot);
        }

        if (saveData == null)
            return null;

        ApplyData(saveData);

        string name = saveData.wmNodeManagerData.LastVisitedStationSceneName;
        if (string.IsNullOrEmpty(name))
            name = "WorldMap";

        return name;
    }

    /// <summary>
    /// Rebuilds game state from a save. Order matters: the train and its singletons are torn down
    /// first, then random state and the singletons are restored before the train model is created,
    /// and the managers load after it. The train's modifiers are applied only once item and level
    /// data are in.
    /// </summary>
    public static void ApplyData(SaveGameData saveData)
    {
        if (saveData == null)
            return;

        Game g = Game.Instance;

        g.GameProgress = saveData.gameProgress;

        // A NotStarted progress is resolved from the isSandBox flag into PlayingSandbox or
        // PlayingStoryline.
        if (g.GameProgress == EGameProgress.NotStarted)
            g.GameProgress = saveData.isSandBox ? EGameProgress.PlayingSandbox : EGameProgress.PlayingStoryline;

        g.IsTrainiumEdition = saveData.isTrainiumEdition;
        g.NeedDLC1 = saveData.needDLC1;
        g.SaveDataVersion = saveData.saveDataVersion;
        g.gameName = saveData.gameName;
        // The guid is written to Options too, so LoadForTests and later saves find this game's
        // slots.
        Options.CurrentGameGuid = g.gameGuid = saveData.gameGuid;

        if (UIManager.IsAlive)
            UIManager.instance.Clear();

        if (Train.userTrain != null)
        {
            Train.userTrain.Destroy();
            Train.userTrain = null;
        }

        // Each singleton is finished only if it exists, then all three are created again below, so
        // no carriage, slot or fix state survives from the previous game.
        if (Singleton<CarriageManager>.instance != null)
            Singleton<CarriageManager>.Fini();
        if (Singleton<SlotManager>.instance != null)
            Singleton<SlotManager>.Fini();
        if (Singleton<FixManager>.instance != null)
            Singleton<FixManager>.Fini();

       

        random.Load(saveData.randomData);

        Singleton<CarriageManager>.Init();
        Singleton<SlotManager>.Init();
        Singleton<FixManager>.Init();

        Train.userTrain = Train.Factory.Instance.CreateModel(saveData.train);

        wmNodeManager.Load(saveData);

        player.Load(saveData);

        timeLine.Load(saveData);
        announcementManager.Load(saveData.announcementManagerData);

        featureManager.Load(saveData.featureManagerData);
        economyManager.Load(saveData);
        itemManager.Load(saveData.itemManagerData);
        gameLevel.Load(saveData.gameLevelData);

        Train.userTrain.ApplyModifiers(saveData.train);

        personPool.Load(saveData.personPoolData);
        questManager.Load(saveData.questManagerData);
        historyEventManager.Load(saveData);
        wmNpcManager.Load(saveData);

        orgManager.Load(saveData.organizationManagerData);

        // The jail manager is built from the town list, so it must follow wmNodeManager.Load.
        jailManager.Load(wmNodeManager.TownList);

        mailManager.Load(saveData.mailManagerData);

        geventManager.Load(saveData.geventManagerData);

        conversationManager.Load(saveData.conversationManagerData);

        wmShipManager.Load(saveData.wmShipManagerData);

        nuManager.Load(saveData.nuManagerData);

        statisticManager.Load(saveData.statisticData);

        stationDepoManager.Load(saveData);

        easterEggManager.Load(saveData.easterEggManagerData);

        TutorialManager.Instance.Load(saveData.tutorialData);

        if(Singleton<LevelStartupDataHolder>.instance != null)
            Singleton<LevelStartupDataHolder>.instance.Load(saveData);

        // Breakages are updated once every manager has loaded, as the last step on the train.
        Train.userTrain.BreakageManager.Update();

        // UI refresh is skipped under unit tests even when a UI manager is alive.
        if (!IsUnitTestRunning && UIManager.IsAlive)
        {
            UIManager.instance.SharesDialog.ResetOnLoad();
            UIManager.instance.UpdateEventPanel(true);
        }

        // A won campaign whose voting quest is still active is finished here: the quest is
        // completed and EndCampaign removes storyline quests and share auctions and resets the
        // event manager.
        Quest votingQ = questManager.QuestById("Q_Story07_Voting");
        if (g.GameProgress == EGameProgress.CampaignWon && votingQ != null && votingQ.IsActive)
        {
            questManager.CompleteQuest(votingQ.id);
            EndCampaign();
        }

        // With DLC1 enabled, a won campaign moves straight into DLC1 and is saved; StartDLC1 sets
        // progress to PlayingDLC1, so this check no longer matches afterwards in this session.
        if (g.GameProgress == EGameProgress.CampaignWon && SpecialModifiers.Context.enableDLC1)
        {
            StartDLC1();
            SaveInTown();
        }

        // Stays true until the next real change of State.
        JustAppliedLoadedData = true;
    }

    /// <summary>
    /// Only starts loading the slot's scene, falling back to the world map scene name from
    /// SpecialModifiers; a null slot or null ssd is ignored.
    /// </summary>
    public static void LoadGame(SaveGameProvider.Slot slot)
    {
        if (slot?.ssd == null)
            return;

        string name = slot.ssd.sceneName;
        if (string.IsNullOrEmpty(name))
            name = SpecialModifiers.Context.WorldMapSceneName;

        NUScreenLoader.LoadScene(name, slot);
    }

    /// <summary>
    /// Loads the slot's save data and applies it, then gives the timeline its first update; nothing
    /// is applied if loading returns null.
    /// </summary>
    public static void ApplyGameState(SaveGameProvider.Slot slot)
    {
        if (SpecialModifiersDebugFlags.Context.worldMapTest)
            WorldMapSwitcher.Instance.Clear();

        SaveGameData saveData = SaveGameProvider.LoadSlot(slot);

        if (saveData == null)
            return;
        
        ApplyData(saveData);
        timeLine.FirstTimeUpdate();
    }

    /// <summary>
    /// Writes to the Current slot and then frees this game's MenuAndCrash slot, if one exists.
    /// </summary>
    public static void SaveInTown()
    {
        ESaveType saveType = ESaveType.Current;
        SaveGameProvider.Slot saveSlot = SaveGameProvider.AllocateSlot(Instance.gameGuid, saveType);
        player.SaveProgress(saveSlot, false, NUSaveLoadDialog2.DefaultSlotDesc());

        SaveGameProvider.Slot menuSlot = SaveGameProvider.FindSlot(Instance.gameGuid, ESaveType.MenuAndCrash);
        if (menuSlot != null)
            SaveGameProvider.FreeSlot(menuSlot);
    }

    public static void SaveOnTownReached()
    {
        // With the NoSaves hardcore flag the save goes to the Unknown slot type, otherwise to
        // SaveExclusive; SaveBeforeAction and SaveBeforeMainMenu choose the same way.
        ESaveType saveType = (player.DifficultyFlags & EHardcoreOptions.NoSaves) != 0 ? ESaveType.Unknown : ESaveType.SaveExclusive;
        SaveGameProvider.Slot saveSlot = SaveGameProvider.AllocateSlot(Instance.gameGuid, saveType);
        player.SaveProgress(saveSlot, false, NUSaveLoadDialog2.DefaultSlotDesc());
    }

    public static void SaveBeforeAction()
    {
        ESaveType saveType = (player.DifficultyFlags & EHardcoreOptions.NoSaves) != 0 ? ESaveType.Unknown : ESaveType.SaveExclusive;
        SaveGameProvider.Slot saveSlot = SaveGameProvider.AllocateSlot(Instance.gameGuid, saveType);
        // The extra true argument is the only difference from the other SaveExclusive saves.
        player.SaveProgress(saveSlot, false, NUSaveLoadDialog2.DefaultSlotDesc(), true);
    }

    public static void SaveBeforeMainMenu()
    {
        ESaveType saveType = (player.DifficultyFlags & EHardcoreOptions.NoSaves) != 0 ? ESaveType.Unknown : ESaveType.SaveExclusive;
        SaveGameProvider.Slot saveSlot = SaveGameProvider.AllocateSlot(Instance.gameGuid, saveType);
        player.SaveProgress(saveSlot, false, NUSaveLoadDialog2.DefaultSlotDesc());
    }

    public static void SaveVictory()
    {
        SaveGameProvider.Slot saveSlot = SaveGameProvider.AllocateSlot(Instance.gameGuid, ESaveType.Victory);
        player.SaveProgress(saveSlot, false, NUSaveLoadDialog2.DefaultSlotDesc());
    }

    public static void SaveDLC1Victory()
    {
        SaveGameProvider.Slot saveSlot = SaveGameProvider.AllocateSlot(Instance.gameGuid, ESaveType.DLC1Victory);
        player.SaveProgress(saveSlot, false, NUSaveLoadDialog2.DefaultSlotDesc());
    }

    #endregion

    #region Game logic

    /// <summary>
    /// Reapplies options and lets the holder react each time a new scene loads.
    /// </summary>
    public void OnNewSceneLoad()
    {
        Options.Apply();

        if (_holder != null)
            _holder.OnNewSceneLoad();
    }

    public static bool IsMainMenu
    {
        get
        {
            return SceneType == ESceneType.MainMenu;
        }
    }

    /// <summary>
    /// Also needs a live Station instance, so it reads false whenever Station.Instance is null,
    /// even in a station scene.
    /// </summary>
    public static bool IsStation
    {
        get
        {
            return SceneType == ESceneType.Station && Station.Instance != null;
        }
    }

    public static bool IsWorldMap
    {
        get
        {
            return SceneType == ESceneType.WorldMap;
        }
    }

    public static bool IsAction
    {
        get
        {
            return SceneType == ESceneType.Action;
        }
    }

    /// <summary>
    /// Preface is a station scene whose active Unity scene name matches the preface scene name from
    /// SpecialModifiers.
    /// </summary>
    public static bool IsPreface
    {
        get
        {
            return IsStation && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == SpecialModifiers.Context.PrefaceSceneName;
        }
    }

    public static bool IsGameFinished()
    {
        return _state == GameLogic.EGameState.GameWin || _state == GameLogic.EGameState.GameLose;
    }

    public static bool IsExiting { get; private set; }

    public static bool IsPaused
    {
        get { return _state == GameLogic.EGameState.GamePause; }
    }

    /// <summary>
    /// Remembers the running state in _oldState, sets GamePause, pauses the timeline and sets time
    /// scale to 0. A second call while paused does nothing, so _oldState is not overwritten with
    /// GamePause.
    /// </summary>
    public static void Pause()
    {
        if (IsPaused)
            return;

        _oldState = _state;
        _state = GameLogic.EGameState.GamePause;

        if (timeLine != null)
            timeLine.Paused = true;

        StopTime();
        
        UIManager.instance.ToolTipManager.Enable = true;

        UIManager.ShowPause(false);
    }

    /// <summary>
    /// With countdown set, only the pause UI is updated and the state stays paused. Otherwise
    /// _oldState is copied back, even if Pause was never called, and time scale returns to 1
    /// whatever speed-up was active before.
    /// </summary>
    public static void Resume(bool countdown = false)
    {
        if(countdown)
        {
            UIManager.ShowPause(!UIManager.IsCountingDown);
            return;
        }

        _state = _oldState;

        if (timeLine != null)
            timeLine.Paused = false;

        ResumeTime();

        UIManager.instance.ToolTipManager.Enable = true;

        UIManager.ShowPause(false);
    }

    public static void StopTime()
    {
        Time.timeScale = 0;
    }

    public static void ResumeTime()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Marks the exit first, then releases the singletons, database and train, destroys the
    /// holder's object and clears Instance; the application quits even when no instance exists.
    /// </summary>
    public static void Exit()
    {
        IsExiting = true;

        if (Instance != null)
        {
            Singleton<LevelStartupDataHolder>.Fini();
            Singleton<MiniGameDatabase>.Fini();
            Singleton<CursorManager>.Fini();
            ItemDataBase.Fini();

            if (Train.userTrain != null)
            {
                Train.userTrain.Destroy();
                Train.userTrain = null;
            }

            Singleton<FixManager>.Fini();
            Singleton<SlotManager>.Fini();

            Singleton<CarriageManager>.Fini();


            if (Instance._holder != null)
                Object.Destroy(Instance._holder.gameObject);

            Instance = null;
        }

        Application.Quit();
    }

    /// <summary>
    /// Doubles or halves time scale within 1/16 to 16. Example: from 1, four speed-ups give 2, 4,
    /// 8, 16 and a fifth is ignored; slowing from 1 stops at 0.0625. A time scale of 0 stays 0
    /// either way.
    /// </summary>
    public static void TimeSpeedUp(bool speedUp = true)
    {
        if (speedUp)
        {
            if (Time.timeScale < 16)
                Time.timeScale *= 2;
        }
        else
        {
            if (Time.timeScale > 0.0625)
                Time.timeScale /= 2;
        }
    }

    /// <summary>
    /// RealDeltaTime is wall-clock time since the previous call, reported as 0 while the previous
    /// stamp is zero, as on the first call. Sound and statistics run on real time before the
    /// guarded update.
    /// </summary>
    public void Update(float dt)
    {
        float currentTime = Time.realtimeSinceStartup;
        RealDeltaTime = MathHelper.IsZero(_previousTime) ? 0 : currentTime - _previousTime;
        _previousTime = currentTime;

        soundManager.Update(RealDeltaTime);
        statisticManager.Update(RealDeltaTime);
        
        float uiDeltatime = dt;

        // When time is stopped, the UI gets real elapsed time instead of dt so it keeps moving
        // during a pause.
        if (Time.timeScale <= 1e-06f)
        {
            uiDeltatime = RealDeltaTime;
        }

        if (player != null)
            player.CheckSaveJob();

        // Exceptions are caught and written to a crash file only with the handleCrashes flag in a
        // debug build; otherwise they propagate to the caller.
        if (SpecialModifiersDebugFlags.Context.handleCrashes && UnityEngine.Debug.isDebugBuild)
        {
            try
            {
                DoUpdate(dt, uiDeltatime);
            }
            catch (System.Exception x)
            {
                ProcessGameException(x);
            }
        }
        else
        {
            DoUpdate(dt, uiDeltatime);
        }

    }

    /// <summary>
    /// The UI early update runs before the scene and the full UI update after it, so the UI sees
    /// this frame's scene and timeline changes. The timeline advances only in world map, station
    /// and action scenes; any scene type other than these and the main menu throws.
    /// </summary>
    private void DoUpdate(float dt, float uiDeltatime)
    {
        UIManager.instance.EarlyUpdate(uiDeltatime);

        if (currentScene != null)
            currentScene.UpdateScene(dt);

        switch (SceneType)
        {
            case ESceneType.MainMenu:
                break;

            case ESceneType.WorldMap:
            case ESceneType.Station:
            case ESceneType.Action:
                timeLine.Update(dt);
                break;

            default:
                throw new System.ArgumentOutOfRangeException();
        }
        UIManager.instance.UpdateManager(uiDeltatime);
    }

    /// <summary>
    /// Writes a crash report named from the local time, as day, month name, year and hhmmss, into
    /// the working directory. The report holds the time, save version, message, source and stack
    /// trace. If the UI is alive, a dialog names the file and quits the app when closed.
    /// </summary>
    public static void ProcessGameException(System.Exception x)
    {
        System.DateTime now = System.DateTime.Now.ToLocalTime();

        string fileTitle = now.ToString(@"dd-MMM-yyyy-HHmmss");

        string fn = "BTCrashInfo_" + fileTitle + ".txt";

        StreamWriter fs = new StreamWriter("./" + fn);

        fs.Write(now.ToString(@"dd MMM yyyy, HH:mm:ss"));
        fs.Write(UIHelper.newLine);
        fs.Write("Rev " + Instance.SaveDataVersion);
        fs.Write(UIHelper.newLine + UIHelper.newLine);
        fs.Write(x.Message);
        fs.Write(UIHelper.newLine + UIHelper.newLine);
        fs.Write(x.Source);
        fs.Write(UIHelper.newLine + UIHelper.newLine + "Stack trace:" + UIHelper.newLine + "------------------------------------------------------------" + UIHelper.newLine);
        fs.Write(x.StackTrace);
        fs.Write(UIHelper.newLine + "------------------------------------------------------------" + UIHelper.newLine);
        fs.Close();

        if (UIManager.IsAlive)
        {
            UIManager.instance.InfoDialog.Show("Critical Error", "Exception", x.Message + "\n\nSee <color=brown>" + fn + "</color> file", "Close", null, null, (result, value) => { Application.Quit(); });
        }
    }

    /// <summary>
    /// Coroutine that sets up options and progress for a new game and waits for the initial save
    /// data built from the prefab. It stores that data in a Current slot and yields the slot as its
    /// last value.
    /// </summary>
    public static IEnumerator NewGame(string gameName, Difficulties difficulties, bool sandbox)
    {
        // Clears any pause left from the previous session before starting.
        Resume();

        Options.ShowPrefaceScene = false;
        Options.NeedTutorial = false;
        Options.HasBeenPlayed = true;

        SpecialModifiersContext smc = SpecialModifiers.Context;

        string initialSceneName = smc.startSceneName;

        Instance.IsTrainiumEdition = smc.enableTE;

        Instance.GameProgress = sandbox ? EGameProgress.PlayingSandbox : EGameProgress.PlayingStoryline;

        SaveGameData data = null;
        yield return NUScreenLoader.ProgressRun(SaveGameProvider.CreateInitialDataFromPrefab(gameName, initialSceneName, difficulties, sandbox), (SaveGameData output) => { data = output; });

        Options.CurrentGameGuid = data.gameGuid;
        Instance.gameGuid = data.gameGuid;

        JustStartedNewGame = true;

        SaveGameProvider.Slot slot = SaveGameProvider.AllocateSlot(data.gameGuid, ESaveType.Current);
        SaveGameProvider.SaveSlot(slot, data);

        yield return slot;
    }

    /// <summary>
    /// Ignored in the main menu. Otherwise unpauses, saves options and loads the main menu,
    /// remembering the active scene name there only when keepGame is true.
    /// </summary>
    static public void Over(bool keepGame = true)
    {
        if (sceneType == ESceneType.MainMenu)
            return;

        Resume();
        Options.Save();
        NUScreenLoader.LoadScene(SpecialModifiers.Context.MainMenuSceneName);
        MainMenuScene.GameSceneName = keepGame ? UnityEngine.SceneManagement.SceneManager.GetActiveScene().name : null;
    }

    /// <summary>
    /// Removes what belongs to the running storyline: active storyline quests and share auctions,
    /// and resets the event manager.
    /// </summary>
    static public void EndCampaign()
    {
        questManager.RemoveActiveStorylineQuests();

        economyManager.auctionManager.RemoveShareAuctions();

        geventManager.Reset();
    }

    /// <summary>
    /// Switches progress to DLC1 and marks the feature and the DLC need. It applies the economy and
    /// world map changes, refreshes the UI and shows the chapter screen, restoring sound when that
    /// screen closes.
    /// </summary>
    static public void StartDLC1()
    {
        Game game = Game.Instance;

        game.GameProgress = EGameProgress.PlayingDLC1;
        game.NeedDLC1 = true;

        featureManager.SetFeatureValue(player.DLC_1_AdventureStarted, true);

        economyManager.AddBricksProductionForDLC1();

        wmNodeManager.ApplyDLC1Changes();

        UIManager.instance.UpdateEventPanel(true);
        UIManager.instance.PanelTop.UpdateInfo();

        string chapterText = SpecialModifiers.Context.DLC_1_ChapterText.Localize(ELCategory.DLC1);
        string welcomeText = SpecialModifiers.Context.DLC_1_WelcomeText.Localize(ELCategory.DLC1);
        Sprite welcomeImage = SpecialModifiers.Context.DLC_1_WelcomeImage;

        UIManager.instance.ChapterBegin.Show(chapterText, welcomeText, welcomeImage, ESoundUI.Newspaper, null, () =>UIManager.instance.GameOverDialog.RestoreSoundOn());
    }

    /// <summary>
    /// Builds a Game without a holder, which runs Initialize, then applies the current save.
    /// </summary>
    public static void InitForTests()
    {
        Instance = new Game(null);
        LoadForTests();
    }

    /// <summary>
    /// Finishes the startup singletons, then destroys and clears the managers that have a Destroy
    /// step; the timeline, node manager and Instance are just dropped. Mail and event managers go
    /// through their static Destroy methods.
    /// </summary>
    public static void DestroyFromTests()
    {
        if (Singleton<LevelStartupDataHolder>.instance != null)
            Singleton<LevelStartupDataHolder>.Fini();

        if (Singleton<MiniGameDatabase>.instance != null)
            Singleton<MiniGameDatabase>.Fini();

        if (Singleton<CursorManager>.instance != null)
            Singleton<CursorManager>.Fini();

        sceneDescription = null;

        if (wmNpcManager != null)
        {
            wmNpcManager.Destroy();
            wmNpcManager = null;
        }

        if (personPool != null)
        {
            personPool.Destroy();
            personPool = null;
        }

        customLog = null;

        if (orgManager != null)
        {
            orgManager.Destroy();
            orgManager = null;
        }

        if (questManager != null)
        {
            questManager.Destroy();
            questManager = null;
        }

        if (itemManager != null)
        {
            itemManager.Destroy();
            itemManager = null;
        }

        if (economyManager != null)
        {
            economyManager.Destroy();
            economyManager = null;
        }

        if (historyEventManager != null)
        {
            historyEventManager.Destroy();
            historyEventManager = null;
        }

        if (mailManager != null)
        {
            MailManager.Destroy();
            mailManager = null;
        }

        if (geventManager != null)
        {
            GEventManager.Destroy();
            geventManager = null;
        }

        if (featureManager != null)
        {
            featureManager.Destroy();
            featureManager = null;
        }

        if (conversationManager != null)
        {
            conversationManager.Destroy();
            conversationManager = null;
        }

        if (announcementManager != null)
        {
            announcementManager.Destroy();
            announcementManager = null;
        }

        timeLine = null;
        wmNodeManager = null;
        Instance = null;
    }

    /// <summary>
    /// Combines content flags from the modifiers. Example: enableTE on and enableDLC1 off gives
    /// TrainiumEdition alone; both off gives 0.
    /// </summary>
    public EGameContentFlags ContentCheckMask
    {
        get
        {
            SpecialModifiersContext context = SpecialModifiers.Context;
            return (context.enableTE ? EGameContentFlags.TrainiumEdition : 0) | (context.enableDLC1 ? EGameContentFlags.DLC1 : 0);
        }
    }
    #endregion
}
