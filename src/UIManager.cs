/*
 * Runs the game's UI as a single persistent MonoBehaviour. It creates each dialog and panel the
 * first time its property is read and then keeps it. Awake builds four NUGroup sets (station,
 * world map, action scene, main menu), and each OnEnter/OnLeave pair shows or hides one set,
 * calling Init on entry and Fini on exit. Each UpdateManager call, driven from outside with a
 * frame delta, shows the next queued message from the static messagePool and notifies subscribed
 * listeners once UpdateUI has flagged a change. It also refreshes money in world map and station,
 * and in action scenes runs the pause countdown that ends in Game.Resume.
 */
using Zallelia;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiniMap;

/// <summary>
/// ExecuteInEditMode makes Awake run in the editor as well, which is why DontDestroyOnLoad and the
/// group building are guarded by Application.isPlaying.
/// </summary>
[ExecuteInEditMode]
public class UIManager : MonoBehaviour
{
    #region Constants

    public const string nuPrefabDir = "Database/System/DialogSystem/NewGUI/";

    #endregion

    #region Static fields

    /// <summary>
    /// Holds the current manager. Awake and the instance getter both set it, and IsAlive tests it
    /// without creating anything.
    /// </summary>
    private static UIManager _instance = null;

    /// <summary>
    /// Static queue shared by every manager. IsTrainHaveCargoSpace, ShowMoveAlert and OnPersonHeal
    /// add messages to it, and CheckInfoDialogMessageList takes them out one per UpdateManager
    /// call.
    /// </summary>
    public static readonly MessagePool messagePool = new MessagePool();

    #endregion

    #region Fields

    /// <summary>
    /// NUBalloonRoot's children are deleted on leaving the world map, station or action scene.
    /// NUWorldMapRoot is switched on only for the world map. NURoot is passed to HintManager.Init
    /// and is where GetSiblingRootIndex stops climbing.
    /// </summary>
    public Transform NUBalloonRoot;
    public Transform NUWorldMapRoot;
    public Transform NURoot;
    public Transform NUToolTipRoot;
    public Transform NUWorldRoot;
    public Transform CachedPool;

    public bool debugMode = false;

    public Canvas mainCanvas;

    /// <summary>
    /// Each private field caches what its property's Create call returned. It stays null until the
    /// property is first read, so checking the field directly, as UpdateEventPanel and
    /// OnEnterMainMenu do, tests for a panel without creating one.
    /// </summary>
    private NUPanelTop _nuPanelTop = null;
    private UIWorldMapRouteDialog _routeDialog = null;

    private NUBuyBulletDialog _buyBulletsDialog = null;
    private NURepairDialog _uiCarriageFixDialog = null;
    private NUCarriageDialog _nuCarriageDialog = null;
    private NUTurretDialog _turretDialog = null;

    private NUActionSceneStatistic _nuDialogActionStatistic = null;
    private NUMoveGoodsDialog _nuMoveGoodsDialog = null;
    private NUItemsCountDialog _nuItemsCountDialog = null;

    private NUPanelTrainInfo _nuPanelTrainInfo = null;

    private NUReputation _nuReputationDialog;
    private NUJournalDialog _nuJournalDialog;
    private NUSharesDialog _nuSharesDialog;
    private NUQuestDialog _nuQuestDialog;
    private NUGameOptionsDialog _nuGameOptionsDialog;
    private NUGameOptionsDialog2 _nuGameOptionsDialog2;
    private NUPersonDialog _nuPersonDialog;
    private NUMemberDialog _nuMemberDialog;
    private NUInfoDialog _nuInfoDialog;
    private NUNotesDialog _nuNotesDialog;
    /// <summary>
    /// Separate from _nuInfoDialog. EscapeInfoDialog, TutorialInfoDialog and InfoDialog each create
    /// their own NUInfoDialog instance.
    /// </summary>
    private NUInfoDialog _escapeInfoDialog;
    private NUInfoDialog _tutorialInfoDialog;
    private NUGetTextDialog _getTextDialog;
    private NUCharacterPanel _nuCharacterPanel;
    private NUChoosePerkDialog _nuChoosePerkDialog;
    private NUChooseSkillDialog _nuChooseSkillDialog;
    private NUNewGameDialog3 _nuNewGameDialog3;
    private NUSaveLoadDialog2 _nuSaveLoadDialog;
    private NUGameOverDialog _nuGameOverDialog;
    private NUCredits _nuCredits;
    private NUInfoPanel _nuInfoPanel;
    private NULocomotiveInfo _nuLocomotiveInfo;
    private NUTutorialPanel _tutorialPanel;

    private NUEconomy _economy;
    private NUChestDialog _chest;
    private NUBank _bank;
    private NUBankOpsDialog _bankOpsDialog;
    private NUHospitalDialog _hospitalDialog;
    private NUPlayerStuff _playerStaff;
    private NUAuctionDialog _auctionDialog;
    private NUAuctionSmallDialog _auctionSmallDialog;

    private NUActionPanelView _actionPanelView;
    private NUCarriageUpgrade _carriageUpgrade;
    private NUTeammateDialog _teammate;
    private NUCarriageBreakageDialog _carriageBreakageDialog;
    private NUActionHitPanel _actionHitPanel;
    private NUSelectPersonDialog _selectPersonDialog;
    private NUStatisticDialog _statisticDialog;
    private NUCustomInfoDialog _customInfoDialog;
    private NUMailDialog _mailDialog;
    private NULeaderboardDialog _nuScoreDialog;

    private NUMainMenuDialog _mainMenuDialog = null;
    private NUDimmer _nuDimmer = null;

    private NUMiniMap _miniMap = null;

    private NUTrainControlPanel _panelTrainEngine = null;

    private NUMissionManager _missionManagerView = null;

    private NUPanelGoodsOnMarker _panelGoodsOnMarket = null;

    private NuPausePanel _pausePanel = null;

    private NUDisplayPersonDialog _displayPesonDialog = null;

    private NUHotKeys _hotKeys = null;

    private NUTurretDialog2 _turretDialog2 = null;

    private NUNewspaper _newspaperDialog = null;

    private NUNewspaperGameOver _newspaperGameOverDialog = null;

    private NUDlc1GoalsDialog _dlc1GoalsDialog = null;

    private NUChapterBegin _chapterBegin;

    /// <summary>
    /// Built only in play mode, so these stay null in the editor, and the OnEnter/OnLeave methods
    /// that use them need play mode.
    /// </summary>
    private NUGroup _stationUIGroup;
    private NUGroup _worldMapUIGroup;
    private NUGroup _actionSceneUIGroup;
    private NUGroup _mainMenuUIGroup;

    /// <summary>
    /// _countdownTime is the time left in the resume countdown, in the same units as the dt passed
    /// to UpdateManager. _countdown is the last whole number written to the countdown text, so the
    /// panel is touched only when that number changes.
    /// </summary>
    private float _countdownTime = 0f;
    private int _countdown = 0;

    #endregion

    #region Properties

    /// <summary>
    /// Mirrors whether the manager's GameObject was last set active by ShowUIToggle. Awake starts
    /// it as true.
    /// </summary>
    public bool ShowUI { get; private set; }

    public static bool IsAlive
    {
        get { return _instance != null; }
    }

    /// <summary>
    /// If there is no manager yet, this instantiates the UI manager prefab from the GUI modifiers
    /// context. Instantiating an active object runs its Awake, which already sets _instance, and
    /// GetComponent then assigns the same component again.
    /// </summary>
    public static UIManager instance
    {
        get
        {
            // UIManager is a UnityEngine.Object, so this == test is Unity's overloaded one. After
            // the manager is destroyed it reads as null, and the next access creates a new
            // manager.
            if (_instance == null)
            {
                GameObject go = GameObject.Instantiate(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefUIManager);
                go.name = "UIManager";
                _instance = go.GetComponent<UIManager>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Reads _instance directly, so it returns false when there is no manager instead of creating
    /// one. It is true only while the countdown still has time above zero.
    /// </summary>
    public static bool IsCountingDown
    {
        get { return IsAlive && _instance._countdownTime > 0f; }
    }

    public Canvas MainCanvas
    {
        get { return mainCanvas; }
    }

    public NUToolTipManager ToolTipManager { get; private set; }

    public NUBalloonManager BaloonManager { get; private set; }

    public NUHintManager HintManager { get; private set; }

    public UITimerManager UITimerManager { get; private set; }

    /// <summary>
    /// Every lazy property follows this pattern. Note that ?? compares the plain C# reference
    /// rather than using Unity's overloaded null test, so a component destroyed elsewhere stays
    /// cached and is still returned. The global:: prefix reaches the MiniMap namespace, because
    /// inside this class the name MiniMap refers to this property.
    /// </summary>
    public NUMiniMap MiniMap
    {
        get
        {
            return _miniMap ?? (_miniMap = global::MiniMap.NUMiniMap.Create());
        }
    }

    public NUPanelTop PanelTop
    {
        get
        {
            return _nuPanelTop ?? (_nuPanelTop = NUPanelTop.Create());
        }
    }

    public NUBuyBulletDialog BuyBulletsDialog
    {
        get
        {
            return _buyBulletsDialog ?? (_buyBulletsDialog = NUDialog<NUBuyBulletDialog>.Create());
        }
    }

    public NURepairDialog CarriageFixDialog
    {
        get
        {
            return _uiCarriageFixDialog ?? (_uiCarriageFixDialog = NUDialog<NURepairDialog>.Create());
        }
    }

    public UIWorldMapRouteDialog RouteDialog
    {
        get
        {
            return _routeDialog ?? (_routeDialog = UIWorldMapRouteDialog.Create());
        }
    }

    public NUActionSceneStatistic DialogActionStatistic
    {
        get
        {
            return _nuDialogActionStatistic ?? (_nuDialogActionStatistic = NUDialog<NUActionSceneStatistic>.Create());
        }
    }

    public NUMoveGoodsDialog MoveGoodsDialog
    {
        get
        {
            return _nuMoveGoodsDialog ?? (_nuMoveGoodsDialog = NUDialog<NUMoveGoodsDialog>.Create());
        }
    }

    public NUItemsCountDialog ItemsCountDialog
    {
        get
        {
            return _nuItemsCountDialog ?? (_nuItemsCountDialog = NUDialog<NUItemsCountDialog>.Create());
        }
    }

    public NUPanelTrainInfo PanelTrainInfo
    {
        get
        {
            return _nuPanelTrainInfo ?? (_nuPanelTrainInfo = NUPanelTrainInfo.Create());
        }
    }

    public NUReputation ReputationDialog
    {
        get
        {
            return _nuReputationDialog ?? (_nuReputationDialog = NUDialog<NUReputation>.Create());
        }
    }

    public NUJournalDialog JournalDialog
    {
        get
        {
            return _nuJournalDialog ?? (_nuJournalDialog = NUDialog<NUJournalDialog>.Create());
        }
    }

    public NUSharesDialog SharesDialog
    {
        get
        {
            return _nuSharesDialog ?? (_nuSharesDialog = NUDialog<NUSharesDialog>.Create());
        }
    }

    public NUQuestDialog QuestDialog
    {
        get
        {
            return _nuQuestDialog ?? (_nuQuestDialog = NUDialog<NUQuestDialog>.Create());
        }
    }

    public NUGameOptionsDialog GameOptionsDialog
    {
        get
        {
            return _nuGameOptionsDialog ?? (_nuGameOptionsDialog = NUDialog<NUGameOptionsDialog>.Create());
        }
    }

    public NUGameOptionsDialog2 GameOptionsDialog2
    {
        get
        {
            return _nuGameOptionsDialog2 ?? (_nuGameOptionsDialog2 = NUDialog<NUGameOptionsDialog2>.Create());
        }
    }

    public NUPersonDialog PersonDialog
    {
        get
        {
            return _nuPersonDialog ?? (_nuPersonDialog = NUDialog<NUPersonDialog>.Create());
        }
    }

    public NUMemberDialog MemberDialog
    {
        get
        {
            return _nuMemberDialog ?? (_nuMemberDialog = NUDialog<NUMemberDialog>.Create());
        }
    }

    public NUInfoDialog InfoDialog
    {
        get
        {
            return _nuInfoDialog ?? (_nuInfoDialog = NUDialog<NUInfoDialog>.Create());
        }
    }

    public NUGetTextDialog GetTextDialog
    {
        get
        {
            return _getTextDialog ?? (_getTextDialog = NUDialog<NUGetTextDialog>.Create());
        }
    }

    public NUNotesDialog NotesDialog
    {
        get
        {
            return _nuNotesDialog ?? (_nuNotesDialog = NUDialog<NUNotesDialog>.Create());
        }
    }

    public NUInfoDialog EscapeInfoDialog
    {
        get
        {
            return _escapeInfoDialog ?? (_escapeInfoDialog = NUDialog<NUInfoDialog>.Create());
        }
    }

    public NUInfoDialog TutorialInfoDialog
    {
        get
        {
            return _tutorialInfoDialog ?? (_tutorialInfoDialog = NUDialog<NUInfoDialog>.Create());
        }
    }

    public NUCharacterPanel CharacterPanel
    {
        get
        {
            return _nuCharacterPanel ?? (_nuCharacterPanel = NUCharacterPanel.Create());
        }
    }

    public NUChoosePerkDialog ChoosePerkDialog
    {
        get
        {
            return _nuChoosePerkDialog ?? (_nuChoosePerkDialog = NUDialog<NUChoosePerkDialog>.Create());
        }
    }

    public NUChooseSkillDialog ChooseSkillDialog
    {
        get
        {
            return _nuChooseSkillDialog ?? (_nuChooseSkillDialog = NUDialog<NUChooseSkillDialog>.Create());
        }
    }

    public NUMissionManager MissionManagerView
    {
        get
        {
            return _missionManagerView ?? (_missionManagerView = NUMissionManager.Create());
        }
    }

    public NUCarriageDialog CarriageDialog
    {
        get
        {
            return _nuCarriageDialog ?? (_nuCarriageDialog = NUDialog<NUCarriageDialog>.Create());
        }
    }

    public NUTurretDialog TurretDialog
    {
        get
        {
            return _turretDialog ?? (_turretDialog = NUDialog<NUTurretDialog>.Create());
        }
    }

    public NUNewGameDialog3 NewGameDialog3
    {
        get
        {
            return _nuNewGameDialog3 ?? (_nuNewGameDialog3 = NUDialog<NUNewGameDialog3>.Create());
        }
    }

    public NUSaveLoadDialog2 SaveLoadDialog
    {
        get
        {
            return _nuSaveLoadDialog ?? (_nuSaveLoadDialog = NUDialog<NUSaveLoadDialog2>.Create());
        }
    }

    public NUGameOverDialog GameOverDialog
    {
        get
        {
            return _nuGameOverDialog ?? (_nuGameOverDialog = NUDialog<NUGameOverDialog>.Create());
        }
    }

    public NULeaderboardDialog ScoreDialog
    {
        get
        {
            return _nuScoreDialog ?? (_nuScoreDialog = NUDialog<NULeaderboardDialog>.Create());
        }
    }

    public NUCredits Credits
    {
        get
        {
            return _nuCredits ?? (_nuCredits = NUDialog<NUCredits>.Create());
        }
    }

    public NUInfoPanel InfoPanel
    {
        get
        {
            return _nuInfoPanel ?? (_nuInfoPanel = NUInfoPanel.Create());
        }
    }

    public NULocomotiveInfo LocomotiveInfo
    {
        get
        {
            return _nuLocomotiveInfo ?? (_nuLocomotiveInfo = NUDialog<NULocomotiveInfo>.Create());
        }
    }

    public NUTutorialPanel TutorialPanel
    {
        get
        {
            return _tutorialPanel ?? (_tutorialPanel = NUDialog<NUTutorialPanel>.Create());
        }
    }

    public NUPanelGoodsOnMarker MarketGoodsPanel
    {
        get
        {
            return _panelGoodsOnMarket ?? (_panelGoodsOnMarket = NUPanelGoodsOnMarker.Create());
        }
    }

    public NUBank Bank
    {
        get
        {
            return _bank ?? (_bank = NUDialog<NUBank>.Create());
        }
    }

    public NUEconomy Economy
    {
        get
        {
            return _economy ?? (_economy = NUDialog<NUEconomy>.Create());
        }
    }

    public NUPlayerStuff PlayerStaff
    {
        get
        {
            return _playerStaff ?? (_playerStaff = NUDialog<NUPlayerStuff>.Create());
        }
    }

    public NUChestDialog ChestDialog
    {
        get
        {
            return _chest ?? (_chest = NUDialog<NUChestDialog>.Create());
        }
    }

    public NUHospitalDialog HospitalDialog
    {
        get
        {
            return _hospitalDialog ?? (_hospitalDialog = NUDialog<NUHospitalDialog>.Create());
        }
    }

    public NUBankOpsDialog BankOpsDialog
    {
        get
        {
            return _bankOpsDialog ?? (_bankOpsDialog = NUDialog<NUBankOpsDialog>.Create());
        }
    }

    public NUAuctionDialog AuctionDialog
    {
        get
        {
            return _auctionDialog ?? (_auctionDialog = NUDialog<NUAuctionDialog>.Create());
        }
    }

    public NUAuctionSmallDialog AuctionSmallDialog
    {
        get
        {
            return _auctionSmallDialog ?? (_auctionSmallDialog = NUDialog<NUAuctionSmallDialog>.Create());
        }
    }

    public NUActionPanelView ActionPanelView
    {
        get
        {
            return _actionPanelView ?? (_actionPanelView = NUActionPanelView.Create());
        }
    }

    public NUCarriageUpgrade CarriageUpgrade
    {
        get
        {
            return _carriageUpgrade ?? (_carriageUpgrade = NUDialog<NUCarriageUpgrade>.Create());
        }
    }

    public NUTeammateDialog TeamMateDialog
    {
        get
        {
            return _teammate ?? (_teammate = NUDialog<NUTeammateDialog>.Create());
        }
    }

    public NUCarriageBreakageDialog CarriageBreakage
    {
        get
        {
            return _carriageBreakageDialog ?? (_carriageBreakageDialog = NUDialog<NUCarriageBreakageDialog>.Create());
        }
    }

    public NUActionHitPanel ActionHitPanel
    {
        get
        {
            return _actionHitPanel ?? (_actionHitPanel = NUActionHitPanel.Create());
        }
    }

    public NUSelectPersonDialog SelectPersonDialog
    {
        get
        {
            return _selectPersonDialog ?? (_selectPersonDialog = NUDialog<NUSelectPersonDialog>.Create());
        }
    }

    public NUDisplayPersonDialog DisplayPersonDialog
    {
        get
        {
            return _displayPesonDialog ?? (_displayPesonDialog = NUDialog<NUDisplayPersonDialog>.Create());
        }
    }

    public NUStatisticDialog StatisticDialog
    {
        get
        {
            return _statisticDialog ?? (_statisticDialog = NUDialog<NUStatisticDialog>.Create());
        }
    }

    public NUCustomInfoDialog CustomInfoDialog
    {
        get
        {
            return _customInfoDialog ?? (_customInfoDialog = NUDialog<NUCustomInfoDialog>.Create());
        }
    }

    public NUMailDialog MailDialog
    {
        get
        {
            return _mailDialog ?? (_mailDialog = NUDialog<NUMailDialog>.Create());
        }
    }

    public NUMainMenuDialog MainMenuDialog
    {
        get
        {
            return _mainMenuDialog ?? (_mainMenuDialog = NUDialog<NUMainMenuDialog>.Create());
        }
    }

    public NUDimmer Dimmer
    {
        get
        {
            return _nuDimmer ?? (_nuDimmer = NUDimmer.Create());
        }
    }

    public NUTrainControlPanel TrainControlPanel
    {
        get
        {
            return _panelTrainEngine ?? (_panelTrainEngine = NUTrainControlPanel.Create());
        }
    }

    public NuPausePanel PausePanel
    {
        get
        {
            return _pausePanel ?? (_pausePanel = NuPausePanel.Create());
        }
    }

    public NUHotKeys HotKeys
    {
        get
        {
            return _hotKeys ?? (_hotKeys = NUDialog<NUHotKeys>.Create());
        }
    }

    public NUTurretDialog2 TurretDialog2
    {
        get
        {
            return _turretDialog2 ?? (_turretDialog2 = NUDialog<NUTurretDialog2>.Create());
        }
    }

    public NUNewspaperGameOver NewspaperGameOver
    {
        get
        {
            return _newspaperGameOverDialog ?? (_newspaperGameOverDialog = NUDialog<NUNewspaperGameOver>.Create());
        }
    }

    public NUNewspaper Newspaper
    {
        get
        {
            return _newspaperDialog ?? (_newspaperDialog = NUDialog<NUNewspaper>.Create());
        }
    }

    public NUDlc1GoalsDialog Dlc1GoalsDialog
    {
        get
        {
            return _dlc1GoalsDialog ?? (_dlc1GoalsDialog = NUDialog<NUDlc1GoalsDialog>.Create());
        }
    }

    public NUChapterBegin ChapterBegin
    {
        get
        {
            return _chapterBegin ?? (_chapterBegin = NUDialog<NUChapterBegin>.Create());
        }
    }

    #endregion

    /// <summary>
    /// Objects told about UI changes by UpdateSubscribedUI. SubscribeForUpdate and
    /// UnSubscribeForUpdate keep it free of duplicates.
    /// </summary>
    private List<IEventUpdateable> _listeners;

    #region Unity methods

    /// <summary>
    /// Overwrites _instance even if another manager already exists. NURoot must be assigned before
    /// HintManager.Init runs. Building the groups reads the lazy properties, so every grouped panel
    /// is created here and not on first use. Some panels, such as PanelTop, CharacterPanel and
    /// MainMenuDialog, belong to several groups, so showing or hiding any of those groups affects
    /// the same object.
    /// </summary>
    private void Awake()
    {
        _instance = this;

        _listeners = new List<IEventUpdateable>();

        if (Application.isPlaying)
            DontDestroyOnLoad(gameObject);

        ShowUI = true;
        BaloonManager = new NUBalloonManager();
        ToolTipManager = new NUToolTipManager();
        UITimerManager = new UITimerManager();
        HintManager = new NUHintManager();
        HintManager.Init(NURoot);

        if (Application.isPlaying)
        {
            _stationUIGroup = new NUGroup();
            _stationUIGroup.Add(PanelTop, NUGroup.EShowPriority.Default);
            _stationUIGroup.Add(CharacterPanel, NUGroup.EShowPriority.Default);
            _stationUIGroup.Add(PanelTrainInfo, NUGroup.EShowPriority.Default);
            _stationUIGroup.Add(MemberDialog, NUGroup.EShowPriority.HideOnly);
            _stationUIGroup.Add(PersonDialog, NUGroup.EShowPriority.HideOnly);
            _stationUIGroup.Add(MainMenuDialog, NUGroup.EShowPriority.HideOnly);
            _stationUIGroup.Add(CarriageDialog, NUGroup.EShowPriority.HideOnly);
            _stationUIGroup.Add(MarketGoodsPanel, NUGroup.EShowPriority.HideOnly);
            // Each group is hidden straight after it is built, so nothing is visible until an
            // OnEnter method shows its group.
            _stationUIGroup.Show(false);

            _worldMapUIGroup = new NUGroup();
            _worldMapUIGroup.Add(PanelTop, NUGroup.EShowPriority.Default);
            _worldMapUIGroup.Add(RouteDialog, NUGroup.EShowPriority.HideOnly);
            _worldMapUIGroup.Add(PanelTrainInfo, NUGroup.EShowPriority.Default);
            _worldMapUIGroup.Add(MainMenuDialog, NUGroup.EShowPriority.HideOnly);
            _worldMapUIGroup.Show(false);

            _actionSceneUIGroup = new NUGroup();
            _actionSceneUIGroup.Add(MiniMap, NUGroup.EShowPriority.Default);
            _actionSceneUIGroup.Add(TrainControlPanel, NUGroup.EShowPriority.Default);
            _actionSceneUIGroup.Add(CharacterPanel, NUGroup.EShowPriority.Default);
            _actionSceneUIGroup.Add(MissionManagerView, NUGroup.EShowPriority.Default);
            _actionSceneUIGroup.Add(MainMenuDialog, NUGroup.EShowPriority.HideOnly);
            _actionSceneUIGroup.Add(StatisticDialog, NUGroup.EShowPriority.HideOnly);
            _actionSceneUIGroup.Add(ActionPanelView, NUGroup.EShowPriority.HideOnly);
            _actionSceneUIGroup.Add(InfoDialog, NUGroup.EShowPriority.HideOnly);
            _actionSceneUIGroup.Show(false);

            _mainMenuUIGroup = new NUGroup();
            _mainMenuUIGroup.Add(GameOptionsDialog2, NUGroup.EShowPriority.HideOnly);
            _mainMenuUIGroup.Add(NewGameDialog3, NUGroup.EShowPriority.HideOnly);
            _mainMenuUIGroup.Add(MainMenuDialog, NUGroup.EShowPriority.HideOnly);
            _mainMenuUIGroup.Add(InfoPanel, NUGroup.EShowPriority.HideOnly);
            _mainMenuUIGroup.Show(false);
        }
    }

    /// <summary>
    /// Runs at the end of every OnEnter method except the main menu one, which calls it before
    /// showing its group. It shows the load screen and initializes tooltips.
    /// </summary>
    public void Init()
    {
        NUScreenLoader.Instance.ShowLoadScreen();
        ToolTipManager.Init();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Does nothing when there is no manager, so calling it cannot create one. The panel is visible
    /// only if Game.IsPaused is already true. With countdown set, the main panel is swapped for the
    /// countdown panel and three seconds are loaded, which CheckCountDownPanel then counts down.
    /// Without it, any running countdown is cancelled by setting the time to zero.
    /// </summary>
    public static void ShowPause(bool countdown = false)
    {
        if (IsAlive)
        {
            // The caption depends on whether an action scene is running.
            instance.PausePanel.SetText(Game.IsAction ? "Tactical pause".Localize() : "Pause".Localize());
            instance.PausePanel.mainPanel.SetActive(!countdown);
            instance.PausePanel.countdownPanel.SetActive(countdown);
            instance.PausePanel.Show(Game.IsPaused);

            if (countdown)
                instance._countdownTime = 3f;
            else
            {
                instance.PausePanel.countdownPanel.SetActive(false);
                instance._countdownTime = 0f;
            }
        }
    }

    public void UpdateEventPanel(bool forceRebuild = false)
    {
        // Returns early when the top panel has not been created yet, so that refreshing events
        // never builds it.
        if (_nuPanelTop == null) return;
        PanelTop.UpdateEventsPanel(forceRebuild);
    }

    /// <summary>
    /// Advances only the balloon manager. Timers and tooltips are advanced in UpdateManager.
    /// </summary>
    public void EarlyUpdate(float dt)
    {
        BaloonManager.Update(dt);
    }

    /// <summary>
    /// Shows at most one queued message per call, and only while InfoDialog is not active. A
    /// message flagged useNotesDialog still waits on InfoDialog's state, even though it opens
    /// NotesDialog.
    /// </summary>
    void CheckInfoDialogMessageList()
    {
        if (InfoDialog.IsActive == false)
        {
            Message msg = messagePool.GetNext();

            if (msg != null)
            {
                if (msg.useNotesDialog)
                    NotesDialog.Show(msg);
                else
                    InfoDialog.Show(msg);
            }
        }
    }

    /// <summary>
    /// Queued messages are handled first, then listeners flagged by UpdateUI, then money. Timers
    /// and tooltips advance by Game.RealDeltaTime, while the countdown uses the dt argument. The
    /// countdown runs only in action scenes, so a countdown started anywhere else does not advance.
    /// </summary>
    public void UpdateManager(float dt)
    {
        CheckInfoDialogMessageList();

        UpdateSubscribedUI();
        UpdatePlayerMoney();

        UITimerManager.Update(Game.RealDeltaTime);
        ToolTipManager.Update(Game.RealDeltaTime);

        if (Game.IsAction)
            CheckCountDownPanel(dt);
    }

    /// <summary>
    /// Worked example starting from 3: after one 0.016 step the time is 2.984, which rounds up to
    /// 3. That differs from the stored 0, so "3" is shown. Near 1.99 the display becomes "2". When
    /// the time drops to -0.01, ceil gives 0 and Max clamps it to 0, so the panel hides, the game
    /// resumes and the outer test stops further work.
    /// </summary>
    void CheckCountDownPanel(float dt)
    {
        if (_countdownTime > 0f)
        {
            _countdownTime -= dt;
            int countdown = Mathf.Max(0, Mathf.CeilToInt(_countdownTime));

            // The panel is touched, and Resume is called, only when the whole-second value
            // changes or reaches 0. Game.Resume therefore fires once, on the frame it becomes 0.
            if (countdown != _countdown || countdown == 0)
            {
                _countdown = countdown;

                PausePanel.countdownPanel.SetActive(_countdown > 0);
                PausePanel.countdownText.text = _countdown.ToString();

                if (_countdown == 0)
                    Game.Resume();
            }
        }
    }

    /// <summary>
    /// Switches the whole manager GameObject, including every panel under it, on or off together
    /// with ShowUI.
    /// </summary>
    public void ShowUIToggle()
    {
        ShowUI = !ShowUI;
        gameObject.SetActive(ShowUI);
    }

    /// <summary>
    /// Returns true when there is no node manager, and also whenever the player's current node is a
    /// town. Only away from a town is spaceToUse compared with the train's free space. For example,
    /// loading 5 with 3 free queues a message and returns false, while 3 with 3 free passes.
    /// </summary>
    public bool IsTrainHaveCargoSpace(int spaceToUse)
    {
        if (Game.wmNodeManager == null) return true;

        if (Game.wmNodeManager.GetTown(Game.player.CurrentNodeId) == null)
        {
            int freeCargoSpace = Train.userTrain.FreeCargoSpace;

            if (spaceToUse > freeCargoSpace)
            {
                string msg = "There is not enough free cargo space in the train.".Localize();
                // The placeholders are replaced after localization, so translated text must keep
                // {spaceToUse} and {freeCargoSpace} unchanged.
                msg += "\n" + "Trying to load {spaceToUse} items, having {freeCargoSpace} free space only.".Localize();                
                msg = msg.Replace("{spaceToUse}", spaceToUse.ToString(string.Empty).SetColor(UIHelper.ClrHighlight));
                msg = msg.Replace("{freeCargoSpace}", freeCargoSpace.ToString(string.Empty).SetColor(UIHelper.ClrHighlight));

                messagePool.AddMessage("Cargo Space".Localize(), msg, "Continue".Localize(), "Not enough room".Localize());
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// An empty or null list returns early, so data[0] further down always exists.
    /// </summary>
    public void ShowMoveAlert(List<Character> data)
    {
        if (data == null || data.Count == 0) return;
        
        string names = string.Empty;

        // Builds the names one per line. For A, B, C the result is "\nA,\nB\n and C", for two
        // names "\nA\n and B", and for one name "\nA".
        for (int i = 0; i < data.Count; i++)
        {                     
            string name = UIHelper.LocalizedPersonName(data[i].Name).SetColor("#99DD99");

            if (i == data.Count - 1 && data.Count > 1)
                names += "\n " + "and".Localize() + " " + name;
            else
                names += (i == 0 ? "\n" : ",\n") + name;
        }

        // With one character the wording depends on whether it is player-owned (teammate or
        // passenger). With more than one, the general text replaces it.
        string first = data[0].IsOwnedByPlayer ? "There is no space in the train for teammate.".Localize() : "There is no space in the train for passenger.".Localize();
        
        if (data.Count > 1)
            first = "There is not enough space in the train.".Localize();

        string fillThe = first + "\n" + "{names} moved to station platform.".Localize();
        // {names} is substituted after localization, so translations must keep that placeholder.
        fillThe = fillThe.Replace("{names}", names);
        
        messagePool.AddMessage("Attention".Localize(), fillThe, "Continue".Localize(), null);
    }

    /// <summary>
    /// A null service or one with zero MaxEntities queues a "no hospital" message. Otherwise the
    /// person is passed to the hospital dialog.
    /// </summary>
    public void OnPersonHeal(CharacterHealService service, Person person)
    {
        if (service == null || service.MaxEntities == 0)
        {
            Message msg = new Message();
            msg.caption = "Healing".Localize();
            msg.text.Add("Sorry, there is no hospital in this town.".Localize());
            msg.buttonYesText = "Continue".Localize();

            messagePool.AddMessage(msg);
        }
        else
            HospitalDialog.HealPerson(service, person);
    }

    /// <summary>
    /// This alert and the two coal alerts call InfoDialog.Show directly instead of queueing through
    /// messagePool.
    /// </summary>
    public void ShowHeroInHospitalAlert()
    {
        InfoDialog.Show(
            "Attention".Localize(),
            null,
            "You cannot do this while Hero is on medical treatment.".Localize(),
            "Continue".Localize(),
            null,
            null,
            null);
    }

    public void ShowNoTenderForCoalAlert()
    {
        InfoDialog.Show(
            "Attention".Localize(),
            null,
            "There is no tender to buy coal.".Localize(),
            "Continue".Localize(),
            null,
            null,
            null);
    }

    public void ShowNoRoomForCoalAlert()
    {
        InfoDialog.Show(
            "Attention".Localize(),
            null,
            "There is no room for coal - your tender is full.".Localize(),
            "Continue".Localize(),
            null,
            null,
            null);
    }

    #region OnEnter/OnLeave

    /// <summary>
    /// The info panel is hidden only if it already exists, so entering the menu does not create it.
    /// The world map root is switched off before the menu group is shown.
    /// </summary>
    public void OnEnterMainMenu()
    {
        if (_nuInfoPanel != null)
            _nuInfoPanel.Show(false);

        NUWorldMapRoot.gameObject.SetActive(false);

        Init();

        _mainMenuUIGroup.Show();

        NUCreditsOver.Hide();
    }

    /// <summary>
    /// Hides the menu group, then clears tooltips and balloons through Fini.
    /// </summary>
    public void OnLeaveMainMenu()
    {
        _mainMenuUIGroup.Show(false);

        Fini();
    }

    /// <summary>
    /// Shows the group before activating the world map root. It then refreshes the top panel, train
    /// info and events, and calls Init last.
    /// </summary>
    public void OnEnterWorldMap()
    {
        NUWatermark.Show();

        _worldMapUIGroup.Show();

        NUWorldMapRoot.gameObject.SetActive(true);
        PanelTop.OnEnterScene();
        PanelTrainInfo.UpdateInfo();
        PanelTop.ShowEventsPanel();

        Init();
    }

    /// <summary>
    /// Besides hiding the group and the map root, this deletes every balloon object under
    /// NUBalloonRoot before Fini clears the balloon manager.
    /// </summary>
    public void OnLeaveWorldMap()
    {
        _worldMapUIGroup.Show(false);

        NUWorldMapRoot.gameObject.SetActive(false);

        NUBalloonRoot.transform.DeleteAllChildren();

        Fini();
    }

    public void OnEnterStation()
    {
        NUWatermark.Show();
        _stationUIGroup.Show();

        PanelTop.OnEnterScene();
        PanelTrainInfo.UpdateInfo();

        Init();
    }

    public void OnLeaveStation()
    {
        _stationUIGroup.Show(false);

        NUBalloonRoot.transform.DeleteAllChildren();

        Fini();
    }

    /// <summary>
    /// Binds the control panel to the player's train each time the scene is entered.
    /// </summary>
    public void OnEnterActionScene()
    {
        NUWatermark.Show();

        _actionSceneUIGroup.Show();

        NUWorldMapRoot.gameObject.SetActive(false);
        TrainControlPanel.Init(Train.userTrain);

        Init();
    }

    public void OnLeaveActionScene()
    {
        _actionSceneUIGroup.Show(false);

        NUBalloonRoot.transform.DeleteAllChildren();

        Fini();
    }

    #endregion

    /// <summary>
    /// Clears only tooltips and balloons. The OnLeave methods call it.
    /// </summary>
    public void Fini()
    {
        ToolTipManager.Clear();
        BaloonManager.Clear();
    }

    /// <summary>
    /// Does more than Fini: it also clears the info panel, creating it if needed, and the timer
    /// manager.
    /// </summary>
    public void Clear()
    {
        InfoPanel.Clear();

        ToolTipManager.Clear();
        UITimerManager.Clear();
        BaloonManager.Clear();
    }

    /// <summary>
    /// Climbs to the ancestor directly under NURoot, or to the scene-level root, and returns that
    /// ancestor's sibling index. For NURoot/Dialog/Button/Icon, passing Icon returns Dialog's
    /// index. A null transform returns 0. NURoot is checked only when a manager exists, so this
    /// never creates one.
    /// </summary>
    public static int GetSiblingRootIndex(Transform transform)
    {
        Transform parent = transform;

        while (parent != null)
        {
            if (parent.parent == null || (IsAlive && parent.parent == instance.NURoot))
                break;

            parent = parent.parent;
        }

        return parent != null ? parent.GetSiblingIndex() : 0;
    }

    /// <summary>
    /// Only sets a flag. Listeners hear about it on the next UpdateManager call, once however many
    /// times this was called.
    /// </summary>
    public void UpdateUI()
    {
        _updateUI = true;
    }

    /// <summary>
    /// A listener that is already registered is not added again, and a warning is logged.
    /// </summary>
    public void SubscribeForUpdate(IEventUpdateable listener)
    {
        if (!_listeners.Contains(listener))
        {
            _listeners.Add(listener);
        }
        else
        {
            Debug.LogWarning("[UIManager] :: Multiple subscribe for " + listener);
        }
    }

    /// <summary>
    /// Removing a listener that was never registered only logs a warning.
    /// </summary>
    public void UnSubscribeForUpdate(IEventUpdateable listener)
    {
        if (_listeners.Contains(listener))
        {
            _listeners.Remove(listener);
        }
        else
        {
            Debug.LogWarning("[UIManager] :: Listener " + listener + " is not registered!");
        }

    }


    private bool _updateUI = false;
    
    /// <summary>
    /// Listeners are called in subscription order. Because the list is enumerated with foreach, a
    /// listener must not subscribe or unsubscribe during OnEventUpdate, or List enumeration throws.
    /// </summary>
    private void UpdateSubscribedUI()
    {
        if (_updateUI)
        {
            foreach (var listener in _listeners)
            {
                listener.OnEventUpdate();
            }
            _updateUI = false;
        }
    }

    /// <summary>
    /// Reading PanelTop here creates the top panel if it does not exist yet.
    /// </summary>
    private void UpdatePlayerMoney()
    {
        if (Game.IsWorldMap || Game.IsStation)
            PanelTop.CheckPlayerMoney();
    }

    /// <summary>
    /// Only the tooltip manager gets an explicit Destroy call. The other managers just lose their
    /// references.
    /// </summary>
    private void OnDestroy()
    {
        if (BaloonManager != null)
            BaloonManager = null;

        if (UITimerManager != null)
            UITimerManager = null;

        if (ToolTipManager != null)
        {
            ToolTipManager.Destroy();
            ToolTipManager = null;
        }

        if (HintManager != null)
            HintManager = null;
    }

    #endregion
}
