/*
 * Shows a Unity UI list of collapsible entries for quests, history events, bank operations, fees
 * and announcements. Each entry is cloned from itemTemplate and recorded in _itemMap, keyed by its
 * clone, with a QItem holding its source object. RebuildPanel checks the map against the game
 * managers for each kind enabled in allowedEvents. It collects entries whose source is gone, adds
 * entries for new sources and refreshes existing ones, then destroys what it collected, updates
 * time texts and colours, reorders siblings and updates blinking. The Toggle and button callbacks
 * write expansion and review state back into the source objects, so that state outlives rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

// Quest+Event+Bank event panel in GameUI
public class NUEventPanel : NUBaseComponent
{
    /// <summary>
    /// Each value is its own bit, so kinds can be combined, for example Quests | Fees = 9.
    /// RebuildPanel tests each bit with &amp; separately.
    /// </summary>
    [Flags]
    public enum EEventType { Quests = 1, Events = 2, BankOps = 4, Fees = 8, Announcements = 16 }

    /// <summary>
    /// A kind whose bit is clear is skipped entirely by RebuildPanel: none of its entries are
    /// added, refreshed or collected for removal.
    /// </summary>
    [EnumFlag]
    public EEventType allowedEvents;
    /// <summary>
    /// Clones of this template need the children Caption/Text, Caption/ShrText, Caption/Deadline,
    /// Caption/Buttons/ButtonClose, Caption/Buttons/ButtonInfo, Content/LeftPart/Info/Text and
    /// Content/LeftPart/Step. They also need a Toggle and an NUHighlight component, and a
    /// RotateEffect in their children.
    /// </summary>
    public GameObject itemTemplate;
    /// <summary>
    /// Activated by _updateNoContentMessage only while both upperContent and lowerContent have
    /// children.
    /// </summary>
    public GameObject taskDivider;
    /// <summary>
    /// Path to the step row inside an item, relative to the item root. Instantiate names clones
    /// "Step(Clone)", so a later lookup by this path still finds the original row and not a copy.
    /// </summary>
    private const string StepTemplate = "Content/LeftPart/Step";

    public Color titleColor = new Color(1.0f, 0.8627451f, 0.5019608f, 1.0f);
    public Color storyTitleColor = new Color(1.0f, 0.7607843f, 0.4196079f, 1.0f);
    public Color stepColor = new Color(0.8470589f, 0.8470589f, 0.8470589f, 1.0f);
    /// <summary>
    /// Besides step rows, this colour and failedStepColor are also used for quest captions,
    /// deadline texts and bank profit figures.
    /// </summary>
    public Color completeStepColor = new Color(0.3215686f, 0.7921569f, 0.4431373f, 1.0f);
    public Color failedStepColor = new Color(0.9098039f, 0.4039216f, 0.4039216f, 1.0f);

    /// <summary>
    /// Receives storyline quests and every non-quest entry; lowerContent receives the other quests.
    /// </summary>
    public VerticalLayoutGroup upperContent;
    public VerticalLayoutGroup lowerContent;
    public Text noContentMessage;
    /// <summary>
    /// Icon for a step row counted as met; stepOff is used for rows not met.
    /// </summary>
    public Sprite stepOn;
    public Sprite stepOff;

    /// <summary>
    /// The keys are the cloned item objects, which are also what the UI callbacks pass in. Removing
    /// an entry needs both Remove here and Destroy, so the map and the hierarchy stay in step.
    /// </summary>
    Dictionary<GameObject, QItem> _itemMap = new Dictionary<GameObject, QItem>();

    /// <summary>
    /// Per-entry record. The Add methods set exactly one of qid, historyEvent, bankOperation, fee
    /// or announcement. Callers test the Is* properties in order to decide the kind. QItem is a
    /// class, so changes made through a reference from _itemMap are seen by every holder.
    /// </summary>
    public class QItem
    {
        public GameObject go;
        /// <summary>
        /// Expanded or Collapsed; _updateVisibility copies it into the Toggle's isOn.
        /// </summary>
        public EventPanelItemState state;

        public string qid;
        /// <summary>
        /// Step rows in the order CreateSteps made them, including the OR divider rows.
        /// UpdateQuestColors and UpdateQuestTimings walk it with their own counter, so that order
        /// must match.
        /// </summary>
        public List<GameObject> stepObjs;
        public HistoryEvent historyEvent;
        public BankOperation bankOperation;
        public Fee fee;
        public AnnouncementRef announcement;
        public NUHighlight highLight;
        /// <summary>
        /// Used by the ordering operators and, for events, by UpdateEventTimings. Quests with no
        /// deadline get an end date a million days out, so they sort after dated ones.
        /// </summary>
        public DateTime started;
        public DateTime ended;
        public bool storyline;
        /// <summary>
        /// Set by UpdateQuestColors once it has switched a finished quest to its result layout, so
        /// that block runs once per entry. RebuildPanel resets it after recreating the steps. It
        /// also decides whether the close button is shown.
        /// </summary>
        public bool done;

        /// <summary>
        /// Only switches the highlight; unlike StopBlinking, it leaves the source's review flags
        /// alone.
        /// </summary>
        public void SetBlinking(bool on)
        {
            highLight.enabled = on;
        }

        /// <summary>
        /// Turns off the highlight and marks the source as seen, so the next _updateVisibility or
        /// UpdateQuestColors call does not turn blinking back on. Announcements have no branch
        /// here; their callers set isReviewed themselves.
        /// </summary>
        public void StopBlinking()
        {
            highLight.enabled = false;
            if (IsQuest)
            {
                var quest = Game.questManager.QuestById(qid);
                if (quest != null)
                    quest.BlinkingInPanel = false;
            }
            else if (IsEvent)
                historyEvent.IsReviewed = true;
            else if (IsBankOperation)
                bankOperation.IsReviewed = true;
            else if (IsFee)
                fee.isReviewed = true;
        }

        /// <summary>
        /// A null or empty qid means the entry is not a quest.
        /// </summary>
        public bool IsQuest { get { return !String.IsNullOrEmpty(qid); } }
        public bool IsBankOperation { get { return bankOperation != null; } }
        public bool IsFee { get { return fee != null; } }
        public bool IsAnnouncement { get { return announcement != null; } }
        public bool IsEvent { get { return historyEvent != null; } }
        public bool IsBlinking { get { return highLight.enabled; } }

        /// <summary>
        /// When both items are quests, a storyline quest is less than a non-storyline one.
        /// Otherwise the earlier end date is less, and equal end dates fall back to the start date.
        /// Example: two items both ending on day 40 and started on days 3 and 5; the day-3 item is
        /// less.
        /// </summary>
        public static bool operator <(QItem x, QItem y)
        {
            if (x.IsQuest && y.IsQuest)
            {
                if (x.storyline && !y.storyline)
                    return true;
                if (!x.storyline && y.storyline)
                    return false;
            }
            if (x.ended == y.ended)
                return x.started < y.started;
            return x.ended < y.ended;
        }
        /// <summary>
        /// Mirror of operator &lt;, with each test reversed, so CompareItems gets a matching
        /// three-way answer.
        /// </summary>
        public static bool operator >(QItem x, QItem y)
        {
            if (x.IsQuest && y.IsQuest)
            {
                if (x.storyline && !y.storyline)
                    return false;
                if (!x.storyline && y.storyline)
                    return true;
            }
            if (x.ended == y.ended)
                return x.started > y.started;
            return x.ended > y.ended;
        }
    }

    /// <summary>
    /// Adapts the operators to the Comparison form that List.Sort needs. It returns 0 when neither
    /// item is less nor greater, for example when end and start dates are equal.
    /// </summary>
    static int CompareItems(QItem a, QItem b)
    {
        if (a < b)
            return -1;
        if (a > b)
            return 1;
        return 0;
    }

    /// <summary>
    /// Counts entries whose highlight component is currently enabled.
    /// </summary>
    public int BlinkingCount
    {
        get
        {
            int count = 0;
            foreach (var pair in _itemMap)
            {
                if (pair.Value.IsBlinking)
                    count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Destroys every entry object, empties the map, then updates the empty-message and divider
    /// visibility.
    /// </summary>
    public void ClearPanel()
    {
        foreach (var pair in _itemMap)
        {
            Destroy(pair.Key); // items
        }
        _itemMap.Clear();
        _updateNoContentMessage();
    }

    /// <summary>
    /// Brings the entries in line with the managers, one kind at a time, as allowed by
    /// allowedEvents. The bank, fee and announcement sections pick out new sources by copying the
    /// manager list and striking out each one already matched to an entry; whatever is left gets a
    /// new entry.
    /// </summary>
    public void RebuildPanel()
    {
        // Entries to drop are gathered here and destroyed after every section has run, because
        // removing from _itemMap while a foreach is walking it would throw.
        var garbage = new List<GameObject>();

        if ((allowedEvents & EEventType.Quests) != 0)
        {
            var questIds = Game.questManager.UnarchivedQuests();
            foreach (var pair in _itemMap)
            {
                var item = pair.Value;
                if (!item.IsQuest)
                    continue;

                // A quest no longer returned by UnarchivedQuests loses its entry.
                if (!questIds.Contains(item.qid))
                {
                    garbage.Add(pair.Key);
                }
            }

            // For each current quest id, either refresh the steps of its existing entry or create
            // a new entry.
            foreach (var id in questIds)
            {
                bool alreadyHasItem = false;
                foreach (var pair in _itemMap)
                {
                    var item = pair.Value;
                    if (!item.IsQuest)
                        continue;
                    if (item.qid == id)
                    {
                        alreadyHasItem = true;
                        // rebuild steps
                        var quest = Game.questManager.QuestById(id);
                        // Step rows are destroyed and built again from the quest's current phases,
                        // so stepObjs stays aligned with what the two update methods expect.
                        foreach (var stepObj in item.stepObjs)
                        {
                            Destroy(stepObj);
                        }
                        item.stepObjs = CreateSteps(pair.Key, quest);
                        // show "done message" only while quest is done
                        var doneMessage = pair.Key.transform.FindChild("Content/LeftPart/Info").gameObject;
                        doneMessage.SetActive(quest.IsDone);
                        // With done cleared, UpdateQuestColors (reached through UpdateTime below)
                        // runs its finished-quest block again on this rebuild. That includes
                        // setting the quest's BlinkingInPanel to true.
                        item.done = false;
                        break;
                    }
                }
                if (alreadyHasItem)
                    continue;

                // create item for new quest
                var state = Game.questManager.QuestState(id);
                // New entries are made only for active, completed or failed quests; a quest in any
                // other state gets none until a later rebuild finds it in one of these states.
                if (state == Quest.EState.Active || state == Quest.EState.Completed || state == Quest.EState.Failed)
                {
                    AddQuest(id);
                }
            }
        }

        if ((allowedEvents & EEventType.BankOps) != 0)
        {
            var bankOps = Game.economyManager.bankManager.GetCurrentBankOperationList();
            var notListedOps = new List<BankOperation>(bankOps);

            foreach (var pair in _itemMap)
            {
                var item = pair.Value;
                if (!item.IsBankOperation)
                    continue;

                bool contains = false;
                for (int i = 0, iend = bankOps.Count; i != iend; ++i)
                {
                    var bankOp = bankOps[i];
                    // Entries and operations are matched with ==, not by any id.
                    if (item.bankOperation == bankOp)
                    {
                        contains = true;
                        notListedOps.Remove(bankOp);
                        break;
                    }
                }
                if (!contains)
                {
                    garbage.Add(pair.Key); // bankOp not found, remove UI item
                }
            }

            foreach (var bankOp in notListedOps)
            {
                AddBankOperation(bankOp);
            }
        }

        if ((allowedEvents & EEventType.Fees) != 0)
        {
            // Same reconciliation as bank operations, but a matched fee entry is also refreshed
            // through UpdateFee.
            var feeList = Game.economyManager.feeManager.GetFeeList();
            var notListedFees = new List<Fee>(feeList);

            foreach (var pair in _itemMap)
            {
                var item = pair.Value;
                if (!item.IsFee)
                    continue;
                bool contains = false;
                foreach (var fee in feeList)
                {
                    if (fee == item.fee)
                    {
                        contains = true;
                        UpdateFee(pair.Key, fee);
                        notListedFees.Remove(fee);
                    }
                }
                if (!contains)
                {
                    garbage.Add(pair.Key); // fee not found, remove UI item
                }
            }

            foreach (var fee in notListedFees)
            {
                AddFee(fee);
            }
        }

        if ((allowedEvents & EEventType.Announcements) != 0)
        {
            // Announcements are matched by Id, so a different AnnouncementRef instance with the
            // same Id still refreshes the existing entry.
            var anns = Game.announcementManager.AnnouncementRefs();
            var notExisted = new List<AnnouncementRef>(anns);

            foreach (var pair in _itemMap)
            {
                var item = pair.Value;
                if (!item.IsAnnouncement)
                    continue;
                bool contains = false;
                foreach (var ann in anns)
                {
                    if (ann.Id == item.announcement.Id)
                    {
                        contains = true;
                        UpdateAnnouncement(pair.Key, ann);
                        notExisted.Remove(ann);
                    }
                }
                if (!contains)
                {
                    garbage.Add(pair.Key);
                }
            }

            foreach (var ann in notExisted)
            {
                AddAnnouncement(ann);
            }
        }

        if ((allowedEvents & EEventType.Events) != 0)
        {
            // add new events
            var events = Game.historyEventManager.EventList;
            for (int i = 0; i < events.Count; i++)
            {
                var historyEvent = events[i];
                // Events with IsHeaden set are skipped for both matching and adding in this pass.
                if (historyEvent.IsHeaden)
                    continue;

                // Set to true when an entry for this event already exists; it then stops AddEvent
                // below.
                bool needAdd = false;

                // update existing items
                foreach (var go in _itemMap.Keys)
                {
                    var item = _itemMap[go];

                    if (!item.IsEvent)
                        continue;

                    // An event entry whose guid is empty, or which the manager no longer finds by
                    // guid, is hidden and collected. The check runs against each entry on each
                    // outer iteration.
                    if (string.IsNullOrEmpty(item.historyEvent.strGuid) || Game.historyEventManager.GetHistoryEventByGuid(item.historyEvent.strGuid) == null)
                    {
                        item.historyEvent.IsShow = false;
                        garbage.Add(go);
                    }
                    else if (item.historyEvent.strGuid == historyEvent.strGuid)
                    {
                        needAdd = true;

                        // An existing entry whose event has completed is hidden and collected.
                        // needAdd is already true, so the same pass does not add it again.
                        if (item.historyEvent.State == HistoryEvent.EState.Completed)
                        {
                            item.historyEvent.IsShow = false;
                            garbage.Add(go);
                        }
                        break;
                    }
                }

                // Only active events with IsShow set get new entries. OnItemContentToggled sets
                // IsShow from the toggle, so an event the player collapsed is not recreated once
                // its entry is gone.
                if (!needAdd && historyEvent.State == HistoryEvent.EState.Active && historyEvent.IsShow)
                {
                    AddEvent(historyEvent);
                }
            }
        }

        foreach (var g in garbage)
        {
            _itemMap.Remove(g);
            Destroy(g);
        }

        // Time texts and quest colours are refreshed before sorting and before UpdateBlinkStatus.
        // UpdateQuestColors can set BlinkingInPanel, and UpdateBlinkStatus then clears it again
        // for expanded entries while the panel is active.
        UpdateTime();
        Sort();

        _updateNoContentMessage();
        UpdateBlinkStatus();
    }

    void _updateNoContentMessage()
    {
        // The message shows when there are no entries; lowerContent is hidden while it has no
        // children.
        noContentMessage.gameObject.SetActive(_itemMap.Count == 0);
        lowerContent.gameObject.SetActive(lowerContent.transform.childCount > 0);
        taskDivider.SetActive(upperContent.transform.childCount > 0 && lowerContent.transform.childCount > 0);
    }

    /// <summary>
    /// Refreshes the time-based parts: quest colours and step texts, quest, event and bank
    /// deadlines. Fee and announcement entries have no time text to refresh.
    /// </summary>
    public void UpdateTime()
    {
        UpdateQuestColors();
        UpdateQuestTimings();
        UpdateEventTimings();
        UpdateBankOpsTimings();
    }

    /// <summary>
    /// Sorts all entries with CompareItems, splits them into storyline quests, other quests and the
    /// rest, then gives each group sibling indices from 0. Storyline quests and non-quest entries
    /// share upperContent, and the non-quest group is placed last. So non-quest entries end up
    /// above the storyline quests, and each group keeps its sorted order.
    /// </summary>
    void Sort()
    {
        if (_itemMap.Count == 0)
            return;

        var items = new List<QItem>(_itemMap.Values);
        items.Sort(CompareItems);
        var questStoryItems = new List<QItem>();
        var questItems = new List<QItem>();
        var eventItems = new List<QItem>();
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (item.IsQuest)
            {
                if (item.storyline)
                    questStoryItems.Add(item);
                else
                    questItems.Add(item);
            }
            else
            {
                eventItems.Add(item);
            }
        }

        for (int i = 0; i < questStoryItems.Count; ++i)
            questStoryItems[i].go.transform.SetSiblingIndex(i);

        for (int i = 0; i < questItems.Count; ++i)
            questItems[i].go.transform.SetSiblingIndex(i);

        for (int i = 0; i < eventItems.Count; ++i)
            eventItems[i].go.transform.SetSiblingIndex(i);
    }

    /// <summary>
    /// UpdateBlinkStatus marks entries as reviewed only while the panel is active in the hierarchy,
    /// so entries expanded while it was hidden are marked when it becomes active.
    /// </summary>
    [UsedImplicitly]
    void OnEnable()
    {
        UpdateBlinkStatus();
    }

    #region Quests

    /// <summary>
    /// Quests the manager does not know are ignored. Storyline quests go into upperContent with a
    /// star before the caption; others go into lowerContent.
    /// </summary>
    void AddQuest(string qid)
    {
        var quest = Game.questManager.QuestById(qid);
        if (quest == null)
            return;

        var item = Instantiate(itemTemplate);

        var t = item.transform;
        // SetParent keeps the world transform by default, which can leave an odd scale under a
        // scaled canvas; the next line resets it.
        t.SetParent(quest.storyLine ? upperContent.transform : lowerContent.transform);
        t.localScale = Vector3.one;
        var go = t.gameObject;
        go.SetActive(true);

        var q = new QItem
        {
            go = go,
            qid = qid,
            stepObjs = CreateSteps(go, quest),
            storyline = quest.storyLine
        };

        string star = UIHelper.unicodeStar;

        var caption = t.FindChild("Caption/Text").GetComponent<Text>();
        var shrCaption = t.FindChild("Caption/ShrText").GetComponent<Text>();

        caption.text = quest.storyLine ? (star + quest.LocalizedName) : quest.LocalizedName;
        // ShrText is the collapsed variant of the caption; _updateVisibility shows one or the
        // other.
        shrCaption.text = caption.text;
        var deadline = t.FindChild("Caption/Deadline").GetComponent<Text>();
        deadline.text = string.Empty;

        // Dates come from day offsets from the timeline start. Example: timeActivated 12 and
        // DaysLeft 3.5 give an end of start + 15.5 days. Done quests end at timeDone; quests with
        // no positive days left end a million days out.
        q.started = GameTimeLine.startDate.AddDays(quest.timeActivated);
        if (quest.IsDone)
        {
            q.ended = GameTimeLine.startDate.AddDays(quest.timeDone);
        }
        else if (quest.IsActive && quest.DaysLeft > 0.0f)
        {
            q.ended = GameTimeLine.startDate.AddDays(quest.timeActivated + quest.DaysLeft);
        }
        else
        {
            q.ended = GameTimeLine.startDate.AddDays(1000000);
        }

        // The highlight must be set before _updateVisibility, which calls SetBlinking on it.
        // immediate=true snaps the expand arrow instead of animating it.
        q.highLight = go.GetComponent<NUHighlight>();
        _itemMap[go] = q;
        _updateVisibility(go, true);
    }

    /// <summary>
    /// Makes one row per step of each phase whose condition holds, with an OR row before every
    /// shown phase after the first. Example: phases A (2 steps), B (condition false) and C (1 step)
    /// give rows A1, A2, OR, C1. Rows start hidden when the quest is done. ok carries across
    /// phases, so after the first unmet step every later row is drawn as unmet.
    /// </summary>
    List<GameObject> CreateSteps(GameObject itemObj, Quest quest)
    {
        var stepObjs = new List<GameObject>();
        var t = itemObj.transform;
        bool ok = true;
        int phaseIndex = 0;

        foreach (var phase in quest.CurrentPhases)
        {
            // show only phases with ok pre-condition
            if (!phase.condition.IsOk)
                continue;

            // phaseIndex counts only shown phases, so skipped phases never leave a stray OR row.
            if (phaseIndex > 0) // add OR divider
            {
                // Each clone is placed beside the template under the same parent.
                var templ = t.FindChild(StepTemplate);
                var tTmpl = Instantiate(templ);
                tTmpl.SetParent(templ.transform.parent);
                tTmpl.localScale = Vector3.one;
                var goTmpl = tTmpl.gameObject;
                goTmpl.SetActive(!quest.IsDone);
                stepObjs.Add(goTmpl);
                SetOR(goTmpl);
            }

            foreach (var step in phase.steps)
            {
                var templ = t.FindChild(StepTemplate);
                var tTmpl = Instantiate(templ);
                tTmpl.SetParent(templ.transform.parent);
                tTmpl.localScale = Vector3.one;
                var goTmpl = tTmpl.gameObject;
                goTmpl.SetActive(!quest.IsDone);
                stepObjs.Add(goTmpl);

                ok = SetStepColor(ok, quest, step, goTmpl, phase);

                var stepText = goTmpl.transform.FindChild("Text").GetComponent<Text>();
                stepText.text = quest.ApplyLocalizeDictionary(step.ToString());
            }
            phaseIndex++;
        }

        return stepObjs;
    }

    /// <summary>
    /// A row is met if its phase is completed or the step itself passes, and only if the incoming
    /// ok is still true. Example: ok=true, step unmet, phase not completed gives false, stepOff and
    /// stepColor. Every later call in the chain then stays false even for met steps. The return
    /// value feeds the next call.
    /// </summary>
    bool SetStepColor(bool ok, Quest quest, QuestStep step, GameObject stepObj, QuestPhase phase)
    {
        ok &= phase.completed || step.IsOk; // conditions

        var icon = stepObj.transform.FindChild("IconGr/Icon").GetComponent<Image>();
        icon.sprite = ok ? stepOn : stepOff;
        icon.color = ok ? completeStepColor : stepColor;
        var text = stepObj.transform.FindChild("Text").GetComponent<Text>();
        text.color = ok ? completeStepColor : stepColor;
        return ok;
    }

    /// <summary>
    /// An OR row has no icon and shows the localized word in highlight colour.
    /// </summary>
    void SetOR(GameObject stepObj)
    {
        stepObj.transform.FindChild("IconGr/Icon").gameObject.SetActive(false);
        var text = stepObj.transform.FindChild("Text").GetComponent<Text>();
        text.color =  UIHelper.ClrHighlight;
        text.text = "OR".Localize(ELCategory.Quest);
    }

    /// <summary>
    /// For each quest entry: sets the caption colour by result and applies the finished-quest
    /// layout once. It then sets blinking from the quest and recolours the step rows.
    /// </summary>
    void UpdateQuestColors()
    {
        var items = new List<GameObject>(_itemMap.Keys);
        foreach (var go in items)
        {
            var item = _itemMap[go];
            if (!item.IsQuest)
                continue;

            var quest = Game.questManager.QuestById(item.qid);
            if (quest == null)
                continue;

            bool update = false;

            var caption = go.transform.FindChild("Caption/Text").GetComponent<Text>();
            var shrCaption = go.transform.FindChild("Caption/ShrText").GetComponent<Text>();
            // A quest that is neither completed nor failed keeps whatever caption colour it
            // already has.
            if (quest.IsCompleted)
            {
                caption.color = completeStepColor;
                shrCaption.color = completeStepColor;
            }
            else if (quest.IsFailed)
            {
                caption.color = failedStepColor;
                shrCaption.color = failedStepColor;
            }

            // update quest-done message
            var infoObj = go.transform.FindChild("Content/LeftPart/Info").gameObject;
            // Runs once per entry until RebuildPanel clears done again.
            if (!item.done && quest.IsDone)
            {
                var msgText = infoObj.transform.FindChild("Text").GetComponent<Text>();
                // Moves the message to be the last child, so it shows below the step rows.
                infoObj.transform.SetSiblingIndex(infoObj.transform.parent.childCount - 1);
                string msg = null;
                if (quest.State == Quest.EState.Completed)
                {
                    var rewardText = quest.reward.Text(quest);
                    // With no reward or fee text, the message is cleared and the Info object is
                    // hidden.
                    bool rewarded = !string.IsNullOrEmpty(rewardText);
                    if (rewarded)
                        msg = "You have been rewarded with the following:".Localize(ELCategory.UGUI) + "\n" + rewardText;
                }
                else // failed or overdue
                {
                    var feeText = quest.fee.Text(quest);
                    bool penalized = !string.IsNullOrEmpty(feeText);
                    if (penalized)
                        msg = "You have been fined with the following:".Localize(ELCategory.Quest) + "\n" + feeText;
                }

                if (msg != null)
                {
                    msgText.text = msg;

                    // Removes the trailing line breaks that the reward or fee text may end with.
                    if (msgText.text.EndsWith("\n"))
                    {
                        msgText.text = msgText.text.TrimEnd('\n');
                    }

                    infoObj.SetActive(true);
                }
                else
                {
                    msgText.text = string.Empty;
                    infoObj.SetActive(false);
                }

                // hide all without completed/failed (FIX: for expanded view)
                foreach (var stepObj in item.stepObjs)
                    stepObj.SetActive(false);

                // done makes the close button appear on the _updateVisibility call below, and
                // BlinkingInPanel makes the finished quest blink until it is reviewed.
                item.done = true;
                update = true;
                quest.BlinkingInPanel = true;
            }

            item.SetBlinking(quest.BlinkingInPanel);

            // j steps through stepObjs the way CreateSteps filled it, skipping the OR slot before
            // each shown phase after the first. Example: A (2 steps) and C (1 step) put A's rows
            // at 0 and 1; on reaching C, j goes from 2 to 3 to pass the OR row. The size check
            // stops the walk if the rows and phases no longer line up.
            int j = 0;
            foreach (var phase in quest.CurrentPhases)
            {
                if (!phase.condition.IsOk)
                    continue;
                if (j > 0)
                    j++; // skip OR divider
                bool ok = true;
                for (int i = 0, iend = phase.steps.Count; i != iend; ++i, ++j)
                {
                    if (j >= item.stepObjs.Count)
                    {
                        Debug.LogError("wrong size");
                        break;
                    }
                    // In consecutive phases ok chains inside the phase, so every step after the
                    // first unmet one shows as unmet. Other phase types colour each step on its
                    // own. Here ok starts at true for each phase.
                    if (phase.type == QuestPhase.EType.Consecutive) // first failed steps is important
                    {
                        ok = SetStepColor(ok, quest, phase.steps[i], item.stepObjs[j], phase);
                    }
                    else
                    {
                        SetStepColor(true, quest, phase.steps[i], item.stepObjs[j], phase);
                    }
                }
            }

            _itemMap[go] = item;

            // Only entries that just switched to the finished layout need their buttons and
            // captions refreshed.
            if (update)
                _updateVisibility(go);
        }
    }

    /// <summary>
    /// Sets each quest's deadline text: Completed, Failed (overdue or failed), remaining time, or
    /// empty below 0.00001 days. It also rebuilds the text of unmet steps that wait on time.
    /// </summary>
    void UpdateQuestTimings()
    {
        var items = new List<GameObject>(_itemMap.Keys);
        foreach (var go in items)
        {
            var item = _itemMap[go];
            if (!item.IsQuest)
                continue;

            var quest = Game.questManager.QuestById(item.qid);
            if (quest == null)
                continue;

            // show deadline
            var deadline = go.transform.FindChild("Caption/Deadline").GetComponent<Text>();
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
            else if (quest.DaysLeft > 0.00001f)
            {
                float days = quest.DaysLeft;
                _setDeadline(ref deadline, days);
            }
            else
            {
                deadline.text = string.Empty;
            }

            // update handicap timings
            int j = 0;
            // The row index walks the same way as in UpdateQuestColors.
            foreach (var phase in quest.CurrentPhases)
            {
                if (!phase.condition.IsOk)
                    continue;
                if (j > 0)
                    j++; // skip OR divider
                for (int i = 0, iend = phase.steps.Count; i != iend; ++i, ++j)
                {
                    if (j >= item.stepObjs.Count)
                    {
                        Debug.LogError("wrong size");
                        break;
                    }
                    var stepObj = item.stepObjs[j];
                    var step = phase.steps[i];
                    // Met steps keep the text set when they were created. Unmet steps with a
                    // positive daysToWait get their text rebuilt from step.ToString.
                    bool completed = step.IsOk;
                    if (completed)
                        continue; // keep template-based text
                    // TimeHandicap
                    if (step.daysToWait > 0.0f)
                    {
                        var stepText = stepObj.transform.FindChild("Text").GetComponent<Text>();
                        stepText.text = quest.ApplyLocalizeDictionary(step.ToString());
                    }
                    // In a linear phase, only steps up to and including the first unmet one have
                    // their text refreshed; j skips the rest of the phase's rows.
                    if (phase.type == QuestPhase.EType.Consecutive)
                    {
                        // Example: a 3-step phase whose rows start at j=5 breaks at i=0; j becomes
                        // 5 + 3 = 8, the first row after this phase.
                        j += iend - i;
                        break; // show only first failed step in linear layout
                    }
                }
            }
        }
    }

    #endregion

    #region BankOps

    /// <summary>
    /// Only operations still running, or credits, are refreshed. Running ones show the remaining
    /// days; finished credits show their state text in failedStepColor. For finished non-credit
    /// operations the text set by AddBankOperation stays.
    /// </summary>
    void UpdateBankOpsTimings()
    {
        var items = new List<GameObject>(_itemMap.Keys);
        foreach (var go in items)
        {
            var item = _itemMap[go];
            if (!item.IsBankOperation)
                continue;

            var op = item.bankOperation;
            if (!op.InProgress && !op.IsCredit)
                continue;

            var deadline = go.transform.FindChild("Caption/Deadline").GetComponent<Text>();
            var finishColor = op.IsCredit ? failedStepColor : completeStepColor;
            if (op.InProgress)
            {
                float days = (float)(op.FinishDate - Game.timeLine.Date).TotalDays;
                // Passing IsCredit as negativeColor means only credits turn red as their deadline
                // nears.
                _setDeadline(ref deadline, days, op.IsCredit);
            }
            else // is credit
            {
                deadline.text = op.StateToString.SetColor(finishColor);
            }
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Shows the time left until the entry's end date, or "Ended" once the game date has reached
    /// it.
    /// </summary>
    void UpdateEventTimings()
    {
        var items = new List<GameObject>(_itemMap.Keys);
        foreach (var go in items)
        {
            var item = _itemMap[go];
            if (!item.IsEvent)
                continue;

            var deadline = go.transform.FindChild("Caption/Deadline").GetComponent<Text>();
            var now = Game.timeLine.Date;
            if (now < item.ended)
            {
                float days = (float)(item.ended - now).TotalDays;
                _setDeadline(ref deadline, days);
            }
            else
            {
                deadline.text = "Ended".Localize(ELCategory.Event);
            }
        }
    }

    /// <summary>
    /// Event entries always go into upperContent. The deadline first shows the start date, and the
    /// next UpdateTime replaces it with the time left.
    /// </summary>
    public void AddEvent(HistoryEvent historyEvent)
    {
        var item = Instantiate(itemTemplate);
        var t = item.transform;
        t.SetParent(upperContent.transform);
        t.localScale = Vector3.one;
        var go = t.gameObject;
        go.SetActive(true);

        var ev = new QItem()
        {
            go = go,
            historyEvent = historyEvent
        };

        var captionObj = t.FindChild("Caption/Text").GetComponent<Text>();
        captionObj.text = historyEvent.LocalizedCaption;
        captionObj.color = titleColor;
        var shrCaptionObj = t.FindChild("Caption/ShrText").GetComponent<Text>();
        shrCaptionObj.text = captionObj.text;

        var deadline = t.FindChild("Caption/Deadline").GetComponent<Text>();
        deadline.text = UIHelper.DateToString(historyEvent.StartDate);

        var info = t.FindChild("Content/LeftPart/Info/Text").GetComponent<Text>();
        info.transform.parent.gameObject.SetActive(true);
        info.text = historyEvent.FutureEffectToHistory;

        ev.started = historyEvent.StartDate;
        // An event whose EffectTime has zero whole days ends at GameTimeLine.JudgmentDayDate; any
        // other event ends at its FinishDate.
        ev.ended = historyEvent.EffectTime.Days == 0 ? GameTimeLine.JudgmentDayDate : historyEvent.FinishDate;
        ev.highLight = go.GetComponent<NUHighlight>();
        _itemMap[go] = ev;
        _updateVisibility(go, true);
    }

    /// <summary>
    /// Removes and destroys the first event entry whose guid matches; if none matches, nothing
    /// changes.
    /// </summary>
    public void RemoveEvent(string sguid)
    {
        var itemKeys = new List<GameObject>(_itemMap.Keys);
        foreach (var itemKey in itemKeys)
        {
            var item = _itemMap[itemKey];
            if (!item.IsEvent)
                continue;
            if (item.historyEvent.strGuid == sguid)
            {
                _itemMap.Remove(itemKey);
                Destroy(itemKey);
                break;
            }
        }
    }

    #endregion


    #region Fees

    /// <summary>
    /// The entry is put in the map before UpdateFee, because UpdateFee reads it back from _itemMap.
    /// </summary>
    void AddFee(Fee fee)
    {
        var item = Instantiate(itemTemplate);
        var t = item.transform;
        t.SetParent(upperContent.transform);
        t.localScale = Vector3.one;
        var go = t.gameObject;
        go.SetActive(true);

        var ev = new QItem()
        {
            go = go,
            fee = fee,
            state = EventPanelItemState.Expanded
        };
        _itemMap[go] = ev;
        UpdateFee(go, fee);
    }

    /// <summary>
    /// Rewrites the caption and info text from the fee. State is forced to Expanded on each call,
    /// so a fee entry opens again on every rebuild.
    /// </summary>
    void UpdateFee(GameObject go, Fee fee)
    {
        var t = go.transform;
        var item = _itemMap[go];

        item.state = EventPanelItemState.Expanded;

        var captionObj = t.FindChild("Caption/Text").GetComponent<Text>();
        // Tokens are replaced after localization, so a translated template only has to keep {fee}
        // and {owner}.
        var feeText = new StringBuilder(); feeText.Append("{fee} for {owner}".Localize(ELCategory.GameLogic));
        feeText.Replace("{fee}", fee.feeMoney.MoneyToString(true));
        feeText.Replace("{owner}", fee.beneficiaryName.Localize(ELCategory.Name));
        captionObj.text = feeText.ToString();
        captionObj.color = titleColor;

        var shrCaptionObj = t.FindChild("Caption/ShrText").GetComponent<Text>();
        shrCaptionObj.text = captionObj.text;

        var deadline = t.FindChild("Caption/Deadline").GetComponent<Text>();
        deadline.text = string.Empty;

        var info = t.FindChild("Content/LeftPart/Info/Text").GetComponent<Text>();
        info.transform.parent.gameObject.SetActive(true);
        feeText = new StringBuilder("Debth description".Localize(ELCategory.Event));
        feeText.Replace("{owner}", fee.beneficiaryName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
        info.text = feeText.ToString();

        item.highLight = go.GetComponent<NUHighlight>();
        _updateVisibility(go);
    }
    #endregion

    #region BankOperations

    /// <summary>
    /// Sets the caption, a whole-day deadline and two info lines (deal and term). Credits show
    /// their profit negated: PreconditionProfit 500 on a credit shows as −500 in failedStepColor.
    /// </summary>
    void AddBankOperation(BankOperation op)
    {
        var item = Instantiate(itemTemplate);
        var t = item.transform;
        t.SetParent(upperContent.transform);
        t.localScale = Vector3.one;
        var go = t.gameObject;
        go.SetActive(true);

        var ev = new QItem()
        {
            go = go,
            bankOperation = op
        };

        ev.state = EventPanelItemState.Expanded;
        ev.started = op.StartDate;
        ev.ended = op.FinishDate;

        var caption = t.FindChild("Caption/Text").GetComponent<Text>();
        var deadline = t.FindChild("Caption/Deadline").GetComponent<Text>();
        var info = t.FindChild("Content/LeftPart/Info/Text").GetComponent<Text>();
        info.transform.parent.gameObject.SetActive(true);

        StringBuilder infoText = new StringBuilder();
        infoText.Append("{type} in {bankName}".Localize(ELCategory.GameLogic));
        infoText.Replace("{type}", op.TypeToString);
        infoText.Replace("{bankName}", op.BankName.Localize(ELCategory.Name));
        caption.text = infoText.ToString();
        caption.color = titleColor;
        var shrCaptionObj = t.FindChild("Caption/ShrText").GetComponent<Text>();
        shrCaptionObj.text = caption.text;
        
        // The cast cuts toward zero, so 2.9 days left shows as 2. UpdateBankOpsTimings replaces
        // this text with a finer one on the next UpdateTime for running operations.
        string statusText = UIHelper.DaysToString((int)(op.FinishDate - Game.timeLine.Date).TotalDays, false, default(Color));
        deadline.text = statusText;

        string dealTypeText = op.TypeToString;
        string sumText = op.DealMoney.MoneyToString(true);
        float profit = op.PreconditionProfit * (op.IsCredit ? -1 : 1);
        Color profitColor = op.IsCredit ? failedStepColor : completeStepColor;
        infoText = new StringBuilder();
        infoText.Append("{type} {sum}, income {profit}".Localize(ELCategory.GameLogic));
        infoText.Replace("{type}", dealTypeText);
        infoText.Replace("{sum}", sumText);
        infoText.Replace("{profit}", profit.MoneyToStringWithSign(true).SetColor(profitColor));

        StringBuilder periodText = new StringBuilder();
        periodText.Append("Term: {startDate} till {finishDate}".Localize(ELCategory.GameLogic));
        periodText.Replace("{startDate}", op.StartDate.DateToString());
        periodText.Replace("{finishDate}", op.FinishDate.DateToString());

        info.text = infoText + Environment.NewLine + periodText;

        ev.highLight = go.GetComponent<NUHighlight>();
        _itemMap[go] = ev;

        _updateVisibility(go);
    }

    #endregion

    #region Announcements

    /// <summary>
    /// Same creation pattern as fees: register the entry first, then fill it in with
    /// UpdateAnnouncement.
    /// </summary>
    void AddAnnouncement(AnnouncementRef a)
    {
        var item = Instantiate(itemTemplate);
        var t = item.transform;
        t.SetParent(upperContent.transform);
        t.localScale = Vector3.one;
        var go = t.gameObject;
        go.SetActive(true);

        var ann = new QItem()
        {
            go = go,
            announcement = a,
            state = EventPanelItemState.Expanded
        };
        _itemMap[go] = ann;
        UpdateAnnouncement(go, a);
    }

    /// <summary>
    /// Resolves the reference through the announcement manager. Header and text are localized here
    /// only when the announcement is not already localized. State is forced to Expanded on each
    /// call.
    /// </summary>
    void UpdateAnnouncement(GameObject go, AnnouncementRef a)
    {
        var t = go.transform;
        var item = _itemMap[go];

        item.state = EventPanelItemState.Expanded;

        var ann = Game.announcementManager.Get(a);

        var captionObj = t.FindChild("Caption/Text").GetComponent<Text>();
        captionObj.text = ann.isLocalized ? ann.header : ann.header.Localize(ELCategory.Quest);
        captionObj.color = titleColor;

        var shrCaptionObj = t.FindChild("Caption/ShrText").GetComponent<Text>();
        shrCaptionObj.text = captionObj.text;

        var deadline = t.FindChild("Caption/Deadline").GetComponent<Text>();
        deadline.text = string.Empty;

        var info = t.FindChild("Content/LeftPart/Info/Text").GetComponent<Text>();
        info.transform.parent.gameObject.SetActive(true);

        info.text = ann.isLocalized ? ann.text : ann.text.Localize(ELCategory.Quest);

        item.highLight = go.GetComponent<NUHighlight>();
        _updateVisibility(go);
    } 

    #endregion

    #region Common

    /// <summary>
    /// Below 10 days, and when negativeColor is set, the colour blends from failedStepColor toward
    /// stepColor. Example: 2.5 days gives t = 0.25, a quarter of the way toward stepColor.
    /// Color.Lerp clamps t, so zero or negative days give pure failedStepColor.
    /// </summary>
    void _setDeadline(ref Text deadline, float daysLeft, bool negativeColor = true)
    {
        deadline.text = daysLeft.DaysHoursToString(1);
        Color clr = stepColor;
        if (daysLeft < 10 && negativeColor)
            clr = Color.Lerp(failedStepColor, clr, daysLeft / 10.0f);
        deadline.color = clr;
    }

    /// <summary>
    /// Setting toggle.isOn in _updateVisibility raises the Toggle's change event. If that event
    /// reaches OnItemContentToggled, this flag makes it return at once, so a refresh from code does
    /// not write state back or start another refresh.
    /// </summary>
    bool _inVisibilityUpdate;
    float _curTime;
    /// <summary>
    /// Reads the expansion and review state from the entry's source and applies it to the toggle,
    /// highlight, close and info buttons and caption variant. Bank operations, fees and
    /// announcements keep whatever item.state already holds.
    /// </summary>
    void _updateVisibility(GameObject itemObj, bool immediate = false)
    {
        _inVisibilityUpdate = true;
        var item = _itemMap[itemObj];
        var toggle = itemObj.GetComponent<Toggle>();

        bool needBlinking = false;
        if (item.IsQuest)
        {
            var quest = Game.questManager.QuestById(item.qid);
            if (quest != null)
            {
                item.state = quest.ExpandedInPanel ? EventPanelItemState.Expanded : EventPanelItemState.Collapsed;
                needBlinking = quest.BlinkingInPanel;
            }
        }
        else if (item.IsEvent)
        {
            item.state = item.historyEvent.PanelState;
            needBlinking = !item.historyEvent.IsReviewed;
        }
        else if (item.IsBankOperation)
        {
            needBlinking = !item.bankOperation.IsReviewed;
        }
        else if (item.IsFee)
        {
            needBlinking = !item.fee.isReviewed;
        }
        else if (item.IsAnnouncement)
        {
            var ann = Game.announcementManager.Get(item.announcement);
            needBlinking = !ann.isReviewed;
        }

        toggle.isOn = item.state == EventPanelItemState.Expanded;

        if (immediate)
        {
            // Used when an entry is created, so its expand arrow starts in the right pose with no
            // rotation animation.
            var roto = item.go.transform.GetComponentInChildren<RotateEffect>(true);
            roto.SetRotatedImmediately(toggle.isOn);
        }

        item.SetBlinking(needBlinking);

        var closeBtn = itemObj.transform.FindChild("Caption/Buttons/ButtonClose").gameObject;
        // done is set only by UpdateQuestColors, so the close button shows for quests whose
        // finished layout has been applied.
        closeBtn.SetActive(!item.IsEvent && item.done);

        var infoBtn = itemObj.transform.FindChild("Caption/Buttons/ButtonInfo").gameObject;
        infoBtn.SetActive(!item.IsAnnouncement);

        var captionObj = itemObj.transform.FindChild("Caption/Text").GetComponent<Text>();
        var shrCaptionObj = itemObj.transform.FindChild("Caption/ShrText").GetComponent<Text>();
        // Expanded entries show the full caption and collapsed ones show ShrText.
        captionObj.gameObject.SetActive(toggle.isOn);
        shrCaptionObj.gameObject.SetActive(!toggle.isOn);

        _inVisibilityUpdate = false;
    }

    /// <summary>
    /// While the panel is active in the hierarchy, each expanded entry has its source marked as
    /// reviewed and stops blinking. Collapsed entries, and entries whose quest no longer exists,
    /// are left as they are.
    /// </summary>
    void UpdateBlinkStatus()
    {
        var items = new List<GameObject>(_itemMap.Keys);
        foreach (var go in items)
        {
            var item = _itemMap[go];
            var toggle = go.GetComponent<Toggle>();
            if (item.IsQuest)
            {
                var quest = Game.questManager.QuestById(item.qid);
                if (quest == null)
                    continue;
                if (toggle.isOn && gameObject.activeInHierarchy)
                {
                    quest.BlinkingInPanel = false;
                    item.StopBlinking();
                }
            }
            else if (item.IsEvent)
            {
                if (toggle.isOn && gameObject.activeInHierarchy)
                {
                    item.historyEvent.IsReviewed = true;
                    item.StopBlinking();
                }
            }
            else if (item.IsBankOperation)
            {
                if (toggle.isOn && gameObject.activeInHierarchy)
                {
                    item.bankOperation.IsReviewed = true;
                    item.StopBlinking();
                }
            }
            else if (item.IsFee)
            {
                if (toggle.isOn && gameObject.activeInHierarchy)
                {
                    item.fee.isReviewed = true;
                    item.StopBlinking();
                }
            }
            else if (item.IsAnnouncement)
            {
                if (toggle.isOn && gameObject.activeInHierarchy)
                {
                    var ann = Game.announcementManager.Get(item.announcement);
                    ann.isReviewed = true;
                    item.StopBlinking();
                }
            }
        }
    }

    // Invoked by Unity component
    [UsedImplicitly]
    public void OnButtonInfoClicked(GameObject go)
    {
        // The object passed in must be a key in _itemMap, or the lookup throws. Auction events
        // open the auction dialog when the auction is found by the event's guid, and nothing opens
        // otherwise. Other events open in the journal.
        var item = _itemMap[go];
        item.StopBlinking();
        if (item.IsEvent)
        {
            if (item.historyEvent.Type == EHistoryEventType.Auction)
            {
                var auction = Game.economyManager.auctionManager.GetAuctionByGuid(item.historyEvent.strGuid);
                if (auction != null)
                {
                    UIManager.instance.AuctionSmallDialog.Show(true, auction);
                }
            }
            else
            {
                UIManager.instance.JournalDialog.ShowSelectedHistoryEvent(item.historyEvent.strGuid);
                item.historyEvent.IsReviewed = true;
            }
        }
        else if (item.IsQuest)
        {
            UIManager.instance.QuestDialog.Show(item.qid);
        }
        else if (item.IsBankOperation)
        {
            item.bankOperation.IsReviewed = true;
            UIManager.instance.BankOpsDialog.Show(true);
        }
        else if (item.IsFee)
        {
            item.fee.isReviewed = true;
        }
        else if (item.IsAnnouncement)
        {
            var ann = Game.announcementManager.Get(item.announcement);
            ann.isReviewed = true;
        }
    }

    // Invoked by Unity component
    [UsedImplicitly]
    public void OnItemContentToggled(GameObject go)
    {
        // Ignores toggle changes raised while _updateVisibility is setting the toggle from code.
        if (_inVisibilityUpdate)
            return;
        var item = _itemMap[go];
        item.StopBlinking();
        var toggle = go.GetComponent<Toggle>();
        // The new state is stored in the source too: IsShow and PanelState for events,
        // ExpandedInPanel for quests. Other kinds keep it only in item.state.
        item.state = toggle.isOn ? EventPanelItemState.Expanded : EventPanelItemState.Collapsed;
        if (item.IsEvent)
        {
            item.historyEvent.IsShow = toggle.isOn;

            item.historyEvent.PanelState = item.state;
        }
        else if (item.IsQuest)
        {
            var quest = Game.questManager.QuestById(item.qid);
            if (quest != null)
                quest.ExpandedInPanel = toggle.isOn;
        }

        _updateVisibility(go);
        // Forces the layout groups to reflow at once after the caption swap.
        Canvas.ForceUpdateCanvases();
    }

    // Invoked by Unity component
    [UsedImplicitly]
    public void OnButtonRemoveClicked(GameObject go)
    {
        // Event entries are hidden by clearing IsShow. Any other entry is treated as a quest:
        // looked up by qid, collapsed and archived through the quest manager if found. The entry
        // is then removed from the map and destroyed.
        var item = _itemMap[go];
        item.StopBlinking();
        if (item.IsEvent)
        {
            item.historyEvent.IsShow = false;
        }
        else
        {
            var quest = Game.questManager.QuestById(item.qid);
            if (quest != null)
            {
                quest.ExpandedInPanel = false;
                Game.questManager.ArchiveQuest(quest.id);
            }
        }
        _itemMap.Remove(go);
        Destroy(go);
        _updateNoContentMessage();
    }

#endregion

}
