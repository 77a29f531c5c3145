/*
 * Models one quest condition that can be saved and edited as data. The `type` field picks which
 * piece of game state is tested, and `walue` holds the parameters for that test in positional
 * slots whose layout `FormWariant` sets per type. `IsOk` reads those slots by index, checks them
 * against the global game managers, updates two private progress counters and applies `invert`.
 * `Text` and `InspectorText` build a player-facing rich-text line and a short editor summary from
 * the same slots, and `MenuName` groups types into slash paths. Slots must be formed, by the typed
 * constructor, a factory or `FormWariant`, before anything reads them, and `ProgressText` only
 * shows what the last `IsOk` call computed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class QuestCheck
{
    /// <summary>
    /// Every member listed here has a case in the `IsOk` switch and a branch in `FormWariant`, so a
    /// new member needs both, or those methods throw `NotImplementedException` for it.
    /// </summary>
    public enum Type
    {
        GameLevelReached,
        Reputation,
        CurrentTown,
        HasGoods,
        HasQuestItem,
        QuestCompleted,
        PersonDead,
        MinimalTownAttitude,
        FreeTeammatePlace,
        FreePassengerPlace,
        FreeCargoPlace,
        MinimalOrganizationAttitude,
        HasMoney,
        TimeIsOver,
        InsideBuilding,
        FeatureEnabled,
        PersonInTrain,
        PersonInTown,
        MinimalPersonLevel,
        HasCarriage,
        HasValuedPassenger,
        TalkingToPerson,
        ItemAccumulator,
        CounterEnough,
        HasCompany,
        QuestActivated,
        QuestFailed,
        QuestDone,
        PersonImprisoned,
        PersonOnMedicalTreatment,
        PersonExists,
        PersonHomeless,
        RealTimeIsOver,
        CurrentTownDistrict,
        CurrentGameScene,
        GameContentFlagsContain,
        GameMode,
        HasDeposit,
        QuestPhaseActive,
        QuestPhaseCompleted,
        QuestPhaseFailed,
        PersonControlled,
        RoadUnlocked,
        GameProgress,
    }

    /// <summary>
    /// Only stored and copied in this class; nothing here reads it, so how checks are combined with
    /// `Or` or `And` is decided by whatever code holds a set of them.
    /// </summary>
    public enum BoolOperation
    {
        Or,
        And,
    }

    /// <summary>
    /// Selects the `IsOk` case, the `Text`/`InspectorText` branch and the slot layout; the default
    /// value is the first member, `GameLevelReached`.
    /// </summary>
    public Type type;
    /// <summary>
    /// Parameter container addressed by slot index (`ByIndex&lt;T&gt;(n)`); slot order and value
    /// types must match what `FormWariant` builds for `type`, or the typed reads in `IsOk` and the
    /// text methods get the wrong slot.
    /// </summary>
    public Wariant walue;
    /// <summary>
    /// Negates only the final boolean of `IsOk`; the progress counters and the colour choices in
    /// `Text` still follow the inverted result, but the displayed numbers are not flipped.
    /// </summary>
    public bool invert;
    /// <summary>
    /// Defaults to `And` through the typed constructor, but to the enum's first member, `Or`,
    /// through the parameterless constructor and the factories.
    /// </summary>
    public BoolOperation operation;
    
    /// <summary>
    /// Leaves `walue` empty and `type` at its default; `InspectorText` detects the empty container
    /// and forms its slots lazily, but `IsOk` and `Text` do not.
    /// </summary>
    public QuestCheck()
    {
        walue = new Wariant();
    }

    /// <summary>
    /// Sets `type` before `FormWariant`, because the layout is chosen from the type passed in; the
    /// check is usable immediately after construction.
    /// </summary>
    public QuestCheck(Type type, BoolOperation operation = BoolOperation.And)
    {
        this.type = type;
        walue = new Wariant();
        FormWariant(walue, type);
        this.operation = operation;
    }

    /// <summary>
    /// Copies the four stored fields through `Wariant`'s own copy constructor; the progress
    /// counters are not copied and start at zero until the copy's `IsOk` runs.
    /// </summary>
    public QuestCheck(QuestCheck other)
    {
        type = other.type;
        walue = new Wariant(other.walue);
        invert = other.invert;
        operation = other.operation;
    }

    /// <summary>
    /// Builds a category path from the type name, e.g. `Type.HasMoney` gives "Player/HasMoney" and
    /// `Type.FreeCargoPlace` gives "Train/FreeCargoPlace".
    /// </summary>
    public static string MenuName(Type type)
    {
        switch (type)
        {
            case Type.GameLevelReached:
            case Type.GameContentFlagsContain:
            case Type.GameMode:
            case Type.GameProgress:
                return "Game/" + type;

            case Type.Reputation:
            case Type.CurrentTown:
            case Type.HasGoods:
            case Type.HasQuestItem:
            case Type.MinimalTownAttitude:
            case Type.MinimalOrganizationAttitude:
            case Type.HasMoney:
            case Type.InsideBuilding:
            case Type.HasCarriage:
            case Type.HasValuedPassenger:
            case Type.HasCompany:
            case Type.CurrentTownDistrict:
            case Type.CurrentGameScene:
            case Type.HasDeposit:
                return "Player/" + type;

            case Type.FreeTeammatePlace:
            case Type.FreePassengerPlace:
            case Type.FreeCargoPlace:
                return "Train/" + type;

            case Type.PersonDead:
            case Type.PersonInTrain:
            case Type.PersonInTown:
            case Type.MinimalPersonLevel:
            case Type.TalkingToPerson:
            case Type.PersonImprisoned:
            case Type.PersonOnMedicalTreatment:
            case Type.PersonExists:
            case Type.PersonHomeless:
            case Type.PersonControlled:

                return "Person/" + type;

            case Type.QuestCompleted:
            case Type.QuestActivated:
            case Type.QuestFailed:
            case Type.QuestDone:
            case Type.QuestPhaseActive:
            case Type.QuestPhaseCompleted:
            case Type.QuestPhaseFailed:

                return "Quest/" + type;
        }

        // Types not grouped above (`TimeIsOver`, `FeatureEnabled`, `ItemAccumulator`,
        // `CounterEnough`, `RealTimeIsOver`, `RoadUnlocked`) fall through to their bare enum name
        // with no category prefix.
        return type.ToString();
    }

    /// <summary>
    /// Reads the counters written by the most recent `IsOk` evaluation, so call `IsOk` first; e.g.
    /// after `HasGoods` counts 3 of a required 5 it returns "3/5".
    /// </summary>
    public string ProgressText()
    {
        return _progress + "/" + _progressTotal;
    }

    /// <summary>
    /// Returns a tab-indented Unity rich-text line whose colour tags come from the three hex
    /// parameters: `completed` when `IsOk` holds, otherwise `regular` or `needed` depending on the
    /// branch. Each `IsOk` read re-runs the game-state query and rewrites the progress counters.
    /// </summary>
    public string Text(string regular = "#111111", string needed = "#440000", string completed = "#004400")
    {
        // Stays null for every type without a branch below, so callers receive null for types such
        // as `Reputation`, `PersonDead` or `RoadUnlocked`.
        string result = null;
        // Example for level 5: satisfied gives "\t<color=#004400>Level: 5 (Complete)</color>";
        // unsatisfied nests the number in the `needed` colour inside the `regular` colour.
        if (type == Type.GameLevelReached)
        {
            // The outer tag is opened here and closed at the end of the branch, while the inner
            // `needed` tag is only opened and closed when unsatisfied, so the nesting stays
            // balanced in both cases.
            result = "\t" + "<color=" + (IsOk ? completed : regular) + ">";
            result += "Level: " + (IsOk ? "" : "<color=" + needed + ">") + walue.ByIndex<VValueInt>(0).value + (IsOk ? " (Complete)" : "</color>");
            result += "</color>";
        }
        else if (type == Type.HasMoney)
        {
            // Money and deposit lines have no `regular` state: they are either `completed` or
            // `needed` for the whole line.
            result = "\t" + "<color=" + (IsOk ? completed : needed) + ">";
            result += "Get " + UIHelper.MoneyToString(walue.ByIndex<VValueFloat>(0).value, true);
            result += "</color>";
        }
        else if (type == Type.HasDeposit)
        {
            result = "\t" + "<color=" + (IsOk ? completed : needed) + ">";
            
            // The template is localized first and the placeholder replaced afterwards, so
            // translations must keep the literal "{amountOfMoney}" token.
            result += "Have {amountOfMoney} deposit".Localize(ELCategory.Quest).Replace("{amountOfMoney}", UIHelper.MoneyToString(walue.ByIndex<VValueFloat>(0).value, true));
            
            result += "</color>";
        }
        else if (type == Type.CurrentTown)
        {
            result = "\t" + "<color=" + (IsOk ? completed : regular) + ">";
            result += "Current town: " + (IsOk ? "" : "<color=" + needed + ">") + walue.ByIndex<VValueTownRef>(0).value.TownName + (IsOk ? " (Complete)" : "</color>");
            result += "</color>";
        }
        else if (type == Type.CurrentTownDistrict)
        {
            result = "\t" + "<color=" + (IsOk ? completed : regular) + ">";
            result += "Current town district: " + (IsOk ? "" : "<color=" + needed + ">") + walue.ByIndex<VValueTownDistrict>(0).value + (IsOk ? " (Complete)" : "</color>");
            result += "</color>";
        }
        else if (type == Type.CurrentGameScene)
        {
            result = "\t" + "<color=" + (IsOk ? completed : regular) + ">";
            result += "Current game scene: " + (IsOk ? "" : "<color=" + needed + ">") + walue.ByIndex<VValueGameScene>(0).value + (IsOk ? " (Complete)" : "</color>");
            result += "</color>";
        }
        else if (type == Type.HasQuestItem)
        {
            // The item is looked up by its type UID so the line can show a name; a null lookup
            // prints "Unknown" rather than failing.
            ItemStorageData item = ItemDataBase.GetItem(walue.ByIndex<VValueItemRef>(0).value.itemTypeUID);
            result = "\t" + "<color=" + (IsOk ? completed : regular) + ">";
            result += "Have " + (IsOk ? "" : "<color=" + needed + ">") + (item != null ? item.name : "Unknown") + (IsOk ? " (Complete)" : "</color>");
            result += "</color>";
        }
        else if (type == Type.QuestCompleted)
        {
            result = "\t" + "<color=" + (IsOk ? completed : regular) + ">";
            result += "Quest Completed: " + (IsOk ? "" : "<color=" + needed + ">") + walue.ByIndex<VValueQuestRef>(0).value.questId + (IsOk ? " (Complete)" : "</color>");
            result += "</color>";
        }
        else if (type == Type.QuestFailed)
        {
            result = "\t" + "<color=" + (IsOk ? completed : regular) + ">";
            result += "Quest Failed: " + (IsOk ? "" : "<color=" + needed + ">") + walue.ByIndex<VValueQuestRef>(0).value.questId + (IsOk ? " (Complete)" : "</color>");
            result += "</color>";
        }
        else if (type == Type.QuestDone)
        {
            result = "\t" + "<color=" + (IsOk ? completed : regular) + ">";
            result += "Quest Done: " + (IsOk ? "" : "<color=" + needed + ">") + walue.ByIndex<VValueQuestRef>(0).value.questId + (IsOk ? " (Complete)" : "</color>");
            result += "</color>";
        }
        else if (type == Type.QuestActivated)
        {
            result = "\t" + "<color=" + (IsOk ? completed : regular) + ">";
            result += "Quest Activated: " + (IsOk ? "" : "<color=" + needed + ">") + walue.ByIndex<VValueQuestRef>(0).value.questId + (IsOk ? " (Complete)" : "</color>");
            result += "</color>";
        }
        else if (type == Type.HasGoods)
        {
            // Reads slots 0–3 in the `HasGoods` layout order (goods, quantity, inTrain, inTown)
            // and repeats the `IsOk` lookup to get the live count.
            EEconomyGoodsType goods = walue.ByIndex<VValueGoods>(0).value;
            int goodsQuantity = walue.ByIndex<VValueInt>(1).value;
            bool inTrainOnly = walue.ByIndex<VValueBool>(2).value;
            VValueTownRef vValueTown = walue.ByIndex<VValueTownRef>(3);
            // When slot 3 is missing (a null result from `ByIndex`), the count is taken for the
            // player's current node instead of a stored town.
            TownRef townRef = vValueTown != null ? vValueTown.value : new TownRef(Game.player.CurrentNodeId);
            Dictionary<EEconomyGoodsType, List<int>> res = Game.itemManager.PlayerGoodsInTown(townRef.TownId, inTrainOnly);

            // The count is the length of the id list stored for that goods type; a goods type
            // absent from the dictionary counts as 0.
            int quantity = res.ContainsKey(goods) ? res[goods].Count : 0;
            result = "\t" + "<color=" + (IsOk ? completed : regular) + ">";
            // Renders as "goods: required/held", e.g. needing 5 while holding 3 shows "5/3" in
            // this line.
            result += goods + (IsOk ? ": " : ": <color=" + needed + ">") + goodsQuantity + "/" + quantity + (IsOk ? " (Complete)" : "</color>");
            result += "</color>";
        }
        else if (type == Type.MinimalTownAttitude)
        {
            string province = walue.ByIndex<VValueTownRef>(0).value.TownName;
            float minAttitude = walue.ByIndex<VValueFloat>(1).value;
            // Town and organization attitude lines share one localized template; the town name
            // fills the "{fraction}" slot and is itself localized under the Name category.
            result = "Minimal {fraction} attitude: {attitude} {attitudeWord}".Localize(ELCategory.Quest);
            result = result.Replace("{fraction}", province.Localize(ELCategory.Name));
            result = result.Replace("{attitude}", Organization.UIAttitude(minAttitude).ToString());
            result = result.Replace("{attitudeWord}", Organization.LocalizedAttitudeWord(minAttitude));
            result = "\t" + "<color=" + (IsOk ? completed : needed) + ">" + result + "</color>";
        }
        else if (type == Type.FreeTeammatePlace)
        {
            // The three free-place branches differ only in template text; each substitutes slot
            // 0's required count into "{count}".
            result = "Have {count} free teammate places".Localize(ELCategory.Quest).Replace("{count}", walue.ByIndex<VValueInt>(0).value.ToString());
            result = "\t" + "<color=" + (IsOk ? completed : needed) + ">" + result + "</color>";
        }
        else if (type == Type.FreePassengerPlace)
        {
            result = "Have {count} free passenger places".Localize(ELCategory.Quest).Replace("{count}", walue.ByIndex<VValueInt>(0).value.ToString());
            result = "\t" + "<color=" + (IsOk ? completed : needed) + ">" + result + "</color>";
        }
        else if (type == Type.FreeCargoPlace)
        {
            result = "Have {count} free cargo places".Localize(ELCategory.Quest).Replace("{count}", walue.ByIndex<VValueInt>(0).value.ToString());
            result = "\t" + "<color=" + (IsOk ? completed : needed) + ">" + result + "</color>";
        }
        else if (type == Type.TimeIsOver)
        {
            // `IsOk` is read once into a local here so the colour and the message are chosen from
            // the same evaluation.
            bool isOk = IsOk;
            result = "\t" + "<color=" + (isOk ? completed : needed) + ">";
            // Unsatisfied shows remaining time as the stored target day minus current game days,
            // e.g. target 10 at day 7.5 passes 2.5 to `DaysHoursToString`.
            if (isOk)
                result += "Time is over".Localize(ELCategory.Quest);
            else
                result += "Time left: {daysCount}".Localize(ELCategory.Quest).Replace("{daysCount}", UIHelper.DaysHoursToString(walue.ByIndex<VValueFloat>(0).value - Game.timeLine.GameDays, 2));
            result += "</color>";
        }
        else if (type == Type.MinimalOrganizationAttitude)
        {
            string province = walue.ByIndex<VValueOrganizationRef>(0).value.Name;
            float minAttitude = walue.ByIndex<VValueFloat>(1).value;
            result = "Minimal {fraction} attitude: {attitude} {attitudeWord}".Localize(ELCategory.Quest);
            result = result.Replace("{fraction}", province.Localize(ELCategory.Name));
            result = result.Replace("{attitude}", Organization.UIAttitude(minAttitude).ToString());
            result = result.Replace("{attitudeWord}", Organization.LocalizedAttitudeWord(minAttitude));
            result = "\t" + "<color=" + (IsOk ? completed : needed) + ">" + result + "</color>";
        }
        else if (type == Type.InsideBuilding)
        {
            string buildingType = walue.ByIndex<VValueBuilding>(0).value.ToString().Localize(ELCategory.Quest);
            result = "Is in {buidlingType}".Localize(ELCategory.Quest).Replace("{buidlingType}", buildingType);
            result = "\t" + "<color=" + (IsOk ? completed : needed) + ">" + result + "</color>";
        }
        else if (type == Type.FeatureEnabled || type == Type.ItemAccumulator)
        {
            // These two types deliberately produce an empty line rather than null.
            result = "";
        }
		// Returns null for unhandled types, so callers must tolerate a missing line.
		return result;
	}
    
    /// <summary>
    /// Produces a short unlocalized editor summary from the slot values alone; most branches do not
    /// query game state, except `HasGoods`, which does.
    /// </summary>
    public string InspectorText()
    {
        string result = null;
        
        // A check built with the parameterless constructor has no slots yet; forming them here
        // lets the typed reads below succeed, and it changes `walue` as a side effect.
        if (walue.Count == 0)
            FormWariant(walue, type);
        
        if (type == Type.GameLevelReached)
        {
            result = "Level >= " +walue.ByIndex<VValueInt>(0).value;
        }
        else if (type == Type.HasMoney)
        {
            result = "Got " + UIHelper.MoneyToString(walue.ByIndex<VValueFloat>(0).value, true);
        }
        else if (type == Type.CurrentTown)
        {
            result = "Entered " + walue.ByIndex<VValueTownRef>(0).value.TownName;
        }
        else if (type == Type.CurrentTownDistrict)
        {
            result = "Entered " + walue.ByIndex<VValueTownDistrict>(0).value;
        }
        else if (type == Type.CurrentGameScene)
        {
            result = "Switched to " + walue.ByIndex<VValueGameScene>(0).value;
        }
        else if (type == Type.HasQuestItem)
        {
            ItemStorageData item = ItemDataBase.GetItem(walue.ByIndex<VValueItemRef>(0).value.itemTypeUID);
            result = "Have " + (item != null ? item.name : "Unknown");
        }
        else if (type == Type.QuestCompleted)
        {
            result = "Quest " + walue.ByIndex<VValueQuestRef>(0).value.questId + " completed";
        }
        else if (type == Type.QuestFailed)
        {
            result = "Quest " + walue.ByIndex<VValueQuestRef>(0).value.questId + " failed";
        }
        else if (type == Type.QuestDone)
        {
            result = "Quest " + walue.ByIndex<VValueQuestRef>(0).value.questId + " done";
        }
        else if (type == Type.QuestActivated)
        {
            result = "Quest " + walue.ByIndex<VValueQuestRef>(0).value.questId + " activated";
        }
        else if (type == Type.HasGoods)
        {
            EEconomyGoodsType goods = walue.ByIndex<VValueGoods>(0).value;
            int goodsQuantity = walue.ByIndex<VValueInt>(1).value;
            bool inTrainOnly = walue.ByIndex<VValueBool>(2).value;
            VValueTownRef vValueTown = walue.ByIndex<VValueTownRef>(3);
            TownRef townRef = vValueTown != null ? vValueTown.value : new TownRef(Game.player.CurrentNodeId);
            Dictionary<EEconomyGoodsType, List<int>> playerGoodsInTown = Game.itemManager.PlayerGoodsInTown(townRef.TownId, inTrainOnly);
            int quantity = playerGoodsInTown.ContainsKey(goods) ? playerGoodsInTown[goods].Count : 0;

            // Unlike `Text`, this prints held before required, e.g. "Have Coal x 3/5".
            result = "Have " + goods + " x " + quantity + "/" + goodsQuantity;
        }
        else if (type == Type.MinimalTownAttitude)
        {
            string province = walue.ByIndex<VValueTownRef>(0).value.TownName;
            float minAttitude = walue.ByIndex<VValueFloat>(1).value;
            result = "Minimal {fraction} attitude: {attitude} {attitudeWord}".Localize(ELCategory.Quest);
            result = result.Replace("{fraction}", province.Localize(ELCategory.Name));
            result = result.Replace("{attitude}", Organization.UIAttitude(minAttitude).ToString());
            result = result.Replace("{attitudeWord}", Organization.LocalizedAttitudeWord(minAttitude));
        }
        else if (type == Type.FreeTeammatePlace)
        {
            result = "Have free {count} teammate places".Replace("{count}", walue.ByIndex<VValueInt>(0).value.ToString());
        }
        else if (type == Type.FreePassengerPlace)
        {
            result = "Have free {count} passenger places".Replace("{count}", walue.ByIndex<VValueInt>(0).value.ToString());
        }
        else if (type == Type.FreeCargoPlace)
        {
            result = "Have free {count} cargo places".Replace("{count}", walue.ByIndex<VValueInt>(0).value.ToString());
        }
        else if (type == Type.TimeIsOver)
        {
            // Shows the raw stored day number, e.g. "Game time >= 12.5 days", with no conversion
            // into days and hours.
            result = "Game time >= {daysCount} days".Replace("{daysCount}", walue.ByIndex<VValueFloat>(0).value.ToString());
        }
        else if (type == Type.RealTimeIsOver)
        {
            // The date slot holds a binary-encoded value that `DateTime.FromBinary` turns back
            // into a `DateTime` before formatting.
            result = "Real date >= {dateTime}".Replace("{dateTime}", UIHelper.DateToString(DateTime.FromBinary(walue.ByIndex<VValueDateTime>(0).value)));
        }
        else if (type == Type.MinimalOrganizationAttitude)
        {
            string province = walue.ByIndex<VValueOrganizationRef>(0).value.Name;
            float minAttitude = walue.ByIndex<VValueFloat>(1).value;
            result = "Minimal {fraction} attitude: {attitude} {attitudeWord}".Localize(ELCategory.Quest);
            // The organization name is inserted as stored, without the Name-category localization
            // used in the town branch.
            result = result.Replace("{fraction}", province);
            result = result.Replace("{attitude}", Organization.UIAttitude(minAttitude).ToString());
            result = result.Replace("{attitudeWord}", Organization.LocalizedAttitudeWord(minAttitude));
        }
        else if (type == Type.InsideBuilding)
        {
            // The building value is printed through its enum `ToString`; for a flags value with
            // several bits set, that yields a comma-separated list of names.
            result = "Entered {buidlingType}".Replace("{buidlingType}", walue.ByIndex<VValueBuilding>(0).value.ToString());
        }
        else if (type == Type.FeatureEnabled)
        {
            result = "Feature enabled: " + walue.ByIndex<VValueFeatureRef>(0).value;
        }

        // Null for types without a branch, such as `PersonDead` or `GameMode`.
        return result;
    }

    /// <summary>
    /// Evaluates the condition against live game state on every read, with no caching. Each case
    /// also writes `_progress` and `_progressTotal` so `ProgressText` can show a ratio;
    /// boolean-only cases use 0/1. Slots are read by fixed index, so the layout from `FormWariant`
    /// must be in place.
    /// </summary>
    public bool IsOk
    {
        get
        {
            // Starts false, so any case that exits early without assigning, such as a missing town
            // or a missing flag slot, reports unsatisfied before `invert` is applied.
            bool result = false;
            
            switch (type)
            {
                case Type.GameLevelReached:
                    // Progress is the current game level against the required level in slot 0; if
                    // that slot is missing, the previous `_progressTotal` is kept.
                    _progress = GameLevel.CurrentLevel;
                    var itm = walue.ByIndex<VValueInt>(0);
                    if (itm != null)
                        _progressTotal = itm.value;
                    // Inclusive comparison: required level 5 is met at level 5.
                    result = _progress >= _progressTotal;
                    break;
                // Has no slots and never succeeds unless `invert` is set.
                case Type.Reputation:
                    result = false;
                    break;
                case Type.QuestCompleted:
                    // Each quest-state case compares the state reported by the quest manager for
                    // the id in slot 0 against one target state.
                    result = Game.questManager.QuestState(walue.ByIndex<VValueQuestRef>(0).value.questId) == Quest.EState.Completed;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.QuestFailed:
                    result = Game.questManager.QuestState(walue.ByIndex<VValueQuestRef>(0).value.questId) == Quest.EState.Failed;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.QuestDone:
                    Quest.EState state = Game.questManager.QuestState(walue.ByIndex<VValueQuestRef>(0).value.questId);
                    // Counts both end states as done, so a quest that failed also satisfies
                    // `QuestDone`.
                    result = state == Quest.EState.Completed || state == Quest.EState.Failed;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.QuestActivated:
                    result = Game.questManager.QuestState(walue.ByIndex<VValueQuestRef>(0).value.questId) == Quest.EState.Active;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.QuestPhaseActive:
                    string activeQuestId = walue.ByIndex<VValueQuestRef>(0).value.questId;
                    int phaseIndex = walue.ByIndex<VValueInt>(1).value;
                    Quest activeQ = Game.questManager.QuestById(activeQuestId);
                    // Needs the quest to exist, be active and list the slot-1 phase among its
                    // current phases; a missing quest gives false, not an exception.
                    result = activeQ != null && activeQ.IsActive && activeQ.currentPhaseIndices.Contains(phaseIndex);
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.QuestPhaseCompleted:
                    string completedQuestId = walue.ByIndex<VValueQuestRef>(0).value.questId;
                    int phaseIndex2 = walue.ByIndex<VValueInt>(1).value;
                    Quest q = Game.questManager.QuestById(completedQuestId);
                    // The phase index is compared with the phase count before indexing, so a phase
                    // index past the end gives false.
                    result = q != null && phaseIndex2 < q.phases.Count && q.phases[phaseIndex2].completed;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.QuestPhaseFailed:
                    string failedQuestId = walue.ByIndex<VValueQuestRef>(0).value.questId;
                    int phaseIndex3 = walue.ByIndex<VValueInt>(1).value;
                    Quest q2 = Game.questManager.QuestById(failedQuestId);
                    result = q2 != null && phaseIndex3 < q2.phases.Count && q2.phases[phaseIndex3].failed;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.PersonDead:
                    int personUid4 = walue.ByIndex<VValuePersonRef>(0).value.personUID;
                    // Existence is checked first so `PersonById` is only called for known ids; an
                    // unknown person counts as not dead.
                    result = !Game.personPool.PersonExists(personUid4) ? false : Game.personPool.PersonById(personUid4).status == Person.EStatus.Dead;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.PersonInTrain:
                    int personUid2 = walue.ByIndex<VValuePersonRef>(0).value.personUID;
                    result = Game.personPool.PersonIsInTrain(personUid2);
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.PersonControlled:
                    int personUid6 = walue.ByIndex<VValuePersonRef>(0).value.personUID;
                    result = !Game.personPool.PersonExists(personUid6) ? false : Game.personPool.PersonById(personUid6).IsPlayerControlled;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.PersonInTown:
                    int personUid3 = walue.ByIndex<VValuePersonRef>(0).value.personUID;
                    // Matches the person's town by name taken from the town reference in slot 1.
                    string townName = walue.ByIndex<VValueTownRef>(1).value.TownName;
                    result = Game.personPool.PersonIsInTown(personUid3, townName);
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.PersonImprisoned:
                    int personUid9 = walue.ByIndex<VValuePersonRef>(0).value.personUID;
                    result = !Game.personPool.PersonExists(personUid9) ? false : Game.personPool.PersonById(personUid9).IsImprisoned;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.PersonOnMedicalTreatment:
                    int personUid8 = walue.ByIndex<VValuePersonRef>(0).value.personUID;
                    result = !Game.personPool.PersonExists(personUid8) ? false : Game.personPool.PersonById(personUid8).IsOnMedicalTreatment;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.PersonHomeless:
                    int personUid7 = walue.ByIndex<VValuePersonRef>(0).value.personUID;
                    // Homeless means the person exists, has no town location and is not in the
                    // train; `PersonById` is called twice for the same id.
                    result = !Game.personPool.PersonExists(personUid7) ? false : 
                        Game.personPool.PersonById(personUid7).TownLocation() == null && !Game.personPool.PersonById(personUid7).IsInTrain;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.PersonExists:
                    int personUid5 = walue.ByIndex<VValuePersonRef>(0).value.personUID;
                    result = Game.personPool.PersonExists(personUid5);
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.TalkingToPerson:
                    int talkToPersonUid = walue.ByIndex<VValuePersonRef>(0).value.personUID;
                    // An id of -1 never matches, and `UIManager.IsAlive` is checked before
                    // `UIManager.instance` is touched, so this case does not reach the dialog when
                    // there is no UI manager.
                    result = talkToPersonUid != -1 && UIManager.IsAlive && UIManager.instance.PersonDialog.TalkingPersonId == talkToPersonUid;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.MinimalPersonLevel:
                    int personUid = walue.ByIndex<VValuePersonRef>(0).value.personUID;
                    int minLevel = walue.ByIndex<VValueInt>(1).value;
                    // A null person gives false and progress 0; otherwise progress is the person's
                    // level against the slot-1 minimum, e.g. level 3 of 5.
                    Person person = Game.personPool.PersonById(personUid);
                    result = person != null && person.Level >= minLevel;
                    _progressTotal = minLevel;
                    _progress = person != null ? person.Level : 0;
                    break;
                case Type.CurrentTown:
                    // Requires both a matching town name and that the game is currently at a
                    // station.
                    result = Game.player.CurrentTownName == walue.ByIndex<VValueTownRef>(0).value.TownName && Game.IsStation;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.CurrentTownDistrict:
                    // The station checks come first, so `Station.Instance` is only read when at a
                    // station and non-null.
                    result = Game.IsStation && Station.Instance != null && Station.Instance.District == walue.ByIndex<VValueTownDistrict>(0).value;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.CurrentGameScene:
                    result = Game.SceneType == walue.ByIndex<VValueGameScene>(0).value;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.HasQuestItem:
                    QuestItemRef itemRef = walue.ByIndex<VValueItemRef>(0).value;
                    int quantity5 = walue.ByIndex<VValueInt>(1).value;
                    bool inTrainOnly5 = walue.ByIndex<VValueBool>(2).value;
                    // Passes the required quantity, the in-train flag and the player's current
                    // node to the item manager, then measures the returned list with `ItemCount`
                    // rather than the list length.
                    List<int> items = Game.itemManager.AvailableQuestItems(itemRef.itemTypeUID, quantity5, inTrainOnly5, Game.player.CurrentNodeId);
                    _progressTotal = quantity5;
                    _progress = Game.itemManager.ItemCount(items);
                    result = _progress >= _progressTotal;
                    break;
                case Type.HasGoods:
                    EEconomyGoodsType goods = walue.ByIndex<VValueGoods>(0).value;
                    int quantity = walue.ByIndex<VValueInt>(1).value;
                    bool inTrainOnly = walue.ByIndex<VValueBool>(2).value;
                    VValueTownRef vcTown = walue.ByIndex<VValueTownRef>(3);
                    // Same fallback as in `Text`: with no slot-3 town, goods are counted at the
                    // player's current node.
                    TownRef townRef = vcTown != null ? vcTown.value : new TownRef(Game.player.CurrentNodeId);
                    Dictionary<EEconomyGoodsType, List<int>> playerGoodsInTown = Game.itemManager.PlayerGoodsInTown(townRef.TownId, inTrainOnly);
                    _progressTotal = quantity;
                    _progress = playerGoodsInTown.ContainsKey(goods) ? playerGoodsInTown[goods].Count : 0;
                    // Needs the goods key present and at least `quantity` entries; e.g. 3 entries
                    // against 5 required gives false.
                    result = playerGoodsInTown.ContainsKey(goods) && playerGoodsInTown[goods].Count >= quantity;
                    break;
                case Type.HasMoney:
                    // Money values are rounded only for the progress display; the result compares
                    // the unrounded float, e.g. a target of 250.4 shows as 250.
                    _progressTotal = Mathf.RoundToInt(walue.ByIndex<VValueFloat>(0).value);
                    _progress = Mathf.RoundToInt(Game.player.Money);
                    result = Game.player.Money >= walue.ByIndex<VValueFloat>(0).value;
                    break;
                case Type.HasDeposit:
                    _progressTotal = Mathf.RoundToInt(walue.ByIndex<VValueFloat>(0).value);
                    _progress = Mathf.RoundToInt(Game.player.Money);
                    float licition = 0f;
                    float deposit = 0f;
                    // Fills both out-parameters from the bank manager, but only the deposit amount
                    // decides the result.
                    Game.economyManager.bankManager.GetCurrentMoneyState(ref licition, ref deposit);
                    result = deposit >= walue.ByIndex<VValueFloat>(0).value;
                    break;
                case Type.HasValuedPassenger:
                    float cost = walue.ByIndex<VValueFloat>(0).value;
                    result = false;
                    // Scans player-controlled persons and stops at the first passenger whose hire
                    // price reaches `cost` and who is either in the train or, while at a station,
                    // in the current town.
                    foreach (int uid in Game.personPool.data.controlled)
                    {
                        Person person2 = Game.personPool.PersonById(uid);
                        if (person2 != null && (person2.group & Person.EGroup.Passenger) != 0 && person2.priceForHire >= cost)
                            if (person2.IsInTrain || (Game.IsStation && person2.IsInTown(Game.player.CurrentTownName)))
                            {
                                result = true;
                                break;
                            }
                    }
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.HasCarriage:
                    QuestItemRef carriageRef = walue.ByIndex<VValueItemRef>(0).value;
                    int quantity2 = walue.ByIndex<VValueInt>(1).value;
                    bool inTrainOnly2 = walue.ByIndex<VValueBool>(2).value;

                    int currentCount = 0;
                    // The count starts with carriages of the matching base type in the user's
                    // train.
                    foreach (Carriage carriage in Train.userTrain.Carriages)
                        if (carriage.BaseTypeID == carriageRef.itemTypeUID)
                            ++currentCount;

                    result = currentCount >= quantity2;
                    // With in-train only, the case ends here and the result rests on the train
                    // count alone.
                    if (inTrainOnly2)
                        break;

                    // Otherwise, player-owned carriages of the same base type from the carriage
                    // manager are added, and the result is recomputed on the combined count.
                    foreach (Carriage carriage in Singleton<CarriageManager>.instance.Entities())
                        if (carriage.IsOwnedByPlayer && carriage.BaseTypeID == carriageRef.itemTypeUID)
                            ++currentCount;

                    result = currentCount >= quantity2;
                    _progressTotal = quantity2;
                    _progress = currentCount;
                    break;
                case Type.MinimalTownAttitude:
                    int provinceId = walue.ByIndex<VValueTownRef>(0).value.TownId;
                    WorldMapTown town = Game.wmNodeManager.GetTown(provinceId);
                    // If the town lookup fails, the result stays false and the progress counters
                    // keep their earlier values.
                    if (town != null)
                    {
                        float minAttitude = walue.ByIndex<VValueFloat>(1).value;
                        // Both sides are converted to the integral UI attitude scale before
                        // comparing, so raw thresholds that map to the same UI value are treated
                        // as equal.
                        result = Organization.UIAttitude(minAttitude) <= town.government.UIAttitude();
                        _progressTotal = Organization.UIAttitude(minAttitude);
                        _progress = town.government.UIAttitude();
                    }
                    break;
                case Type.MinimalOrganizationAttitude:
                    OrganizationRef orgRef = walue.ByIndex<VValueOrganizationRef>(0).value;
                    float minAttitude2 = walue.ByIndex<VValueFloat>(1).value;
                    // Same UI-scale comparison as the town case, but it reads the attitude
                    // directly from the organization reference with no null check.
                    result = Organization.UIAttitude(minAttitude2) <= orgRef.UIAttitude();
                    _progressTotal = Organization.UIAttitude(minAttitude2);
                    _progress = orgRef.UIAttitude();
                    break;
                case Type.FreePassengerPlace:
                    // Free places are capacity minus occupancy, e.g. 6 seats with 4 passengers
                    // gives 2, which fails a requirement of 3.
                    int realFreePassenger = Train.userTrain.MaxPassengersCount - Train.userTrain.PassengersCount;
                    _progressTotal = walue.ByIndex<VValueInt>(0).value;
                    _progress = realFreePassenger;
                    result = _progress >= _progressTotal;
                    break;
                case Type.FreeTeammatePlace:
                    int realFreeCrew = Train.userTrain.MaxCrewCount - Train.userTrain.CrewCount;
                    _progressTotal = walue.ByIndex<VValueInt>(0).value;
                    _progress = realFreeCrew;
                    result = _progress >= _progressTotal;
                    break;
                case Type.FreeCargoPlace:
                    _progressTotal = walue.ByIndex<VValueInt>(0).value;
                    // Cargo uses the train's own free-space figure instead of computing capacity
                    // minus load.
                    _progress = Train.userTrain.FreeCargoSpace;
                    result = _progress >= _progressTotal;
                    break;
                case Type.TimeIsOver:
                    // Strictly after: a target of day 10 is not over at exactly 10.0 game days.
                    result = walue.ByIndex<VValueFloat>(0).value < Game.timeLine.GameDays;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.RealTimeIsOver:
                    // Decodes the stored binary date and compares it with the local clock, so this
                    // case depends on real time, not game time.
                    DateTime dueRealizeTime = DateTime.FromBinary(walue.ByIndex<VValueDateTime>(0).value);
                    result = dueRealizeTime < DateTime.Now;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.InsideBuilding:
                    // Bitwise test on the building flags: any overlap between the dialog's current
                    // building and the stored value counts as inside.
                    result = UIManager.IsAlive && (UIManager.instance.PersonDialog.Building & walue.ByIndex<VValueBuilding>(0).value) != 0;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.FeatureEnabled:
                    VValueFeatureRef featureRef = walue.ByIndex<VValueFeatureRef>(0);
                    // Tolerates a missing feature slot by returning false, and otherwise asks the
                    // feature manager for that feature's value.
                    result = featureRef != null && Game.featureManager.FeatureValue(featureRef.value);
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.ItemAccumulator:
                    int curN = walue.ByIndex<VValueInt>(1).value;
                    int totN = walue.ByIndex<VValueInt>(2).value;
                    // Uses only the current and total slots (1 and 2); a total of 0 or less never
                    // succeeds, even when current is higher.
                    result = totN > 0 && curN >= totN;
                    _progressTotal = totN;
                    _progress = curN;
                    break;
                case Type.CounterEnough:
                    QuestCounterRef counterRef = walue.ByIndex<VValueQuestCounterRef>(0).value;
                    int exp_count = walue.ByIndex<VValueInt>(1).value;
                    int cur_count = Game.questManager.CounterValue(counterRef);
                    // The same rule applies to counters: an expected count of 0 never succeeds.
                    result = exp_count > 0 && cur_count >= exp_count;
                    _progressTotal = exp_count;
                    _progress = cur_count;
                    break;
                case Type.HasCompany:
                    EStationCompanyType company = walue.ByIndex<VValueCompanyType>(0).value;
                    int count = walue.ByIndex<VValueInt>(1).value;
                    // Counts the player's companies of the slot-0 type; unlike the two cases
                    // above, a required count of 0 is always met.
                    int current_count = Game.economyManager.PlayerCompanyCount(company);
                    result = current_count >= count;
                    _progressTotal = count;
                    _progress = current_count;
                    break;
                case Type.GameContentFlagsContain:
                    EGameContentFlags mask = walue.ByIndex<VValueGameContentFlags>(0).value;
                    EGameContentFlags current = Game.Instance.ContentCheckMask;
                    // All mask bits must be present, e.g. a mask of A|B against current flags A
                    // gives false.
                    result = (current & mask) == mask;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.GameMode:
                    bool isStoryLine = walue.ByIndex<VValueBool>(0).value;
                    bool isSandBox = walue.ByIndex<VValueBool>(1).value;
                    // Each slot permits a mode: the check fails only when the game is in storyline
                    // mode without the storyline flag, or in sandbox mode without the sandbox
                    // flag.
                    result = (!Game.Instance.IsStoryLine || isStoryLine) && (!Game.Instance.IsSandBox || isSandBox);
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                case Type.GameProgress:
                    EGameProgress progress = walue.ByIndex<VValueGameProgress>(0).value;
                    var vMore = walue.ByIndex<VValueBool>(1);
                    // If the second slot is missing, the result stays false and the progress
                    // counters are untouched.
                    if (vMore != null)
                    {
                        bool and = vMore.value;
                        EGameProgress current_progress = Game.Instance.GameProgress;
                        // With the flag set, the current progress must be at or beyond the stored
                        // stage by enum order; otherwise it must match the stage exactly.
                        result = and ? current_progress >= progress : current_progress == progress;
                        _progressTotal = 1;
                        _progress = result ? 1 : 0;
                    }
                    break;
                case Type.RoadUnlocked:
                    SpanRef span = walue.ByIndex<VValueSpanRef>(0).value;
                    // Looks up the way data for the span's two endpoints; a missing entry counts
                    // as locked.
                    WayCellData wayCellData = Game.wmNodeManager.WaysData.Get(span.First, span.Second);
                    result = wayCellData != null && wayCellData.IsUnlocked;
                    _progressTotal = 1;
                    _progress = result ? 1 : 0;
                    break;
                default:
                    // Reached only by a value outside the named members, since each named member
                    // has a case above.
                    throw new NotImplementedException("type " + type);
            }
            
			// `invert` is applied last and only to the boolean, after the progress counters have
			// been written.
			return invert ? !result : result;
		}
	}

	/// <summary>
	/// Builds the layout by hand with a single named float slot instead of calling `FormWariant`,
	/// then calls `ApplyValues` once the value is set, the same order used by the other factories.
	/// </summary>
	public static QuestCheck HasMoney(float amount)
	{
        QuestCheck result = new QuestCheck()
        {
            type = Type.HasMoney,
            walue = new Wariant(),
        };
        // The slot is added under the same name "money" that `FormWariant` uses for this type.
        result.walue.AddValue<VValueFloat>("money", true).value = amount;
        result.walue.ApplyValues();
        return result;
	}
	
	/// <summary>
	/// Adds three slots in the order `IsOk` reads them (carriage reference, quantity, in-train
	/// flag); changing that order would misread them.
	/// </summary>
	public static QuestCheck HasCarriage(int carriageItemTypeUID, int quantity, bool inTrainOnly = true)
	{
        QuestCheck result = new QuestCheck()
        {
            type = Type.HasCarriage,
            walue = new Wariant(),
        };
        // The carriage is wrapped as an item reference with a count of 1; the required number
        // lives in the separate quantity slot.
        result.walue.AddValue<VValueItemRef>("carriage", true).value = new QuestItemRef(carriageItemTypeUID, 1);
        result.walue.AddValue<VValueInt>("quantity", true).value = quantity;
        result.walue.AddValue<VValueBool>("inTrain", true).value = inTrainOnly;
        result.walue.ApplyValues();
        return result;
    }

    /// <summary>
    /// Unlike the other two factories, this one uses `FormWariant` to build the layout and then
    /// overwrites slot 0 with the given person.
    /// </summary>
    public static QuestCheck PersonIsDead(PersonRef personRef)
    {
        QuestCheck result = new QuestCheck()
        {
            type = Type.PersonDead,
            walue = new Wariant()
        };
        // Uses `result.type`, already set by the initializer, so the person layout is formed
        // before slot 0 is written.
        FormWariant(result.walue, result.type);
        result.walue.ByIndex<VValuePersonRef>(0).value = personRef;
        result.walue.ApplyValues();
        return result;
    }
    
    /// <summary>
    /// Defines the slot layout per type by calling `FormValues` with parallel arrays of value types
    /// and names. The index order here is what `IsOk`, `Text` and `InspectorText` read by position;
    /// for example, `HasGoods` is goods, quantity, inTrain, inTown at indices 0–3.
    /// </summary>
    public static void FormWariant(Wariant w, Type type)
    {
        // Some types share a layout, e.g. `HasMoney`, `HasValuedPassenger` and `HasDeposit` all
        // take one float named "money", while `Reputation` gets no slots at all.
        if (type == Type.GameLevelReached)
            w.FormValues(new[] { VValue.EType.Int }, new[] { "level" });
        else if (type == Type.HasMoney || type == Type.HasValuedPassenger || type == Type.HasDeposit)
            w.FormValues(new[] { VValue.EType.Float }, new[] { "money" });
        else if (type == Type.TimeIsOver)
            w.FormValues(new[] { VValue.EType.Float }, new[] { "days" });
        else if (type == Type.RealTimeIsOver)
            w.FormValues(new[] { VValue.EType.DateTime }, new[] { "realDate" });
        else if (type == Type.Reputation)
        {
        }
        else if (type == Type.QuestCompleted || type == Type.QuestActivated || type == Type.QuestFailed || type == Type.QuestDone)
            w.FormValues(new[] { VValue.EType.QuestRef }, new[] { "quest" });
        else if (type == Type.QuestPhaseActive || type == Type.QuestPhaseCompleted || type == Type.QuestPhaseFailed)
            w.FormValues(new[] { VValue.EType.QuestRef, VValue.EType.Int }, new[] { "quest", "phaseIndex" });
        else if (type == Type.PersonDead || type == Type.PersonInTrain || type == Type.TalkingToPerson || type == Type.PersonImprisoned || type == Type.PersonOnMedicalTreatment || type == Type.PersonExists || type == Type.PersonHomeless || type == Type.PersonControlled)
            w.FormValues(new[] { VValue.EType.PersonRef }, new[] { "person" });
        else if (type == Type.PersonInTown)
            w.FormValues(new[] { VValue.EType.PersonRef, VValue.EType.TownRef }, new[] { "person", "town" });
        else if (type == Type.MinimalPersonLevel)
            w.FormValues(new[] { VValue.EType.PersonRef, VValue.EType.Int }, new[] { "person", "minLevel" });
        else if (type == Type.CurrentTown)
            w.FormValues(new[] { VValue.EType.TownRef }, new[] { "town" });
        else if (type == Type.HasQuestItem)
            w.FormValues(new[] { VValue.EType.ItemRef, VValue.EType.Int, VValue.EType.Bool }, new[] { "item", "quantity", "inTrain" });
        else if (type == Type.HasGoods)
            w.FormValues(new[] { VValue.EType.Goods, VValue.EType.Int, VValue.EType.Bool, VValue.EType.TownRef }, new[] { "goods", "quantity", "inTrain", "inTown" });
        else if (type == Type.HasCarriage)
            w.FormValues(new[] { VValue.EType.ItemRef, VValue.EType.Int, VValue.EType.Bool }, new[] { "carriage", "quantity", "inTrain" });
        else if (type == Type.MinimalTownAttitude)
            w.FormValues(new[] { VValue.EType.TownRef, VValue.EType.Float }, new[] { "town", "minAttitude" });
        else if (type == Type.MinimalOrganizationAttitude)
            w.FormValues(new[] { VValue.EType.OrganizationRef, VValue.EType.Float }, new[] { "organization", "minAttitude" });
        else if (type == Type.FreeTeammatePlace || type == Type.FreePassengerPlace || type == Type.FreeCargoPlace)
            w.FormValues(new[] { VValue.EType.Int }, new[] { "count" });
        else if (type == Type.InsideBuilding)
            w.FormValues(new[] { VValue.EType.Building }, new[] { "building" });
        else if (type == Type.FeatureEnabled)
            w.FormValues(new[] { VValue.EType.FeatureRef }, new[] { "feature" });
        else if (type == Type.ItemAccumulator)
            w.FormValues(new[] { VValue.EType.ItemRef, VValue.EType.Int, VValue.EType.Int }, new[] { "item", "current", "total" });
        else if (type == Type.CounterEnough)
            w.FormValues(new[] { VValue.EType.QuestCounterRef, VValue.EType.Int }, new[] { "counter", "total" });
        else if (type == Type.HasCompany)
            w.FormValues(new[] { VValue.EType.CompanyType, VValue.EType.Int }, new[] { "company", "count" });
        else if (type == Type.CurrentTownDistrict)
            w.FormValues(new[] { VValue.EType.TownDistrict }, new[] { "district" });
        else if (type == Type.CurrentGameScene)
            w.FormValues(new[] { VValue.EType.GameScene }, new[] { "gameScene" });
        else if (type == Type.GameContentFlagsContain)
            w.FormValues(new[] { VValue.EType.GameContentFlags }, new[] { "gameFlags" });
        else if (type == Type.GameMode)
            w.FormValues( new[] { VValue.EType.Bool, VValue.EType.Bool }, new[] { "storyline", "sandbox" });
        else if (type == Type.GameProgress)
            w.FormValues( new[] { VValue.EType.GameProgress, VValue.EType.Bool }, new[] { "gameProgress", "andFurther" });
        else if (type == Type.RoadUnlocked)
            w.FormValues( new[] { VValue.EType.SpanRef }, new[] { "span" });
        else
        {
            // Reached only for a value outside the named members, since each named member has a
            // branch above.
            throw new NotImplementedException("type " + type);
        }
    }

    /// <summary>
    /// Private working counters written by `IsOk` and read by `ProgressText`; they are private and
    /// carry no serialization attribute, so Unity's serializer does not store them.
    /// </summary>
    private int _progress;
    private int _progressTotal;
}
