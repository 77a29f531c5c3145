/*
 * Represents one scripted quest effect as an EType tag plus a Wariant of typed parameters read by
 * position. FormWariant lays out the slots each type expects, and the static factory methods build
 * common actions with those slots filled. Text renders a player-facing line from the template and
 * parameters, while Action applies the effect to the game managers and then refreshes UI panels.
 * Action calls Text itself for notifications and debug logging, so both must read the same slot
 * positions that FormWariant and the factories write. Text clears and refills _substs on every
 * call, so that dictionary holds state only for one render.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Marked serializable and cloneable; Clone goes through the copy constructor, so the copy gets its
/// own Wariant instance built from the source's rather than sharing the reference.
/// </summary>
[Serializable]
public class QuestAction : ICloneable
{
    /// <summary>
    /// Kinds of action. The value selects the slot layout in FormWariant, the category in MenuName,
    /// the wording in Text and the effect in Action, so a new value normally needs a case in each
    /// of those switches.
    /// </summary>
    public enum EType
    {
        ProvideGoods,
        ProvideQuestItem,
        RemoveGoods,
        RemoveQuestItem,

        ProvideMoney,
        RemoveMoney,

        EntrainPerson,
        UntrainPerson,

        TakePersonControl,
        ReleasePersonControl,

        RemovePerson,       // id
        DestroyPerson,

        ActivateWMNPC,
        DeactivateWMNPC,

        /// <summary>
        /// MenuName returns null for this pair and FormWariant has no case for them, so asking
        /// FormWariant to lay them out throws.
        /// </summary>
        AttractShareHolder,
        DeductShareHolder,

        PlacePersonInTown,

        ActivateQuest,
        FailQuest,

        ChangeAttitude,

        KidnapValuedPassenger,

        FinishEvent,

        ProvideCarriage,
        RemoveCarriage,

        ProvideExperience,

        TurnFeatureOn,
        TurnFeatureOff,

        PutPersonToBuilding,
        SendMail,
        /// <summary>
        /// None gets no slots in FormWariant and does nothing in Action; in Text it keeps whatever
        /// stored text the action has.
        /// </summary>
        None,
        ChangeTownAttitude,

        ChangePersonDialog,
        ChangeRoadDialog,
        SetRoadUnlocked,
        ChangeRoadPerson,
        StartTutorial,
        StartShareAuction,

        HirePerson,
        FirePerson,

        CompleteQuest,

        ChangeQDeadline,

        MoveQuestItem,

        /// <summary>
        /// Schedules an action list through the event manager after a delay; MenuName returns null
        /// for it.
        /// </summary>
        DelayedActions,

        ChangeCounter,
        /// <summary>
        /// Program is a no-op in Action; FormWariant gives it a single WariantFList slot named
        /// program.
        /// </summary>
        Program,

        RemoveCompany,

        StartCompanyAuction,

        KillPerson,

        FailQuestPhase, 
        CompleteQuestPhase,
        CompleteQuestStep,

        SetPersonGroupFlags,

        SetQDeadline,

        ShowQuest,

        GameOver,

        SpawnQuest,

        IncreaseStat,

        Notify,

        SetCounter,

        PlaceGoods,

        UnlockAchievement,

        SetQuestInjector,

        SetQuestPhase,
    }

    /// <summary>
    /// Selects the branch in Action and Text and the layout FormWariant builds; assigning a new
    /// type does not touch walue, so the slots stay laid out for whatever type they were formed
    /// for.
    /// </summary>
    public EType type;
    /// <summary>
    /// Action ANDs its notify argument with this flag, so when it is false the info-panel line is
    /// never shown, whatever the caller passes.
    /// </summary>
    public bool visible;    // if false, player doesn't notified about that action (reputation\money\experience  changes...)
    public string text;
    public float inDays = 0;
    public bool delayed;
    /// <summary>
    /// Positional parameters; every reader calls ByIndex with a fixed slot number and VValue
    /// subtype, so the order FormWariant and the factory methods write must match what Action and
    /// Text read.
    /// </summary>
    public Wariant walue;

    // not serialized, refreshed after each Text() call
    private Dictionary<string, string> _substs = new Dictionary<string, string>();

    /// <summary>
    /// Starts with empty text and an empty Wariant; type keeps its default, the first enum value
    /// ProvideGoods, and visible defaults to false.
    /// </summary>
    public QuestAction()
    {
        this.text = string.Empty;
        this.walue = new Wariant();
    }

    /// <summary>
    /// Copies type, visibility, text and inDays, and builds a fresh Wariant from the source's.
    /// _substs is not copied; the field initializer gives the new object its own empty dictionary.
    /// </summary>
    public QuestAction(QuestAction other)
    {
        this.type = other.type;
        this.visible = other.visible;
        this.text = other.text;
        this.inDays = other.inDays;
        this.walue = new Wariant(other.walue);
    }

    /// <summary>
    /// Returns a new QuestAction made by the copy constructor, typed as object for ICloneable.
    /// </summary>
    public object Clone()
    {
        return new QuestAction(this);
    }

    /// <summary>
    /// Computed from type alone, so it is kept out of JSON output. True for sixteen person-related
    /// types, including the shareholder pair and both attitude types.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public bool IsPersonAction
    {
        get
        {
            return type == EType.DestroyPerson
                   || type == EType.RemovePerson
                   || type == EType.KillPerson
                   || type == EType.EntrainPerson
                   || type == EType.UntrainPerson
                   || type == EType.HirePerson
                   || type == EType.FirePerson
                   || type == EType.AttractShareHolder
                   || type == EType.DeductShareHolder
                   || type == EType.TakePersonControl
                   || type == EType.ReleasePersonControl
                   || type == EType.PlacePersonInTown
                   || type == EType.ChangeAttitude
                   || type == EType.PutPersonToBuilding
                   || type == EType.ChangeTownAttitude
                   || type == EType.ChangePersonDialog;
        }
    }

    /// <summary>
    /// Builds a slash-separated menu path from a category prefix and the enum name; for example
    /// RemoveMoney gives "Remove/RemoveMoney" and SetCounter gives "Counter/SetCounter".
    /// AttractShareHolder, DeductShareHolder and DelayedActions return null instead of a path.
    /// </summary>
    public static string MenuName(EType type)
    {
        switch (type)
        {
            case EType.ProvideGoods:
            case EType.ProvideQuestItem:
            case EType.ProvideMoney:
            case EType.ProvideCarriage:
            case EType.ProvideExperience:
            case EType.PlaceGoods:
                return "Provide/" + type;
            case EType.RemoveGoods:
            case EType.RemoveQuestItem:
            case EType.RemoveMoney:
            case EType.RemoveCarriage:
            case EType.RemoveCompany:
                return "Remove/" + type;
            case EType.EntrainPerson:
            case EType.UntrainPerson:
            case EType.TakePersonControl:
            case EType.ReleasePersonControl:    // id
            case EType.RemovePerson:
            case EType.DestroyPerson:
            case EType.PlacePersonInTown:
            case EType.PutPersonToBuilding:
            case EType.ChangePersonDialog:  
            case EType.HirePerson:
            case EType.FirePerson:
            case EType.KillPerson:
            case EType.SetPersonGroupFlags:
                return "Person/" + type;
            case EType.ChangeRoadDialog:
            case EType.SetRoadUnlocked:
            case EType.ChangeRoadPerson:
                return "Road/" + type;
            case EType.ActivateQuest:
            case EType.FailQuest:
            case EType.CompleteQuest:
            case EType.ChangeQDeadline:
            case EType.FailQuestPhase:
            case EType.CompleteQuestPhase:
            case EType.CompleteQuestStep:
            case EType.SetQDeadline:
            case EType.ShowQuest:
            case EType.SpawnQuest:
            case EType.SetQuestInjector:
            case EType.SetQuestPhase:
                return "Quest/" + type;
            case EType.TurnFeatureOn:
            case EType.TurnFeatureOff:
                return "Feature/" + type;
            case EType.ActivateWMNPC:
            case EType.DeactivateWMNPC:
                return "NPC/" + type;
            case EType.ChangeAttitude:
            case EType.ChangeTownAttitude:
                return "Attitude/" + type;
            case EType.StartShareAuction:
            case EType.StartCompanyAuction:
                return "Auction/" + type;
            case EType.ChangeCounter:
            case EType.SetCounter:
                return "Counter/" + type;
            case EType.AttractShareHolder:
            case EType.DeductShareHolder:
            case EType.DelayedActions:
                return null;
            default:
                // Types listed in no case above, such as None, SendMail, GameOver or Notify, get
                // their bare enum name with no category prefix.
                return type.ToString();
        }
    }

    /// <summary>
    /// Sends a line to the info panel with true as the second argument; the Notify action calls
    /// AddText itself and passes false.
    /// </summary>
    private void ShowInfo(string str)
    {
        UIManager.instance.InfoPanel.AddText(str, true);
    }

    private void _addSubst<T>(int idx, string txt) where T : VValue
    {
        T v = walue.ByIndex<T>(idx);
        _substs.Add(v.name, txt);
    }

    public string Text(Quest quest = null, bool past = false, bool colored = false)
    {
        string result = text;
        // Null and empty both mean "use the default wording" in the branches below.
        if (string.IsNullOrEmpty(result))
            result = null;

        // Cleared first because Dictionary.Add throws on a key that is already present, and the
        // branches below add the same keys on every render.
        _substs.Clear();

        switch (type)
        {
            // None leaves result as the stored text, so a None action with text still renders that
            // text.
            case EType.None:
                break;
            // Uses the same amount calculation as the ProvideMoney branch of Action, so the shown
            // sum matches what gets paid.
            case EType.ProvideMoney:
                {
                    if (result == null)
                        result = "Received {money}";

                    float amount = walue.ByIndex<VValueFloat>(0).value;
                    // Slot 1 is optional; a null result means no time-based bonus, and when
                    // present its value is added once per game day since the quest was activated.
                    VValueFloat karabucha = walue.ByIndex<VValueFloat>(1);

                    // The bonus applies only while the quest is active; with no quest or an
                    // inactive one the base amount is shown unchanged.
                    if (karabucha != null && quest != null && quest.IsActive)
                    {
                        float curDay = Game.timeLine.GameDays;
                        float delayedDay = curDay - quest.timeActivated;
                        // Example: base 100, karabucha 3, quest activated on day 10, now day 17.5
                        // gives 7.5 days and 22.5 extra, so 122.5 before clamping and rounding.
                        float additionalMoney = delayedDay * karabucha.value;

                        amount = amount + additionalMoney;
                        // Clamping keeps the amount at zero or more. The rounding below truncates
                        // through the int cast, so it rounds down to a multiple of 5: 122.5 gives
                        // 24.5, cast to 24, times 5 is 120.
                        if (amount < 0.0f)
                            amount = 0.0f;

                        // round to 5 the result
                        amount = 5*(int)(amount / 5.0f);
                    }

                    string mStr = UIHelper.MoneyToString(amount, true);
                    // {money} is filled here rather than through _substs, so the colored flag does
                    // not highlight it.
                    result = result.Localize(ELCategory.Quest).Replace("{money}", mStr);
                }
                break;
            case EType.RemoveMoney:
                {
                    if (result == null)
                        result = "Lost {money}";

                    var amount = walue.ByIndex<VValueFloat>(0);
                    // Passes the negated stored amount, so a stored 50 is formatted as -50.
                    string mStr = UIHelper.MoneyToString(-amount.value, true);
                    result = result.Localize(ELCategory.Quest).Replace("{money}", mStr);
                }
                break;
            case EType.ProvideExperience:
                {
                    if (result == null)
                        result = "Gained {experience} experience";

                    var exp = walue.ByIndex<VValueFloat>(0);
                    // Invariant culture keeps the decimal point as a dot whatever the player's
                    // locale is.
                    string value = exp.value.ToString(CultureInfo.InvariantCulture);
                    result = result.Localize(ELCategory.Quest).Replace("{experience}", value);
                }
                break;
            case EType.ChangeAttitude:
                {
                    if (result == null)
                        result = "{person}: {organization} attitude changed by {attitude}";

                    // Slot layout matches FormWariant for ChangeAttitude: organization in 0,
                    // person in 1, attitude delta in 2.
                    var orgRef = walue.ByIndex<VValueOrganizationRef>(0);
                    var personRef = walue.ByIndex<VValuePersonRef>(1);
                    Person person = Game.personPool.PersonById(personRef.value.personUID);

                    string organization = orgRef.value.Name.Localize(ELCategory.Name);
                    string personName = person.LocalizedName;
                    // The stored delta is scaled by 100 and formatted with a sign and the "0"
                    // pattern, so 0.15 shows as 15 with a plus sign and -0.05 as 5 with a minus.
                    string attitude = UIHelper.NumberWithSignToString(walue.ByIndex<VValueFloat>(2).value*100.0f, "0");

                    result = result.Localize(ELCategory.Quest).Replace("{person}", personName);
                    result = result.Replace("{organization}", organization);
                    result = result.Replace("{attitude}", attitude);
                }
                break;
            // Lists the centre town and every town within the radius, using the same TownsByRadius
            // call as Action. With person UID -1 or an unknown town nothing is added, so result
            // stays the stored text or null, and null renders as empty.
            case EType.ChangeTownAttitude:
                {
                    TownRef townRef = walue.ByIndex<VValueTownRef>(0).value;
                    int radius = walue.ByIndex<VValueInt>(1).value;
                    var personRef = walue.ByIndex<VValuePersonRef>(2).value;
                    if (personRef.personUID != -1)
                    {
                        string townsList = null;

                        WorldMapTown myTown = Game.wmNodeManager.GetTown(townRef.townName);
                        if (myTown != null)
                        {
                            // The centre's own id is appended after the radius query, so it comes
                            // last in the list.
                            var townIdList = Game.wmNodeManager.TownsByRadius(myTown.ParentId, radius, 1);
                            townIdList.Add(myTown.ParentId);

                            foreach (var tId in townIdList)
                            {
                                var tnNode = Game.wmNodeManager.GetTown(tId);
                                string tName = tnNode.Name.Localize(ELCategory.Name);
                                // Names are joined with a comma and space: towns A and B plus
                                // centre C give "A, B, C".
                                townsList = townsList == null ? tName : townsList + ", " + tName;
                            }
                        }

                        if (townsList != null)
                        {
                            Person person = Game.personPool.PersonById(personRef.personUID);
                            _substs.Add("person", person.LocalizedName);
                            _substs.Add("townNames", townsList);
                            _substs.Add("attitude", UIHelper.NumberWithSignToString(walue.ByIndex<VValueFloat>(3).value*100.0f, "0"));
                            // The default template is used only when the town list is non-empty.
                            if (result == null)
                                result = "{person}: {townNames} attitude changed by {attitude}";
                        }
                    }
                    break;
                }   
            // Goods go through _substs, so they are highlighted when colored is true;
            // EconomyGoods.Localized receives the quantity along with the goods type.
            case EType.ProvideGoods:
                {
                    var gType = walue.ByIndex<VValueGoods>(0).value;
                    var quantity = walue.ByIndex<VValueInt>(1).value;

                    string gname = EconomyGoods.Localized(gType, quantity);
                    _substs.Add("goods", gname);

                    if (result == null)
                        result = "Obtained {goods}";
                }
                break;
            // Same goods formatting as ProvideGoods, with loss wording as the default.
            case EType.RemoveGoods:
                {
                    var gType = walue.ByIndex<VValueGoods>(0).value;
                    var quantity = walue.ByIndex<VValueInt>(1).value;

                    string gname = EconomyGoods.Localized(gType, quantity);
                    _substs.Add("goods", gname);

                    if (result == null)
                        result = "Lost {goods}";
                }
                break;
            // Three types share this branch; in FormWariant slot 0 is the item and slot 1 the
            // quantity for all three.
            case EType.ProvideQuestItem:
            case EType.ProvideCarriage:
            case EType.MoveQuestItem:
                {
                    var questItemRef = walue.ByIndex<VValueItemRef>(0).value;
                    ItemContext asset = ItemDataBase.GetItemContext(questItemRef.itemTypeUID);
                    var quantity = walue.ByIndex<VValueInt>(1).value;

                    // A quantity of 1 shows just the name; 3 shows the name followed by " x 3".
                    string iname = asset.name.Localize(ELCategory.Name) + (quantity == 1 ? string.Empty : " x " + quantity);
                    _substs.Add("item", iname);

                    if (result == null)
                    {
                        // For a move, the wording depends on where the hero is: hero as source in
                        // slot 2 means a loss, hero as target in slot 3 a gain. A move between two
                        // other persons leaves result null, which renders as empty.
                        if (type == EType.MoveQuestItem)
                        {
                            if (walue.ByIndex<VValuePersonRef>(2).value.personUID == Game.personPool.Hero().UID)
                                result = "Lost {item}";
                            else if (walue.ByIndex<VValuePersonRef>(3).value.personUID == Game.personPool.Hero().UID)
                                result = "Obtainted {item}";
                        }
                        else
                        {
                            result = "Obtainted {item}";
                        }
                    }
                }
                break;
            case EType.RemoveQuestItem:
                {
                    // Same name-and-quantity format as the branch above, with loss wording as the
                    // default.
                    var questItemRef = walue.ByIndex<VValueItemRef>(0).value;
                    ItemStorageData asset = ItemDataBase.GetItem(questItemRef.itemTypeUID);
                    var quantity = walue.ByIndex<VValueInt>(1).value;

                    string iname = asset.name.Localize(ELCategory.Name) + (quantity == 1 ? string.Empty : " x " + quantity);
                    _substs.Add("item", iname);

                    if (result == null)
                        result = "Lost {item}";
                }
                break;
            // Each field is substituted directly after localizing; days uses plain ToString, so
            // its decimal separator follows the current culture.
            case EType.StartShareAuction:
                {
                    var town = walue.ByIndex<VValueTownRef>(0).value;
                    var count = walue.ByIndex<VValueInt>(1).value;
                    var days = walue.ByIndex<VValueFloat>(2).value;

                    if (result == null)
                        result = "NPRC Share Auction started for {days} days in {townName}, {shares} shares auctioned";

                    result = result.Localize(ELCategory.Quest).Replace("{days}", days.ToString());

                    result = result.Replace("{townName}", town.TownName.Localize(ELCategory.Name));
                    result = result.Replace("{shares}", count.ToString());
                }
                break;
            // A count above 1 appends " x count"; 1 or less shows only the company name.
            case EType.RemoveCompany:
                {
                    var cType = walue.ByIndex<VValueCompanyType>(0).value;
                    var count = walue.ByIndex<VValueInt>(1).value;
                    StationCompanyContext cConfig = StationCompany.GetContext(cType);

                    if (result == null)
                        result = "Lost {company}";

                    var cName = cConfig.name.Localize(ELCategory.Name);
                    result = result.Localize(ELCategory.Quest).Replace("{company}",count>1 ? cName + " x " + count : cName);
                }
                break;
        }

        // Common pass for every type: localize the final template, then fill each placeholder
        // collected in _substs.
        if( result != null ) {
            result = result.Localize(ELCategory.Quest);
            foreach (KeyValuePair<string, string> keyValue in _substs)
            {
                string sName = "{" + keyValue.Key + "}";
                string sValue = keyValue.Value;
                // Only _substs values are coloured; values substituted inside the branches stay
                // plain.
                if(colored)
                    sValue = sValue.SetColor(UIHelper.ClrHighlight);
                result = result.Replace(sName, sValue);
            }
            // Counters are scanned only when the text contains "{@"; each known counter replaces
            // "{@name}" with its current value, and a placeholder naming no known counter stays as
            // written.
            if( result.Contains("{@") ) {
                var counters = Game.questManager.QuestCounters();
                foreach( var qc in counters.Values ) {
                    result = result.Replace("{@" + qc.name + "}", qc.counter.ToString());
                }
            }
        }
        else
            result = string.Empty;
        return result;
    }

    /// <summary>
    /// Applies the effect. quest, when given, supplies the payment category and the activation day
    /// used by ProvideMoney, and lets quest-targeting branches reject an action that points at its
    /// own quest. Each branch reads its slots, calls the relevant manager, and may clear notify or
    /// set one of three refresh flags. After the switch, when the UI exists, the text from Text is
    /// shown if notify survived and the flagged panels are refreshed.
    /// </summary>
    public void Action(bool notify=true, Quest quest=null)
    {
        // Money changes are booked under the quest's income type, or QuestOther when no quest is
        // passed.
        var abstractPayment = quest != null ? quest.AbstractIncomeType : EPayment.QuestOther;
        // The &= can only clear notify, never set it, so a hidden action stays silent.
        notify &= visible;

        // positive score here means needed to refresh corresponding GUI elements
        bool playerMoneyChanged = false;
        // Set by branches that change the train or cargo; it triggers a PanelTrainInfo refresh at
        // the end.
        bool trainCountChanged = false;
        // Triggers a CharacterPanel rebuild at the end, but only in station mode.
        bool charInfoCountChanged = false;
        
        switch (type)
        {
            case EType.ProvideGoods:
                {
                    // Without an economy manager the branch does nothing and sets no refresh flag.
                    if (Game.economyManager == null)
                        break;
                    var goodsTypeRef = walue.ByIndex<VValueGoods>(0); 
                    var quantityRef = walue.ByIndex<VValueInt>(1);
                    // Missing slots are logged with the quest's name and id, when a quest is
                    // known, instead of throwing.
                    if( goodsTypeRef == null || quantityRef == null ) {
                        Debug.LogError("Invalid ProvideGoods action" + (quest != null ? (" in '"+quest.name+"' (id "+quest.id+")") : string.Empty));
                    } else {
                        var gType = goodsTypeRef.value;
                        var quantity = quantityRef.value;
                        // AddGoods returns a list of ids; an empty list means nothing was added.
                        var pidList = Game.player.AddGoods(gType, quantity);
                        if (pidList.Count == 0)
                            notify = false;
                        notify = false; // already notified from the player interface, as of log improvement
                        trainCountChanged = true;
                    }
                }
                break;
            // A negative quantity is passed to the town-platform removal call; zero or more adds
            // goods to the player's platform in that town. Town id -1 skips both but still flags
            // the train panel.
            case EType.PlaceGoods:
            {
                if (Game.economyManager == null)
                    break;
                var addGoodsType = walue.ByIndex<VValueGoods>(0).value;
                var addQuantity = walue.ByIndex<VValueInt>(1).value;
                var town = walue.ByIndex<VValueTownRef>(2).value;
                var tId = town.TownId;

                if (tId != -1)
                {
                    if (addQuantity < 0)
                        Game.itemManager.RemoveEconomyItemsFromTownPlatform(addGoodsType, addQuantity, town.TownId);
                    else
                        Game.player.AddGoodsToPlayerPlatformInTown(addGoodsType, addQuantity, town.TownId);
                }

                trainCountChanged = true;
                break;
            }
            // notify is cleared before the economy check, so this branch never shows the common
            // notice, and DeleteGoods receives that cleared value as its own notify argument.
            case EType.RemoveGoods:
                notify = false; // already notified from the player interface, as of log improvement
                if (Game.economyManager == null)
                    break;
                {
                    var gType = walue.ByIndex<VValueGoods>(0).value;
                    var quantity = walue.ByIndex<VValueInt>(1).value;
                    Game.player.DeleteGoods(gType,quantity,false,notify);
                }
  
                trainCountChanged = true;
          
                break;
            case EType.ProvideQuestItem:
                {
                    var questItemRef = walue.ByIndex<VValueItemRef>(0).value;
                    var quantity = walue.ByIndex<VValueInt>(1).value;

                    // AddQuestItem returns the ids it placed; a list shorter than quantity means
                    // some items could not be placed.
                    List<int> items = Game.itemManager.AddQuestItem(questItemRef.itemTypeUID, quantity, Game.IsStation);
                    if (items.Count == 0)
                        notify = false;
                    // Example: quantity 5 with 3 placed reports 2 items that could not be
                    // received. With quantity 0 or less no message is shown.
                    if (quantity > 0 && items.Count < quantity)
                    {
                        ItemContext aConfig = ItemDataBase.GetItemContext(questItemRef.itemTypeUID);
                        // The template is localized with its braces intact, and the placeholders
                        // are filled afterwards.
                        string txt = "<color=red>Could not receive <color=yellow>{itemName} x {quantity}</color> - no free space</color>";
                        txt = txt.Localize(ELCategory.GameLogic).Replace("{itemName}", aConfig.name.Localize(ELCategory.Items)).Replace("{quantity}",(quantity-items.Count).ToString());
                        ShowInfo(txt);
                    }
                    trainCountChanged = true;
                }
                break;
            case EType.RemoveQuestItem:
                {
                    var questItemRef = walue.ByIndex<VValueItemRef>(0).value;
                    var quantity = walue.ByIndex<VValueInt>(1).value;

                    // removed is the count the item manager reports; zero suppresses the notice.
                    int removed = Game.itemManager.RemoveQuestItem(questItemRef.itemTypeUID, quantity);
                    if (removed == 0)
                        notify = false;
                    trainCountChanged = true;
                }
                break;
            // Moves up to quantity items of one type between two persons, using the hero chest on
            // whichever side is the hero. Characters are spawned for persons that had none and
            // removed again afterwards, so the move also works for persons with no character
            // present. If either person can't be found, nothing moves.
            case EType.MoveQuestItem:
            {
                var questItemRef = walue.ByIndex<VValueItemRef>(0).value;
                var quantity = walue.ByIndex<VValueInt>(1).value;
                var from = walue.ByIndex<VValuePersonRef>(2).value;
                var to = walue.ByIndex<VValuePersonRef>(3).value;

                Person fromP = Game.personPool.PersonByRef(from);
                Person toP = Game.personPool.PersonByRef(to);

                if (fromP != null && toP != null)
                {
                    // Recorded before spawning, so only characters created here are removed at the
                    // end.
                    bool fromPed = fromP.character == null;
                    bool toPed = toP.character == null;

                    fromP.SpawnCharacter();
                    toP.SpawnCharacter();

                    if (fromP.character != null && toP.character != null)
                    {
                        int qToMove = quantity;
                        // The loop iterates over a copy because RemoveItem changes the source
                        // collection while the loop runs.
                        var chestItems = new List<int>(fromP == Game.personPool.Hero() ? Game.player.HeroChest.Items : fromP.character.Inventory.Items); // copy given collection

                        foreach (int uId in chestItems)
                        {
                            IItemable itm = Game.itemManager.ItemById(uId);
                            if (itm == null || itm.BaseTypeID != questItemRef.itemTypeUID)
                                continue;

                            IItemable toMove = null;
                            // A stack larger than the remaining need is split with Pop; otherwise
                            // the whole stack moves and is removed from the source. Example: need
                            // 3 with stacks of 2 and 5 moves the 2 whole, then pops 1 from the 5.
                            if (itm.Count > qToMove)
                            {
                                toMove = itm.Pop(qToMove);
                            }
                            else
                            {
                                toMove = itm;
                                if (fromP == Game.personPool.Hero())
                                {
                                    Game.player.HeroChest.RemoveItem(itm);
                                }
                                else
                                {
                                    fromP.character.Inventory.RemoveItem(itm);
                                }
                            }

                            if (toP == Game.personPool.Hero())
                            {
                                Game.player.HeroChest.AddItem(toMove);
                            }
                            else
                            {
                                toP.character.Inventory.AddItem(toMove);
                            }
                         
                            // Subtracting toMove.Count handles both whole stacks and split parts,
                            // so the loop stops as soon as the need reaches exactly zero.
                            qToMove -= toMove.Count;

                            if (qToMove == 0)
                                break;
                        }

                        // Too few matching items leave qToMove above zero and suppress the notice,
                        // but items already moved stay moved.
                        if (qToMove != 0)
                            notify = false;

                        if (fromPed)
                            fromP.RemoveCharacter();
                        if (toPed)
                            toP.RemoveCharacter();

                        // Shares
                        if (questItemRef.itemTypeUID == Game.economyManager.shareManager.ShareItem.itemTypeUID)
                        {
                            // For the share item, the shares dialog opens when the hero or the
                            // enemy shareholder is on either side; playerMoneyChanged is set for
                            // any share move.
                            var enemy = Game.economyManager.shareManager.EnemyShareHolder();
                            var player = Game.personPool.Hero();
                            if (toP == player || fromP == player || toP == enemy || fromP == enemy)
                            {
                                UIManager.instance.SharesDialog.FirstModalShow();
                            }
                            playerMoneyChanged = true;
                        }
                    }
                }
                // Set even when a person was missing and nothing moved.
                trainCountChanged = true;
            }
                break;
            // Creates qty carriages of the given type and puts each on the user train, into the
            // current station's providers, or into a remote town's depot as collected data. A
            // locomotive whose context names a tender also gets that tender created and attached
            // as its ContainableCarriage.
            case EType.ProvideCarriage:
            {
                var refItem = walue.ByIndex<VValueItemRef>(0).value;
                int qty = walue.ByIndex<VValueInt>(1).value;
                ECarriageLocation location = walue.ByIndex<VValueCarriageLocation>(2).value;
                // For the Train location the current town is used and slot 3 is not read.
                var town = location == ECarriageLocation.Train
                        ? Game.wmNodeManager.CurrentTown
                        : Game.wmNodeManager.GetTown(walue.ByIndex<VValueTownRef>(3).value.TownId);
                var valueModifier = walue.ByIndex<VValueCarriageModifier>(4);
                // The modifier slot is optional; when it is missing the CarriageData gets a null
                // modifiers context.
                CarriageModifiersContext carriageModifers = valueModifier != null ? valueModifier.value : null;
                for (int i = 0; i < qty; i++)
                {
                    // The holder is fetched once per carriage inside the loop; an unknown type id
                    // skips that carriage and the loop goes on.
                    var carriageHolder = ItemDataBase.GetItem<CarriageHolder, CarriageContext>(refItem.itemTypeUID);
                    if (carriageHolder != null)
                    {
                        carriageHolder.Context.itemUID = refItem.itemTypeUID;

                        var carriage = BaseFactory<Carriage, CarriageView, CarriageController, CarriageContext, CarriageHolder, Carriage.Factory>.Instance.CreateModel(carriageHolder.Context);
                        carriage.IsOwnedByPlayer = true;

                        var carriageData = new CarriageData { modifiersContext = carriageModifers };
                        carriage.ApplyModifiers(carriageData);

                        Carriage tender = null;
                        if (carriage.CarriageType == ECarriageType.Locomotive && carriageHolder.Context.tenderCarriage.itemTypeUID != -1)
                        {
                            var tenderHolder = ItemDataBase.GetItem<CarriageHolder, CarriageContext>(carriageHolder.Context.tenderCarriage.itemTypeUID);
                            if (tenderHolder != null)
                            {
                                tenderHolder.Context.itemUID = carriageHolder.Context.tenderCarriage.itemTypeUID;
                                tender = BaseFactory<Carriage, CarriageView, CarriageController, CarriageContext, CarriageHolder, Carriage.Factory>.Instance.CreateModel(tenderHolder.Context);
                                tender.IsOwnedByPlayer = true;
                                carriage.ContainableCarriage = tender;
                            }
                        }
                        
                        if (location == ECarriageLocation.Train)
                        {
                            // user train
                            if (carriage.CarriageType == ECarriageType.Locomotive)
                            {
                                Debug.LogError("Can't add locomotive to user train by QuestAction!");
                            }
                            // place carriage in hangar, so it is away from end of hangar camera gadget
                            if (Station.Instance != null)
                            {
                                var sContext = Station.Instance.Context;
                                // Positions the carriage 100 units along the hangar bone's
                                // negative local X axis from the hangar train bone.
                                carriage.Position = sContext.hangarTrainBonePosition +
                                                    sContext.hangarTrainBoneRotation * new UnityEngine.Vector3(-100.0f, 0.0f, 0.0f);
                            }

                            Singleton<CarriageManager>.instance.Add(carriage);
                            // Passing the current count as the position appends the carriage at
                            // the end of the train.
                            Train.userTrain.AddCarriageAtPosition(carriage, Train.userTrain.Count);
                        }
                        else if(Game.IsStation && ReferenceEquals(Game.wmNodeManager.CurrentTown,town))
                        {
                            // In station mode, when the target is the current town, the carriage
                            // and its tender join the live manager, and the carriage goes to index
                            // 0 of either the repair-line ownership provider or the market
                            // provider.
                            Singleton<CarriageManager>.instance.Add(carriage);
                            if (tender != null)
                                Singleton<CarriageManager>.instance.Add(tender);

                            ICallbackProvider provider = location == ECarriageLocation.Depot_Repair_Line
                                ? Singleton<StationCarriageManager>.instance.OwnershipProvider
                                : Singleton<StationCarriageManager>.instance.MarketProvider;

                            provider.AddAtPosition(carriage, 0);
                        }
                        else
                        {
                            // Any other town, or any location outside station mode, stores data
                            // collected from the carriage and tender in that town's depot, with
                            // atRepairLine chosen from the location.
                            CarriageDataContainer container = new CarriageDataContainer();
                            container.carriages.Add(OwnershipHelper.CollectDataFromCarriage(carriage));
                            if(tender != null)
                                container.carriages.Add(OwnershipHelper.CollectDataFromCarriage(tender));

                            bool atRepairLine = (location == ECarriageLocation.Depot_Repair_Line);
                            town.Depo.AddCarriage(container,atRepairLine);
                        }

                        // A view and controller are built only when the carriage is in the station
                        // scene: station mode together with the Train location or the current
                        // town.
                        bool bCreateStationView = Game.IsStation && (location == ECarriageLocation.Train 
                            || ReferenceEquals(Game.wmNodeManager.CurrentTown, town));
                        if (bCreateStationView)
                        {
                            StationCarriageView sView;
                            StationCarriageController sController;

                            if (Game.IsStation)
                            {
                                BaseFactory<Carriage, CarriageView, CarriageController, CarriageContext, CarriageHolder, Carriage.Factory>.Instance.CreateStationVC(carriage, out sView, out sController);
                                if (carriage.ContainableCarriage != null)
                                {
                                    BaseFactory<Carriage, CarriageView, CarriageController, CarriageContext, CarriageHolder, Carriage.Factory>.Instance.CreateStationVC(carriage.ContainableCarriage, out sView, out sController, carriage);
                                }
                            }
                            else
                            {
                                CarriageView cView;
                                CarriageController cController;

                                BaseFactory<Carriage, CarriageView, CarriageController, CarriageContext, CarriageHolder, Carriage.Factory>.Instance.CreateViewController(carriage, out cView, out cController, true);
                                if (carriage.ContainableCarriage != null)
                                {
                                    BaseFactory<Carriage, CarriageView, CarriageController, CarriageContext, CarriageHolder, Carriage.Factory>.Instance.CreateViewController(carriage.ContainableCarriage, out cView, out cController, true);
                                }
                            }

                            UIManager.instance.CharacterPanel.Rebuild(true);
                        }
                    }
                }
                if (qty == 0)
                    notify = false;
                notify = false; // already notified by wagons received in our logic
                trainCountChanged = true;
                break;
            }
            case EType.RemoveCarriage:
            {
                // Only the carriage type and quantity slots are read here.
                var refItem = walue.ByIndex<VValueItemRef>(0).value;
                int qty = walue.ByIndex<VValueInt>(1).value;

                // Each pass removes one matching carriage, from the train first and then from
                // player-owned carriages in the manager. The loop ends when qty reaches zero or a
                // pass finds no matching carriage.
                while (qty > 0)
                {
                    bool wasDeleted = false;
                    // One removal per pass, then break; the next pass of the while loop starts a
                    // fresh scan of the train.
                    foreach (var carriage in Train.userTrain.Carriages)
                    {
                        if (carriage.BaseTypeID == refItem.itemTypeUID)
                        {
                            Train.userTrain.RemoveCarriage(carriage);
                            Singleton<CarriageManager>.instance.Remove(carriage);
                            carriage.Destroy();

                            wasDeleted = true;
                            qty--;
                            break;
                        }
                    }
                    if (wasDeleted)
                        continue;

                    // Reached only when no train carriage matched. Example: qty 3 with one match
                    // on the train and one in the manager removes both and then stops on the third
                    // pass with qty still 1.
                    var stationCarriages = Singleton<CarriageManager>.instance.Entities();
                    foreach(var carriage in stationCarriages)
                        if (carriage.BaseTypeID == refItem.itemTypeUID && carriage.IsOwnedByPlayer)
                        {
                            Singleton<CarriageManager>.instance.Remove(carriage);
                            carriage.Destroy();

                            wasDeleted = true;
                            qty--;
                            break;
                        }
                    if (!wasDeleted)
                        break;
                }

                notify = false; // already notified by wagons received in our logic
                trainCountChanged = true;
            }
                break;
            // Same formula as in Text, so the notified and paid sums agree. Example: base 40,
            // karabucha -2, 25 days active gives -10, clamped to 0, so nothing is paid.
            case EType.ProvideMoney:
                float amount = walue.ByIndex<VValueFloat>(0).value;
                VValueFloat karabucha = walue.ByIndex<VValueFloat>(1);

                if (karabucha != null && quest != null && quest.IsActive)
                {
                    float curDay    = Game.timeLine.GameDays;
                    float delayedDay = curDay - quest.timeActivated;
                    float additionalMoney = delayedDay * karabucha.value;

                    amount = amount + additionalMoney;
                    if (amount < 0.0f)
                        amount = 0.0f;

                    // round to 5 the result
                    amount = 5 * (int)(amount / 5.0f); 
                }

                Game.player.ChangeMoney(amount, abstractPayment);
                break;
            case EType.RemoveMoney:
                // The result is always negative or zero: a stored 50 and a stored -50 both remove
                // 50.
                float removeAmount = -walue.ByIndex<VValueFloat>(0).value;
                if (removeAmount > 0.0f)
                    removeAmount = -removeAmount;   // just in case

                Game.player.ChangeMoney(removeAmount, abstractPayment);
                notify = false;     // already notified by DeductionPanel showing
                break;
            // Experience is split evenly among team members whose character is spawned; members
            // without one get nothing and do not shrink the others' share. Example: 90 over three
            // characters gives 30 each; with no characters nothing is granted.
            case EType.ProvideExperience:
            {
                float exp = walue.ByIndex<VValueFloat>(0).value;

                var crewCharacters = new List<Character>();
                foreach (var pUID in Game.personPool.data.team)
                {
                    Person person = Game.personPool.PersonById(pUID);
                    if (person == null)
                        continue;

                    if (person.character != null)
                        crewCharacters.Add(person.character);
                }

                if (crewCharacters.Count > 0)
                {
                    var toAdd = exp / crewCharacters.Count;
                    foreach (var character in crewCharacters)
                    {
                        character.GainFreeExperience(toAdd);
                    }
                }

                notify = false; // already notified by LevelInfoController
            }
                break;
            // An unknown person id is ignored, but the character panel is still flagged for a
            // rebuild.
            case EType.EntrainPerson:
            {
                var pRef = walue.ByIndex<VValuePersonRef>(0).value;

                Person person = Game.personPool.PersonById(pRef.personUID);
                if (person != null)
                {
                    person.Entrain();
                }
                charInfoCountChanged = true;
            }
                break;
            // Same pattern as EntrainPerson: look up the person, act only if found, and always
            // flag the panel.
            case EType.UntrainPerson:
            {
                var pRef = walue.ByIndex<VValuePersonRef>(0).value;

                Person person = Game.personPool.PersonById(pRef.personUID);
                if (person != null)
                {
                    person.Untrain();
                }
                charInfoCountChanged = true;
            }
                break;
            // Same lookup-and-flag pattern, calling Hire on the person.
            case EType.HirePerson:
            {
                var pRef = walue.ByIndex<VValuePersonRef>(0).value;

                Person person = Game.personPool.PersonById(pRef.personUID);
                if (person != null)
                {
                    person.Hire();
                }
                charInfoCountChanged = true;
            }
                break;
            // Same lookup-and-flag pattern, calling Fire on the person.
            case EType.FirePerson:
            {
                var pRef = walue.ByIndex<VValuePersonRef>(0).value;

                Person person = Game.personPool.PersonById(pRef.personUID);
                if (person != null)
                {
                    person.Fire();
                }
                charInfoCountChanged = true;
            }
                break;
            // The character panel is rebuilt right here, whenever the UI exists and the world map
            // isn't active, not through the station-only flag at the end.
            case EType.TakePersonControl:
                {
                    var pRef = walue.ByIndex<VValuePersonRef>(0).value;

                    Person person = Game.personPool.PersonById(pRef.personUID);
                    if (person != null)
                    {
                        person.IsPlayerControlled = true;
                        if (UIManager.IsAlive && !Game.IsWorldMap)
                        {
                            UIManager.instance.CharacterPanel.Rebuild(false);
                        }
                    }
                }
                break;
            // Mirror of TakePersonControl, clearing IsPlayerControlled with the same immediate
            // panel rebuild.
            case EType.ReleasePersonControl:    
                {
                    var pRef    = walue.ByIndex<VValuePersonRef>(0).value;

                    Person person = Game.personPool.PersonById(pRef.personUID);
                    if (person != null)
                    {
                        person.IsPlayerControlled = false;
                        if (UIManager.IsAlive && !Game.IsWorldMap)
                        {
                            UIManager.instance.CharacterPanel.Rebuild(false);
                        }
                    }
                }
                break;
            // Remove, Destroy and Kill pass the UID straight to three separate pool methods and
            // set no refresh flag.
            case EType.RemovePerson:
                {
                    var pRef = walue.ByIndex<VValuePersonRef>(0).value;
                    Game.personPool.RemovePerson(pRef.personUID);
                }
                break;
            case EType.DestroyPerson:
                {
                    var pRef   = walue.ByIndex<VValuePersonRef>(0).value;
                    Game.personPool.DestroyPerson(pRef.personUID);
                }
                break;
            case EType.KillPerson:
                {
                    var pRef = walue.ByIndex<VValuePersonRef>(0).value;
                    Game.personPool.OnPersonKilled(pRef.personUID);
                }
                break;
            // Destroys at most one person: the first in controlled-list order who is a passenger,
            // whose hire price is at least the limit, and who is on the train or, in station mode,
            // in the player's current town. Example: a limit of 500 skips a passenger priced 400
            // and takes one priced 500.
            case EType.KidnapValuedPassenger:
                {
                    float moneyLimit = walue.ByIndex<VValueFloat>(0).value;
                    foreach (var pUID in Game.personPool.data.controlled)
                    {
                        Person person = Game.personPool.PersonById(pUID);
                        if (person == null)
                            continue;
                        if ((person.group&Person.EGroup.Passenger) != 0   
                                && person.priceForHire >= moneyLimit
                                && (person.IsInTrain || (Game.IsStation && person.IsInTown(Game.player.CurrentTownName))))
                        {
                            Game.personPool.DestroyPerson(person.UID);
                            break;
                        }
                    }
                }
                break;
            // The duration slot is optional and defaults to 0; person UID -1 means no attached
            // persons, and null is passed.
            case EType.ActivateWMNPC:
            {
                WMNpcAsset npc = walue.ByIndex<VValueNpcRef>(0).value;
                WMNpcAreaAsset area = walue.ByIndex<VValueNpcAreaRef>(1).value;
                PersonRef personRef = walue.ByIndex<VValuePersonRef>(2).value;
                VValueFloat vDuration = walue.ByIndex<VValueFloat>(3);

                var duration = vDuration != null ? vDuration.value : 0f;

                PersonRefFList attachedPersons = null;
                if (personRef.personUID != -1)
                {
                    attachedPersons = new PersonRefFList() {personRef};

                }

                Game.wmNpcManager.CreateNpc(area, npc, duration,attachedPersons);
                break;
            }
            // Removes the NPC from the area given in slot 1; no person or duration slot is read.
            case EType.DeactivateWMNPC:
            {
                WMNpcAsset npc = walue.ByIndex<VValueNpcRef>(0).value;
                WMNpcAreaAsset area = walue.ByIndex<VValueNpcAreaRef>(1).value;

                Game.wmNpcManager.DeleteNpc(area, npc);
                break;
            }
            // Slot 3 is optional, and attitude spreads unless it is present and true. Person UID
            // -1 skips the change but still flags the top panel.
            case EType.ChangeAttitude:
                {
                    OrganizationRef orgRef = walue.ByIndex<VValueOrganizationRef>(0).value;
                    PersonRef personRef = walue.ByIndex<VValuePersonRef>(1).value;
                    float delta = walue.ByIndex<VValueFloat>(2).value;
                    VValueBool vNoSpread = walue.ByIndex<VValueBool>(3);
                    bool noSpread = vNoSpread != null && vNoSpread.value;

                    if (personRef.personUID != -1)
                    {
                        orgRef.ChangeAttitude(delta, personRef.personUID, !noSpread);
                    }
                    notify = false;
                    playerMoneyChanged = true;
                    break;
                }
            // Applies the same delta to the government organization of the centre town and of each
            // town TownsByRadius returns, passing 1 as its third argument just as Text does when
            // listing the towns.
            case EType.ChangeTownAttitude:
                {
                    TownRef townRef = walue.ByIndex<VValueTownRef>(0).value;
                    int radius = walue.ByIndex<VValueInt>(1).value;
                    PersonRef personRef = walue.ByIndex<VValuePersonRef>(2).value;
                    float delta = walue.ByIndex<VValueFloat>(3).value;
                    VValueBool vNoSpread = walue.ByIndex<VValueBool>(4);
                    bool noSpread = vNoSpread != null && vNoSpread.value;

                    if (personRef.personUID != -1)
                    {
                        var centerTown = Game.wmNodeManager.GetTown(townRef.TownName);
                        if (centerTown != null)
                        {
                            var towns = Game.wmNodeManager.TownsByRadius(centerTown.ParentId, radius, 1);
                            towns.Add(centerTown.ParentId);
                            foreach (var id in towns)
                            {
                                var node = Game.wmNodeManager.GetTown(id);
                                var org = node.government.Org;
                                org.ChangeAttitude(delta, personRef.personUID, !noSpread);
                            }
                        }
                        // The coloured rendered text is logged only when a person was given.
                        Debug.Log("<color=blue>" + Text(quest, true, true) + "</color>");
                    }
                    
                    notify = false;     // already notified by faces changing and reminder 
                    playerMoneyChanged = true;
                    break;
                }
            // Replaces the person's dialog. Parameters are replaced only when slot 2 exists and
            // holds at least one entry, so an empty list keeps the person's previous arguments.
            case EType.ChangePersonDialog:
                {
                    var personRef = walue.ByIndex<VValuePersonRef>(0).value;
                    var dialog = walue.ByIndex<VValueDialogRef>(1).value;

                    if (personRef != null && personRef.personUID != -1 && dialog != null)
                    {
                        Person person = Game.personPool.PersonByRef(personRef);
                        if (person != null)
                        {
                            person.dialog = new TextAssetRef(dialog);
                            var valueParameters = walue.ByIndex<VValueWariantFList>(2);
                            if (valueParameters != null)
                            {
                                WariantFList parameters = valueParameters.value;
                                if (parameters.Count > 0)
                                {
                                    person.dialogWArgs = new WariantFList(parameters);
                                }
                            }
                        }
                    }
                }
                break;
            // Assigns the whole group value, replacing any flags the person had before.
            case EType.SetPersonGroupFlags:
            {
                var personRef = walue.ByIndex<VValuePersonRef>(0).value;
                var groupFlags = walue.ByIndex<VValuePersonGroup>(1).value;

                if (personRef != null && personRef.personUID != -1)
                {
                    Person person = Game.personPool.PersonByRef(personRef);
                    if (person != null)
                    {
                        person.group = groupFlags;
                    }
                }
                break;
            }
            // Records the place in the town's location data; a view is spawned right away only in
            // station mode in that same town, and elsewhere only the record is kept.
            case EType.PlacePersonInTown:
            {
                var pTownPlace = walue.ByIndex<VValuePersonTownPlace>(0).value;
                var tnRef = walue.ByIndex<VValueTownRef>(1).value;
                var townLocation = Game.personPool.GetTownLocation(tnRef.TownName);
                townLocation.AddPlace(pTownPlace);

                if (Game.IsStation && Game.wmNodeManager.CurrentNodeId == tnRef.TownId)
                {
                    Person p = Game.personPool.PersonById(pTownPlace.personUID);
                    if (p != null)
                        p.SpawnView();
                }

                break;
            }
            // With a valid person and a town that is found, the building's data gets a new
            // PersonRef built from the slot's reference.
            case EType.PutPersonToBuilding:
            {
                var pRef = walue.ByIndex<VValuePersonRef>(0).value;
                var tnRef = walue.ByIndex<VValueTownRef>(1).value;
                var bRef = walue.ByIndex<VValueBuilding>(2).value;

                if (pRef.personUID != -1)
                {
                    var tn = Game.wmNodeManager.GetTown(tnRef.townName);
                    if (tn != null)
                    {
                        BuildingData bData = tn.BuildingData(bRef);
                        bData.person = new PersonRef(pRef);
                    }
                }     
                break;
            }
            // An action that targets its own quest is logged as looped and skipped; Activate,
            // Complete and Fail below use the same guard.
            case EType.ShowQuest:
                {
                    QuestRef qRef = walue.ByIndex<VValueQuestRef>(0).value;
                    if (quest != null && quest.id == qRef.questId)
                    {
                        Debug.LogError("Looped QuestAction in quest "+quest.id);
                    } else
                        Game.questManager.ShowQuest(qRef.questId);
                    break;
                }
            // Same self-reference guard as ShowQuest, then activation by id.
            case EType.ActivateQuest:
                {
                    QuestRef qRef = walue.ByIndex<VValueQuestRef>(0).value;
                    if (quest != null && quest.id == qRef.questId)
                    {
                        Debug.LogError("Looped QuestAction in quest "+quest.id);
                    } else
                        Game.questManager.ActivateQuest(qRef.questId);
                    break;
                }
            // Same self-reference guard, then completion by id.
            case EType.CompleteQuest:
                {
                    QuestRef qRef = walue.ByIndex<VValueQuestRef>(0).value;
                    if (quest != null && quest.id == qRef.questId)
                    {
                        Debug.LogError("Looped QuestAction in quest " + quest.id);
                    } else
                        Game.questManager.CompleteQuest(qRef.questId);
                    break;
                }
            // Same self-reference guard, then failure by id.
            case EType.FailQuest:
                {
                    QuestRef qRef = walue.ByIndex<VValueQuestRef>(0).value;
                    if (quest != null && quest.id == qRef.questId)
                    {
                        Debug.LogError("Looped QuestAction in quest " + quest.id);
                    } else
                        Game.questManager.FailQuest(qRef.questId);
                    break;
                }
            // show and activate default to true when their slots are missing, and args to an empty
            // list. args is passed by ref, so the quest manager may replace it.
            case EType.SpawnQuest:
            {
                var qRef = walue.ByIndex<VValueQuestTemplateRef>(0).value;
                var show = (walue.ByIndex<VValueBool>(1)==null || walue.ByIndex<VValueBool>(1).value);
                var activate = (walue.ByIndex<VValueBool>(2) == null || walue.ByIndex<VValueBool>(2).value);
                var args = walue.ByIndex<VValueWariantFList>(3) != null ? walue.ByIndex<VValueWariantFList>(3).value : new WariantFList();
                var genQuest = Game.questManager.CreateQuestBytemplate(qRef.id,ref args);
                // The new quest is added to the manager before it is shown or activated by its id;
                // a null result skips all three.
                if (genQuest != null)
                {
                    Game.questManager.AddGeneratedQuest(genQuest);
                    if (show)
                        Game.questManager.ShowQuest(genQuest.id);
                    if (activate)
                        Game.questManager.ActivateQuest(genQuest.id);
                }
                break;
            }
            // The phase index picks the target: a negative index changes the quest's own daysLeft,
            // 0 up to the phase count minus one changes that phase, and a larger index is logged.
            // Example: index -1 with delta 2.5 turns 4 days left into 6.5.
            case EType.ChangeQDeadline:
            {
                var qRef = walue.ByIndex<VValueQuestRef>(0).value;
                int pIndex = walue.ByIndex<VValueInt>(1).value;
                var deltaDays = walue.ByIndex<VValueFloat>(2).value;
                var qst = Game.questManager.QuestById(qRef.questId);
                if (qst != null )
                {
                    if (pIndex >= qst.phases.Count)
                    {
                        Debug.LogError("Invalid phase index "+pIndex+" for quest "+qst.name);
                    } else if (pIndex < 0)
                    {
                        qst.daysLeft = qst.daysLeft + deltaDays;
                    } else
                    {
                        qst.phases[pIndex].daysLeft = qst.phases[pIndex].daysLeft + deltaDays;
                    }
                }
                break;
            }
            // Same index rules as ChangeQDeadline, but the new value is assigned rather than
            // added.
            case EType.SetQDeadline:
            {
                var qRef = walue.ByIndex<VValueQuestRef>(0).value;
                int pIndex = walue.ByIndex<VValueInt>(1).value;
                var newDeadline = walue.ByIndex<VValueFloat>(2).value;
                var qst = Game.questManager.QuestById(qRef.questId);
                if (qst != null )
                {
                    if (pIndex >= qst.phases.Count)
                    {
                        Debug.LogError("Invalid phase index "+pIndex+" for quest "+qst.name);
                    } else if (pIndex < 0)
                    {
                        qst.daysLeft = newDeadline;
                    } else
                    {
                        qst.phases[pIndex].daysLeft = newDeadline;
                    }
                }
                break;
            }
            // Indexes phases directly, so the stored index has to name an existing phase; an index
            // at or past the phase count is logged instead.
            case EType.FailQuestPhase:
            {
                var qRef = walue.ByIndex<VValueQuestRef>(0).value;
                int pIndex = walue.ByIndex<VValueInt>(1).value;
                var qst = Game.questManager.QuestById(qRef.questId);
                if (qst != null )
                {
                    if (pIndex >= qst.phases.Count)
                    {
                        Debug.LogError("Invalid phase index "+pIndex+" for quest "+qst.name);
                    } else
                    {
                        qst.phases[pIndex].Fail();
                    }
                }
                break;
            }
            // Same index handling as FailQuestPhase, calling Complete on the phase.
            case EType.CompleteQuestPhase:
            {
                var qRef = walue.ByIndex<VValueQuestRef>(0).value;
                int pIndex = walue.ByIndex<VValueInt>(1).value;
                var qst = Game.questManager.QuestById(qRef.questId);
                if (qst != null )
                {
                    if (pIndex >= qst.phases.Count)
                    {
                        Debug.LogError("Invalid phase index "+pIndex+" for quest "+qst.name);
                    } else
                    {
                        qst.phases[pIndex].Complete();
                    }
                }
                break;
            }
            // Marks one step by setting pointChecked; the phase and step indices are each checked
            // against their counts and logged when too large.
            case EType.CompleteQuestStep:
            {
                var qRef = walue.ByIndex<VValueQuestRef>(0).value;
                int pIndex = walue.ByIndex<VValueInt>(1).value;
                int sIndex = walue.ByIndex<VValueInt>(2).value;
                var qst = Game.questManager.QuestById(qRef.questId);
                if (qst != null )
                {
                    if (pIndex >= qst.phases.Count)
                    {
                        Debug.LogError("Invalid phase index "+pIndex+" for quest "+qst.name);
                    } else if (sIndex >= qst.phases[pIndex].steps.Count)
                    {
                        Debug.LogError("Invalid step index "+sIndex+" for phase "+pIndex+" in quest "+qst.name);
                    } else
                    {
                        qst.phases[pIndex].steps[sIndex].pointChecked = true;
                    }
                }
                break;
            }
            // Unlike the other phase actions, this one also rejects negative indices before
            // calling SetCurrentPhase.
            case EType.SetQuestPhase:
            {
                var qRef = walue.ByIndex<VValueQuestRef>(0).value;
                int pIndex = walue.ByIndex<VValueInt>(1).value;
                var qst = Game.questManager.QuestById(qRef.questId);
                if (qst != null )
                {
                    if (pIndex < 0 || pIndex >= qst.phases.Count)
                    {
                        Debug.LogError("Invalid phase index "+pIndex+" for quest "+qst.name);
                    } else
                    {
                        qst.SetCurrentPhase(pIndex);
                        Debug.Log("Quest '" + qst.name + "': phase index set to " + pIndex);
                    }
                }
                break;
            }
            // Installs the action set on each of the town's spawners whose template matches. If
            // the set is not empty, it is also merged into every quest that spawner already
            // spawned and that the manager still knows.
            case EType.SetQuestInjector:
                {
                    var defTownRef = walue.ByIndex<VValueTownRef>(0).value;
                    var defQTemplate = walue.ByIndex<VValueQuestTemplateRef>(1).value;
                    var defActions = walue.ByIndex<VValueActions>(2).value;
                    var defTown = Game.wmNodeManager.GetTown(defTownRef.TownName);
                    if (defTown == null)
                    {
                        Debug.LogError("InstallQuestInjector: Invalid town ref");
                    } else
                    {
                        foreach (var spn in defTown.questSpawners)
                        {
                            if (spn.questTemplate.id == defQTemplate.id)
                            {
                                // Each matching spawner gets a new ActionSet constructed from
                                // defActions.
                                spn.injectedActions = new ActionSet(defActions);
                                Debug.Log("QuestInjector installed for '" + defQTemplate.id + "' quests in "+ defTownRef.TownName);
                                
                                if (!defActions.IsEmpty)
                                {
                                    foreach (var sqId in spn.spawnedQuests)
                                    {
                                        var sq = Game.questManager.QuestById(sqId);
                                        if (sq == null)
                                            continue;
                                        sq.MergeActions(defActions);
                                        Debug.Log("QuestInjector actions added to existing quest '" + sq.LocalizedName + "' (id " + sq.id + ")");
                                    }
                                }
                            }
                        }
                    }
                    break;
                }
            case EType.FinishEvent:
                {
                    // Slot 0 holds the event id, passed as is to the history event manager.
                    var eventId = walue.ByIndex<VValueString>(0).value;
                    Game.historyEventManager.CompleteEvent(eventId);
                    break;
                }
            // On and Off differ only in the boolean handed to SetFeatureValue.
            case EType.TurnFeatureOn:
            {
                var val = walue.ByIndex<VValueFeatureRef>(0).value;
                Game.featureManager.SetFeatureValue(val, true);
                break;
            }
            case EType.TurnFeatureOff:
            {
                var val = walue.ByIndex<VValueFeatureRef>(0).value;
                Game.featureManager.SetFeatureValue(val, false);
                break;
            }
            // Params default to an empty list and isTemplate to false when their slots are
            // missing.
            case EType.SendMail:
            {
                var valMail = walue.ByIndex<VValueMailRef>(0).value;
                var valParams = walue.ByIndex<VValueWariantFList>(1) != null ? walue.ByIndex<VValueWariantFList>(1).value : new WariantFList();
                var isTemplate = walue.ByIndex<VValueBool>(2) != null && walue.ByIndex<VValueBool>(2).value;

                Game.mailManager.SpawnMail(valMail, valParams, isTemplate);
                break;
            }
            // Shows the localized text directly, whatever notify and visible say, and passes false
            // where ShowInfo passes true.
            case EType.Notify:
            {
                var valText = walue.ByIndex<VValueString>(0).value;
                UIManager.instance.InfoPanel.AddText(valText.Localize(ELCategory.Quest), false);
                break;
            }
            // The road is looked up by the span's two endpoints; an unknown span does nothing.
            case EType.SetRoadUnlocked:
            {
                var span = walue.ByIndex<VValueSpanRef>(0).value;
                var unlock = walue.ByIndex<VValueBool>(1).value;
                var info = Game.wmNodeManager.WaysData.Get(span.First, span.Second);
                if (info != null)
                {
                    if (unlock)
                        info.Unlock();
                    else
                        info.SetLock();
                }
                break;
            }
            // A null or empty dialog reference leaves the road's dialog as it was.
            case EType.ChangeRoadDialog:
            {
                var span = walue.ByIndex<VValueSpanRef>(0).value;
                var dialog = walue.ByIndex<VValueDialogRef>(1).value;
                var info = Game.wmNodeManager.WaysData.Get(span.First, span.Second);
                if (info != null && dialog != null && !dialog.IsEmpty())
                {
                    info.conversation.dialogData = new TextAssetRef(dialog);
                }

                break;
            }
            // The road gets a new PersonRef built from the slot's reference; an unknown span does
            // nothing.
            case EType.ChangeRoadPerson:
            {
                var span = walue.ByIndex<VValueSpanRef>(0).value;
                var person = walue.ByIndex<VValuePersonRef>(1).value;
                var info = Game.wmNodeManager.WaysData.Get(span.First, span.Second);
                if (info != null)
                {
                    info.person = new PersonRef(person);
                }
                break;
            }
            case EType.StartTutorial:
            {
                var tutor = walue.ByIndex<VValueTutorialRef>(0).value;
                TutorialManager.Instance.RunTutorial(tutor);
                break;
            }
            // Creates the auction and logs the coloured rendered text, which the Text branch for
            // this type builds from the same slots.
            case EType.StartShareAuction:
            {
                var valTown = walue.ByIndex<VValueTownRef>(0).value;
                var count = walue.ByIndex<VValueInt>(1).value;
                var days = walue.ByIndex<VValueFloat>(2).value;
                var actions = walue.ByIndex<VValueActions>(3).value;

                Game.economyManager.auctionManager.DirectlyCreateShareAuction(count, days, valTown.TownName, actions);
                Debug.Log("<color=blue>" + Text(quest, true, true) + "</color>");
                notify = false; // already notified by the pop-up form player interface, as of log improvement
                break;
            }
            // The call takes its arguments in a different order from the slots: days comes before
            // the town and the count.
            case EType.StartCompanyAuction:
            {
                var valType = walue.ByIndex<VValueCompanyType>(0).value;
                var valTown = walue.ByIndex<VValueTownRef>(1).value;
                var count = walue.ByIndex<VValueInt>(2).value;
                var days = walue.ByIndex<VValueFloat>(3).value;
                var actions = walue.ByIndex<VValueActions>(4).value;

                Game.economyManager.auctionManager.DirectlyCreateCompanyAuction(valType, days, valTown, count, actions);
                notify = false; // already notified by the GUI popup, as of log improvement
                break;
            }
            // Hands the list to the event manager with the delay from slot 0 and logs the rendered
            // text; it sets no refresh flag and leaves notify alone.
            case EType.DelayedActions:
                {
                    var delay = walue.ByIndex<VValueFloat>(0).value;
                    var actions = walue.ByIndex<VValueActionList>(1).value;

                    Game.geventManager.CreateEvent(actions, delay);

                    Debug.Log("<color=blue>" + Text(quest, true, true) + "</color>");
                    break;
                }
            case EType.None:
            case EType.Program:
                break;
            // The value is read before the change so the threshold test can compare the old and
            // new values.
            case EType.ChangeCounter:
                {
                    var valCounter = walue.ByIndex<VValueQuestCounterRef>(0).value;
                    var valChange = walue.ByIndex<VValueInt>(1).value;
                    int curCvalue = Game.questManager.CounterValue(valCounter);
                    Game.questManager.ChangeCounter(valCounter, valChange);
                    if(valCounter.Id == Game.player.DLC_1_TotalProgressCounter.Id)
                    { 
                        int curPvalue = Game.questManager.CounterValue(Game.player.DLC_1_TotalProgressCounter);
                        // Integer division compares tens. The dialog opens when the counter rises
                        // from 0, or when it enters a higher ten while staying under 100. Example:
                        // 18 to 23 shows it, 23 to 27 doesn't, and 95 to 102 doesn't.
                        if ((curCvalue == 0 && curPvalue > 0) || (curPvalue/10 > curCvalue/10 && curPvalue<100)) 
                        { 
                             UIManager.instance.Dlc1GoalsDialog.FirstModalShow();
                        }
                        playerMoneyChanged = true;
                    }
                    break;
                }
            // Assigns the target value directly, with none of ChangeCounter's dialog checks.
            case EType.SetCounter:
            {
                var valCounter = walue.ByIndex<VValueQuestCounterRef>(0).value;
                var valTarget = walue.ByIndex<VValueInt>(1).value;
                Game.questManager.SetCounter(valCounter, valTarget);
                break;
            }
            // pCount is the value RemovePlayerCompany returns; zero suppresses the notice.
            case EType.RemoveCompany:
            {
                var cType = walue.ByIndex<VValueCompanyType>(0).value;
                var count = walue.ByIndex<VValueInt>(1).value;
                var pCount = Game.economyManager.RemovePlayerCompany(cType, count);
                if (pCount == 0)
                    notify = false;
            }
                break;
            // The dialog is shown only while a UIManager is alive; otherwise the action does
            // nothing.
            case EType.GameOver:
            {
                NUGameOverDialog.EType eType = walue.ByIndex<VValueGameOverType>(0).value;
                if (UIManager.IsAlive)
                {
                    UIManager.instance.GameOverDialog.Show(eType);
                }
                break;
            }
            // Adds the increment from slot 1, which FormWariant presets to 1, to the given stat.
            case EType.IncreaseStat:
            {
                EStat key = walue.ByIndex<VValueStat>(0).value;
                int increment = walue.ByIndex<VValueInt>(1).value;
                SALManager.IncrementStat(key, increment);
                break;
            }
            case EType.UnlockAchievement:
            {
                EAchievement achievement = walue.ByIndex<VValueAchievement>(0).value;
                SALManager.UnlockAchievement(achievement);
                break;
            }
            // Any type without a branch above logs and throws here, before any UI refresh runs.
            default:
                Debug.LogError("Quest action '" + type + "' not implemented");
                throw new NotImplementedException();
        }

        // Without a live UIManager all UI work is skipped, but the state changes above have
        // already been applied.
        if (UIManager.IsAlive)
        {
            if (notify)
            {
                // Rendered with past set to true and coloured; an empty render, such as None with
                // no text, shows nothing.
                string nt = Text(quest, true, true);
                if (!string.IsNullOrEmpty(nt))
                {
                    ShowInfo(nt);
                }
            }
            // The event panel is refreshed after every action, flagged or not.
            UIManager.instance.UpdateEventPanel();
            if (playerMoneyChanged)
                UIManager.instance.PanelTop.UpdateInfo();
            if (trainCountChanged)
                UIManager.instance.PanelTrainInfo.UpdateInfo();
            if(Game.IsStation && charInfoCountChanged)
                UIManager.instance.CharacterPanel.Rebuild(false);
        }
    }

    /// <summary>
    /// The sign picks the type and the magnitude is stored: MoneyAction(-30) gives RemoveMoney
    /// holding 30, and 0 gives ProvideMoney. Only slot 0 is filled, so ProvideMoney's optional slot
    /// 1 is absent.
    /// </summary>
    public static QuestAction MoneyAction(float amount)
    {
        float amountV = amount < 0 ? -amount : amount;
        QuestAction action = new QuestAction()
        {
            type = amount < 0 ? EType.RemoveMoney : EType.ProvideMoney,
            walue = new Wariant()
        };
        action.walue.AddValue<VValueFloat>("attitude").value = amountV;
        // ApplyValues follows the value assignments here and in every factory below.
        action.walue.ApplyValues();

        return action;
    }

    /// <summary>
    /// The amount is stored as given; a negative value does not change the type.
    /// </summary>
    public static QuestAction ExperienceAction(float amount)
    {
        QuestAction action = new QuestAction()
        {
            type = EType.ProvideExperience,
            walue = new Wariant()
        };
        action.walue.AddValue<VValueFloat>("attitude").value = amount;
        action.walue.ApplyValues();

        return action;
    }

    /// <summary>
    /// Fills three of ChangeAttitude's four slots; with noSpread absent, Action lets the change
    /// spread.
    /// </summary>
    public static QuestAction AttitudeAction(OrganizationRef orgRef, PersonRef personRef, float amount)
    {
        QuestAction action = new QuestAction()
        {
            type = EType.ChangeAttitude,
            walue = new Wariant()
        };
        action.walue.AddValue<VValueOrganizationRef>("organization").value = orgRef;
        action.walue.AddValue<VValuePersonRef>("person").value = personRef;
        action.walue.AddValue<VValueFloat>("attitude").value = amount;
        action.walue.ApplyValues();

        return action;
    }

    /// <summary>
    /// Same sign rule as MoneyAction: a quantity of -4 gives RemoveGoods with 4 stored.
    /// </summary>
    public static QuestAction GoodsAction(EEconomyGoodsType gType, int quantity, float boughtPrice = 0)
    {
        int absQ = quantity < 0 ? -quantity : quantity;
        QuestAction action = new QuestAction()
        {
            type = quantity < 0 ? EType.RemoveGoods : EType.ProvideGoods,
            walue = new Wariant()
        };
        action.walue.AddValue<VValueGoods>("goods").value = gType;
        action.walue.AddValue<VValueInt>("quantity").value = absQ;
        action.walue.ApplyValues();

        return action;
    }

    /// <summary>
    /// The absolute quantity is written into both the item reference and slot 1; Action reads the
    /// count from slot 1.
    /// </summary>
    public static QuestAction ItemAction(int itemTypeUID, int quantity = 1)
    {
        int absQ = quantity < 0 ? -quantity : quantity;
        QuestAction action = new QuestAction()
        {
            type = quantity < 0 ? EType.RemoveQuestItem : EType.ProvideQuestItem,
            walue = new Wariant()
        };
        action.walue.AddValue<VValueItemRef>("item").value = new QuestItemRef(itemTypeUID, absQ);
        action.walue.AddValue<VValueInt>("quantity").value = absQ;
        action.walue.ApplyValues();

        return action;
    }

    /// <summary>
    /// Slot order matches FormWariant's MoveQuestItem layout: item, quantity, from, to. The
    /// quantity is stored as given, without taking the absolute value.
    /// </summary>
    public static QuestAction MoveItemAction(int PUIDFrom, int PUIDTo, int itemTypeUID, int quantity = 1)
    {
        var action = new QuestAction()
        {
            type = EType.MoveQuestItem,
            walue = new Wariant()
        };

        action.walue.AddValue<VValueItemRef>("item").value = new QuestItemRef(itemTypeUID, quantity);
        action.walue.AddValue<VValueInt>("quantity").value = quantity;
        action.walue.AddValue<VValuePersonRef>("from").value = new PersonRef(PUIDFrom);
        action.walue.AddValue<VValuePersonRef>("to").value = new PersonRef(PUIDTo);
        action.walue.ApplyValues();

        return action;
    }
    /// <summary>
    /// Stores a new QuestRef constructed from the given one in the single quest slot.
    /// </summary>
    public static QuestAction ActivateQuestAction(QuestRef questRef)
    {
        var action = new QuestAction()
        {
            type = EType.ActivateQuest,
            walue = new Wariant()
        };

        action.walue.AddValue<VValueQuestRef>("quest").value = new QuestRef(questRef);
        action.walue.ApplyValues();

        return action;
    }

    /// <summary>
    /// Same single-slot layout as ActivateQuestAction, with the CompleteQuest type.
    /// </summary>
    public static QuestAction CompleteQuestAction(QuestRef questRef)
    {
        var action = new QuestAction()
        {
            type = EType.CompleteQuest,
            walue = new Wariant()
        };

        action.walue.AddValue<VValueQuestRef>("quest").value = new QuestRef(questRef);
        action.walue.ApplyValues();

        return action;
    }

    /// <summary>
    /// Same single-slot layout, with the FailQuest type.
    /// </summary>
    public static QuestAction FailQuestAction(QuestRef questRef)
    {
        var action = new QuestAction()
        {
            type = EType.FailQuest,
            walue = new Wariant()
        };

        action.walue.AddValue<VValueQuestRef>("quest").value = new QuestRef(questRef);
        action.walue.ApplyValues();

        return action;
    }

    /// <summary>
    /// Slot 0 holds the event id that the FinishEvent branch passes to the history event manager.
    /// </summary>
    public static QuestAction FinishEventAction(string eventId)
    {
        var action = new QuestAction()
        {
            type = EType.FinishEvent,
            walue = new Wariant()
        };

        action.walue.AddValue<VValueString>("event").value = eventId;
        action.walue.ApplyValues();

        return action;
    }

    /// <summary>
    /// Lays out the named, typed slots each type expects, in the order Action and Text read them by
    /// index. Optional slots that Action checks for null are still created here. AttractShareHolder
    /// and DeductShareHolder have no case and throw with the type in the message; None gets no
    /// slots.
    /// </summary>
    public static void FormWariant(Wariant w, EType type)
    {
        switch (type)
        {
            case EType.ProvideGoods:
            case EType.RemoveGoods:
                w.FormValues(new[] { VValue.EType.Goods, VValue.EType.Int }, new[] { "goods", "quantity" });
                break;
            case EType.PlaceGoods:
                w.FormValues(new[] { VValue.EType.Goods, VValue.EType.Int, VValue.EType.TownRef }, new[] { "goods", "quantity", "town" });
                break;
            case EType.ProvideQuestItem:
            case EType.RemoveQuestItem:
                w.FormValues(new[] { VValue.EType.ItemRef, VValue.EType.Int }, new[] { "item", "quantity" });
                break;
            case EType.MoveQuestItem:
                w.FormValues(new[] { VValue.EType.ItemRef, VValue.EType.Int, VValue.EType.PersonRef, VValue.EType.PersonRef }, new[] { "item", "quantity", "from", "to" });
                break;
            case EType.ProvideExperience:
                w.FormValues(new[] { VValue.EType.Float }, new[] { "experience" });
                break;
            // KidnapValuedPassenger reuses the single float slot, which Action reads as the
            // minimum hire price.
            case EType.ProvideMoney:
            case EType.RemoveMoney:
            case EType.KidnapValuedPassenger:
                w.FormValues(new[] { VValue.EType.Float }, new[] { "money" });
                break;
            case EType.EntrainPerson:
            case EType.UntrainPerson:
            case EType.TakePersonControl:
            case EType.ReleasePersonControl:    // id
            case EType.RemovePerson:
            case EType.DestroyPerson:
            case EType.HirePerson:
            case EType.FirePerson:
            case EType.KillPerson:
                w.FormValues(new[] { VValue.EType.PersonRef }, new[] { "person" });
                break;
            case EType.ChangeAttitude:
                // Text and Action read organization from slot 0, person from 1 and delta from 2;
                // noSpread in slot 3 is read only by Action.
                w.FormValues(new[] {VValue.EType.OrganizationRef, VValue.EType.PersonRef, VValue.EType.Float, VValue.EType.Bool},
                             new[] {"organization", "person", "attitude", "noSpread"});
                break;
            case EType.ChangeTownAttitude:
                // One slot longer than ChangeAttitude: town and radius come first, so person moves
                // to slot 2 and attitude to slot 3.
                w.FormValues(new[] {VValue.EType.TownRef, VValue.EType.Int, VValue.EType.PersonRef, VValue.EType.Float, VValue.EType.Bool},
                             new[] {"town", "radius", "person", "attitude", "noSpread"});
                break;
            case EType.ActivateQuest:
            case EType.FailQuest:
            case EType.CompleteQuest:
            case EType.ShowQuest:
                w.FormValues(new[] { VValue.EType.QuestRef }, new[] { "quest" });
                break;
            case EType.SpawnQuest:
                w.FormValues(new[] { VValue.EType.QuestTemplateRef, VValue.EType.Bool, VValue.EType.Bool, VValue.EType.WariantFList},new []{ "questTemplate", "show", "activate", "args" });
                break;
            case EType.ActivateWMNPC:
                w.FormValues(new[] { VValue.EType.NpcRef, VValue.EType.NpcAreaRef, VValue.EType.PersonRef, VValue.EType.Float }, new[] { "npc", "area", "person", "duration" });
                break;
            case EType.DeactivateWMNPC:
                w.FormValues(new[] { VValue.EType.NpcRef, VValue.EType.NpcAreaRef }, new[] { "npc", "area" });
                break;
            case EType.PlacePersonInTown:
                w.FormValues(new[] { VValue.EType.PersonTownPlace, VValue.EType.TownRef }, new[] { "place", "town" });
                break;
            // Five slots; Action treats slot 4, the modifier, as optional.
            case EType.ProvideCarriage:
                w.FormValues(new[] { VValue.EType.ItemRef, VValue.EType.Int, VValue.EType.CarriageLocation, VValue.EType.TownRef, VValue.EType.CarriageModifier }, new[] { "carriage", "quantity", "location", "town", "modifier" });
                break;
            case EType.RemoveCarriage:
                w.FormValues(new[] { VValue.EType.ItemRef, VValue.EType.Int, VValue.EType.CarriageLocation, VValue.EType.TownRef }, new[] { "carriage", "quantity", "location", "town" });
                break;
            case EType.TurnFeatureOn:
            case EType.TurnFeatureOff:
                w.FormValues(new[] { VValue.EType.FeatureRef }, new[] { "feature" });
                break;
            case EType.PutPersonToBuilding:
                w.FormValues(new[] { VValue.EType.PersonRef, VValue.EType.TownRef, VValue.EType.Building }, new[] { "person", "town", "building" });
                break;
            case EType.SendMail:
                w.FormValues(new[] { VValue.EType.MailRef, VValue.EType.WariantFList, VValue.EType.Bool }, new[] { "mail", "params", "isTemplate" });
                break;
            case EType.ChangePersonDialog:
                w.FormValues(new[] { VValue.EType.PersonRef, VValue.EType.DialogRef, VValue.EType.WariantFList}, new[] { "person", "dialog", "params" });
                break;
            case EType.SetPersonGroupFlags:
                w.FormValues(new[] { VValue.EType.PersonRef, VValue.EType.PersonGroup}, new[] { "person", "groupFlags" });
                break;
            case EType.SetRoadUnlocked:
                w.FormValues(new[] { VValue.EType.SpanRef, VValue.EType.Bool }, new[] { "span", "unlocked"});
                break;
            case EType.ChangeRoadDialog:
                w.FormValues(new[] { VValue.EType.SpanRef, VValue.EType.DialogRef }, new[] { "span", "dialog" });
                break;
            case EType.ChangeRoadPerson:
                w.FormValues(new[] { VValue.EType.SpanRef, VValue.EType.PersonRef }, new[] { "span", "person" });
                break;
            case EType.None:
                break;
            case EType.FinishEvent:
                w.FormValues(new[] { VValue.EType.String}, new []{ "event" });
                break;
            case EType.StartTutorial:
                w.FormValues(new[] { VValue.EType.TutorialRef}, new []{ "tutorial" });
                break;
            case EType.StartShareAuction:
                w.FormValues(new[] { VValue.EType.TownRef, VValue.EType.Int, VValue.EType.Float, VValue.EType.Actions},
                new[] { "town", "shares", "days", "actions" });
                break;
            case EType.StartCompanyAuction:
                w.FormValues(new[] { VValue.EType.CompanyType, VValue.EType.TownRef, VValue.EType.Int, VValue.EType.Float, VValue.EType.Actions},
                new[] { "company", "town", "radius", "days", "actions" });
                break;
            case EType.DelayedActions:
                    // Slot 0 is the delay that Action hands to the event manager along with the
                    // list in slot 1.
                    w.FormValues(new [] { VValue.EType.Float, VValue.EType.ActionList}, new []{"days", "actions"} );
                    break;
            case EType.ChangeQDeadline:
                    w.FormValues( new [] { VValue.EType.QuestRef, VValue.EType.Int, VValue.EType.Float}, new []{"quest", "phaseIndex", "days"});
                    break;
            case EType.SetQDeadline:
                    w.FormValues( new [] { VValue.EType.QuestRef, VValue.EType.Int, VValue.EType.Float}, new []{"quest", "phaseIndex", "days"});
                    break;
            case EType.FailQuestPhase:
                w.FormValues( new [] { VValue.EType.QuestRef, VValue.EType.Int}, new []{"quest", "phaseIndex"});
                break;
            case EType.CompleteQuestPhase:
                w.FormValues( new [] { VValue.EType.QuestRef, VValue.EType.Int}, new []{"quest", "phaseIndex"});
                break;
            case EType.SetQuestPhase:
                w.FormValues(new[] { VValue.EType.QuestRef, VValue.EType.Int }, new[] { "quest", "phaseIndex" });
                break;
            case EType.CompleteQuestStep:
                w.FormValues(new[] { VValue.EType.QuestRef, VValue.EType.Int, VValue.EType.Int },
                    new[] { "quest", "phaseIndex", "stepIndex" });
                break;
            case EType.ChangeCounter:
                w.FormValues(new[] { VValue.EType.QuestCounterRef, VValue.EType.Int }, new []{"counter", "change"});
                break;
            case EType.SetCounter:
                w.FormValues(new[] { VValue.EType.QuestCounterRef, VValue.EType.Int }, new[] { "counter", "value" });
                break;
            case EType.Program:
                w.FormValues(new[] { VValue.EType.WariantFList }, new []{"program"});
                break;
            case EType.RemoveCompany:
                w.FormValues(new[] { VValue.EType.CompanyType, VValue.EType.Int}, new[] {"company" , "count"});
                break;
            case EType.GameOver:
                w.FormValues(new[] { VValue.EType.GameOverType}, new []{"gameOver"});  
                break;
            case EType.IncreaseStat:
                w.FormValues(new[] { VValue.EType.Stat, VValue.EType.Int}, new []{"stat", "increment"});
                // The increment is preset to 1 right after layout, so a newly formed IncreaseStat
                // adds one unless it is edited.
                w.ByIndex<VValueInt>(1).value = 1;
                break;
            case EType.UnlockAchievement:
                w.FormValues(new[] { VValue.EType.Achievement }, new []{"achievement"});
                break;
            case EType.Notify:
                w.FormValues(new[] { VValue.EType.String}, new[]{"notification"});
                break;
            case EType.SetQuestInjector:
                w.FormValues(new[] {VValue.EType.TownRef, VValue.EType.QuestTemplateRef, VValue.EType.Actions},
                    new[] {"town", "qTemplate", "actions"});
                break;
            // Types with no case here throw with the type named in the message.
            default:
                throw new NotImplementedException("type "+type);
        }
    }
}
