/*
 * Defines a quest and the runtime data for one instance of it: conditions, action lists, ordered
 * phases, rewards and deadlines. The lifecycle state (Sleeping, Shown, Active, Completed, Failed)
 * is not stored on the object. It is looked up in Game.questManager by id, and so are the panel
 * expand and blink flags. Text parameters flow in through ApplyWariantList, which pushes each
 * Wariant into every check, action, phase step and reward, scales deadline values and removes
 * checks or steps that a zero amount voids. The replacements dictionary collects those values so
 * the localized name and descriptions can be rendered with them. Update advances an Active quest
 * by a number of days through its current phases and returns the state it should move to, without
 * writing that state itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;


/// <summary>
/// Clone and the copy constructor give the copy its own lists, rebuilding each condition, action,
/// phase and reward through its own copy constructor, while the strings and icon are assigned
/// directly. A copy keeps the same id, so it shares state and panel flags in questManager with its
/// source.
/// </summary>
[Serializable]
public class Quest: ICloneable
{
    //vars
    [NonLocalizable]
    public string     id;
    [HideInInspector]
    public string     templateId; //used for generated quests; template from one we were generated
    [HideInInspector]
    public int        version;
    public bool       storyLine;
    /// <summary>
    /// In Update, when no current phase remains or the last phase completes with no successor,
    /// Completed is returned only with this flag set; otherwise the quest stays Active.
    /// </summary>
    public bool       autoComplete; //complete when all phases end are completed. Used for quests with more difficult deactivation, like placing some goods at designated location
    public bool       activateOnShow;

    //main states//
    public string     name;
    public SpriteRef  icon;
    [Multiline]
    public string     shortDescription;
    [Multiline]
    public string     description;
    /// <summary>
    /// DaysLeft ignores the show window when this is 1e-05 or less. A "showDuration" text parameter
    /// overwrites it in _applyWariant.
    /// </summary>
    public float      showDuration; //default deadline (quest of phase can change)
    public bool       showDurationIsDeadline; //if false, duration only limits how long this quest remains in Sleeping state
    /// <summary>
    /// Start of the show window in game days; DaysLeft compares timeShown + showDuration with
    /// Game.timeLine.GameDays.
    /// </summary>
    [HideInInspector]
    public float      timeShown;
    [HideInInspector]
    public float      timeActivated;
    [HideInInspector]
    public float      timeDone;
    /// <summary>
    /// Quest deadline counter in days. Update only counts it down while it is positive, and sets it
    /// to -1 when it runs out, so it fires once. A value of 0 means the quest has no deadline of
    /// its own.
    /// </summary>
    public float      daysLeft;
    /// <summary>
    /// Decides whether an expiring quest deadline yields Completed (true) or Failed (false), and
    /// what success value the current phases are ended with.
    /// </summary>
    public bool       successfulDeadline;
    /// <summary>
    /// When set, duration and daysLeft parameters are taken as given instead of being multiplied by
    /// questManager.ContractTimeMultiplier.
    /// </summary>
    public bool       ignoreDifficulty;

    //complete/take/fail conditions/actions
    public QuestCheckList       showCondition;
    public List<QuestAction>    showActions;
    public QuestCheckList       takeCondition;
    public List<QuestAction>    takeActions;
    public QuestCheckList       failCondition;
    public QuestCheckList       removeUntakenCondition;
    public List<QuestAction>    completeActions;
    public List<QuestAction>    failActions;
    public List<QuestAction>    removeUntakenActions;

    /// <summary>
    /// Ordered list. currentPhaseIndices and each phase's nexts refer to positions in it, and a
    /// phase without nexts is followed by the next position.
    /// </summary>
    public List<QuestPhase>     phases;
    public RewardList           reward;
    public RewardList           fee;

    public bool                 enabled = true;

    [HideInInspector]
    public Wariant              replacements; //variable from "name", "description" and other strings; preloaded for set on loading. Not serialized!

    /// <summary>
    /// Several entries mean that several phases run in parallel. CurrentPhases and the reset loop
    /// in Update skip indices at or past phases.Count.
    /// </summary>
    public List<int>            currentPhaseIndices = new List<int>(); //per instance parameter, no need to serialize


    //проперти
    public List<QuestPhase> CurrentPhases
    {
        get
        {
            // Built fresh on each read, so callers may change the returned list without affecting
            // the quest. Example: with indices {0, 2} and two phases, index 2 is skipped and only
            // phase 0 can appear.
            List<QuestPhase> result = new List<QuestPhase>();
            // Read once, because each read of IsActive queries questManager.
            bool isActive = IsActive;
            if (currentPhaseIndices == null)
                return result;
            foreach (int index in currentPhaseIndices) {
                if (index >= phases.Count) //safety check
                    continue;
                QuestPhase a = phases[index];
                // Ended or failed phases are hidden only while the quest is Active. In the other
                // states they still appear, for display.
                if (isActive && (a.flags & (QuestPhase.EFlags.Ended | QuestPhase.EFlags.Failed)) != 0)
                    continue;
                // A phase with a non-empty condition that does not hold is left out, even when its
                // index is current.
                if (a.condition == null || a.condition.IsEmpty || a.condition.IsOk)
                    result.Add(phases[index]);
            }
            return result;
        }
    }

    public Quest()
    {
        // Every collection is created here, so the members below can iterate over them without
        // null checks.
        showCondition = new QuestCheckList();
        showActions = new List<QuestAction>();
        takeCondition = new QuestCheckList();
        takeActions = new List<QuestAction>();
        failCondition = new QuestCheckList();
        removeUntakenCondition = new QuestCheckList();
        phases = new List<QuestPhase>();
        completeActions = new List<QuestAction>();
        failActions = new List<QuestAction>();
        removeUntakenActions = new List<QuestAction>();
        reward = new RewardList();
        fee = new RewardList();
        replacements = new Wariant();
    }

    public Quest(Quest other)
    {
        id = other.id;
        templateId = other.templateId;
        version = other.version;
        enabled = other.enabled;
        storyLine = other.storyLine;
        autoComplete = other.autoComplete;
        activateOnShow = other.activateOnShow;

        name = other.name;
        icon = other.icon;
        shortDescription = other.shortDescription;
        description = other.description;
        showDuration = other.showDuration;
        showDurationIsDeadline = other.showDurationIsDeadline;
        timeShown = other.timeShown;
        timeActivated = other.timeActivated;
        timeDone = other.timeDone;
        daysLeft = other.daysLeft;
        successfulDeadline = other.successfulDeadline;
        ignoreDifficulty = other.ignoreDifficulty;

        showCondition = new QuestCheckList(other.showCondition);

        showActions = new List<QuestAction>();
        foreach (QuestAction a in other.showActions)
            showActions.Add(new QuestAction(a));

        takeActions = new List<QuestAction>();
        foreach (QuestAction a in other.takeActions)
            takeActions.Add(new QuestAction(a));

        takeCondition = new QuestCheckList(other.takeCondition);
        failCondition = new QuestCheckList(other.failCondition);
        removeUntakenCondition = new QuestCheckList(other.removeUntakenCondition);

        phases = new List<QuestPhase>();
        foreach (QuestPhase a in other.phases)
            phases.Add(new QuestPhase(a));

        completeActions = new List<QuestAction>();
        foreach (QuestAction a in other.completeActions)
            completeActions.Add(new QuestAction(a));
        failActions = new List<QuestAction>();
        foreach (QuestAction a in other.failActions)
            failActions.Add(new QuestAction(a));
        removeUntakenActions = new List<QuestAction>();
        foreach (QuestAction a in other.removeUntakenActions)
            removeUntakenActions.Add(new QuestAction(a));

        reward = new RewardList(other.reward);
        fee = new RewardList(other.fee);

        // A new list, so changing the clone's phase selection does not move the source's.
        currentPhaseIndices = new List<int>(other.currentPhaseIndices);
        // A null source dictionary still gives the copy an empty one.
        replacements = other.replacements != null ? new Wariant(other.replacements) : new Wariant();
    }


    //
    #region INITIALISATION AND CLONING
    public System.Object Clone()
    {
        return new Quest(this);
    }
    #endregion

    
    //
    #region autoproperties
    [JsonIgnore]
    public Quest.EState State
    {
        // Each read asks questManager by id. Nothing on this object caches the state.
        get { return Game.questManager.QuestState(id); }
    }
    
    [JsonIgnore]
    public bool ExpandedInPanel
    {
        get { return Game.questManager.ExpandedInPanelQuests().Contains(id); }
        set
        {
            // Panel expansion is stored as membership of id in a questManager collection, so it
            // follows the id rather than this instance.
            if (value)
                Game.questManager.ExpandedInPanelQuests().Add(id);
            else
                Game.questManager.ExpandedInPanelQuests().Remove(id);
        }
    }
    [JsonIgnore]
    public bool BlinkingInPanel
    {
        get { return Game.questManager.BlinkingInPanelQuests().Contains(id); }
        set
        {
            // Update sets this whenever something changed, which marks the quest to blink in the
            // panel.
            if (value)
                Game.questManager.BlinkingInPanelQuests().Add(id);
            else
                Game.questManager.BlinkingInPanelQuests().Remove(id);
        }
    }

    /// <summary>
    /// Replaces all current phases with one phase and resets it. idx must be a valid index into
    /// phases, or the list indexer throws.
    /// </summary>
    public void SetCurrentPhase(int idx)
    {
        currentPhaseIndices = new List<int>() { idx };
        QuestPhase phase = phases[idx];
        phase.Reset();
    }
    #endregion


    //
    #region STATE
    [JsonIgnore]
    public bool CanBeShown
    {
        get
        {
            // Only a Sleeping quest can be shown. An empty showCondition returns true before IsOk
            // is evaluated.
            if (!IsSleeping)
                return false;
            if (showCondition.checkList.Count == 0)
                return true;
            if (!showCondition.IsOk)
                return false;
            return true;
        }
    }
    [JsonIgnore]
    public bool CanBeTaken
    {
        get
        {
            // Sleeping and Shown both count as untaken. Unlike CanBeShown there is no empty-list
            // shortcut, so an empty takeCondition gives whatever IsOk returns for it.
            if (!IsUntaken)
                return false;
            if (!takeCondition.IsOk)
                return false;
            return true;
        }
    }

    [JsonIgnore]
    public bool IsUntaken
    {
        get
        {
            // Each of these state properties makes its own questManager lookup, so reading two of
            // them in a row can see different states if the manager changes in between.
            Quest.EState state = Game.questManager.QuestState(id);
            return (
                state == EState.Sleeping ||
                state == EState.Shown
            );
        }
    }
    [JsonIgnore]
    public bool IsSleeping
    {
        get
        {
            Quest.EState state = Game.questManager.QuestState(id);
            return (
                state == EState.Sleeping
            );
        }
    }
    [JsonIgnore]
    public bool IsShown
    {
        get
        {
            Quest.EState state = Game.questManager.QuestState(id);
            return (
                state == EState.Shown
            );
        }
    }
    [JsonIgnore]
    public bool IsActive
    {
        get
        {
            Quest.EState state = Game.questManager.QuestState(id);
            return (
                state == EState.Active
            );
        }
    }
    [JsonIgnore]
    public bool IsCompleted
    {
        get
        {
            Quest.EState state = Game.questManager.QuestState(id);
            return (
                state == EState.Completed
            );
        }
    }
    [JsonIgnore]
    public bool IsFailed
    {
        get
        {
            Quest.EState state = Game.questManager.QuestState(id);
            return (
                state == EState.Failed
            );
        }
    }
    [JsonIgnore]
    public bool IsDone
    {
        get
        {
            Quest.EState state = Game.questManager.QuestState(id);
            return (
                state == EState.Completed ||
                state == EState.Failed
            );
        }
    }
    [JsonIgnore]
    public bool IsReady
    {
        get
        {
            // Walks every phase, ignoring currentPhaseIndices. Each phase before the last must
            // have its completed flag set, and the last must pass CanBeCompleted. Example: with 3
            // phases, phases 0 and 1 need completed and phase 2 is checked live. With no phases
            // the loop does nothing and only the overdue check decides.
            for (int i = 0, j = phases.Count; i != j; i++) {
                if ( i < j - 1 && !phases[i].completed )
                    return false;
                if ( i == j - 1 && !phases[i].CanBeCompleted(this) )
                    return false;
            }
            return !IsOverdue;
        }
    }
    [JsonIgnore]
    public bool IsGenerated
    {
        // Generated quests are recognised only by having a template id.
        get { return !String.IsNullOrEmpty(templateId); }
    }

    #endregion

    
    //
    #region PROPERTIES
    [JsonIgnore]
    public int RewardMoney
    {
        get
        {
            // Each Money reward adds the first float of its action's values, truncated on its own;
            // 150.7 and 49.9 add up to 199, not 200.
            int r = 0;
            foreach (Reward reward in reward.rewardList) {
                if (reward.type == Reward.EType.Money)
                    r += (int)reward.action.walue.ByIndex<VValueFloat>(0).value;
            }
            // phases[0] must exist. An empty phase list throws here. Money paid at the start of
            // the first phase counts toward the reward along with Money rewards, truncated to
            // int per entry.
            foreach (QuestAction action in phases[0].beginActions) {
                if (action.type == QuestAction.EType.ProvideMoney)
                    r += (int)action.walue.ByIndex<VValueFloat>(0).value;
            }
            return r;
        }
    }

    [JsonIgnore]
    public float DaysLeft
    {
        get
        {
            // This returns the largest remaining time among the quest and its current phases, and
            // it starts from the stored daysLeft. While the quest is not Sleeping and showDuration
            // is the deadline, the show window caps the time. For example, shown on day 10 with
            // showDuration 5 and daysLeft 8, on day 12 timeDue is 3 and the candidate is min(8, 3)
            // = 3, so the result is 3 unless a phase gives more. A
            // daysLeft of 0 means no own deadline and falls back to timeDue.
            float r = daysLeft;
            // Negative once the show window has passed, which DaysLeft can return and IsOverdue
            // then reports.
            float timeDue = timeShown + showDuration - Game.timeLine.GameDays; //en: time shown from *now*

            float candidate = r;
            // Values below 1e-05 count as zero, so float noise in showDuration or daysLeft does
            // not switch the show window on or off.
            if (showDuration > 1e-05f && showDurationIsDeadline && !IsSleeping) {
                if (daysLeft < 1e-05f) {
                    candidate = timeDue;
                } else {
                    candidate = Mathf.Min(daysLeft, timeDue);
                }
            }
            r = candidate;

            // Each current phase is judged with its own daysLeft and showDurationIsDeadline, but
            // with the quest's showDuration and timeDue. The maximum is kept, so a phase can only
            // raise the result. This local list hides the phases field inside this getter.
            List<QuestPhase> phases = CurrentPhases;
            foreach (QuestPhase ph in phases) {
                candidate = ph.daysLeft;
                if (showDuration > 1e-05f && ph.showDurationIsDeadline && !IsSleeping) {
                    if (ph.daysLeft < 1e-05f) {
                        candidate = timeDue;
                    } else {
                        candidate = Mathf.Min(ph.daysLeft, timeDue);
                    }
                }
                if (candidate > r)
                    r = candidate;
            }

            return r;
        }
    }

    [JsonIgnore]
    public  bool  IsOverdue
    {
        get
        {
            // The -0.001 tolerance keeps a result of exactly zero or a tiny float error from
            // counting as overdue. A quest whose deadline expired has daysLeft -1, so it reads as
            // overdue unless a current phase reports more time.
            if (DaysLeft < -0.001f)
                return true;
            return false;
        }
    }
    #endregion


    //
    #region WARIANT (AKA WORD SUBSTITUTIONS) CALCULATING
    public string ApplyLocalizeDictionary(string text, bool recolor = false)
    {
        string r;
        // Bracketed "{#...}" values are expanded into replacements before substitution, so they
        // already exist when ApplyToText runs.
        r = text.Refine();
        if (r.Contains("{#")) { //expand or convert bracketed values "{#someValue}" to "some_value" text parameters
            replacements.ExpandByBracketedValues(r);
        }
        //Quest counters always at the same pace as normal quest parameters:
        foreach (var pair in Game.questManager.QuestCounters()) {
            VValueInt vInt = replacements.Value<VValueInt>("@" + pair.Value.name, true);
            vInt.value = pair.Value.counter;
        }
        r = replacements.ApplyToText(r, true, recolor, null, null);
        return r;
    }

    /// <summary>
    /// Runs in two passes. First, every Wariant is absorbed through _applyWariant. Then every
    /// action list, including each phase's begin and ending actions, gets "&lt;thisQuest&gt;"
    /// references resolved, and Program actions have their nested scripts rewritten with the same
    /// args.
    /// </summary>
    public void ApplyWariantList(WariantFList args)
    {
        foreach (Wariant arg in args) {
            this._applyWariant(arg);
        }

        //additional case for actions - replacing quest using strings in program text
        foreach (QuestAction action in showActions) {
            _applyThisQuest(action.walue);
            // A Program action holds its nested script list as the value at index 0. ApplyValues
            // is called after its strings are replaced.
            if (action.type == QuestAction.EType.Program) {
                action.walue.ByIndex<VValueWariantFList>(0).value.ReplaceStringsBy(args);
                action.walue.ApplyValues();
            }
        }
        foreach (QuestAction action in takeActions) {
            _applyThisQuest(action.walue);
            if (action.type == QuestAction.EType.Program) {
                action.walue.ByIndex<VValueWariantFList>(0).value.ReplaceStringsBy(args);
                action.walue.ApplyValues();
            }
        }
        foreach (QuestAction action in completeActions) {
            _applyThisQuest(action.walue);
            if (action.type == QuestAction.EType.Program) {
                action.walue.ByIndex<VValueWariantFList>(0).value.ReplaceStringsBy(args);
                action.walue.ApplyValues();
            }
        }
        foreach (QuestAction action in failActions) {
            _applyThisQuest(action.walue);
            if (action.type == QuestAction.EType.Program) {
                action.walue.ByIndex<VValueWariantFList>(0).value.ReplaceStringsBy(args);
                action.walue.ApplyValues();
            }
        }
        foreach (QuestAction action in removeUntakenActions) {
            _applyThisQuest(action.walue);
            if (action.type == QuestAction.EType.Program) {
                action.walue.ByIndex<VValueWariantFList>(0).value.ReplaceStringsBy(args);
                action.walue.ApplyValues();
            }
        }

        foreach (QuestPhase ph in phases) {
            foreach (QuestAction action in ph.beginActions) {
                _applyThisQuest(action.walue);
                if (action.type == QuestAction.EType.Program) {
                    action.walue.ByIndex<VValueWariantFList>(0).value.ReplaceStringsBy(args);
                    action.walue.ApplyValues();
                }
            }
            foreach (QuestActionList actionList in ph.endingActions) {
                foreach (QuestAction action in actionList.actionList) {
                    _applyThisQuest(action.walue);
                    if (action.type == QuestAction.EType.Program) {
                        action.walue.ByIndex<VValueWariantFList>(0).value.ReplaceStringsBy(args);
                        action.walue.ApplyValues();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recursively sets every quest reference holding the "&lt;thisQuest&gt;" placeholder to this
    /// quest's id, including those inside nested Wariant lists. ApplyValues runs only on a Wariant
    /// where something changed, and the return value reports whether any replacement happened at
    /// any depth.
    /// </summary>
    bool _applyThisQuest(Wariant arg)
    {
        bool r = false;
        for (int i = 0; i < arg.Count; i++) {
            // A value at an index is tested as both a quest reference and a nested list, and a
            // null result is taken to mean the value is not of that type.
            VValueQuestRef vv = arg.ByIndex<VValueQuestRef>(i);
            if (vv != null && vv.value.questId == "<thisQuest>") {
                vv.value.questId = this.id;
                r = true;
            }
            VValueWariantFList vvv = arg.ByIndex<VValueWariantFList>(i);
            if (vvv != null) {
                foreach (Wariant w in vvv.value) {
                    r |= _applyThisQuest(w);
                }
            }
        }
        if (r == true)
            arg.ApplyValues();
        return r;
    }

    private void _applyWariant(Wariant arg)
    //en: substitutes text parameters with specified values
    //ru: подставляет в параметры текста заданные в скриптах значения
    {
        // An empty Wariant carries no key, so nothing is absorbed or recorded.
        if (arg.Count == 0)
            return;

        _applyThisQuest(arg);
        // The first value's name is the parameter key that decides the special cases below:
        // removals, deadlines and showDuration.
        string keyName = arg.ByIndex(0).name;

        foreach (QuestCheck showCondition in showCondition.checkList) {
            showCondition.walue.TryToAbsorb(arg);
        }
        foreach (QuestAction showAction in showActions) {
            showAction.walue.TryToAbsorb(arg);
        }

        foreach (QuestAction takeAction in takeActions) {
            takeAction.walue.TryToAbsorb(arg);
        }

        // Checks are collected and removed after the loop, because removing from checkList while
        // enumerating it would throw.
        List<QuestCheck> takeChecksToRemove = new List<QuestCheck>();
        foreach (QuestCheck takeCondition in takeCondition.checkList) {
            if (takeCondition.walue.TryToAbsorb(arg)) {
                // A FreeCargoPlace check is dropped when this arg set its first int, and that int
                // is 0 or less. Example: a parameter whose value is 0 removes the cargo check
                // altogether.
                if (takeCondition.type == QuestCheck.Type.FreeCargoPlace) {
                    if (takeCondition.walue.ByIndex<VValueInt>(0).value <= 0 &&
                        takeCondition.walue.ByIndex<VValueInt>(0).name == keyName)
                        takeChecksToRemove.Add(takeCondition);
                }
                // A MinimalOrganizationAttitude check is dropped when this arg set its second
                // float to -1 or less.
                if (takeCondition.type == QuestCheck.Type.MinimalOrganizationAttitude) {
                    if (takeCondition.walue.ByIndex<VValueFloat>(1).value <= -1f &&
                                        takeCondition.walue.ByIndex<VValueFloat>(1).name == keyName)
                        takeChecksToRemove.Add(takeCondition);
                }
            }
        }
        foreach (QuestCheck condition in takeChecksToRemove) {
            takeCondition.checkList.Remove(condition);
        }

        foreach (QuestCheck failCondition in failCondition.checkList) {
            failCondition.walue.TryToAbsorb(arg);
        }

        foreach (QuestAction completeAction in completeActions) {
            completeAction.walue.TryToAbsorb(arg);
        }
        foreach (QuestAction failAction in failActions) {
            failAction.walue.TryToAbsorb(arg);
        }
        foreach (QuestAction removeAction in removeUntakenActions) {
            removeAction.walue.TryToAbsorb(arg);
        }

        foreach (QuestPhase ph in phases) {
            foreach (QuestAction action in ph.beginActions) {
                action.walue.TryToAbsorb(arg);
            }
            foreach (QuestCheck check in ph.condition.checkList) {
                check.walue.TryToAbsorb(arg);
            }
            foreach (QuestCheck check in ph.failCondition.checkList) {
                check.walue.TryToAbsorb(arg);
            }

            // Steps are removed after the loop, for the same reason as the take checks.
            List<QuestStep> stepsToRemove = new List<QuestStep>();
            foreach (QuestStep step in ph.steps) {
                if (step.check.walue.TryToAbsorb(arg)) {
                    // An ObtainQuestItem step is dropped when this arg set its second int, the
                    // amount, to 0 or less.
                    if (step.type == QuestStep.EType.ObtainQuestItem) {
                        if (step.check.walue.ByIndex<VValueInt>(1).value <= 0 &&
                            step.check.walue.ByIndex<VValueInt>(1).name == keyName)
                            stepsToRemove.Add(step);
                    }
                }

                foreach (QuestCheck check in step.checkList.checkList) {
                    check.walue.TryToAbsorb(arg);
                }
            }
            foreach (QuestStep step in stepsToRemove) {
                ph.steps.Remove(step);
            }

            foreach (QuestActionList actionList in ph.endingActions) {
                foreach (QuestAction action in actionList.actionList) {
                    action.walue.TryToAbsorb(arg);
                }
            }
        }

        foreach (Reward r in reward.rewardList) {
            r.action.walue.TryToAbsorb(arg);
        }
        foreach (Reward r in fee.rewardList) {
            r.action.walue.TryToAbsorb(arg);
        }
        
        // "duration" and "daysLeft" are both eight characters long, so Substring(8) gives the
        // phase suffix for either key. "duration" sets the quest deadline, and "daysLeft2" sets
        // phases[2]. A suffix must parse as an integer, or int.Parse throws.
        if (keyName.StartsWith("duration") || keyName.StartsWith("daysLeft")) { //deadline - no problem, original walue will be saved
            int phaseIndex = -1;
            string numberSuffix = keyName.Substring(8);
            if (!String.IsNullOrEmpty(numberSuffix)) {
                phaseIndex = int.Parse(numberSuffix);
            }
            VValue v = arg.ByIndex(0);
            float val = 0;
            // The scaled value is written back into arg, so later readers of arg see it. Example:
            // 10 with a multiplier of 1.5 becomes 15. An int 7 becomes 10, because 10.5 is
            // truncated.
            if (v.type == VValue.EType.Float) {
                val = arg.ByIndex<VValueFloat>(0).value;
                if (!ignoreDifficulty)
                    val *= Game.questManager.ContractTimeMultiplier;
                arg.ByIndex<VValueFloat>(0).value = val;
            } else if (v.type == VValue.EType.Int) {
                val = arg.ByIndex<VValueInt>(0).value;
                if (!ignoreDifficulty)
                    val *= Game.questManager.ContractTimeMultiplier;
                arg.ByIndex<VValueInt>(0).value = (int)val;
            } //else - error in vvalue format
            // A result of zero or less leaves every deadline unchanged, so such a parameter cannot
            // clear a deadline.
            if (val > 0) {
                if (phaseIndex == -1) { //phase 0 is not a real phase, it uses q/deadline
                    daysLeft = val;
                } else {
                    if (phaseIndex >= phases.Count) {
                        Debug.LogError("Invalid duration phase index " + phaseIndex);
                    } else {
                        phases[phaseIndex].daysLeft = val;
                    }
                }
            }
        }

        // showDuration is read as a float and is never scaled by difficulty.
        // "showDurationIsDeadline" has 22 characters, and any suffix after it selects a phase in
        // the same way as the duration keys.
        if (keyName == "showDuration") {
            showDuration = arg.ByIndex<VValueFloat>(0).value;
        } else if (keyName.StartsWith("showDurationIsDeadline") && arg.ByIndex<VValueBool>(0) != null) {
            int phaseIndex = -1;
            string numberSuffix = keyName.Substring(22);
            if (!String.IsNullOrEmpty(numberSuffix)) {
                phaseIndex = int.Parse(numberSuffix);
            }
            if (phaseIndex == -1) { //phase 0 is not a real phase, it uses q/deadline
                showDurationIsDeadline = arg.ByIndex<VValueBool>(0).value;
            } else {
                if (phaseIndex >= phases.Count) {
                    Debug.LogError("Invalid showDurationIsDeadline phase index " + phaseIndex);
                } else {
                    phases[phaseIndex].showDurationIsDeadline = arg.ByIndex<VValueBool>(0).value;
                }
            }
        }

        // Records the parameter's first value in replacements so that name and description texts
        // can refer to it.
        if (arg.Count > 0)
            UpdateLocalizeDictionary(arg.ByIndex(0));
    }

    /// <summary>
    /// Registers the values of the show and take checks, the action lists, the phase begin and
    /// ending actions, the rewards and the fees into replacements. OnShown calls it.
    /// </summary>
    private void _updateLocalizeDictionary()
    {
        foreach (QuestCheck condition in showCondition.checkList) {
            UpdateLocalizeDictionary(condition.walue);
        }
        foreach (QuestAction action in showActions) {
            UpdateLocalizeDictionary(action.walue);
        }
        foreach (QuestCheck condition in takeCondition.checkList) {
            UpdateLocalizeDictionary(condition.walue);
        }
        foreach (QuestAction action in takeActions) {
            UpdateLocalizeDictionary(action.walue);
        }
        foreach (QuestAction action in completeActions) {
            UpdateLocalizeDictionary(action.walue);
        }
        foreach (QuestAction action in failActions) {
            UpdateLocalizeDictionary(action.walue);
        }
        foreach (QuestAction action in removeUntakenActions) {
            UpdateLocalizeDictionary(action.walue);
        }

        foreach (QuestPhase ph in phases) {
            foreach (QuestAction action in ph.beginActions) {
                UpdateLocalizeDictionary(action.walue);
            }
            foreach (QuestActionList actionList in ph.endingActions) {
                foreach (QuestAction action in actionList.actionList) {
                    UpdateLocalizeDictionary(action.walue);
                }
            }
        }
        foreach (Reward r in reward.rewardList) {
            UpdateLocalizeDictionary(r.action.walue);
        }
        foreach (Reward r in fee.rewardList) {
            UpdateLocalizeDictionary(r.action.walue);
        }
    }

    public void UpdateLocalizeDictionary(VValue v)
    //сохраняет имена КАЖДОГО найденного в тексте параметра
    {
        replacements.AddValue(v, false);
    }

    /// <summary>
    /// Both overloads add to replacements, the dictionary that ApplyLocalizeDictionary substitutes
    /// from.
    /// </summary>
    public void UpdateLocalizeDictionary(Wariant w)
    {
        for (int i = 0, j = w.Count; i != j; i++) {
            replacements.AddValue(w.ByIndex(i), false);
        }
    }

    public string LocalizedName
    {
        get
        {
            // Recomputed on every read: localized in the Quest category, then run through
            // ApplyLocalizeDictionary, which also refreshes the counters.
            string tr = name.Localize(ELCategory.Quest);
            return this.ApplyLocalizeDictionary(tr, false);
        }
    }

    public string LocalizedDescription
    {
        get
        {
            string tr = description.Localize(ELCategory.Quest);
            return this.ApplyLocalizeDictionary(tr, false);
        }
    }

    public string LocalizedShortDescription
    {
        get
        {
            string tr = shortDescription.Localize(ELCategory.Quest);
            return this.ApplyLocalizeDictionary(tr, false);
        }
    }


    public void OnShown()
    //substitute "duration" variable
    {
        // Expands bracketed values from the raw, unlocalized strings. name, description and
        // shortDescription must be non-null here.
        if (name.Contains("{#")) {
            replacements.ExpandByBracketedValues(name);
        }
        if (description.Contains("{#")) {
            replacements.ExpandByBracketedValues(description);
        }
        if (shortDescription.Contains("{#")) {
            replacements.ExpandByBracketedValues(shortDescription);
        }
        // Stores a snapshot of DaysLeft taken when the quest is shown. It is not updated later
        // unless OnShown runs again.
        replacements.AddValue<VValueFloat>("duration", false).value = DaysLeft;
        replacements.AddValue<VValueString>("MainGameCompany", false).value = "MainGameCompany";
        _updateLocalizeDictionary();
    }

    #endregion


    #region HELPER METHODS
    /// <summary>
    /// Collects the person ids from the first value of every Entrain, KillPerson and TalkToPerson
    /// step in all phases, current or not. The set removes duplicates.
    /// </summary>
    public HashSet<int> VIPs()
    {
        HashSet<int> result = new HashSet<int>();
        foreach (QuestPhase phase in phases) {
            foreach (QuestStep step in phase.steps) {
                if (step.type == QuestStep.EType.Entrain || step.type == QuestStep.EType.KillPerson || step.type == QuestStep.EType.TalkToPerson) {
                    result.Add(step.check.walue.ByIndex<VValuePersonRef>(0).value.personUID);
                }
            }
        }
        return result;
    }

    public EPayment AbstractIncomeType
    {
        get
        {
            // The first matching step, in phase order and then step order, decides the result.
            // Example: if phase 0 has an ObtainGoods step and phase 1 a KillPerson step, the
            // result is QuestCargo.
            foreach (QuestPhase phase in phases) {
                foreach (QuestStep step in phase.steps) {
                    if (step.type == QuestStep.EType.KillPerson)
                        return EPayment.QuestWanted;
                    if (step.type == QuestStep.EType.Entrain)
                        return EPayment.QuestPessangers;
                    if (step.type == QuestStep.EType.ObtainGoods)
                        return EPayment.QuestCargo;
                }
            }
            return EPayment.QuestOther;
        }
    }
    #endregion

    /// <summary>
    /// Success actions go only to completeActions and fail actions only to failActions. Plain
    /// actions are added to both lists, so they run either way. Every entry is a new QuestAction,
    /// so the ActionSet's objects are not shared.
    /// </summary>
    public void MergeActions(ActionSet actions)
    {
        foreach (QuestAction action in actions.successActions)
            completeActions.Add(new QuestAction(action));
        foreach (QuestAction action in actions.failActions)
                failActions.Add(new QuestAction(action));
        foreach (QuestAction action in actions.actions) {
            completeActions.Add(new QuestAction(action));
            failActions.Add(new QuestAction(action));
        }
    }

    public Quest.EState Update(float daysDelta = 0)
    {
        // Precondition: the quest must be Active in questManager. Otherwise an error is logged and
        // the current state is returned unchanged.
        if (this.State != Quest.EState.Active) {
            Debug.LogError("QuestManager internal error");
            return State;
        }

        // An empty failCondition never fails the quest. This check runs before the deadline and
        // phase handling.
        if (!failCondition.IsEmpty && failCondition.IsOk) {
            return Quest.EState.Failed;
        }

        // While the quest is Active, CurrentPhases hides ended and failed phases, so this becomes
        // true once every current phase has finished.
        if (CurrentPhases.Count == 0) { //no phase left - complete
            if (autoComplete) {
                return EState.Completed;
            } else {
                return EState.Active;
            }
        }


        bool somethingChanged = false;
        bool phasesChanged = false;

        Quest.EState result = Quest.EState.Active;
        // Only a positive deadline counts down. Example: daysLeft 0.5 with daysDelta 1 drops to
        // -0.5 and is clamped to -1, the current phases are ended with successfulDeadline, and the
        // result becomes Completed or Failed.
        if (daysLeft > 0.0f) {
            daysLeft -= daysDelta;
            if (daysLeft <= 0.0f) {
                daysLeft = -1;
                foreach (QuestPhase ph in CurrentPhases) {
                    ph.End(this, successfulDeadline);
                }
                somethingChanged = true;
                result = successfulDeadline ? EState.Completed : EState.Failed;
            }
        }

        List<QuestPhase> currPhases = new List<QuestPhase>(CurrentPhases); //A phase can delete itself, so we use a copy
        foreach (QuestPhase ph in currPhases) {
            if ((ph.flags & QuestPhase.EFlags.Ended) != 0) //phase has already ended
                continue;
            // A phase with no flags has never begun, so Begin runs on the first Update in which it
            // is current.
            if (ph.flags == QuestPhase.EFlags.None) {
                ph.Begin(this);
                somethingChanged = true;
            }
            ph.ApplyDaysDelta(daysDelta);

            bool doEndWithSuccess = false;
            // A phase fails when its non-empty failCondition holds or its failed field is set. If
            // its deadline also expires successfully, both flags are true, and End receives true
            // and Complete runs.
            bool doEndWithFailure = !ph.failCondition.IsEmpty && ph.failCondition.IsOk;
            doEndWithFailure |= ph.failed;

            if (ph.daysLeft > 0.0f) {
                ph.daysLeft -= daysDelta;
                if (ph.daysLeft <= 0.0f) {
                    ph.daysLeft = -1;
                    if (ph.successfulDeadline) {
                        doEndWithSuccess = true;
                    } else {
                        doEndWithFailure = true;
                    }
                }
            }

            if (doEndWithFailure || doEndWithSuccess) {
                ph.End(this, doEndWithSuccess);
                somethingChanged = true;
                if (doEndWithSuccess) {
                    ph.Complete();
                }
                // When a failed phase leaves no current phases, the quest fails and the loop
                // stops.
                if (CurrentPhases.Count == 0 && doEndWithFailure) { //last phase failed
                    result = EState.Failed;
                    break; //ph (currentpPhase) can be invalid after this point
                }
                phasesChanged = true;
            }

            // A phase marked autoComplete completes as soon as CanBeCompleted holds, without
            // waiting for anything else.
            if (!ph.completed && ph.CanBeCompleted(this) && ph.autoComplete) {
                ph.Complete();
                somethingChanged = true;
            }

            // A completed phase hands over to its successors. Without nexts, phase 1 of 3 is
            // followed by {2}, and the last phase by an empty list. Because of the break below,
            // only one phase advances per Update.
            if (ph.completed) {
                List<int> next = ph.nexts;
                if (next == null) {
                    int idx = phases.IndexOf(ph);
                    if (idx < phases.Count - 1) {
                        next = new List<int>() { idx + 1 };
                    } else {
                        next = new List<int>();
                    }
                }

                ph.End(this, true);

                // With no successor, the quest completes only if autoComplete is set, and
                // otherwise stays Active.
                if (next.Count == 0) {
                    result = autoComplete ? Quest.EState.Completed : Quest.EState.Active;
                    break;
                }

                // When nexts is set, currentPhaseIndices becomes that same list object, not a copy
                // of it.
                currentPhaseIndices = next;
                if (currentPhaseIndices.Count == 0) {
                    if (autoComplete)
                        result = Quest.EState.Completed;
                    else
                        Debug.LogError("Quest " + this.id + " has no current phases and no autoComplete flag set");
                    break;
                }
                // Each newly current phase is reset. Indices outside phases are skipped rather
                // than throwing.
                for (int i = 0; i < currentPhaseIndices.Count; i++ ) {
                    int pIndex = currentPhaseIndices[i];
                    if (pIndex < 0 || pIndex >= phases.Count) {
                        continue;
                    }
                    phases[pIndex].Reset();
                }
                somethingChanged = true;
                phasesChanged = true;
                break;
            }
        }
        // UI feedback: the quest blinks in the panel, and the event panel refreshes only while
        // UIManager is alive. A phase change also posts an info line, and a storyline quest
        // switches the top panel to quests.
        if (somethingChanged) {
            BlinkingInPanel = true;

            if (UIManager.IsAlive) {
                UIManager.instance.UpdateEventPanel(false);
                if (phasesChanged) {
                    string upd = "Task {questName} updated".Localize(ELCategory.Quest);
                    upd = upd.Replace("{questName}", this.LocalizedName.SetColor(UIHelper.ClrHighlight));
                    UIManager.instance.InfoPanel.AddText(upd, false);
                    if (storyLine)
                        UIManager.instance.PanelTop.SwitchToQuestPanel();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// The values are explicit. IsUntaken covers 0 and 1, and IsDone covers 3 and 4.
    /// </summary>
    public enum EState
    {
        Sleeping = 0,
        Shown = 1,
        Active = 2,
        Completed = 3,
        Failed = 4,
    }
}
