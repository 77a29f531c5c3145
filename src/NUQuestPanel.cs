/*
 * Shows a side panel that lists quests, bank operations, fees and history events. Each entry is a
 * clone of a hidden template row, kept in a map from the row's GameObject to its QItem record.
 * Game code calls UpdateInfo or OnEventUpdate to set a rebuild flag. The next Update then runs
 * RebuildPanel, which syncs the rows with the quest, bank, fee and history managers, recolors them
 * and sorts them by end date. Between rebuilds, Update refreshes deadlines and step texts on a
 * timer. Row buttons reach the callbacks, which change a row's expansion state, open dialogs, mark
 * the source item reviewed or remove the row.
 */
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUQuestPanel : NUBaseObject, IEventUpdateable, ILocalized
{
    #region construction

    /// <summary>
    /// Record for one panel row. The kind of row follows from which of qid, historyEvent,
    /// bankOperation or fee is set, and the Is* properties below test each one.
    /// </summary>
    public class QItem
    {
        public GameObject go;
        /// <summary>
        /// Expansion state applied by SetVisibility. For events and quests it is written back to
        /// the source object when the caption is clicked.
        /// </summary>
        public EventPanelItemState state;

        public string qid;
        /// <summary>
        /// Step rows cloned under this item, including OR separator rows, in the order CreateSteps
        /// made them. UpdateQuestColors and UpdateQuestTimings index into this list by walking the
        /// quest phases the same way.
        /// </summary>
        public List<GameObject> stepObjs;

        public HistoryEvent historyEvent;
        public BankOperation bankOperation;
        public Fee fee;
        public Image colorPane;
        /// <summary>
        /// Color the highlight uses. Each Add or Update method sets it together with colorPane
        /// before calling SetBlinking.
        /// </summary>
        public Color highLightCcolor;
        public NUHighlight highLight;

        /// <summary>
        /// Used only as sort keys: rows are ordered by ended, then by started.
        /// </summary>
        public System.DateTime started;
        public System.DateTime ended;

        /// <summary>
        /// Set once UpdateQuestColors has filled the reward section for a finished quest, so that
        /// work runs only once per row.
        /// </summary>
        public bool done;

        /// <summary>
        /// Reads colorPane and highLight, so both must be assigned first. The base color is taken
        /// from the pane at call time. Turning blinking off on a quest row also clears the quest's
        /// own flag, which keeps RebuildPanel from pulling the quest back in through
        /// BlinkingInPanelQuests.
        /// </summary>
        public void SetBlinking(bool on)
        {
            highLight.enabled = on;
            highLight.baseColor = colorPane.color;
            highLight.hightlightColor = highLightCcolor;

            if (!on && IsQuest)
            {
                Quest quest = Game.questManager.QuestById(qid);
                if (quest != null)
                    quest.BlinkingInPanel = false;
            }
        }

        public bool IsQuest
        {
            get
            {
                return !string.IsNullOrEmpty(qid);
            }
        }

        public bool IsBankOperation
        {
            get
            {
                return bankOperation != null;
            }
        }

        public bool IsFee
        {
            get
            {
                return fee != null;
            }
        }

        public bool IsEvent
        {
            get
            {
                return historyEvent != null;
            }
        }

        /// <summary>
        /// Orders by ended and falls back to started on a tie. Example: two rows that end on the
        /// same day but started on days 3 and 5 compare with the day-3 row first.
        /// </summary>
        public static bool operator<(QItem x, QItem y)
        {
            if (x.ended == y.ended)
                return x.started < y.started;
            return x.ended < y.ended;
        }

        public static bool operator>(QItem x, QItem y)
        {
            if (x.ended == y.ended)
                return x.started > y.started;
            return x.ended > y.ended;
        }
    }
    #endregion


    #region inspector

    public Sprite stepOn;
    public Sprite stepOff;

    /// <summary>
    /// These step colors also tint deadline labels: completeStepColor for completed,
    /// failedStepColor for failed. _setDeadline fades between failedStepColor and stepColor.
    /// </summary>
    public Color stepColor = new Color(0.8470588f, 0.8470588f, 0.8470588f, 1f);
    public Color completeStepColor = new Color(0.3215686f, 0.7921569f, 0.4431373f, 1f);
    public Color failedStepColor = new Color(0.9098039f, 0.4039216f, 0.4039216f, 1f);

    public Color buttonColorGreen = new Color(0.0f, 0.8f, 0.0f, 0.6f);
    /// <summary>
    /// The default matches buttonColorGreen. Set a different value in the inspector to make the
    /// highlight differ from the base pane color.
    /// </summary>
    public Color buttonColorGreenHi = new Color(0.0f, 0.8f, 0.0f, 0.6f);

    public Color buttonColorRed = new Color(0.8f, 0.0f, 0.0f, 0.6f);
    public Color buttonColorRedHi = new Color(0.8f, 0.0f, 0.0f, 0.6f);

    /// <summary>
    /// Base pane color for rows still running. Their highlight adds 0.5 alpha to it, which gives
    /// 0.6 with the default.
    /// </summary>
    public Color buttonColorNormal = new Color(0.7f, 0.7f, 0.5f, 0.1f);
    #endregion


    #region public

    public Animator panelAnim;
    public Toggle showHideButton;
    public Sprite leftArrows;
    public Sprite rightArrows;
    public Image showHideIcon;

    #endregion

    #region private
    /// <summary>
    /// Hidden template rows inside the panel hierarchy. Each Add method clones one next to its
    /// template. StepTemplate is relative to an item row, not to the panel.
    /// </summary>
    const string ItemTemplate = "Main/ScrollArea/Mask/VList/Item";
    const string EventTemplate = "Main/ScrollArea/Mask/VList/Event";
    const string StepTemplate = "Core/TextPanel/Content/Step";
    const string BankOpTemplate = "Main/ScrollArea/Mask/VList/BankOp";
    const string FeeTemplate = "Main/ScrollArea/Mask/VList/Fee";
    /// <summary>
    /// True only while Create runs. OnButtonShowHideToggled ignores toggle events while it is set,
    /// so setting the toggle in Awake does not write back to Options.
    /// </summary>
    static bool _inCreate = false;
    float _curTime;
    /// <summary>
    /// Starts true, so the first Update builds the panel.
    /// </summary>
    bool _needRebuild = true;
    /// <summary>
    /// Seconds between timing refreshes; the world map uses a tenth of this.
    /// </summary>
    float _nextUpdateTime = 1.0f;
    /// <summary>
    /// Keyed by the cloned row GameObject, which is what the button callbacks receive. It is
    /// created only in Create, after Instantiate returns, and Awake does not use it.
    /// </summary>
    Dictionary<GameObject, QItem> _itemMap;

    /// <summary>
    /// Adapts the QItem operators to the Comparison delegate that List.Sort needs.
    /// </summary>
    static int CompareItems(QItem a, QItem b)
    {
        if (a < b) return -1;
        if (a > b) return 1;
        return 0;
    }
    #endregion

    #region factory
    /// <summary>
    /// Loads the panel prefab, clones it under the UI root and creates the item map. Returns null
    /// if the prefab or its NUQuestPanel component is missing. _inCreate is cleared on both exit
    /// paths.
    /// </summary>
    public static NUQuestPanel Create()
    {
        _inCreate = true;
        NUQuestPanel nUQuestPanel = null;
        GameObject go = Preloader.LoadGameObject("Database/System/DialogSystem/NewGUI/NUQuestPanel");
        if (go != null)
        {
            GameObject hostGo = GameObject.Instantiate(go);
            hostGo.transform.SetParent(UIManager.instance.NURoot, false);
            nUQuestPanel = hostGo.GetComponent<NUQuestPanel>();
            if (nUQuestPanel != null)
                nUQuestPanel._itemMap = new Dictionary<GameObject, QItem>();
        }
        if (nUQuestPanel == null)
        {
            _inCreate = false;
            return null;
        }
        _inCreate = false;
        return nUQuestPanel;
    }
    #endregion

    #region monohevaior
    [UsedImplicitly]
    void Awake()
    {
        // On the world map, moves the panel's lower edge onto its bottom anchor.
        if (Game.IsWorldMap)
        {
            var rt = GetComponent<RectTransform>();
            rt.offsetMin = new Vector2(rt.offsetMin.x, 0);
        }

        // Restores the saved shown state to the toggle, the animator and the arrow icon. Show and
        // OnButtonShowHideToggled keep the same three in step.
        showHideButton.isOn = Options.QuestPanelShown;
        panelAnim.SetBool("Shown", Options.QuestPanelShown);
        showHideIcon.sprite = Options.QuestPanelShown ? leftArrows : rightArrows;

        // Both registrations are undone in OnDestroy.
        UIManager.instance.SubscribeForUpdate(this);
        LocalizationHelper.RegisterLocalized(this);
    }

    /// <summary>
    /// Always activates the object, even when on is false. The flag only drives the slide animation
    /// and is saved to Options.
    /// </summary>
    public override void Show(bool on = true)
    {
        gameObject.SetActive(true);
        Options.QuestPanelShown = on;
        showHideButton.isOn = on;
        panelAnim.SetBool("Shown", on);
        showHideIcon.sprite = on ? leftArrows : rightArrows;
    }

    /// <summary>
    /// Several calls before the next Update still lead to a single rebuild.
    /// </summary>
    public void UpdateInfo()
    {
        // update on next Update to layout begin of the end of batch
        _needRebuild = true;
    }

    /// <summary>
    /// Syncs the rows with four sources in turn: quests, bank operations, fees, then history
    /// events. Rows to drop are collected in objsForRemove and destroyed only after all the scans,
    /// because the scans iterate _itemMap. Afterwards the rows are recolored and sorted.
    /// </summary>
    private void RebuildPanel()
    {
        // sync with quest manager
        List<GameObject> objsForRemove = new List<GameObject>();
        // Blinking quests are merged into the active list without duplicates, so a finished quest
        // that still blinks is rebuilt or re-added too.
        var curTask = new List<string>(Game.questManager.ActiveQuests());
        var blinks = new List<string>(Game.questManager.BlinkingInPanelQuests());
        foreach (string blinkedQuest in blinks)
        {
            if (!curTask.Contains(blinkedQuest))
                curTask.Add(blinkedQuest);
        }

        // update quest steps
        foreach (string qid in curTask)
        {
            // is this quest already exist?
            bool done = false;
            // An existing quest row keeps its row object but has its step rows destroyed and
            // rebuilt from the quest's current phases. This pass never removes quest rows; only
            // the remove button or Clear drops them.
            foreach (KeyValuePair<GameObject, QItem> pair in _itemMap)
            {
                QItem info = pair.Value;
                if (info.IsEvent)
                    continue;
                if (info.qid != qid)
                    continue;
                done = true;
                Quest quest = Game.questManager.QuestById(qid);
                // it is ok, let's rebuild steps
                foreach (GameObject stepObj in info.stepObjs)
                    Destroy(stepObj);
                info.stepObjs = CreateSteps(pair.Key, quest);
                _itemMap[pair.Key] = info;
                break;
            }
            if (done)
                continue;
            // New rows are made only for quests in the Active, Completed or Failed state; other
            // ids are skipped.
            Quest.EState questState = Game.questManager.QuestState(qid);
            if (questState == Quest.EState.Active || questState == Quest.EState.Completed || questState == Quest.EState.Failed)
                AddQuest(qid);
        }

        // create similar bank operations dictionary
        var currentOps = Game.economyManager.bankManager.GetCurrentBankOperationList();
        // opsCheck starts with every current operation and loses each one that already has a row,
        // so what is left gets new rows. Rows whose operation is no longer listed, matched by
        // reference, are queued for removal.
        var opsCheck = new List<BankOperation>(currentOps);
        var opsList = new List<BankOperation>();
        foreach (var opItem in _itemMap)
        {
            var info = opItem.Value;
            if (!info.IsBankOperation)
                continue;

            bool done = false;
            for (var i = 0; i != currentOps.Count; i++)
            {
                var op = currentOps[i];
                if (info.bankOperation != op)
                    continue;
                done = true;
                opsCheck.Remove(op);
                break;
            }
            if (!done)
                objsForRemove.Add(opItem.Key);
        }
        foreach (var i in opsCheck)
            AddBankOperation(i);

        // create similar fee dictionary
        var currentFees = Game.economyManager.feeManager.GetFeeList();
        // Same pattern as bank operations, except that matched fee rows are refreshed through
        // UpdateFee on each rebuild.
        var feeCheck = new List<Fee>(currentFees);

        foreach (var feeItem in _itemMap)
        {
            var info = feeItem.Value;
            if (!info.IsFee)
                continue;

            bool done = false;
            foreach (var fee in currentFees)
            {
                if (fee != info.fee)
                    continue;
                done = true;
                UpdateFee(feeItem.Key, fee);
                feeCheck.Remove(fee);
            }
            if (!done)
                objsForRemove.Add(feeItem.Key);
        }
        foreach (var i in feeCheck)
        {
            AddFee(i);
        }

        // update historyEvent
        var eventList = Game.historyEventManager.EventList;
        // For each listed event, scans the event rows for one with the same guid. A row whose
        // event has an empty guid is hidden and queued for removal, and so is a matching row whose
        // event is Completed. An event with no row is added only if it is Active and IsShow. Rows
        // whose event has left the list are not removed here.
        for (int i = 0; i < eventList.Count; i++)
        {
            var ev = eventList[i];
            bool done = false;
            foreach (var pair in _itemMap.Keys)
            {
                var info = _itemMap[pair];
                if (!info.IsEvent)
                    continue;

                if (string.IsNullOrEmpty(info.historyEvent.strGuid))
                {
                    info.historyEvent.IsShow = false;
                    objsForRemove.Add(pair);
                    continue;
                }

                if (info.historyEvent.strGuid != ev.strGuid)
                    continue;
                done = true;
                if (info.historyEvent.State == HistoryEvent.EState.Completed)
                {
                    info.historyEvent.IsShow = false;
                    objsForRemove.Add(pair);
                }
                break;
            }
            if (done)
                continue;
            if (ev.State != HistoryEvent.EState.Active || !ev.IsShow)
                continue;
            AddEvent(ev);
        }
        // destroy objects
        foreach (var go in objsForRemove)
        {
            _itemMap.Remove(go);
            Destroy(go);
        }

        // Coloring comes after the removals, so only surviving rows are touched, and before Sort.
        UpdateQuestColors();
        UpdateBankOpsColors();
        UpdateEventColors();

        Sort();
    }

    /// <summary>
    /// Destroys every row and empties the map. Recreating the rows is left to the next
    /// RebuildPanel.
    /// </summary>
    private void Clear()
    {
        foreach (var item in _itemMap)
        {
            Destroy(item.Key);
        }
        _itemMap.Clear();
    }

    /// <summary>
    /// Reorders the row objects under their parent by ascending end date. Positions start at
    /// sibling index 3, so the first three children of the list keep their places. Example: rows
    /// ending on days 5, 2 and 9 get indices 4, 3 and 5.
    /// </summary>
    private void Sort()
    {
        if (_itemMap.Count == 0)
            return;

        var items = new List<QItem>(_itemMap.Values);
        items.Sort(CompareItems);
        for (int i = 0; i < items.Count; i++)
        {
            items[i].go.transform.SetSiblingIndex(i + 3);
        }
    }

    /// <param name="qid">Quest id.</param>
    void AddQuest(string qid)
    {
        // A missing quest or template ends the method with no row added.
        Quest quest = Game.questManager.QuestById(qid);
        if (quest == null)
            return;
        // find item template
        Transform root = transform.FindChild(ItemTemplate);
        if (root == null)
            return;
        // and instantiate one
        Transform newItemRoot = Instantiate(root);
        // The clone goes beside the template, under the same list parent, with its scale reset.
        newItemRoot.SetParent(root.transform.parent);
        newItemRoot.localScale = Vector3.one;
        GameObject newItemGo = newItemRoot.gameObject;
        newItemGo.SetActive(true);
        // create steps
        var qItem = new QItem
        {
            go = newItemGo,
            qid = qid,
            stepObjs = CreateSteps(newItemGo, quest)
        };
        // set title
        Text itemText = newItemRoot.FindChild("Core/TextPanel/Title/CapButton/Text").GetComponent<Text>();
        itemText.text = quest.LocalizedName;
        // and deadline
        Text deadline = newItemRoot.FindChild("Core/TextPanel/Title/Deadline").GetComponent<Text>();
        deadline.text = string.Empty;
        // event start-end
        qItem.started = GameTimeLine.startDate.AddDays(quest.timeActivated);
        if (quest.IsDone)
        {
            qItem.ended = GameTimeLine.startDate.AddDays(quest.timeDone);
        }
        else if (quest.IsActive && quest.DaysLeft > 0.0f)
        {
            qItem.ended = GameTimeLine.startDate.AddDays(quest.timeActivated + quest.DaysLeft);
        }
        else
        {
            qItem.ended = GameTimeLine.startDate.AddDays(1000000.0f);
        }

        // ExpandedInPanel chooses between Full and Expanded, so a new quest row never starts
        // Collapsed.
        qItem.state = quest.ExpandedInPanel ? EventPanelItemState.Full : EventPanelItemState.Expanded;

        Image colorPane = newItemRoot.FindChild("Core/Button/ColorPane").GetComponent<Image>();
        colorPane.color = buttonColorNormal;
        qItem.highLightCcolor = buttonColorNormal + new Color(0f, 0f, 0f, 0.5f);
        qItem.highLight = colorPane.GetComponent<NUHighlight>();
        qItem.colorPane = colorPane;

        // Runs after colorPane and highLight are set, which SetBlinking needs.
        qItem.SetBlinking(quest.BlinkingInPanel);

        _itemMap[newItemGo] = qItem;

        // Runs after the row is in the map, since SetVisibility looks it up there.
        SetVisibility(newItemGo);
    }

    /// <summary>
    /// The deadline label first shows the event's start date. UpdateEventColors later replaces it
    /// with a countdown.
    /// </summary>
    public void AddEvent(HistoryEvent historyEvent)
    {
        // find item template
        Transform root = transform.FindChild(EventTemplate);
        // and instantiate one
        Transform newItemRoot = Instantiate(root);
        newItemRoot.SetParent(root.transform.parent);
        newItemRoot.localScale = Vector3.one;
        GameObject newItemGo = newItemRoot.gameObject;
        newItemGo.SetActive(true);
        var item = new QItem
        {
            go = newItemGo,
            historyEvent = historyEvent
        };

        Text itemText = newItemRoot.FindChild("Core/TextPanel/Title/CapButton/Text").GetComponent<Text>();
        itemText.text = historyEvent.LocalizedCaption;
        Text descText = newItemRoot.FindChild("Core/TextPanel/Content/Text").GetComponent<Text>();
        descText.text = historyEvent.FutureEffectToHistory;
        Text deadline = newItemRoot.FindChild("Core/TextPanel/Title/Deadline").GetComponent<Text>();
        deadline.text = UIHelper.DateToString(historyEvent.StartDate);
        // event start-end
        item.started = historyEvent.StartDate;
        // An event whose EffectTime has zero whole days ends at GameTimeLine.JudgmentDayDate;
        // others end at their FinishDate.
        item.ended = historyEvent.EffectTime.Days == 0 ? GameTimeLine.JudgmentDayDate : historyEvent.FinishDate;


        Image icon = newItemRoot.FindChild("Core/Button/Image").GetComponent<Image>();
        icon.sprite = historyEvent.Icon;

        Image colorPane = newItemRoot.FindChild("Core/Button/ColorPane").GetComponent<Image>();
        colorPane.color = buttonColorNormal;
        item.highLightCcolor = buttonColorNormal + new Color(0f, 0f, 0f, .5f);
        item.highLight = colorPane.GetComponent<NUHighlight>();
        item.colorPane = colorPane;

        item.state = historyEvent.PanelState;
        // Unreviewed events blink until they are clicked.
        item.SetBlinking(!historyEvent.IsReviewed);

        _itemMap[newItemGo] = item;

        SetVisibility(newItemGo);
    }

    /// <summary>
    /// Removes only the first event row with the given guid and returns right after. The keys are
    /// copied so the map can change during the scan.
    /// </summary>
    public void RemoveEvent(string sguid)
    {
        List<GameObject> objs = new List<GameObject>(_itemMap.Keys);
        foreach (GameObject objRef in objs)
        {
            QItem info = _itemMap[objRef];
            if (!info.IsEvent)
                continue;
            if (info.historyEvent.strGuid != sguid)
                continue;
            _itemMap.Remove(objRef);
            Destroy(objRef);
            return;
        }
    }

    /// <summary>
    /// The row goes into the map before UpdateFee, which looks it up there to fill its text and
    /// colors.
    /// </summary>
    void AddFee(Fee fee)
    {
        // find item template
        Transform root = transform.FindChild(FeeTemplate);
        if (root == null)
            return;
        // and instantiate one
        Transform newItemRoot = Instantiate(root);
        newItemRoot.SetParent(root.transform.parent);
        newItemRoot.localScale = Vector3.one;
        GameObject newItemGo = newItemRoot.gameObject;
        newItemGo.SetActive(true);
        // create fee record
        var qItem = new QItem
        {
            go = newItemGo,
            fee = fee,
            state = EventPanelItemState.Expanded
        };
        _itemMap[newItemGo] = qItem;

        UpdateFee(newItemGo, fee);

        SetVisibility(newItemGo);
    }

    /// <summary>
    /// Called for new fee rows and on every rebuild for existing ones. Each time it resets state to
    /// Expanded and rewrites the header, colors and blinking.
    /// </summary>
    void UpdateFee(GameObject go, Fee feeObject)
    {
        var root = go.transform;
        var info = _itemMap[go];
        info.state = EventPanelItemState.Expanded;

        Text itemText = root.FindChild("Core/TextPanel/Title/CapButton/Text").GetComponent<Text>();
        // setup event header
        var hd = new StringBuilder();
        // Placeholders are replaced after localizing, so a translated template must keep the {fee}
        // and {owner} tokens.
        hd.Append("{fee} for {owner}".Localize(ELCategory.GameLogic));
        hd.Replace("{fee}", UIHelper.MoneyToString(feeObject.feeMoney, true));
        hd.Replace("{owner}", feeObject.beneficiaryName.Localize(ELCategory.Name));
        itemText.text = hd.ToString();
        // set deadline
        Text deadline = root.FindChild("Core/TextPanel/Title/Deadline").GetComponent<Text>();
        deadline.text = string.Empty;

        Image colorPane = root.FindChild("Core/Button/ColorPane").GetComponent<Image>();
        colorPane.color = buttonColorNormal;
        info.highLightCcolor = buttonColorNormal + new Color(0f, 0f, 0f, 0.5f);
        info.highLight = colorPane.GetComponent<NUHighlight>();
        info.colorPane = colorPane;

        // A reviewed fee stops blinking; OnButtonClicked sets isReviewed.
        info.SetBlinking(!feeObject.isReviewed);
    }

    /// <summary>
    /// Texts are written only once here. Later, UpdateBankOpsColors refreshes just the deadline and
    /// colors.
    /// </summary>
    void AddBankOperation(BankOperation op)
    {
        // bank operation info
        Transform root = transform.FindChild(BankOpTemplate);
        if (root == null)
            return;

        // and instantiate one
        Transform newItemRoot = Instantiate(root);
        newItemRoot.SetParent(root.transform.parent);
        newItemRoot.localScale = Vector3.one;
        GameObject newItemGo = newItemRoot.gameObject;
        newItemGo.SetActive(true);
        // create bank operation record
        var qItem = new QItem
        {
            go = newItemGo,
            bankOperation = op,
            state = EventPanelItemState.Expanded
        };

        // event start-end
        qItem.started = op.StartDate;
        qItem.ended = op.FinishDate;

        // set event header
        Text headerText = newItemRoot.FindChild("Core/TextPanel/Title/CapButton/Text").GetComponent<Text>();
        var textBuilder = new StringBuilder();
        textBuilder.Append("{type} in {bankName}".Localize(ELCategory.GameLogic));
        textBuilder.Replace("{type}", op.TypeToString.Localize(ELCategory.GameLogic));
        textBuilder.Replace("{bankName}", op.BankName.Localize(ELCategory.Name));
        headerText.text = textBuilder.ToString();

        // setup deadline
        var actionFinished = (op.FinishDate - Game.timeLine.Date).TotalDays;
        Text deadline = newItemRoot.FindChild("Core/TextPanel/Title/Deadline").GetComponent<Text>();
        deadline.text = UIHelper.DaysToString((int)actionFinished);

        // setup event description
        var descriptionRoot = newItemRoot.FindChild("Core/TextPanel/Content/Reward");
        var descriptionText = descriptionRoot.FindChild("Text").GetComponent<Text>();
        var dealType = op.TypeToString;
        var dealValue = UIHelper.MoneyToString(op.DealMoney, true);
        // Profit is negated and colored red for credits, and colored green otherwise. A credit
        // with PreconditionProfit 100 is passed on as -100.
        var dealProfit = op.PreconditionProfit * (op.IsCredit ? -1 : 1);
        var dealColor = op.IsCredit ? failedStepColor : completeStepColor;
        textBuilder = new StringBuilder();
        textBuilder.Append("{type} {sum}, income {profit}".Localize(ELCategory.GameLogic));
        textBuilder.Replace("{type}", dealType);
        textBuilder.Replace("{sum}", dealValue);
        textBuilder.Replace("{profit}", UIHelper.MoneyToStringWithSign(dealProfit, true).SetColor(dealColor));
        StringBuilder dealTermInfo = new StringBuilder();
        dealTermInfo.Append("Term: {startDate} till {finishDate}".Localize(ELCategory.GameLogic));
        dealTermInfo.Replace("{startDate}", UIHelper.DateToString(op.StartDate));
        dealTermInfo.Replace("{finishDate}", UIHelper.DateToString(op.FinishDate));
        // The description has two lines: the deal summary, then its term.
        descriptionText.text = textBuilder + System.Environment.NewLine + dealTermInfo;

        Image colorPane = newItemRoot.FindChild("Core/Button/ColorPane").GetComponent<Image>();
        colorPane.color = buttonColorNormal;
        qItem.highLightCcolor = buttonColorNormal + new Color(0f, 0f, 0f, 0.5f);
        qItem.highLight = colorPane.GetComponent<NUHighlight>();
        qItem.colorPane = colorPane;

        qItem.SetBlinking(!op.IsReviewed);

        _itemMap[newItemGo] = qItem;

        SetVisibility(newItemGo);
    }

    /// <summary>
    /// Walks the phases whose condition holds. Before every such phase after the first it adds an
    /// OR separator row, then one row per step. UpdateQuestColors and UpdateQuestTimings assume
    /// this order when indexing stepObjs. Example: two included phases with 2 and 3 steps give 6
    /// rows, with the OR at index 2.
    /// </summary>
    List<GameObject> CreateSteps(GameObject itemObj, Quest quest)
    {
        var result = new List<GameObject>();
        Transform root = itemObj.transform;

        bool ok = true;
        int phaseIndex = 0;

        foreach (QuestPhase phase in quest.CurrentPhases)
        {
            if (!phase.condition.IsOk)
                continue;

            // OR phase?
            if (phaseIndex > 0)
            {
                // create a special step
                Transform proto = root.FindChild(StepTemplate);
                Transform newStep = Instantiate(proto);
                newStep.SetParent(proto.transform.parent);
                newStep.localScale = Vector3.one;
                GameObject newStepGo = newStep.gameObject;
                newStepGo.SetActive(true);
                result.Add(newStepGo);

                SetOR(newStepGo);
            }

            var steps = phase.steps;
            for (int i = 0; i < steps.Count; i++)
            {
                QuestStep step = steps[i];
                // create step
                Transform proto = root.FindChild(StepTemplate);
                Transform newStep = Instantiate(proto);
                newStep.SetParent(proto.transform.parent);
                newStep.localScale = Vector3.one;
                GameObject newStepGo = newStep.gameObject;
                newStepGo.SetActive(true);
                result.Add(newStepGo);
                // set text
                Text text = newStepGo.transform.FindChild("Text").GetComponent<Text>();
                text.text = quest.ApplyLocalizeDictionary(step.ToString());

                // Here ok is threaded through every step of every phase, so all steps after the
                // first unfinished one start off. UpdateQuestColors then recolors them by phase
                // type.
                ok = SetStepColor(ok, quest, step, newStepGo, phase);
            }

            phaseIndex++;
        }
        return result;
    }

    /// <summary>
    /// Returns the running flag after folding in this step. It stays true only while every step so
    /// far is done or belongs to a completed phase. Example: steps that are done, not done, done
    /// show as on, off, off.
    /// </summary>
    bool SetStepColor(bool ok, Quest quest, QuestStep step, GameObject stepObj, QuestPhase phase)
    {
        ok &= phase.completed || step.IsOk;

        Image icon = stepObj.transform.FindChild("Icon").GetComponent<Image>();
        icon.sprite = ok ? stepOn : stepOff;
        icon.color = ok ? completeStepColor : stepColor;
        Text text = stepObj.transform.FindChild("Text").GetComponent<Text>();
        text.color = ok ? completeStepColor : stepColor;

        return ok;
    }

    /// <summary>
    /// Turns a cloned step row into a separator: the icon is hidden and the text is a highlighted,
    /// localized OR.
    /// </summary>
    void SetOR(GameObject stepObj)
    {
        stepObj.transform.FindChild("Icon").gameObject.SetActive(false);
        Text text = stepObj.transform.FindChild("Text").GetComponent<Text>();
        text.color = UIHelper.ClrHighlight;
        text.text = "OR".Localize(ELCategory.Quest);
    }
    #endregion

    #region monobehaviour
    [UsedImplicitly]
    void Update()
    {
        // The refresh runs once the timer passes the interval (0.1 s on the world map with the
        // default 1.0), or at once when a rebuild is pending. Either way the timer restarts.
        _curTime += Time.deltaTime;

        var delta = Game.IsWorldMap ? _nextUpdateTime / 10.0f : _nextUpdateTime;
        if (_curTime > delta || _needRebuild)
        {
            _curTime = 0;
            if (_needRebuild)
            {
                RebuildPanel();
                UpdateQuestColors();
                _needRebuild = false;
            }
            // Deadline labels and waiting step texts refresh on every tick, not only on rebuilds.
            UpdateQuestTimings();
        }
    }

    /// <summary>
    /// Sets pane colors by outcome. The first time a quest is done, it also fills the quest's
    /// reward section and starts it blinking. Then it recolors the step rows, walking the phases
    /// the same way CreateSteps laid them out. The keys are copied first because entries are
    /// written back during the loop.
    /// </summary>
    void UpdateQuestColors()
    {
        var objs = new List<GameObject>(_itemMap.Keys);
        foreach (var obj in objs)
        {
            var info = _itemMap[obj];
            if (!info.IsQuest)
                continue;

            Quest quest = Game.questManager.QuestById(info.qid);
            if (quest == null)
                continue;
            bool newDone = false;
            if (quest.IsCompleted)
            {
                info.colorPane.color = buttonColorGreen;
                info.highLightCcolor = buttonColorGreenHi;
            }
            else if (quest.IsFailed)
            {
                info.colorPane.color = buttonColorRed;
                info.highLightCcolor = buttonColorRedHi;
            }
            else
            {
                info.colorPane.color = buttonColorNormal;
                info.highLightCcolor = buttonColorNormal + new Color(0f, 0f, 0f, 0.5f);
            }

            // The reward block is moved to the last child so it sits below the steps, then shown.
            if (!info.done && quest.IsDone)
            {
                Transform rews = obj.transform.FindChild("Core/TextPanel/Content/Reward");
                var rewText = rews.FindChild("Text").GetComponent<Text>();
                rews.SetSiblingIndex(rews.parent.childCount - 1);
                rews.gameObject.SetActive(true);
                string txt = null;
                // Completed quests with rewards show reward text. Other done quests with fee
                // entries show fine text. A custom actionText replaces the default heading and
                // list.
                if (quest.State == Quest.EState.Completed && quest.reward.rewardList.Count > 0)
                {
                    // build reward text
                    txt = string.IsNullOrEmpty(quest.reward.actionText) ?
                        ("You have been rewarded with the following:".Localize(ELCategory.Quest)
                            + '\n' + quest.reward.Text(quest)) : quest.reward.actionText.Localize(ELCategory.Quest);
                }
                else if (quest.State != Quest.EState.Completed && quest.fee.rewardList.Count > 0)
                {
                    // build fee text
                    txt = string.IsNullOrEmpty(quest.fee.actionText) ?
                        ("You have been fined with the following:".Localize(ELCategory.Quest)
                            + '\n' + quest.fee.Text(quest)) : quest.fee.actionText.Localize(ELCategory.Quest);
                }
                if (txt != null)
                {
                    // A leading newline separates the block. Trailing newlines are all trimmed, so
                    // text ending in two newlines loses both.
                    rewText.text = '\n' + txt;
                    if (rewText.text.EndsWith("\n"))
                        rewText.text = rewText.text.TrimEnd('\n');
                }
                else
                {
                    rewText.text = string.Empty;
                }
                info.done = true;
                newDone = true;
                // Starts a blink that stays on the quest until the player clicks or removes the
                // row.
                quest.BlinkingInPanel = true;
            }

            info.SetBlinking(quest.BlinkingInPanel);

            // phaseIndexBase counts the step rows consumed so far. Once any row has been passed,
            // it also skips the OR row before each later phase, matching the layout from
            // CreateSteps.
            int phaseIndexBase = 0;
            foreach (QuestPhase phase in quest.CurrentPhases)
            {
                if (!phase.condition.IsOk)
                    continue;

                // OR phase?
                if (phaseIndexBase > 0)
                {
                    // skip OR objects
                    phaseIndexBase++;
                }

                bool ok = true;

                for (var i = 0; i != phase.steps.Count; i++)
                {
                    // If stepObjs is shorter than the phases describe, this is logged and the rest
                    // of that phase is skipped.
                    if (phaseIndexBase >= info.stepObjs.Count)
                    {
                        Debug.LogError("wrong size");
                        break;
                    }
                    // In Consecutive phases the flag chains, so later steps stay off until earlier
                    // ones are done. In other phases each step is colored on its own. The chain
                    // restarts for each phase.
                    if (phase.type == QuestPhase.EType.Consecutive)
                        ok = SetStepColor(ok, quest, phase.steps[i], info.stepObjs[phaseIndexBase], phase);
                    else
                        SetStepColor(true, quest, phase.steps[i], info.stepObjs[phaseIndexBase], phase);

                    phaseIndexBase++;
                }
            }

            _itemMap[obj] = info;
            // Reapplies visibility so the close button appears for a quest that has just become
            // done.
            if (newDone)
                SetVisibility(obj);
        }
    }

    /// <summary>
    /// Refreshes each quest row's deadline label and re-renders the text of steps that are still
    /// waiting.
    /// </summary>
    void UpdateQuestTimings()
    {
        List<GameObject> objs = new List<GameObject>(_itemMap.Keys);
        foreach (var obj in objs)
        {
            var info = _itemMap[obj];
            if (!info.IsQuest)
                continue;

            Quest quest = Game.questManager.QuestById(info.qid);
            if (quest == null)
                continue;
            Text deadline = obj.transform.FindChild("Core/TextPanel/Title/Deadline").GetComponent<Text>();
            // Completed takes precedence over overdue. An overdue or failed quest shows Failed,
            // and one with more than 0.001 days left shows a countdown. Otherwise the label is
            // blank.
            if (quest.State == Quest.EState.Completed)
            {
                deadline.text = "Completed".Localize(ELCategory.Quest);
                deadline.color = completeStepColor;
            }
            else if (quest.IsOverdue || quest.State == Quest.EState.Failed)
            {
                deadline.text = "Failed".Localize(ELCategory.Quest);
                deadline.color = failedStepColor;
            }
            else if (quest.DaysLeft > 0.001f)
            {
                var daysLeft = quest.DaysLeft;
                _setDeadline(ref deadline, daysLeft);
            }
            else
            {
                deadline.text = string.Empty;
            }

            int phaseIndexBase = 0;
            foreach (QuestPhase phase in quest.CurrentPhases)
            {
                if (!phase.condition.IsOk)
                    continue;

                // OR phase?
                if (phaseIndexBase > 0)
                {
                    phaseIndexBase++;
                }

                var steps = phase.steps;
                for (int i = 0, e = steps.Count; i != e; i++, phaseIndexBase++)
                {
                    if (phaseIndexBase >= info.stepObjs.Count)
                    {
                        Debug.LogError("wrong size");
                        break;
                    }
                    GameObject stepObj = info.stepObjs[phaseIndexBase];
                    var step = steps[i];
                    // Finished steps keep their text. Only unfinished steps with a wait time are
                    // re-rendered from step.ToString.
                    bool ok = step.IsOk;
                    if (ok)
                        continue;
                    if (step.daysToWait > 0)
                    {
                        Text text = stepObj.transform.FindChild("Text").GetComponent<Text>();
                        text.text = quest.ApplyLocalizeDictionary(step.ToString());
                    }
                    
                    // Only the first unfinished step of a Sequence phase gets its waiting text
                    // refreshed. The steps after it are not yet running, and are skipped over.
                    if (phase.type == QuestPhase.EType.Consecutive)
                    {
                        // Moves the index past the remaining steps of this phase, because break
                        // skips the loop's own increment. Example: a phase starting at row 4 with
                        // 4 steps, stopping at i = 1 (row 5), gives 5 + 3 = 8, the first row after
                        // the phase.
                        phaseIndexBase += e - i;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A running operation only has its highlight color reset and its deadline counted down. A
    /// finished one gets a red pane for credits or a green one otherwise, and its deadline label
    /// shows the colored state string.
    /// </summary>
    void UpdateBankOpsColors()
    {
        var objs = new List<GameObject>(_itemMap.Keys);
        foreach (var obj in objs)
        {
            var info = _itemMap[obj];
            if (!info.IsBankOperation)
                continue;

            var op = info.bankOperation;
            if (op.InProgress)
                info.highLightCcolor = buttonColorNormal + new Color(0f, 0f, 0f, 0.5f);
            else
            if (op.IsCredit)
            {
                info.colorPane.color = buttonColorRed;
                info.highLightCcolor = buttonColorRedHi;
            }
            else
            {
                info.colorPane.color = buttonColorGreen;
                info.highLightCcolor = buttonColorGreenHi;
            }

            Text deadline = obj.transform.FindChild("Core/TextPanel/Title/Deadline").GetComponent<Text>();
            var color = op.IsCredit ? failedStepColor : completeStepColor;
            if (op.InProgress)
            {
                // check deadline color
                var daysLeft = (float)(op.FinishDate - Game.timeLine.Date).TotalDays;
                // The red fade near the deadline applies only to credits.
                _setDeadline(ref deadline, daysLeft, op.IsCredit);
            }
            else
            {
                deadline.text = op.StateToString.SetColor(color);
            }
        }
    }

    /// <summary>
    /// Counts down to the row's ended date, then shows Ended.
    /// </summary>
    void UpdateEventColors()
    {
        var objs = new List<GameObject>(_itemMap.Keys);
        foreach (var obj in objs)
        {
            var info = _itemMap[obj];
            if (!info.IsEvent)
                continue;

            Text deadline = obj.transform.FindChild("Core/TextPanel/Title/Deadline").GetComponent<Text>();
            var now = Game.timeLine.Date;
            if (now < info.ended)
            {
                var daysLeft = (float)(info.ended - now).TotalDays;
                _setDeadline(ref deadline, daysLeft);
            }
            else
            {
                deadline.text = "Ended".Localize(ELCategory.Event);
            }
        }
    }

    /// <summary>
    /// Writes the day and hour countdown. When negativeColor is set and under 10 days remain, it
    /// blends from failedStepColor toward stepColor. Example: 4 days left gives 40 percent of the
    /// way to stepColor. 10 or more days gives plain stepColor, and 0 or less gives failedStepColor
    /// because Color.Lerp clamps.
    /// </summary>
    void _setDeadline(ref Text deadline, float daysLeft, bool negativeColor = true)
    {
        deadline.text = UIHelper.DaysHoursToString(daysLeft, 1);
        var color = stepColor;
        if (daysLeft < 10 && negativeColor)
        {
            color = Color.Lerp(failedStepColor, stepColor, daysLeft / 10);
        }
        deadline.color = color;
    }

    /// <summary>
    /// With increment set, advances the row's state: Full goes back to Expanded, and any other
    /// state moves to the next enum value. The new state is saved to the event or quest, and
    /// blinking stops. Children are then shown by state: the frame and text panel unless Collapsed,
    /// and the title spacer, deadline and content only when Full. The arrow is flipped 180 degrees
    /// when Full.
    /// </summary>
    void SetVisibility(GameObject itemObj, bool increment = false)
    {
        var info = _itemMap[itemObj];
        if (increment)
        {
            if (info.state == EventPanelItemState.Full)
                info.state = EventPanelItemState.Expanded;
            else
                info.state = (EventPanelItemState)((int)(info.state) + 1);
            if (info.IsEvent)
                info.historyEvent.PanelState = info.state;
            else if (info.IsQuest)
            {
                var quest = Game.questManager.QuestById(info.qid);
                // Quests store only whether they are Full, so any other state comes back as
                // Expanded in AddQuest.
                quest.ExpandedInPanel = (info.state == EventPanelItemState.Full);
            }
            info.SetBlinking(false);
            _itemMap[itemObj] = info;
        }

        bool isFull = info.state == EventPanelItemState.Full;
        // isCollapsed is true when the state is anything other than Collapsed.
        bool isCollapsed = info.state != EventPanelItemState.Collapsed;
        GameObject frame = itemObj.transform.FindChild("Core/Bkg").gameObject;
        GameObject panel = itemObj.transform.FindChild("Core/TextPanel").gameObject;
        GameObject title = itemObj.transform.FindChild("Core/TextPanel/Title/CapButton/Spacer").gameObject;
        GameObject deadline = itemObj.transform.FindChild("Core/TextPanel/Title/Deadline").gameObject;
        GameObject panelContent = itemObj.transform.FindChild("Core/TextPanel/Content").gameObject;
        Transform arrow = itemObj.transform.FindChild("Core/TextPanel/Title/CapButton/V");
        arrow.localRotation = Quaternion.AngleAxis(isFull ? 180 : 0, Vector3.forward);

        frame.SetActive(isCollapsed);
        panel.SetActive(isCollapsed);
        title.SetActive(isFull);
        deadline.SetActive(isFull);
        panelContent.SetActive(isFull);

        // Only event rows and done quest rows have their close button toggled. It shows whenever
        // the row is not Collapsed.
        if (info.IsEvent || info.done)
        {
            GameObject closeButton = itemObj.transform.FindChild("Core/TextPanel/Title/Buttons/ButtonClose").gameObject;
            closeButton.SetActive(isCollapsed);
        }
    }
    #endregion

    #region callbacks
    [UsedImplicitly]
    public void OnButtonClicked(GameObject go)
    {
        // Opens the dialog that fits the row's kind. That is the auction dialog for an auction
        // event (if the auction is found), the journal for other events, the quest dialog, or the
        // bank dialog. Non-auction events, bank operations and fees are marked reviewed, and then
        // the blink stops.
        QItem info = _itemMap[go];
        if (info.IsEvent)
        {
            if (info.historyEvent.Type == EHistoryEventType.Auction)
            {
                AuctionBase auction = Game.economyManager.auctionManager.GetAuctionByGuid(info.historyEvent.strGuid);
                if (auction != null)
                    UIManager.instance.AuctionSmallDialog.Show(true, auction);
            }
            else
            {
                UIManager.instance.JournalDialog.ShowSelectedHistoryEvent(info.historyEvent.strGuid);
                info.historyEvent.IsReviewed = true;
            }
        }
        else if (info.IsQuest)
        {
            UIManager.instance.QuestDialog.Show(info.qid);
        }
        else if (info.IsBankOperation)
        {
            info.bankOperation.IsReviewed = true;
            UIManager.instance.BankOpsDialog.Show(true);
        }
        else if (info.IsFee)
        {
            info.fee.isReviewed = true;
        }
        info.SetBlinking(false);
        _itemMap[go] = info;
    }

    [UsedImplicitly]
    public void OnButtonCaptionClicked(GameObject go)
    {
        // Each caption click advances the row's expansion state.
        SetVisibility(go, true);
    }

    [UsedImplicitly]
    public void OnButtonRemoveClicked(GameObject go)
    {
        // Events are kept out of later rebuilds through IsShow, and quests lose their expanded and
        // blinking flags. The row is then removed and destroyed right away.
        QItem info = _itemMap[go];
        if (info.IsEvent)
        {
            info.historyEvent.IsShow = false;
        }
        else
        {
            Quest quest = Game.questManager.QuestById(info.qid);
            if (quest != null)
            {
                quest.ExpandedInPanel = false;
                quest.BlinkingInPanel = false;
            }
        }
        _itemMap.Remove(go);
        Destroy(go);
    }

    /// <summary>
    /// Animates only. Unlike OnButtonShowHideToggled, this does not update the toggle, the icon or
    /// Options.
    /// </summary>
    public void OnButtonHideClicked()
    {
        panelAnim.SetBool("Shown", false);
    }

    /// <summary>
    /// Animates only; the toggle, icon and Options stay as they are.
    /// </summary>
    public void OnButtonShowClicked()
    {
        panelAnim.SetBool("Shown", true);
    }

    public void OnButtonShowHideToggled(bool on)
    {
        // Ignored while Create runs; see _inCreate.
        if (_inCreate) return;

        panelAnim.SetBool("Shown", on);
        showHideIcon.sprite = on ? leftArrows : rightArrows;
        Options.QuestPanelShown = on;
    }
    #endregion

    #region ILocalized implementation
    /// <summary>
    /// Destroys every row so the next rebuild recreates all texts in the new language. done flags
    /// reset with the rows, so reward texts are rebuilt too.
    /// </summary>
    public void LocalizationChanged()
    {
        Clear();
        UpdateInfo();
    }
    #endregion

    /// <summary>
    /// Uses the same deferred rebuild as UpdateInfo.
    /// </summary>
    public void OnEventUpdate()
    {
        UpdateInfo();
    }

    #region deinitialization
    [UsedImplicitly]
    void OnDestroy()
    {
        // UIManager may already be gone during shutdown, so unsubscribing is guarded by IsAlive.
        LocalizationHelper.UnregisterLocalized(this);
        if (UIManager.IsAlive)
        {
            UIManager.instance.UnSubscribeForUpdate(this);
        }
    }
    #endregion
}
