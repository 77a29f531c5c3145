/*
 * Keeps the quest state of one game in a single shared instance that runs on the game clock. Quest
 * definitions, templates and counters come from a prefab, Load merges them into the save data, and
 * Save writes the counters back. Each quest id lives in sets for sleeping, shown, active,
 * completed and failed, with archived as an extra set, and the show, activate, complete, fail and
 * remove methods move ids between those sets and run the quest's action lists. Minute ticks run
 * Update, which shows storyline quests, drops expired offers and settles active quests; hour and
 * day ticks refresh town spawners and step counters. Templates build generated quests, and a debug
 * window lists quests and drives them by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zallelia.Dbtool.Client;
using UnityEngine;

public class QuestManager : IFeatureToggleObserver, ITimeMinuteUpdateable, ITimeHourUpdateable, ITimeDayUpdateable, IObjManager<QuestCounter, QuestCounterRef>
{
    private const string questsFolder = "Database/System/Quests";
    private const string questsPrefabName = "Quests";

    /// <summary>
    /// Static and read once, in the constructor, from the debug flag context, so every later
    /// instance shares the value read at the first construction.
    /// </summary>
    private static bool _showDebug;
    /// <summary>
    /// Save state given to Load; stays null until Load runs, and nearly every public method
    /// dereferences it without a check, so Load must come before them.
    /// </summary>
    private QuestManagerData data;
    private static QuestManager _instance;

    public static Options options = new Options();

    /// <summary>
    /// Scratch lists refilled at each Update. They collect ids first and act on them after the
    /// loop, because acting changes the very sets being enumerated, and a HashSet throws if it is
    /// changed during enumeration.
    /// </summary>
    private readonly List<string> _questsToShow = new List<string>();
    private readonly List<string> _questsToUntake = new List<string>();
    private readonly List<string> _questsToComplete = new List<string>();
    private readonly List<string> _questsToFail = new List<string>();
    /// <summary>
    /// Live counters keyed by reference. Load fills it from the save data plus the prefab, and Save
    /// copies it back into data.questCounters.
    /// </summary>
    private readonly Dictionary<QuestCounterRef, QuestCounter> _counterMap = new Dictionary<QuestCounterRef, QuestCounter>();

    /// <summary>
    /// Private, so instances come only from Instance(). Subscribes to minute, hour and day ticks at
    /// once, and Destroy must undo these three registrations.
    /// </summary>
    private QuestManager()
    {
        _showDebug = BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.questManagerConsoleMessages;
        Game.timeLine.RegisterOneMinuteListener(this);
        Game.timeLine.RegisterOneHourListener(this);
        Game.timeLine.RegisterOneDayListener(this);
    }

#region ObjectManager #################################################################################################

    public static bool IsDebug => _showDebug;
    /// <summary>
    /// Post-increment inside a getter, so each read hands out the current value and advances the
    /// saved counter. Reading it twice uses up two ids.
    /// </summary>
    private int NextFreeGenId => data.nextFreeGenId++;

    /// <summary>
    /// Lazily creates the single instance. After Destroy clears it, the next call builds a fresh
    /// instance that registers with the timeline again.
    /// </summary>
    public static QuestManager Instance()
    {
        return _instance ?? (_instance = new QuestManager());
    }

    /// <summary>
    /// Unregisters the feature observers added at the end of Load, one per template key, and the
    /// three time listeners. The static reference is cleared only when it still points at this
    /// object, so destroying an older instance leaves a newer one alone.
    /// </summary>
    public void Destroy()
    {
        var templates = QuestTemplates();
        foreach (var template in templates.Keys)
        {
            Game.featureManager.UnregisterFeatureObserver(new FeatureRef(new QuestTemplateWhatKey(template)), this);
        }
        Game.timeLine.UnregisterOneMinuteListener(this);
        Game.timeLine.UnregisterOneHourListener(this);
        Game.timeLine.UnregisterOneDayListener(this);
        if (this == _instance)
            _instance = null;
    }

    // used by wariants
    private static readonly Dictionary<string, QuestTemplate> TemplateMap = new Dictionary<string, QuestTemplate>();

    /// <summary>
    /// TemplateMap is static and shared by all instances. It is filled as a side effect of
    /// LoadPrefab, whose quest and counter outputs are thrown away here. If the prefab holds no
    /// templates the map stays empty, and every call loads the prefab again.
    /// </summary>
    public static Dictionary<string, QuestTemplate> QuestTemplates()
    {
        if (TemplateMap.Count == 0)
        {
            Dictionary<string, Quest> quests;
            List<QuestHolder.InitialQuestCounter> counters;
            LoadPrefab(out quests, out counters);
        }

        return TemplateMap;
    }

    /// <summary>
    /// Builds fresh quest and counter collections from the quest prefab on every call. It also
    /// refills the static TemplateMap and replaces the static options, so any call resets those for
    /// all instances. The instantiated object is destroyed at the end.
    /// </summary>
    public static void LoadPrefab(out Dictionary<string, Quest> quests, out List<QuestHolder.InitialQuestCounter> counters)
    {
        quests = new Dictionary<string, Quest>();
        counters = new List<QuestHolder.InitialQuestCounter>();
        var prefab = Preloader.LoadGameObject("Database/System/Quests/Quests", false);
        if (prefab == null)
            Debug.LogError("Can't load quest prefab: 'Quests");
        // Nothing below keeps a reference to this temporary instance; DestroyImmediate removes it
        // before returning once the data has been copied out.
        var go = GameObject.Instantiate(prefab);
        if (go == null)
        {
            Debug.LogError("Can't instantiate prefab: 'Quests'");
            return;
        }

        var holder = go.GetComponent<QuestHolder>();
        if (holder != null)
        {
            foreach (var qhanger in holder.questPrefabs)
            {
                if (qhanger != null)
                {
                    // Copies each quest from its holder. Disabled quests are skipped, so they
                    // never reach Load and never enter a save that lacks them.
                    var q = new Quest(qhanger.quest);
                    if (!q.enabled)
                        continue;
                    // Every quest starts with at least one current phase; a quest with no phase
                    // index starts at phase 0.
                    if (q.currentPhaseIndices.Count == 0)
                        q.currentPhaseIndices.Add(0);
                    quests[q.id] = q;
                }
            }

            // The map is cleared only when a holder exists, so a prefab without a QuestHolder
            // leaves the previous templates in place.
            TemplateMap.Clear();
            foreach (var qtholder in holder.templatePrefabs)
            {
                if (qtholder != null)
                {
                    var qt = new QuestTemplate(qtholder.questTemplate);
                    TemplateMap[qt.id] = qt;
                }
            }
            foreach (var counter in holder.questCounters)
                counters.Add(counter);

            // Replaces the static options object outright, so references into the old options are
            // not kept.
            options = holder.options;
        }
        // DestroyImmediate rather than Destroy, so the temporary object is gone before this method
        // returns and not at the end of the frame.
        GameObject.DestroyImmediate(go);
    }

    public static QuestManagerData InitialSaveData(Difficulties difficulties)
    {
        return new QuestManagerData(difficulties);
    }

    /// <summary>
    /// Merges in three passes. Saved quests whose prefab copy has a higher version are patched, and
    /// saved quests with no state go back into sleepingSet. Prefab quests missing from the save are
    /// copied in as sleeping. Saved quests with no prefab entry stay in data untouched. Counters
    /// and template feature observers follow.
    /// </summary>
    public void Load(QuestManagerData _data)
    {
        data = _data;

        Dictionary<string, Quest> quests;
        List<QuestHolder.InitialQuestCounter> counters;
        LoadPrefab(out quests, out counters);

        // Only saved quests that also exist in the current prefab are touched. Example: a save at
        // version 2 with a prefab at version 3 is patched; equal or lower prefab versions are left
        // as saved.
        foreach (var iq in data.quests.Values)
        {
            if (!quests.ContainsKey(iq.id))
                continue;
            var q = quests[iq.id];
            // The saved quest goes first and the prefab definition second, matching _patchQuest,
            // which writes into its first argument.
            if (q.version > iq.version)
                _patchQuest(iq, q);
            // Quests in none of the state sets are put back into sleepingSet. Being a HashSet,
            // adding an id that is already there changes nothing.
            if (!iq.IsActive && !iq.IsDone && !iq.IsActive && !iq.IsShown)
                data.sleepingSet.Add(iq.id);
        }
        // New prefab quests are copied with the Quest copy constructor rather than shared, so
        // later changes to the stored quest do not touch the local quests dictionary.
        foreach (var iq in quests.Values)
        {
            if (data.quests.ContainsKey(iq.id))
                continue;
            data.quests.Add(iq.id, new Quest(iq));
            data.sleepingSet.Add(iq.id);
        }

        // Saved counters go in first, and the first entry wins when a guid appears twice. Prefab
        // counters then refresh name and increment settings but keep the saved current value.
        _counterMap.Clear();
        foreach (var counter in data.questCounters)
        {
            var key = new QuestCounterRef(counter.guidRef.strGuid);
            if (_counterMap.ContainsKey(key))
                continue;
            _counterMap.Add(key, new QuestCounter(counter.questCounter));
        }
        // Example: a saved counter at 5 whose prefab entry now has increment 2 keeps 5 and starts
        // stepping by 2; a counter only in the prefab is added with its prefab values.
        foreach (var counter in counters)
        {
            var key = new QuestCounterRef(counter.guidRef.strGuid);
            if (_counterMap.ContainsKey(key))
            {
                _counterMap[key].name = counter.name;
                _counterMap[key].increment = counter.questCounter.increment;
                _counterMap[key].incrementEveryDays = counter.questCounter.incrementEveryDays;
            }
            else
                _counterMap.Add(key, new QuestCounter(counter.questCounter));
        }

        // Registered after the data is loaded, so OnFeatureToggled can refresh spawners only once
        // data exists. Destroy removes these same keys.
        var templates = QuestTemplates();
        foreach (var template in templates.Keys)
        {
            Game.featureManager.RegisterFeatureObserver(new FeatureRef(new QuestTemplateWhatKey(template)), this);
        }
    }

    /// <summary>
    /// Rebuilds questCounters from the live map on each save, copying each counter so the saved
    /// list does not share objects with _counterMap, then returns a new QuestManagerData built from
    /// data.
    /// </summary>
    public QuestManagerData Save()
    {
        // Cleared first so a second save does not append duplicate entries.
        data.questCounters.Clear();
        foreach (var counter in _counterMap)
            data.questCounters.Add(new QuestHolder.InitialQuestCounter {guidRef = new GuidContext(counter.Key.Id), questCounter = new QuestCounter(counter.Value)});

        return new QuestManagerData(data);
    }

    public static void UpdateSave(SaveGameData saveData, int version)
    {
        // empty
    }

    /// <summary>
    /// Writes a newer prefab definition into the saved quest q while keeping its progress. p is a
    /// fresh copy of the prefab quest iq, and its phases receive the saved step checks and phase
    /// state index by index. q then takes p's phases and the listed definition fields. Anything not
    /// assigned here, such as id, timestamps and currentPhaseIndices, keeps its saved value.
    /// </summary>
    private static void _patchQuest(Quest q, Quest iq)
    {
        var p = new Quest(iq);
        // Progress is matched by position up to the shorter list. Example: 3 saved phases against
        // a 4-phase definition carry over the first three and leave the fourth fresh; 4 saved
        // phases against 3 drop the fourth.
        for (var i=0; i<p.phases.Count && i<q.phases.Count; ++i)
        {
            var np = p.phases[i];
            var op = q.phases[i];
            for (var j = 0; j<np.steps.Count && j<op.steps.Count; ++j)
            {
                var ns = np.steps[j];
                var os = op.steps[j];
                ns.pointChecked = os.pointChecked;
            }
            np.completed = op.completed;
            np.daysLeft = op.daysLeft;
            np.flags = op.flags;
        }
        // The whole phase list is replaced, so phases added by the new definition come in and
        // removed ones disappear.
        q.phases = p.phases;

        q.name = p.name;
        q.version = p.version;
        q.description = p.description;
        q.shortDescription = p.shortDescription;
        q.activateOnShow = p.activateOnShow;
        q.autoComplete = p.autoComplete;
        q.storyLine = p.storyLine;
        q.enabled = p.enabled;
        q.showDuration = p.showDuration;
        q.showDurationIsDeadline = p.showDurationIsDeadline;
        q.successfulDeadline = p.successfulDeadline;
        q.daysLeft = p.daysLeft;
        q.completeActions = p.completeActions;
        q.failActions = p.failActions;
        q.failCondition = p.failCondition;
        q.showActions = p.showActions;
        q.showCondition = p.showCondition;
        q.reward = p.reward;
        q.fee = p.fee;

        Debug.Log("<color=blue>Quest " + q.id + " patched</color>");
    }

    /// <summary>
    /// Returns null without logging when no data is loaded or the id is null or empty; an unknown
    /// id logs an error and returns null. Callers must handle null, for example for quests deleted
    /// by RemoveUntakenQuest.
    /// </summary>
    public Quest QuestById(string qid)
    {
        if (data == null || string.IsNullOrEmpty(qid))
            return null;

        if (data.quests.ContainsKey(qid))
            return data.quests[qid];

        Debug.LogError("QuestSystem: <color=brown>could not find quest " + qid + "</color>");
        return null;
    }

    public Quest QuestByRef(QuestRef questRef)
    {
        return QuestById(questRef.questId);
    }

    /// <summary>
    /// Checks the sets in a fixed order: active, shown, completed, failed. Any other id, including
    /// unknown ones or a call before Load, reports Sleeping. Archiving adds no state of its own
    /// here.
    /// </summary>
    public Quest.EState QuestState(string qid)
    {
        if (data != null)
        {
            if (data.activeSet.Contains(qid))
                return Quest.EState.Active;
            if (data.shownSet.Contains(qid))
                return Quest.EState.Shown;
            if (data.completedSet.Contains(qid))
                return Quest.EState.Completed;
            if (data.failedSet.Contains(qid))
                return Quest.EState.Failed;
        }
        return Quest.EState.Sleeping;
    }

    #endregion ##############################################################################################################

    #region In Panel  ##################################################################################################

    /// <summary>
    /// These accessors return the live sets held in data, not copies, so a caller that changes them
    /// changes the saved state.
    /// </summary>
    public HashSet<string> ExpandedInPanelQuests()
    {
        return data.expandedInPanelSet;
    }
    public HashSet<string> BlinkingInPanelQuests()
    {
        return data.blinkingInPanelSet;
    }

    public HashSet<string> ActiveQuests()
    {
        return data.activeSet;
    }

    public HashSet<string> CompletedQuests()
    {
        return data.completedSet;
    }
    public HashSet<string> FailedQuests()
    {
        return data.failedSet;
    }
    /// <summary>
    /// Every quest not archived, in any state, sleeping ones included.
    /// </summary>
    public List<string> UnarchivedQuests()
    {
        var result = new List<string>();
        foreach (var qid in data.quests.Keys)
        {
            if (data.archivedSet.Contains(qid))
                continue;
            result.Add(qid);
        }
        return result;
    }

    #endregion ####################################################################################################

    #region Show  ################################################################################################

    /// <summary>
    /// Looks only at quests that are shown or active, and at steps of the three person-related
    /// types, comparing the first value of each step's check. Each quest id appears once, however
    /// many steps name the person. An unknown person gives an empty list.
    /// </summary>
    public List<string> PersonInvolvedQuests(int personUID)                             // all shown + active
    {
        var result = new List<string>();

        var person = Game.personPool.PersonById(personUID);
        if (person == null)
            return result;

        // A copy of shownSet, so the union does not add active ids to the saved shown set.
        var questSet = new HashSet<string>(data.shownSet);
        questSet.UnionWith(data.activeSet);
        foreach (var qid in questSet)
        {
            var q = QuestById(qid);
            if (q == null)
                continue;



            foreach (var phase in q.phases)
            {
                foreach (var step in phase.steps)
                {
                    if (step.type == QuestStep.EType.Entrain ||
                        step.type == QuestStep.EType.KillPerson ||
                        step.type == QuestStep.EType.TalkToPerson)
                    {
                            // Only the first check value is read; ByIndex may give null when that
                            // value is not a person reference, and such steps are skipped.
                            var personRef = step.check.walue.ByIndex<VValuePersonRef>(0);
                            if (personRef != null)
                            if (personRef.value.personUID == personUID)
                            {
                                if (!result.Contains(qid))
                                    result.Add(qid);
                            }

                    }
                }
            }
        }

        return result;
    }
    /// <summary>
    /// Scans the show conditions of shown quests for minimal-attitude checks whose organization
    /// IsPartOf the given one. The id is added once per matching check, so a quest with two
    /// matching checks appears twice in the list.
    /// </summary>
    public List<string> OrganizationQuests(OrganizationRef orgRef)                      // all shown
    {
        var result = new List<string>();
        var organization = Game.orgManager.OrgById(orgRef.id);
        if (organization == null)
            return result;

        foreach (var qid in data.shownSet)
        {
            var quest = QuestById(qid);
            if (quest == null)
                continue;

            for (var index = 0; index < quest.showCondition.checkList.Count; index++)
            {
                var check = quest.showCondition.checkList[index];
                if (check.type != QuestCheck.Type.MinimalOrganizationAttitude)
                    continue;

                // The first value of these checks is read as an organization reference with no
                // null check.
                if (check.walue.ByIndex<VValueOrganizationRef>(0).value.IsPartOf(orgRef))
                    result.Add(qid);
            }
        }
        return result;
    }
    public List<string> OrganizationQuests(string orgName)                              // all shown
    {
        var org = Game.orgManager.OrgByName(orgName);
        if (org == null)
            return new List<string>();

        return OrganizationQuests(new OrganizationRef{ id = org.id });
    }

    /// <summary>
    /// Keeps shown, non-storyline quests whose show condition is not empty and passes right now.
    /// </summary>
    public List<string> ShownQuestsInTown(string townName, string orgName = null)
    {
        var result = new List<string>();
        foreach (var qid in data.shownSet)
        {
            var quest = QuestById(qid);
            if (quest == null)
                continue;
            if (quest.showCondition.IsEmpty)
                continue;                               // should not happen
            if (quest.storyLine)
                continue;
            if (quest.showCondition.IsOk)
                result.Add(qid);
        }
        return result;
    }
    /// <summary>
    /// Matches sleeping quests by the town named in the first value of any CurrentTown show check;
    /// the comparison is an exact string match.
    /// </summary>
    public List<string> SleepingQuestsInTown(string townName)
    {
        var result = new List<string>();
        foreach (var qid in data.sleepingSet)
        {
            var quest = QuestById(qid);
            if (quest == null)
                continue;
            for (var index = 0; index < quest.showCondition.checkList.Count; index++)
            {
                var check = quest.showCondition.checkList[index];
                if (check.type != QuestCheck.Type.CurrentTown)
                    continue;

                if (check.walue.ByIndex<VValueTownRef>(0).value.TownName == townName)
                    result.Add(qid);
            }
        }
        return result;
    }
    /// <summary>
    /// Same town match as SleepingQuestsInTown, but over every quest in any state. A quest with two
    /// CurrentTown checks for the same town appears twice.
    /// </summary>
    public List<string> QuestsInTown(string townName)
    {
        var result = new List<string>();
        foreach (var q in data.quests.Values)
        {
            foreach (var check in q.showCondition.checkList)
            {
                if (check.type != QuestCheck.Type.CurrentTown)
                    continue;

                if (check.walue.ByIndex<VValueTownRef>(0).value.TownName == townName)
                    result.Add(q.id);
            }
        }
        return result;
    }

    /// <summary>
    /// Moves a sleeping quest to shown, stamps the show time, scales money and experience rewards,
    /// then runs OnShown and the show actions. It refuses ids that are already shown or not
    /// sleeping, so an active or finished quest cannot be shown again from here.
    /// </summary>
    public void ShowQuest(string qid)
    {
        // The shown check comes first so that an id in both sets gets the more specific message.
        if (data.shownSet.Contains(qid))
        {
            Debug.LogError("QuestSystem: <color=brown>Quest " + qid + " is already shown</color>");
            return;
        }
        if (!data.sleepingSet.Contains(qid))
        {
            Debug.LogError("QuestSystem: <color=brown>Could not show quest " + qid + " - not a sleeping quest</color>");
            return;
        }

        var quest = QuestById(qid);
        if (quest == null)
            return;
        // The set move happens before the show actions run, so actions that query the state
        // already see the quest as shown.
        data.sleepingSet.Remove(qid);
        data.shownSet.Add(qid);

        quest.timeShown = Game.timeLine.GameDays;
        // Only money and experience entries are scaled; other reward types keep their values.
        foreach (var reward in quest.reward.rewardList)
        {
            if (reward.type == Reward.EType.Money)
            {
                // The value is multiplied by data.contractProfit in place and passed to
                // MathHelper.RoundInt with 10. Example: 100 with contractProfit 1.5 gives 150
                // before rounding. The localize dictionary is updated next so displayed text
                // matches the new number.
                reward.action.walue.ByIndex<VValueFloat>(0).value = MathHelper.RoundInt(reward.action.walue.ByIndex<VValueFloat>(0).value * data.contractProfit, 10);
                quest.UpdateLocalizeDictionary(reward.action.walue.ByIndex(0));
            }
            else if(reward.type == Reward.EType.Experience)
            {
                reward.action.walue.ByIndex<VValueFloat>(0).value = MathHelper.RoundInt(reward.action.walue.ByIndex<VValueFloat>(0).value * data.contractProfit, 10);
                quest.UpdateLocalizeDictionary(reward.action.walue.ByIndex(0));
            }
        }
        // With activateOnShow set, the quest goes straight on to ActivateQuest after its show
        // actions have run.
        quest.OnShown();
        QuestActionList.PerformActionList(quest.showActions, null, false, quest);
        if (quest.activateOnShow)
            ActivateQuest(qid);
    }
    /// <summary>
    /// Sets showDuration before showing, so Update's expiry check uses it. A duration of 0 means no
    /// expiry, since Update requires more than 0.001 days. The duration is written even when
    /// ShowQuest then refuses the quest.
    /// </summary>
    public void ShowEventQuest(string qid, string eventId, float durationDays = 0)
    {
        var quest = QuestById(qid);
        if (quest == null)
            return;
        quest.showDuration = durationDays;
        ShowQuest(qid);
    }

    #endregion #############################################################################################################

    #region Activate/Complete/Fail #############################################################################################################

    /// <summary>
    /// Guards run in a fixed order: completed, failed, archived, already active. Only then is the
    /// quest shown if needed and moved to active.
    /// </summary>
    public void ActivateQuest(string qid)
    {
        if (data.completedSet.Contains(qid))
        {
            Debug.LogError("QuestSystem: quest " + qid + " is completed, activation skipped.");
            return;
        }
        if (data.failedSet.Contains(qid))
        {
            Debug.LogError("QuestSystem: quest " + qid + " is failed, activation skipped.");
            return;
        }
        if (data.archivedSet.Contains(qid))
        {
            Debug.LogError("QuestSystem: quest " + qid + " is archived, activation skipped.");
            return;
        }
        if (data.activeSet.Contains(qid))
        {
            Debug.LogWarning("QuestSystem: quest " + qid + " is already active, skipped.");
            return;
        }
        // A quest that was not shown is shown first, which also runs its show actions and the
        // reward scaling. A sleeping quest with activateOnShow gets activated inside ShowQuest.
        // The outer call then stops once the quest is already active.
        if (!data.shownSet.Contains(qid))
        {
            Debug.LogWarning("QuestSystem: quest " + qid + " is not a shown quest, showing...");
            ShowQuest(qid);
            if (data.activeSet.Contains(qid))
                return;
        }

        // Looked up after the show step so a quest that ShowQuest could not show still ends here
        // when it exists.
        var quest = QuestById(qid);
        if (quest == null)
            return;

        if (UIManager.IsAlive)
            UIManager.instance.InfoPanel.AddText("New Task: {questName}".Localize(ELCategory.Quest).Replace("{questName}", quest.LocalizedName.SetColor(UIHelper.ClrHighlight)), true);
        // Removes the id from both sleeping and shown, so a quest coming from either set ends up
        // only in activeSet.
        data.sleepingSet.Remove(qid);
        data.shownSet.Remove(qid);
        data.activeSet.Add(qid);

        quest.timeActivated = Game.timeLine.GameDays;
        // Storyline quests start expanded in the panel and side quests collapsed; both start
        // blinking.
        quest.ExpandedInPanel = quest.storyLine;
        quest.BlinkingInPanel = true;

        // Take actions run after the set move, so they see the quest as active. A zero-length
        // quest Update follows at once to evaluate the first phase in the new state.
        QuestActionList.PerformActionList(quest.takeActions, null, true, quest);

        // The UI refresh that follows is skipped while Game.IsAction holds, but the info text
        // buffer is flushed in every case.
        quest.Update(0f);
        if (UIManager.IsAlive)
        {
            if (!Game.IsAction)
            {
                UIManager.instance.UpdateEventPanel();
                UIManager.instance.PanelTop.UpdateInfo();
                if (quest.storyLine)
                    UIManager.instance.PanelTop.SwitchToQuestPanel();

                Train.userTrain.InvalidateMass();
                UIManager.instance.PanelTrainInfo.UpdateInfo();
            }
            UIManager.instance.InfoPanel.FlushBuffer();
        }

        if (quest.storyLine)
            Game.statisticManager.SendBigStatistic(quest.name);

        if (!String.IsNullOrEmpty(quest.templateId))
        {
            Game.soundManager.PlayUISound(ESoundUI.ActivateQuest);
            Game.statisticManager.SendQuestEvent(quest.templateId, EStatQuestOperationType.Activated);
        }
    }

    /// <summary>
    /// Only active quests can complete. Every step of the current phases is marked checked and each
    /// phase ends with success before the completion actions and rewards run. The quest then moves
    /// to completedSet, is dropped from town spawners, and the achievement counters are stepped.
    /// </summary>
    public void CompleteQuest(string qid)
    {
        if (!data.activeSet.Contains(qid))
        {
            Debug.LogWarning("QuestSystem: Could not complete " + qid + " - it's not an active quest");
            return;
        }

        var quest = QuestById(qid);
        if (quest == null)
            return;

        if (UIManager.IsAlive )
            UIManager.instance.InfoPanel.AddText("Task completed: {questName}".Localize(ELCategory.Quest).Replace("{questName}", quest.LocalizedName.SetColor(UIHelper.ClrHighlight)), true);
        // Steps are forced to checked even when finished by hand, for example from the debug
        // window, so the phases end as completed.
        foreach (var p in quest.CurrentPhases)
        {
            foreach (var step in p.steps)
                step.pointChecked = true;
            p.completed = true;
            p.End(quest, true);
        }
        // Completion actions run before rewards, and both run while the quest is still in
        // activeSet.
        QuestActionList.PerformActionList(quest.completeActions, null, true, quest);
        foreach (var reward in quest.reward.rewardList)
            reward.action.Action(true, quest);

        // The set move comes after the actions, so those actions still see the quest as active.
        data.activeSet.Remove(qid);
        data.completedSet.Add(qid);
        // Clears the id from every town spawner's spawnedQuests list.
        _removeQuestFromSpawners(qid);
        quest.timeDone = Game.timeLine.GameDays;
        quest.BlinkingInPanel = true;
        if (UIManager.IsAlive)
        {
            UIManager.instance.InfoPanel.FlushBuffer();
            if (!Game.IsAction)
            {
                UIManager.instance.UpdateEventPanel();
                UIManager.instance.PanelTop.UpdateInfo();
            }
            UIManager.instance.PersonDialog.OnUpdateReputation();
        }

        Game.personPool.UpdateDeadPersons();

        if (!String.IsNullOrEmpty(quest.templateId))
        {
            Game.statisticManager.SendQuestEvent(quest.templateId, EStatQuestOperationType.Completed);
            Game.soundManager.PlayUISound(ESoundUI.PositiveAlert);
        }

        // The general quest counter always rises by 1, then at most one category counter by
        // template id. Example: a "Courier" quest adds 1 to the quests counter and 1 to the
        // messages counter. A wanted quest also matches by an id prefix when it has no template.
        ChangeCounter(options.achievementCompleteXQuestsIn1Game, 1);
        if (quest.templateId == "Passenger")
            ChangeCounter(options.achievementTransferXPassengersIn1Game, 1);
        else if (quest.templateId == "Goods Delivery" || quest.templateId == "Goods Supply")
            ChangeCounter(options.achievementTransferXCargosIn1Game, 1);
        else if (quest.templateId == "Express Message Delivery" || quest.templateId == "Courier")
            ChangeCounter(options.achievementDeliverXMessagesIn1Game, 1);
        else if (quest.templateId == "Wanted" || quest.id.StartsWith("Q_Wanted"))
            ChangeCounter(options.achievementKillXWantedIn1Game, 1);
        else if (quest.templateId == "Contraband Delivery" || quest.templateId == "Contraband Supply")
            ChangeCounter(options.achievementCompleteXContrabandQuestsIn1Game, 1);

        // Rechecks feature conditions last, after all counters and sets have been updated.
        Game.featureManager.CheckConditions();
    }

    /// <summary>
    /// Only active quests can fail. The fail actions run, then each fee entry is turned into a
    /// removal and applied, and the quest moves to failedSet and is dropped from spawners.
    /// </summary>
    public void FailQuest(string qid)
    {
        if (!data.activeSet.Contains(qid))
        {
            Debug.LogWarning("QuestSystem: failing inactive quest " + qid);
            return;
        }

        var quest = QuestById(qid);
        if (quest == null)
            return;

        if (UIManager.IsAlive)
            UIManager.instance.InfoPanel.AddText("Task failed: {questName}".Localize(ELCategory.Quest).Replace("{questName}", quest.LocalizedName.SetColor(UIHelper.ClrHighlight)), true);

        QuestActionList.PerformActionList(quest.failActions, null, true, quest);
        // The fee uses the same entry shapes as rewards. Its action type is overwritten to the
        // matching remove action before it runs, and the change stays on the quest's fee list.
        // Entry types not listed run with their own action type.
        foreach (var reward in quest.fee.rewardList)
        {
            if (reward.type == Reward.EType.Money || reward.type == Reward.EType.TempoMoney)
                reward.action.type = QuestAction.EType.RemoveMoney;
            else if (reward.type == Reward.EType.Goods)
                reward.action.type = QuestAction.EType.RemoveGoods;
            else if (reward.type == Reward.EType.Item)
                reward.action.type = QuestAction.EType.RemoveQuestItem;
            reward.action.Action(true, quest);
        }

        // Unlike completion, failure also raises QuestChanged on the timeline after the person
        // pool update.
        data.activeSet.Remove(qid);
        data.failedSet.Add(qid);
        _removeQuestFromSpawners(qid);
        quest.timeDone = Game.timeLine.GameDays;
        quest.BlinkingInPanel = true;

        if (UIManager.IsAlive)
        {
            UIManager.instance.InfoPanel.FlushBuffer();
            if (!Game.IsAction)
            {
                UIManager.instance.UpdateEventPanel();
                UIManager.instance.PanelTop.UpdateInfo();
            }
        }

        Game.personPool.UpdateDeadPersons();
        Game.timeLine.RaiseEventFlags(ETimeEventFlags.QuestChanged);

        if (!String.IsNullOrEmpty(quest.templateId))
        {
            Game.statisticManager.SendQuestEvent(quest.templateId, EStatQuestOperationType.Failed);
        }
    }

    /// <summary>
    /// Only completed or failed quests can be archived. The id stays in its completed or failed set
    /// as well, and only UnarchivedQuests and activation read archivedSet.
    /// </summary>
    public void ArchiveQuest(string qid)
    {
        if (data.archivedSet.Contains(qid))
        {
            Debug.LogError("QuestSystem: quest " + qid + " already archived");
            return;
        }
        var quest = QuestById(qid);
        if (quest == null)
            return;
        if (!quest.IsDone)
        {
            Debug.LogError("QuestSystem: archiving undone quest " + qid);
            return;
        }
        data.archivedSet.Add(qid);
    }

    /// <summary>
    /// Drops a shown, untaken quest for good: its remove actions run, spawners forget it, and it is
    /// deleted from data.quests, so later lookups by this id log an error.
    /// </summary>
    public void RemoveUntakenQuest(string qid)
    {
        if (!data.shownSet.Contains(qid))
        {
            Debug.LogError("QuestSystem: could not remove untaken quest " + qid + " - not a shown quest.");
            return;
        }

        var quest = QuestById(qid);
        if (quest == null)
            return;

        QuestActionList.PerformActionList(quest.removeUntakenActions, null, false, quest);
        _removeQuestFromSpawners(qid);
        data.sleepingSet.Remove(qid);
        data.shownSet.Remove(qid);
        // After this the id is in no set and no dictionary, so QuestState reports it as Sleeping.
        data.quests.Remove(qid);
        Game.personPool.UpdateDeadPersons();

        if (IsDebug)
            Debug.Log("QuestSystem: <color=purple>untaken quest " + qid + " '" + quest.name + "' removed</color>");
    }

    /// <summary>
    /// Registers a quest made by CreateQuestBytemplate, or any other, as sleeping. An existing
    /// quest with the same id is replaced, and null is ignored.
    /// </summary>
    public void AddGeneratedQuest(Quest quest)
    {
        if (quest == null)
            return;

        data.quests[quest.id] = quest;
        data.sleepingSet.Add(quest.id);
        if (IsDebug)
            Debug.Log("QuestSystem: <color=purple>quest " + quest.id + " '" + quest.name + "' generated</color>");
    }

    /// <summary>
    /// -1 stands for the player's current node. Disabled towns and nodes that are not towns are
    /// skipped. Each spawner gets the last recorded game days from data, not a fresh timeline read.
    /// </summary>
    public void UpdateQuestsInTown(int townId = -1, bool resetLastTime = false)
    {
        if (townId == -1)
            townId = Game.player.CurrentNodeId;

        var town = Game.wmNodeManager.GetTown(townId);
        if (town == null || !town.IsEnabled)
            return;

        foreach(var spawner in town.questSpawners)
        {
            spawner.UpdateTown(town, data.gameDays, resetLastTime);
        }
    }
    /// <summary>
    /// Does nothing unless the player's current node is a town; otherwise every town id on the
    /// world map is updated through UpdateQuestsInTown.
    /// </summary>
    public void UpdateQuestsInTowns(bool resetLastTime = false)
    {
        var townId = Game.player.CurrentNodeId;

        var town = Game.wmNodeManager.GetTown(townId);
        if (town == null)
            return;
        var towns = WorldMap.AllTownIds;

        foreach (var t in towns)
        {
            UpdateQuestsInTown(t, resetLastTime);
        }
    }

    /// <summary>
    /// Goes through town names to reach towns, skipping names with no town object, and removes the
    /// id from every spawner. Removing an id that is not listed changes nothing.
    /// </summary>
    private void _removeQuestFromSpawners(string qid)
    {
        var names = Game.wmNodeManager.TownNames;
        foreach( var name in names)
        {
            var id = WorldMap.TownIdByName(name);
            var town = Game.wmNodeManager.GetTown(id);
            if (town == null)
                continue;

            foreach(var spawner in town.questSpawners)
            {
                spawner.spawnedQuests.Remove(qid);
            }
        }
    }

    #endregion #####################################################################################################

    #region Generation ##################################################################################################

    /// <summary>
    /// Serializable so it can be set on the prefab holder; LoadPrefab copies the holder's instance
    /// over the static options.
    /// </summary>
    [Serializable]
    public class Options
    {
        public QuestTemplateRef deliveryTemplate;

        public QuestCounterRef achievementKillXWantedIn1Game;
        public QuestCounterRef achievementCompleteXQuestsIn1Game;
        public QuestCounterRef achievementTransferXPassengersIn1Game;
        public QuestCounterRef achievementTransferXCargosIn1Game;
        public QuestCounterRef achievementDeliverXMessagesIn1Game;
        public QuestCounterRef achievementOwnXPropertiesIn1Game;
        public QuestCounterRef achievementCompleteXContrabandQuestsIn1Game;
    }

    /// <summary>
    /// Set for each template call and used only in error messages, so errors name the template
    /// being generated.
    /// </summary>
    private string _currentTemplateId;

    /// <summary>
    /// Warnings print only in debug mode; _templateError below always prints.
    /// </summary>
    private void _templateWarning(string errText)
    {
        if (IsDebug)
            Debug.LogWarning("QuestSystem: " + errText);
    }

    private void _templateError(string errText)
    {
        Debug.LogError("QuestSystem: <color=brown>QuestTemplate '" + _currentTemplateId + "': " + errText + "</color>");
    }

    /// <summary>
    /// Clones a template into a new quest with a fresh "G_" id, merges and fixes the template's
    /// arguments, and computes strings. It returns null for unknown templates, switched-off
    /// template features or a failed calculation. The result is not stored; AddGeneratedQuest puts
    /// it into data.
    /// </summary>
    public Quest CreateQuestBytemplate(string templateId, ref WariantFList args, ActionSet actions=null)
    {
        if (TemplateMap.Count == 0)
            QuestTemplates();

        _currentTemplateId = templateId;
        if (!TemplateMap.ContainsKey(templateId))
        {
            _templateError("Unknown template");
            return null;
        }

        // The template's feature key is checked on each generation, so a toggled-off template
        // yields null without using up an id.
        if (!Game.featureManager.FeatureValue(new QuestTemplateWhatKey(templateId), true))
            return null;

        var t = TemplateMap[templateId];
        var q = (Quest)t.template.Clone();
        // Example: with nextFreeGenId at 7 the quest becomes "G_7" and the saved counter moves to
        // 8. The id is used up even if string calculation then fails.
        q.id = "G_" + NextFreeGenId;
        q.templateId = templateId;
        if (IsDebug)
            Debug.Log("QuestSystem: <color=purple>template '" + templateId + "' is used to generate " + q.id + "</color>");

        // The caller's args are changed in place: template arguments are merged in and random
        // values are fixed before the strings are computed.
        args.Merge(t.wargs.Clone());
        args.FixRandoms();
        // The report callbacks are attached only for CalculateStrings and removed right after, so
        // later calculations on the same args do not report under this template.
        args.ReportCalculateError = _templateError;
        args.ReportCalculateWarning = _templateWarning;
        var ok = args.CalculateStrings(q);
        args.ReportCalculateError = null;
        args.ReportCalculateWarning = null;
        if (!ok)
            return null;

        q.ApplyWariantList(args);
        // Phase 0 is the default start when the template gives no current phase.
        if (q.currentPhaseIndices.Count == 0)
            q.currentPhaseIndices.Add(0);
        // The "quest" variant is pointed at the new id and reapplied so strings that mention the
        // quest resolve to it.
        var qVar = args.VariantByName("quest", true);
        var qWalue = qVar.Value<VValueQuestRef>("quest", true);
        qWalue.value = new QuestRef { questId = q.id };
        qVar.ApplyValues();   // for string replacement

        if (actions != null)
            q.MergeActions(actions);

        return q;
    }

    #endregion ######################################################################################################

    #region Updates ##################################################################################################

    /// <summary>
    /// Read straight from data, so it fails before Load like the other data accessors.
    /// </summary>
    public float ContractTimeMultiplier => data.contractTime;

    /// <summary>
    /// Reads the first person reference in the action's values. Persons no longer in the pool are
    /// ignored, and only remove and destroy actions are collected. The hash sets keep each person
    /// once however many actions name them.
    /// </summary>
    private void _personFromAction(QuestAction a, ref HashSet<Person> toRemove, ref HashSet<Person> toDestroy)
    {
        var pRef = a.walue.ByType(VValue.EType.PersonRef) as VValuePersonRef;
        if (pRef == null)
            return;
        var uid = pRef.value.personUID;
        var pers = Game.personPool.PersonExists(uid) ? Game.personPool.PersonById(uid) : null;
        if (pers == null)
            return;
        if (a.type == QuestAction.EType.RemovePerson)
            toRemove.Add(pers);
        else if (a.type == QuestAction.EType.DestroyPerson)
            toDestroy.Add(pers);
    }

    /// <summary>
    /// Collects persons named in remove or destroy actions of active storyline quests, then
    /// destroys and removes them, then moves those quests back to sleeping. Collection finishes
    /// before any change, because the loop enumerates activeSet. Quest progress and timestamps are
    /// left as they are.
    /// </summary>
    public void RemoveActiveStorylineQuests()
    {
        var toRemove = new HashSet<Person>();
        var toDestroy = new HashSet<Person>();
        var qToRemove = new HashSet<string>();

        foreach (var qid in data.activeSet)
        {
            var q = QuestById(qid);
            if (q == null || !q.storyLine)
                continue;

            foreach (var ca in q.completeActions)
            {
                _personFromAction(ca, ref toRemove, ref toDestroy);
            }
            foreach (var ca in q.failActions)
            {
                _personFromAction(ca, ref toRemove, ref toDestroy);
            }
            foreach (var ca in q.removeUntakenActions)
            {
                _personFromAction(ca, ref toRemove, ref toDestroy);
            }

            foreach (var phase in q.phases)
            {
                foreach (var al in phase.endingActions)
                {
                    foreach (var a in al.actionList)
                    {
                        _personFromAction(a, ref toRemove, ref toDestroy);
                    }
                }
            }

            qToRemove.Add(qid);
        }

        // Destroyed persons are handled before removed ones; a person collected in both sets goes
        // through both calls.
        foreach (var person in toDestroy)
        {
            Debug.Log("QM: Person '" + person.name + "' (" + person.UID + ") has been destroyed due to appropriate storyline quest put to sleep upon Victory");
            Game.personPool.DestroyPerson(person.UID);
        }

        foreach (var person in toRemove)
        {
            Debug.Log("QM: Person '" + person.name + "' (" + person.UID + ") has been removed due to appropriate storyline quest put to sleep upon Victory");
            Game.personPool.RemovePerson(person.UID);
        }

        // Moves the quests from active straight to sleeping; shownSet is not touched.
        foreach (var qid in qToRemove)
        {
            Debug.Log("QM: Quest '" + qid + "' has been put to sleep upon Victory");

            data.activeSet.Remove(qid);
            data.sleepingSet.Add(qid);

        }

    }

    /// <summary>
    /// Runs one quest step: first-time town refresh, storyline shows, removal of expired offers,
    /// then quest updates with completion and failure. Each batch acts only after its loop
    /// finishes. Without forced, it returns when less than 1e-6 days have passed since
    /// data.gameDays.
    /// </summary>
    public void Update(bool forced = false)
    {
        // Holds the current absolute game days; deltaGameTime is the time since data.gameDays was
        // last stored.
        var deltaDays = Game.timeLine.GameDays;
        var deltaGameTime = deltaDays - data.gameDays;
        if (deltaGameTime < 1e-6 && !forced)
            return;

        // The flag lives in the save data, so the full town refresh happens once per game, not
        // once per session.
        if (data.veryFirstUpdate)
        {
            data.veryFirstUpdate = false;
            UpdateQuestsInTowns(false);
        }

        // Only storyline quests are shown automatically here; side quests reach shown through
        // other paths such as spawners or the debug window.
        _questsToShow.Clear();
        foreach (var qid in data.sleepingSet)
        {
            var q = QuestById(qid);
            if (q == null)
                continue;

            if (q.storyLine)
            {
                if (q.CanBeShown)
                    _questsToShow.Add(qid);
            }
        }
        foreach (var qid in _questsToShow)
        {
            ShowQuest(qid);
        }

        // An offer is removed when its remove condition is set and passes, or when it has a show
        // duration and has expired. Example: shown at day 10.0 with showDuration 2.5, it is
        // removed once game days pass 12.5.
        _questsToUntake.Clear();
        foreach (var qid in data.shownSet)
        {
            var q = QuestById(qid);
            if (q == null)
                continue;
            // check if it's too late to take the quest
            if (!q.removeUntakenCondition.IsEmpty && q.removeUntakenCondition.IsOk)
                _questsToUntake.Add(qid);

            // check if quest is gone
            if (q.showDuration > 0.001f && (q.timeShown + q.showDuration) < deltaDays && !_questsToUntake.Contains(qid))
                _questsToUntake.Add(qid);
        }
        foreach (var qid in _questsToUntake)
        {
            RemoveUntakenQuest(qid);
        }

        _questsToComplete.Clear();
        _questsToFail.Clear();
        // A snapshot of activeSet, so changes to the set during quest updates do not break the
        // enumeration.
        var set = new HashSet<string>(data.activeSet);
        foreach (var qid in set)
        {
            var q = QuestById(qid);
            if (q == null)
                continue;

            var state = q.Update((float)deltaGameTime);
            if (state == Quest.EState.Completed)
                _questsToComplete.Add(qid);
            if (state == Quest.EState.Failed)
                _questsToFail.Add(qid);

            // An overdue quest fails even when its update reports nothing. One that reports
            // Completed and is also overdue lands in both lists; completion runs first, so the
            // later fail call finds it inactive and only logs a warning.
            if (q.IsOverdue && !_questsToFail.Contains(qid))
                _questsToFail.Add(qid);
        }
        // All completions run before any failures.
        foreach (var qid in _questsToComplete)
        {
            CompleteQuest(qid);
        }
        foreach (var qid in _questsToFail)
        {
            FailQuest(qid);
        }

        // The stored time moves only after a full pass, and it is the reference for the next
        // elapsed-time check.
        data.gameDays = Game.timeLine.GameDays;

        // One more person pool refresh whenever any quest changed state in this pass.
        if (_questsToComplete.Count > 0 || _questsToFail.Count > 0 || _questsToUntake.Count > 0)
            Game.personPool.UpdateDeadPersons();
    }

    public void OnDayUpdate(int days)
    {
        UpdateQuestsInTowns(false);
    }
    /// <summary>
    /// Stores the current game days before the spawner refresh, so the current town's spawners see
    /// this hour's time, then steps the periodic counters.
    /// </summary>
    public void OnHourUpdate(int hours)
    {
        data.gameDays = Game.timeLine.GameDays;
        UpdateQuestsInTown(-1, false);

        _updateQuestCounters();
    }
    public void OnMinuteUpdate(int minutes)
    {
        Update();
    }

    public void OnFeatureInit(FeatureRef key, bool value)
    {
    }
    /// <summary>
    /// A template feature change resets the current town's spawners with resetLastTime set, and
    /// refreshes an open person dialog's quest list.
    /// </summary>
    public void OnFeatureToggled(FeatureRef key, bool newValue)
    {
        UpdateQuestsInTown(-1, true);
        if (UIManager.IsAlive)
        {
            if (UIManager.instance.PersonDialog.IsActive)
                UIManager.instance.PersonDialog.UpdateQuestList();
        }
    }
    #endregion ########################################################################################################

    #region QuestCounter

    /// <summary>
    /// Applies each counter's periodic increment for every whole period that has passed, keeping
    /// the unused fraction. Counters with no increment, a counter already equal to its target, a
    /// period of zero or less, or less than one full period elapsed are skipped.
    /// </summary>
    private void _updateQuestCounters()
    {
        var now = Game.timeLine.GameDays;

        foreach(var ipair in _counterMap)
        {
            var val = ipair.Value;
            if (val.increment == 0 || val.counter == val.targetValue || val.incrementEveryDays <= 0 || now - val.incrementLastDay < val.incrementEveryDays)
                continue;

            // True only when the step moves the counter toward its target. Only then is the result
            // clamped to the target; otherwise it moves on unclamped.
            var incAllowed = val.increment > 0 && val.counter < val.targetValue || val.increment < 0 && val.counter > val.targetValue;

            // Example: now 10.5, last step at 7.0, period 1, increment 2, counter 3, target 10
            // gives 3 whole periods, rest 0.5 and a new value of 9. With counter 6 the new value
            // would be 12, clamped to 10.
            var days = (int)((now - val.incrementLastDay) / val.incrementEveryDays);
            var rest = (now - val.incrementLastDay) - days * val.incrementEveryDays;
            var newCounter = val.counter + val.increment * days;
            if (incAllowed)
            {
                // avoid targetValue overlapping
                if (val.increment > 0 && newCounter > val.targetValue ||
                    val.increment < 0 && newCounter < val.targetValue)
                    newCounter = val.targetValue;
            }

            // SetCounter records the change and stamps the last step day as now, which the next
            // line then overwrites.
            SetCounter(ipair.Key, newCounter);
            // Moves the last step day back by the leftover fraction, so partial periods carry
            // over. In the example the next period counts from day 10.0, not 10.5.
            val.incrementLastDay = now - rest;
        }
    }

    /// <summary>
    /// Logs an error and returns null for unknown references; the counter helpers below depend on
    /// that null.
    /// </summary>
    public QuestCounter Get(QuestCounterRef guidRef)
    {
        if (_counterMap.ContainsKey(guidRef))
            return _counterMap[guidRef];

        Debug.LogError("QuestSystem: unknown counter " + guidRef.Id);
        return null;
    }

    /// <summary>
    /// Returns the live map, not a copy.
    /// </summary>
    public Dictionary<QuestCounterRef, QuestCounter> QuestCounters()
    {
        return _counterMap;
    }

    /// <summary>
    /// Adds to the counter and records the amount as the last change. It also restarts the periodic
    /// increment timer from now, so a manual change delays the next automatic step by a full
    /// period.
    /// </summary>
    public void ChangeCounter(QuestCounterRef counterRef, int amount)
    {
        var ctrg = Get(counterRef);
        if (ctrg != null)
        {
            Debug.Log("QC @" + ctrg.name + ": " + ctrg.counter + " => " + (ctrg.counter + amount));
            ctrg.counter += amount;
            ctrg.lastChange = amount;
            ctrg.incrementLastDay = Game.timeLine.GameDays;
        }
    }

    /// <summary>
    /// Example: a counter at 4 set to 9 records a last change of 5 and restarts the periodic timer
    /// from now.
    /// </summary>
    public void SetCounter(QuestCounterRef counterRef, int amount)
    {
        var ctrg = Get(counterRef);
        if (ctrg != null)
        {
            Debug.Log("QC @" + ctrg.name + ": " + ctrg.counter + " => " + amount);
            ctrg.lastChange = amount - ctrg.counter;
            ctrg.counter = amount;
            ctrg.incrementLastDay = Game.timeLine.GameDays;
        }
    }

    /// <summary>
    /// Unknown counters read as 0, which callers cannot tell apart from a real zero.
    /// </summary>
    public int CounterValue(QuestCounterRef counterRef)
    {
        var ctrg = Get(counterRef);
        if (ctrg != null)
            return ctrg.counter;
        return 0;
    }

    #endregion

    #region Debug ##################################################################################################
    /// <summary>
    /// Bit flags for the debug filter, in four groups: quest state, storyline or side, current town
    /// only, and original or generated. A quest is listed when it matches at least one selected
    /// state, one selected kind and one selected origin, and passes the town filter.
    /// </summary>
    [Flags]
    private enum EDbgShowFlags
    {
        Sleeping = 1,
        Shown = 2,
        Active = 4,
        Completed = 8,
        Failed = 16,
        StoryLine = 32,
        Side = 64,
        CurrentTownOnly = 128,
        Original = 256,
        Generated = 512
    }
    private UnityEngine.GUIStyle _dbgBkgStyle;
    private UnityEngine.GUIStyle _dbgScrollAreaStyle;
    private float _dbgWindowWidth = 1500f;
    private float _dbgWindowHeight = 800f;
    private UnityEngine.Rect _dbgWindowRect;
    private UnityEngine.Vector2 _scrollPosition = UnityEngine.Vector2.zero;

    private List<Quest> _dbgQuests = new List<Quest>();
    private List<List<string>> _columns;
    private bool _dirty = true;
    /// <summary>
    /// Starts with active quests of both kinds that came from the prefab.
    /// </summary>
    private EDbgShowFlags _dbgShowMask = EDbgShowFlags.Active | EDbgShowFlags.StoryLine | EDbgShowFlags.Side | EDbgShowFlags.Original;

    /// <summary>
    /// Builds a texture of one solid color for the debug box backgrounds.
    /// </summary>
    private UnityEngine.Texture2D _makeTex(int width, int height, UnityEngine.Color col)
    {
        var pix = new UnityEngine.Color[width * height];
        for (var i = 0; i < pix.Length; ++i)
        {
            pix[i] = col;
        }
        var result = new UnityEngine.Texture2D(width, height);
        result.SetPixels(pix);
        result.Apply();
        return result;
    }
    /// <summary>
    /// Immediate-mode debug window drawn anew on every GUI event. The quest list and the four
    /// parallel column lists are rebuilt only during the Layout event while _dirty is set, so
    /// Layout and Repaint in one frame draw the same rows. Unity's GUILayout requires the two
    /// passes to match.
    /// </summary>
    public void DrawDebugInfo(UnityEngine.Rect pos)
    {
        _dbgWindowRect = pos;
        _dbgWindowRect.width = _dbgWindowWidth;
        _dbgWindowRect.height = _dbgWindowHeight;
        if (_dbgBkgStyle == null)
        {
            _dbgBkgStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.box);
            _dbgBkgStyle.normal.background = _makeTex(8, 8, new UnityEngine.Color(0, 0, 0, 0.9f));
        }

        if (_dbgScrollAreaStyle == null)
        {
            _dbgScrollAreaStyle = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.box);
            _dbgScrollAreaStyle.normal.background = _makeTex(8, 8, new UnityEngine.Color(0.3f, 0.3f, 0.3f, 0.7f));
        }

        UnityEngine.GUI.Box(_dbgWindowRect, "Quests", _dbgBkgStyle);
        UnityEngine.GUI.BeginGroup(_dbgWindowRect);
        UnityEngine.GUILayout.BeginVertical();
        UnityEngine.GUILayout.Space(20);

        UnityEngine.GUILayout.BeginHorizontal();
        UnityEngine.GUILayout.Space(10);

        UnityEngine.GUILayout.BeginVertical();
        // Each toggle sets or clears its own bit, and any change in the mask marks the list for
        // rebuild.
        var oldMask = _dbgShowMask;
        var flags = new List<EDbgShowFlags>((EDbgShowFlags[])Enum.GetValues(typeof(EDbgShowFlags)));
        foreach (var flag in flags)
        {
            _dbgShowMask = UnityEngine.GUILayout.Toggle((_dbgShowMask & flag) != 0, flag.ToString())
                ? _dbgShowMask | flag
                : _dbgShowMask & ~flag;

            // Extra space after the last flag of each group separates the groups visually.
            if (flag == EDbgShowFlags.Failed || flag == EDbgShowFlags.Side || flag == EDbgShowFlags.CurrentTownOnly)
                UnityEngine.GUILayout.Space(10);
        }
        if (_dbgShowMask != oldMask)
            _dirty = true;
        UnityEngine.GUILayout.EndVertical();

        // The list is rebuilt only when the mask changed or a button acted. State changes made
        // elsewhere show up after the next such change.
        if (_dirty && UnityEngine.Event.current.type == UnityEngine.EventType.Layout)
        {
            _dbgQuests.Clear();

            var townQuests = Game.questManager.QuestsInTown(Game.player.CurrentTownName);

            foreach (var quest in data.quests.Values)
            {
                var showSle = (_dbgShowMask & EDbgShowFlags.Sleeping) != 0 && quest.IsSleeping;
                var showShw = (_dbgShowMask & EDbgShowFlags.Shown) != 0 && quest.IsShown;
                var showAct = (_dbgShowMask & EDbgShowFlags.Active) != 0 && quest.IsActive;
                var showCmp = (_dbgShowMask & EDbgShowFlags.Completed) != 0 && quest.IsCompleted;
                var showFld = (_dbgShowMask & EDbgShowFlags.Failed) != 0 && quest.IsFailed;
                var showSL = (_dbgShowMask & EDbgShowFlags.StoryLine) != 0 && quest.storyLine;
                var showSd = (_dbgShowMask & EDbgShowFlags.Side) != 0 && !quest.storyLine;
                // This filter passes everything unless CurrentTownOnly is selected; then it keeps
                // quests with a CurrentTown show check for the player's town.
                var showCity = (_dbgShowMask & EDbgShowFlags.CurrentTownOnly) == 0 || townQuests.Contains(quest.id);
                var showOrig = (_dbgShowMask & EDbgShowFlags.Original) != 0 && !quest.IsGenerated;
                var showGen = (_dbgShowMask & EDbgShowFlags.Generated) != 0 && quest.IsGenerated;

                // Example: with the default mask, an active, original storyline quest is listed,
                // while a generated or sleeping one is not.
                if ((showSle || showShw || showAct || showCmp || showFld) &&
                    (showSL || showSd) && showCity && (showOrig || showGen))
                    if (!_dbgQuests.Contains(quest))
                        _dbgQuests.Add(quest);
            }
        }
        if (_columns == null)
        {
            _columns = new List<List<string>> {new List<string>(), new List<string>(), new List<string>(), new List<string>()};
        }
        // The columns are parallel by row index: name, persons, towns, id. Each row is added to
        // all four, so they always keep the same length.
        if (_dirty && UnityEngine.Event.current.type == UnityEngine.EventType.Layout)
        {
            _columns[0].Clear();
            _columns[1].Clear();
            _columns[2].Clear();
            _columns[3].Clear();
            foreach (var qd in _dbgQuests)
            {
                // Rich text tags are added by state. A quest is in one state at a time, so one
                // color applies, and storyline names are also set in italics.
                var label = qd.LocalizedName;
                if (qd.storyLine)
                {
                    label = label.Insert(0, "<i>");
                    label = label + "</i>";
                }
                if (qd.IsSleeping)
                {
                    label = label.Insert(0, "<color=grey>");
                    label += "</color>";

                }
                if (qd.IsFailed)
                {
                    label = label.Insert(0, "<color=red>");
                    label += "</color>";
                }

                if (qd.IsCompleted)
                {
                    label = label.Insert(0, "<color=green>");
                    label += "</color>";
                }

                if (qd.IsActive)
                {
                    label = label.Insert(0, "<color=yellow>");
                    label += "</color>";
                }

                _columns[0].Add(label);

                // Only VIPs still in the person pool are listed; "-" remains when none exist.
                var vips = qd.VIPs();
                var viplist = "-";
                foreach (var vip in vips)
                {
                    if (Game.personPool.PersonExists(vip))
                    {
                        var p = Game.personPool.PersonById(vip);
                        viplist = viplist == "-" ? p.LocalizedName : viplist + ", " + p.LocalizedName;
                    }
                }
                _columns[1].Add(viplist);

                // Every town reference among each step's check values is listed, so a town named
                // by several steps appears several times.
                var towns = "-";
                foreach (var p in qd.phases)
                {
                    foreach (var s in p.steps)
                    {
                        for (int i = 0, cnt = s.check.walue.Count; i != cnt; i++)
                        {
                            var tv = s.check.walue.ByIndex<VValueTownRef>(i);
                            if (tv != null)
                                towns = towns == "-" ? tv.value.TownName : towns + ", " + tv.value.TownName;
                        }
                    }
                }
                _columns[2].Add(towns);
                _columns[3].Add(qd.id);
            }
        }
        UnityEngine.GUILayout.BeginVertical();
        UnityEngine.GUILayout.BeginHorizontal();
        UnityEngine.GUILayout.Space(90);
        UnityEngine.GUILayout.Label("<b>Name</b>", UnityEngine.GUILayout.Width(300));
        UnityEngine.GUILayout.FlexibleSpace();
        UnityEngine.GUILayout.Label("<b>Persons</b>", UnityEngine.GUILayout.Width(300));
        UnityEngine.GUILayout.FlexibleSpace();
        UnityEngine.GUILayout.Label("<b>Towns</b>", UnityEngine.GUILayout.Width(300));
        UnityEngine.GUILayout.FlexibleSpace();
        UnityEngine.GUILayout.Label("<b>ID</b>", UnityEngine.GUILayout.Width(300));
        UnityEngine.GUILayout.Space(10);
        UnityEngine.GUILayout.EndHorizontal();
        _scrollPosition = UnityEngine.GUILayout.BeginScrollView(_scrollPosition, UnityEngine.GUILayout.Width(_dbgWindowWidth - 120), UnityEngine.GUILayout.Height(_dbgWindowHeight - 100));
        UnityEngine.GUILayout.BeginHorizontal();
        UnityEngine.GUILayout.Space(10);
        UnityEngine.GUILayout.BeginVertical();
        // Rows come from the cached columns, while buttons read the quest's live state, so a
        // button can act on a quest whose label is out of date.
        for (int i = 0, cnt = _columns[0].Count; i != cnt; i++)
        {
            UnityEngine.GUILayout.BeginHorizontal();

            var line1 = _columns[0][i];

            UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Width(390)); // 300 + 90

            var id = _columns[3][i];
            var q = QuestById(id);
            // A quest deleted since the rebuild, for example an offer removed as untaken, closes
            // both open horizontal groups and skips its row so the layout stays balanced.
            if (q == null)
            {
                UnityEngine.GUILayout.EndHorizontal();
                UnityEngine.GUILayout.EndHorizontal();
                continue;
            }

            // Show, activate, complete and fail are buttons only when the quest's current state
            // allows that step; otherwise they are drawn as inert boxes of the same width.
            var gc = new UnityEngine.GUIContent("s");
            var uo = UnityEngine.GUILayout.Width(20);
            if (q.IsSleeping)
            {
                if (UnityEngine.GUILayout.Button(gc, uo))
                {
                    ShowQuest(id);
                    _dirty = true;
                }
            } else
                UnityEngine.GUILayout.Box(gc, uo);
            gc = new UnityEngine.GUIContent("a");
            if (q.IsShown)
            {
                if (UnityEngine.GUILayout.Button(gc, uo))
                {
                    ActivateQuest(id);
                    _dirty = true;
                }
            }
            else
                UnityEngine.GUILayout.Box(gc, uo);
            gc = new UnityEngine.GUIContent("c");
            if (q.IsActive)
            {
                if (UnityEngine.GUILayout.Button(gc, uo))
                {
                    CompleteQuest(id);
                    _dirty = true;
                }
            }
            else
                UnityEngine.GUILayout.Box(gc, uo);
            gc = new UnityEngine.GUIContent("f");
            if (q.IsActive)
            {
                if (UnityEngine.GUILayout.Button(gc, uo))
                {
                    FailQuest(id);
                    _dirty = true;
                }
            }
            else
                UnityEngine.GUILayout.Box(gc, uo);

            UnityEngine.GUILayout.Label(line1);

            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Width(300));
            UnityEngine.GUILayout.Label(_columns[1][i]);
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.FlexibleSpace();

            UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Width(300));
            UnityEngine.GUILayout.Label(_columns[2][i]);
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.FlexibleSpace();

            UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Width(300));
            UnityEngine.GUILayout.Label(_columns[3][i]);
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.FlexibleSpace();

            UnityEngine.GUILayout.EndHorizontal();
        }
        UnityEngine.GUILayout.EndVertical();
        UnityEngine.GUILayout.EndHorizontal();

        UnityEngine.GUI.EndScrollView();

        UnityEngine.GUILayout.EndVertical();

        UnityEngine.GUILayout.EndHorizontal();
        // Shows how many quests pass the filter out of all quests in data.
        UnityEngine.GUILayout.Label(_dbgQuests.Count + "/" + data.quests.Count + " quests");

        UnityEngine.GUILayout.Space(4);

        UnityEngine.GUILayout.EndVertical();
        UnityEngine.GUI.EndGroup();
        // Clears the flag only after a Layout pass, so a rebuild asked for during Repaint still
        // happens at the next Layout.
        if (UnityEngine.Event.current.type == UnityEngine.EventType.Layout)
            _dirty = false;
    }
    /// <summary>
    /// Adapts ActivateQuest to a parameter typed object; an argument that is not a string becomes
    /// null through the as-cast.
    /// </summary>
    private void _activateQuest(object obj)
    {
        var questId = obj as string;
        ActivateQuest(questId);
    }
    
    #endregion
}
