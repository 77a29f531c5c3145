/*
 * Builds a leaderboard dialog with one table and one toggle button for each score board defined in
 * the SpecialModifiers context. Awake clones a table and a button per board and wires each toggle
 * to show its own table and set the board title; sandbox boards go to the sandbox column, the rest
 * to campaign. Show and the refresh button put every table into loading and ask the leaderboard
 * manager to load; its callback hands the result to every table's Complete and clears _loading. A
 * callback given to ShowAfterGameOver is invoked on close.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NULeaderboardDialog : NUDialog<NULeaderboardDialog>, ILocalized
{
    public GameObject buttonTemplate;

    public GameObject tableTemplate;

    public VerticalLayoutGroup campaignButtons;

    public VerticalLayoutGroup sandboxButtons;

    public Text boardName;

    public Button refreshButton;

    private bool _loading;

    private Toggle _firstToggle;

    private Toggle _victoryBoardToggle;

    private DialogResultInt _callBackResult;

    /// <summary>
    /// _sections, _leaderboards and _toggleTexts are filled in the same loop, so index i in each
    /// belongs to score board i; LocalizationChanged relies on that.
    /// </summary>
    private List<GameObject> _sections = new List<GameObject>();

    private readonly List<NULeaderboard> _leaderboards = new List<NULeaderboard>();

    private List<Text> _toggleTexts = new List<Text>();

    private void Awake()
    {
        var sc = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context;
        for (var i = 0; i < sc.scoreBoards.Length; i++)
        {
            var sb = sc.scoreBoards[i];
            var table = Instantiate(this.tableTemplate).transform;
            table.localScale = Vector3.one;
            table.SetParent(tableTemplate.transform.parent);
            var tableGo = table.gameObject;
            // The table is active only while its NULeaderboard child is looked up, then hidden;
            // after that only its toggle makes it visible.
            tableGo.SetActive(true);
            _sections.Add(tableGo);
            var leaderboard = tableGo.transform.FindChild("NULeaderboard").gameObject.GetComponent<NULeaderboard>();
            this._leaderboards.Add(leaderboard);
            tableGo.SetActive(false);
            leaderboard.Init(sb.id);
            var parent = sb.sandbox ? this.sandboxButtons : this.campaignButtons;
            var button = Instantiate(this.buttonTemplate).transform;
            button.localScale = Vector3.one;
            button.SetParent(parent.transform);
            var buttonGo = button.gameObject;
            buttonGo.SetActive(true);
            var toggle = buttonGo.GetComponent<Toggle>();
            toggle.isOn = false;
            var text = buttonGo.transform.FindChild ("Text").gameObject.GetComponent<Text>();
            _toggleTexts.Add(text);
            var bName = sb.name.Localize(ELCategory.UGUI);
            text.text = bName;
            // The first board becomes the default selection; if several boards are marked
            // OnVictory, the last one is kept.
            if (_firstToggle == null)
            {
                _firstToggle = toggle;
            }

            if (sb.markType == ScoreBoard.EMarkType.OnVictory)
            {
                _victoryBoardToggle = toggle;
            }

            // A for loop variable is shared across iterations, so copying i gives each lambda its
            // own index; capturing i directly would leave every toggle using its final value.
            var index = i;
            toggle.onValueChanged.AddListener
                (
                    (toggledOn) =>
                        {
                            this._sections[index].SetActive(toggledOn);
                            if (toggledOn)
                            {
                                // Sandbox boards show the free-game label plus the board name;
                                // campaign boards show only the campaign label.
                                this.boardName.text = sb.sandbox ? "NG_FreeGame".Localize(ELCategory.UGUI) + ", " + bName : "NG_Campaign".Localize(ELCategory.UGUI);
                            }
                        }
                );
        }

        if (_firstToggle != null)
        {
            _firstToggle.isOn = true;
        }

        // The refresh button starts hidden; Update only controls whether it is interactable.
        this.refreshButton.gameObject.SetActive(false);
        LocalizationHelper.RegisterLocalized(this);
    }

    public void Show()
    {
        this._callBackResult = null;
        this.SetDialogLocalizedCaption("Leaderboard".Localize(ELCategory.GameLogic));

        foreach (var leaderboard in this._leaderboards)
        {
            // Complete(true) first syncs each table with whatever the manager already holds,
            // before a fresh load starts.
            leaderboard.Complete(true);
        }

        this.OnRefreshButtonClicked();

        this.Show(true);
    }

    public void ShowAfterGameOver(DialogResultInt callBackResult)
    {
        this.Show();
        // Set after Show because Show resets the callback to null.
        this._callBackResult = callBackResult;
        this._victoryBoardToggle.isOn = true;
    }

    public override void OnCloseAction()
    {
        base.OnCloseAction();
        // Only dialogs opened through ShowAfterGameOver report back, passing true and 0.
        if(_callBackResult != null) _callBackResult(true, 0);
    }

    [UsedImplicitly]
    private void Update()
    {
        this.refreshButton.interactable = !this._loading && SALManager.instance != null;
    }

    public void OnRefreshButtonClicked()
    {
        this._loading = true;
        foreach (var leaderboard in this._leaderboards)
        {
            leaderboard.StartLoading();
        }

        var leaderboardManager = SALManager.instance != null ? SALManager.instance.GetLeaderboardManager() : null;
        // With no manager the tables stay in loading and _loading stays true, so the refresh
        // button remains disabled.
        if (leaderboardManager != null)
        {
            leaderboardManager.Load(
                (result) =>
                    {
                        foreach (var leaderboard in this._leaderboards)
                        {
                            leaderboard.Complete(result);
                        }
                        this._loading = false;
                    });
        }
    }

    public void LocalizationChanged()
    {
        this.SetDialogLocalizedCaption("Leaderboard".Localize(ELCategory.GameLogic));
        var sc = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context;
        for (var i = 0; i < sc.scoreBoards.Length; i++)
        {
            var sb = sc.scoreBoards[i];
            var text = _toggleTexts[i];
            text.text = sb.name.Localize(ELCategory.UGUI);
        }
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
        LocalizationHelper.UnregisterLocalized(this);
    }
}
