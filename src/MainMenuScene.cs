/*
 * Runs the main menu scene. Awake connects each assigned button to its click handler and resets
 * game state for the menu. It can also queue save warnings and the change log, builds the version
 * label and sets which buttons are shown. On the first entry, start-screen logos play: Update
 * advances a fade timer through CheckIsFirstStart, and any key or mouse input in OnGUI cancels it.
 * When the sequence ends, banners appear and Game.isEntryStart is cleared so the logos do not
 * replay. _updateButtons rebuilds button visibility and the session summary after dialogs close
 * and on language change.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class MainMenuScene : MonoBehaviour, ILocalized
{
    public ChangeLogManager changeLogManager;
    public GameObject logoRootGO;
    public GameObject bannerSystem;
    public GameObject bannerRoot;
    public Image logoImage;
    public Text version;
    public Image sceneScreenShot;

    [Header("UI buttons")]
    public Button continueButton;
    public Button newGameButton;
    public Button loadButton;
    public Button dlcButton;
    public Button optionsButton;
    public Button scoreButton;
    public Button creditsButton;
    public Button exitButton;
    public Button twitterButton;
    public Button vkButton;
    public Button facebookButton;

    public GameObject bannersGo;
    public Text sessionInfo;



    /// <summary>
    /// Scene of a still-running session; when non-empty, Continue loads it directly instead of
    /// reading a save.
    /// </summary>
    public static string GameSceneName { get; set; }
    /// <summary>
    /// Static so other code can tell whether start logos are showing; set in Awake and cleared when
    /// the sequence ends.
    /// </summary>
    public static bool IsLogoVisible { get { return _isLogoVisible; } }

    /// <summary>
    /// Static, so the loader and its place in the logo list outlive this scene instance.
    /// </summary>
    private static StartScreenLoader _startScreenLoader;
    private static bool _isLogoVisible;

    private StartScreenLoader StartScreenLoader { get { return _startScreenLoader ?? (_startScreenLoader = new StartScreenLoader()); } }

    private Timer _timer;
    private Timer ShowLogoTimer { get { return _timer ?? (_timer = new Timer(StartScreenLoader.showLogoTime, false)); } }

    /// <summary>
    /// Once true, the next finished timer step ends the logo sequence instead of showing another
    /// logo.
    /// </summary>
    private bool _skipLogo;

    /// <summary>
    /// Calling LocalizationChanged right after registering makes the VK button and session text
    /// match the current language before the first frame.
    /// </summary>
    public void Start()
    {
        Game.Instance.OnNewSceneLoad();
        LocalizationHelper.RegisterLocalized(this);
        LocalizationChanged();
        UIManager.instance.OnEnterMainMenu();
    }

    public void OnDestroy()
    {
        // Skips the leave call when UIManager is no longer alive.
        if (UIManager.IsAlive)
        {
            UIManager.instance.OnLeaveMainMenu();
        }
        LocalizationHelper.UnregisterLocalized(this);
    }

    /// <summary>
    /// Clearing listeners before adding one leaves exactly this scene's handler on each button; a
    /// missing button only logs a warning, and the remaining buttons are still wired.
    /// </summary>
    public void Awake()
    {
        Game.LaunchChecks();
        LocalizationHelper.Get("Ok", ELCategory.GameLogic);

        if (continueButton != null)
        {
            continueButton.onClick.RemoveAllListeners();
            continueButton.onClick.AddListener(OnClickContinue);
        }
        else Debug.LogWarning("continueButton is not set!");

        if (newGameButton != null)
        {
            newGameButton.onClick.RemoveAllListeners();
            newGameButton.onClick.AddListener(OnClickNewGame);
        }
        else Debug.LogWarning("newGameButton is not set!");

        if (loadButton != null)
        {
            loadButton.onClick.RemoveAllListeners();
            loadButton.onClick.AddListener(OnClickLoadGame);
        }
        else Debug.LogWarning("loadButton is not set!");

        if (dlcButton != null)
        {
            dlcButton.onClick.RemoveAllListeners();
            dlcButton.onClick.AddListener(OnClickDLC);
        }
        else Debug.LogWarning("dlcButton is not set!");

        if (optionsButton != null)
        {
            optionsButton.onClick.RemoveAllListeners();
            optionsButton.onClick.AddListener(OnClickOptions);
        }
        else Debug.LogWarning("optionsButton is not set!");

        if (scoreButton != null)
        {
            scoreButton.onClick.RemoveAllListeners();
            scoreButton.onClick.AddListener(OnClickScore);
        }
        else Debug.LogWarning("scoreButton is not set!");

        if (creditsButton != null)
        {
            creditsButton.onClick.RemoveAllListeners();
            creditsButton.onClick.AddListener(OnClickCredits);
        }
        else Debug.LogWarning("creditsButton is not set!");

        if (exitButton != null)
        {
            exitButton.onClick.RemoveAllListeners();
            exitButton.onClick.AddListener(OnClickExit);
        }
        else Debug.LogWarning("exitButton is not set!");

        if (twitterButton != null)
        {
            twitterButton.onClick.RemoveAllListeners();
            twitterButton.onClick.AddListener(OnClickBtnTwitter);
        }
        else Debug.LogWarning("twitterButton is not set!");

        if (vkButton != null)
        {
            vkButton.onClick.RemoveAllListeners();
            vkButton.onClick.AddListener(OnClickBtnVK);
        }
        else Debug.LogWarning("vkButton is not set!");

        if (facebookButton != null)
        {
            facebookButton.onClick.RemoveAllListeners();
            facebookButton.onClick.AddListener(OnClickBtnFaceBook);
        }
        else Debug.LogWarning("facebookButton is not set!");

        /////////////

        Game.SceneType = ESceneType.MainMenu;
        Game.ResumeTime();
        Game.Create();

        Game.Instance.currentScene = null;

        // Logos count as visible as soon as the loader holds at least one, before any is drawn.
        _isLogoVisible = StartScreenLoader.ScreenLogosCount > 0;

        // Save checks run only on the first menu entry and not under unit tests; any returned
        // messages go to the UI message pool.
        if (!Game.IsUnitTestRunning)
        {
            if (Game.isEntryStart)
            {
                List<Message> messages = SaveGameProvider.CheckSaves();
                if (messages != null)
                {
                    UIManager.messagePool.AddMessages(messages);
                }
            }
        }

        if (changeLogManager != null && changeLogManager.Enabled)
        {
            changeLogManager.CallChangeLog();
        }
        // Called with dt = 0, so the timer does not advance and the first logo, if any, is put on
        // screen straight away on the first entry; later entries end the sequence at once.
        _skipLogo = !Game.isEntryStart;
        CheckIsFirstStart();

        int currentYear = DateTime.Now.Year;
        // An earlier clock year is raised to the lower bound; later years pass unchanged because
        // the upper bound is the year itself.
        currentYear = Mathf.Clamp(currentYear, 2016, currentYear);

        var modifiers = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context;

        var stringBuilder = new StringBuilder();

        stringBuilder.Append(modifiers.txtCopyright);
        stringBuilder.Replace("{currentYear}", currentYear.ToString());
        stringBuilder.Append(" v" + modifiers.txtVersion);
        stringBuilder.Append("." + GameHelper.SvnRevision);

        if (modifiers.enableTE)
        {
            stringBuilder.Append(", " + modifiers.txtTrainiumEdition);
        }
       
        version.text = stringBuilder.ToString();

        sceneScreenShot.transform.parent.gameObject.SetActive(false);

        _updateButtons();
        Game.soundManager.Init();

        if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.worldMapTest)
        {
            WorldMapSwitcher.Instance.HideWorldMapGo();
        }
    }

    public void Update()
    {
        // After the sequence ends, CheckIsFirstStart clears this flag, so per-frame logo work
        // stops.
        if (Game.isEntryStart)
        {
            CheckIsFirstStart(Time.deltaTime);
        }
    }

    public void OnGUI()
    {
        Event currentEvent = Event.current;
        GameKeysHandler.HandleKeys(currentEvent);

        // skip the screen logo on any key or mouse input

        if (ShowLogoTimer.Enable)
        {
            // Turning the timer off makes the next CheckIsFirstStart call skip the fade and, with
            // _skipLogo set, end the sequence; returning stops this event from being handled
            // further here.
            if ((currentEvent.isKey) || (currentEvent.isMouse))
            {
                _skipLogo = true;
                ShowLogoTimer.Enable = false;
                return;
            }
        }
        // ---------

        if ((currentEvent != null) && (currentEvent.isKey) && (currentEvent.type != EventType.KeyUp))
        {
            if (currentEvent.keyCode == BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.escapeButton)
            {
            }
        }
    }

    public void OnClickContinue()
    {
        // A live session takes priority over saves; clearing the name stops a second click from
        // reloading it.
        if (!string.IsNullOrEmpty(GameSceneName))
        {
            NUScreenLoader.LoadScene(GameSceneName);
            GameSceneName = null;
        }
        else
        {
            SaveGameProvider.Slot slot = _continueSlot();

            if (slot != null)
            {
                Game.LoadGame(slot);
            }
        }
    }

    public void OnClickNewGame()
    {
        UIManager.instance.NewGameDialog3.Show();
    }

    public void OnClickLoadGame()
    {
        // Refreshes the buttons on close so Continue and Load reflect any save changes made in the
        // dialog.
        UIManager.instance.SaveLoadDialog.Show(NUSaveLoadDialog2.EMode.Load, (bool result, int value) =>
            {
                _updateButtons();
            });
    }

    public void OnClickDLC()
    {
        // Victory saves always count, and DLC1 victory saves count only with DLC2 enabled. With
        // none, an info dialog explains why; otherwise the dialog opens in continue-from-victory
        // mode.
        List<SaveGameProvider.Slot> slots = SaveGameProvider.FindSlots(null, ESaveType.Victory);

        if (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableDLC2)
        {
            slots.AddRange(SaveGameProvider.FindSlots(null, ESaveType.DLC1Victory));
        }

        if (slots.Count == 0)
        {
            UIManager.instance.InfoDialog.Show("DLC Information".Localize(ELCategory.DLC1),
                                        null,
                                        "No_Victory_Files_Found".Localize(ELCategory.DLC1),
                                        "Continue".Localize(ELCategory.GameLogic),
                                        null,
                                        null,
                                        null);
        }
        else
        {
            UIManager.instance.SaveLoadDialog.Show(NUSaveLoadDialog2.EMode.ContinueFromVictory, (result, value) =>
                {
                    _updateButtons();
                });
        }
    }

    public void OnClickOptions()
    {
        UIManager.instance.GameOptionsDialog2.Show(-1);
    }

    public void OnClickScore()
    {
        UIManager.instance.ScoreDialog.Show();
    }

    public void OnClickCredits()
    {
        UIManager.instance.Credits.Show(true);
    }

    public void OnClickExit()
    {
        Game.Exit();
    }

    /// <summary>
    /// Shows the logo and starts the timer, which CheckIsFirstStart then advances.
    /// </summary>
    private void SetLogoScreenContent(ScreenLogo screenLogo)
    {
        logoRootGO.SetActive(true);
        logoImage.sprite = screenLogo.sprite;
        ShowLogoTimer.Enable = true;
    }

    /// <summary>
    /// Only alpha changes, read from the loader's curve at the timer's progress, so the logo's tint
    /// is kept.
    /// </summary>
    private void UpdateLogoScreen(float progress)
    {
        Color color = logoImage.color;
        color.a = StartScreenLoader.animationCurveLogo.Evaluate(progress);
        logoImage.color = color;
    }

    /// <summary>
    /// Returns the newer of the menu/crash and current saves by write time. The menu save wins a
    /// tie or when no current save exists; for example, menu written at 10 and current at 12 yields
    /// current. A slot failing IsCorrectSaveData gives null. The search is limited to the current
    /// game guid only under the visibleGameSessions debug flag.
    /// </summary>
    private SaveGameProvider.Slot _continueSlot()
    {
        string guid = BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.visibleGameSessions ? Options.CurrentGameGuid : null;

        SaveGameProvider.Slot menu = SaveGameProvider.FindSlot(guid, ESaveType.MenuAndCrash);
        SaveGameProvider.Slot current = SaveGameProvider.FindSlot(guid, ESaveType.Current);
        SaveGameProvider.Slot slot = menu;

        if (slot == null || (current != null && current.FileWriteTime > slot.FileWriteTime)) slot = current;

        if (slot != null)
        {
            string error = SaveGameProvider.IsCorrectSaveData(slot.ssd);

            if (error != null)
            {
                slot = null;
            }
        }

        return slot;
    }

    /// <summary>
    /// Continue shows for a live session or for a valid, uncorrupted slot. The session line then
    /// gives mode, scene and in-game date, taken from the running game or from the save.
    /// </summary>
    private void _updateButtons()
    {
        bool isAlive = !string.IsNullOrEmpty(GameSceneName);

        SaveGameProvider.Slot slot = _continueSlot();

        bool ce = isAlive || (slot != null) && (slot.ssd != null) && (slot.corrupted == null);
        continueButton.gameObject.SetActive(ce);

        if (ce)
        {
            EGameProgress gameProgress = isAlive ? Game.Instance.GameProgress : slot.ssd.gameProgress;
            sessionInfo.text = gameProgress == EGameProgress.PlayingCampaign ? "NG_Campaign".Localize() :
                               gameProgress == EGameProgress.PlayingDLC1 ? "DLC1".Localize() : "NG_FreeGame".Localize();

            string sceneName = isAlive ? GameSceneName : slot.ssd.sceneName;

            // An empty scene name falls back to the station caption stored in the save.
            if (string.IsNullOrEmpty(sceneName))
            {
                sceneName = slot.ssd.stationCaption;
            }

            // Text from the first '(' is cut, so "Depot (2)" becomes "Depot "; a '(' at index 0
            // stays because the test needs index > 0.
            int index = sceneName.IndexOf('(');

            if (index > 0)
            {
                sceneName = sceneName.Substring(0, index);
            }

            sessionInfo.text += ", " + sceneName.Localize();

            // The save holds game time as ticks, converted back to a date here.
            DateTime date = isAlive ? Game.timeLine.Date : new DateTime(slot.ssd.gameTime);
            sessionInfo.text += ", " + UIHelper.DateToString(date);
        }
        // Load shows if a user, current or quick save exists; the checks run in that order and
        // stop at the first one found.
        SaveGameProvider.Slot slotUser = SaveGameProvider.FindSlot(null, ESaveType.User);

        if (slotUser == null)
        {
            slotUser = SaveGameProvider.FindSlot(null, ESaveType.Current);
        }
        if (slotUser == null)
        {
            slotUser = SaveGameProvider.FindSlot(null, ESaveType.Quick);
        }

        loadButton.gameObject.SetActive(slotUser != null);

        dlcButton.gameObject.SetActive(BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableDLC1);
        scoreButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Advances the timer by dt and fades the logo while it runs. Once it stops, the next logo is
    /// fetched. If there is none, or a skip was requested, the logos are hidden, Game.isEntryStart
    /// is cleared and banners follow their debug flag. Otherwise the new logo starts.
    /// </summary>
    private void CheckIsFirstStart(float dt = 0)
    {
        // logo animation
        ShowLogoTimer.Update(dt);

        if (ShowLogoTimer.Enable)
        {
            UpdateLogoScreen(ShowLogoTimer.Progress);
            return;
        }
        // ----

        var screenLogo = StartScreenLoader.NextLogo();

        if (screenLogo == null || _skipLogo == true)
        {
            _isLogoVisible = false;
            logoRootGO.SetActive(false);

            Game.isEntryStart = false;
            bannersGo.SetActive(BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.enableBanners);
        }
        else
        {
            SetLogoScreenContent(screenLogo);
        }
    }

    public void OnClickBtnTwitter()
    {
        Application.OpenURL(BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.urlTwitter);
    }

    public void OnClickBtnFaceBook()
    {
        Application.OpenURL(BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.urlFacebook);
    }

    public void OnClickBtnVK()
    {
        Application.OpenURL(BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.urlVK);
    }

    /// <summary>
    /// Runs at Start and on each language change. The VK button shows only for Russian or
    /// Ukrainian, and the buttons are rebuilt so the localized session text updates.
    /// </summary>
    public void LocalizationChanged()
    {
        if (vkButton != null)
        {
            var lang = LocalizationHelper.Language();
            vkButton.gameObject.SetActive(lang == ELLanguage.Russian || lang == ELLanguage.Ukrainian);
        }

        _updateButtons();
    }
}
