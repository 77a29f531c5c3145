/*
 * Describes one quest reward as a reward kind plus a QuestAction whose indexed value slots hold
 * the reward's data, and turns it into a display line. The static factories and FormAction share
 * one slot layout. FormAction picks the action kind and lets QuestAction.FormWariant lay out the
 * slots. The factories then write the slots by index and call ApplyValues, and Text reads the same
 * indices back, so a change to a slot order must be made in the factory and in Text together. Text
 * then fills any {@name} counter placeholders and, when a quest is given, applies the quest's
 * localization dictionary.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class Reward
{
    /// <summary>
    /// Kinds of reward; FormAction maps each one to a QuestAction kind, and PersonAttitude has no
    /// case there, so FormAction throws for it.
    /// </summary>
    public enum EType
    {
        Money,
        Experience,
        Goods,
        Reputation,
        Attitude,
        TownAttitude,
        PersonAttitude,
        OrganizationAttitude,

        Item,

        FakeText,
        TempoMoney,
        MoveItem,
    }

    /// <summary>
    /// Chooses which branch of Text formats the action's slots.
    /// </summary>
    public EType type;
    /// <summary>
    /// Carries the reward data in its walue slots; FormAction builds it with the layout that
    /// matches type.
    /// </summary>
    public QuestAction action;
    /// <summary>
    /// RewardList.Text leaves out this reward's text when this is false.
    /// </summary>
    public bool visible;

    /// <summary>
    /// Starts visible with a plain QuestAction; the factories replace it with one from FormAction.
    /// </summary>
    public Reward()
    {
        action = new QuestAction();
        visible = true;
    }
    /// <summary>
    /// Copies the fields, giving the new reward its own QuestAction built from other's instead of
    /// sharing the reference.
    /// </summary>
    public Reward(Reward other)
    {
        type = other.type;
        action = new QuestAction(other.action);
        visible = other.visible;
    }
    
    /// <summary>
    /// Money sits in float slot 0, the slot Text reads for Money; all slots are written before
    /// ApplyValues is called.
    /// </summary>
    public static Reward MoneyReward(float money)
    {
        Reward r = new Reward();
        r.type = EType.Money;
        r.action = FormAction(EType.Money);

        r.action.walue.ByIndex<VValueFloat>(0).value = money;
        r.action.walue.ApplyValues();
        return r;
    }

    /// <summary>
    /// Same pattern as MoneyReward, with the experience amount in float slot 0.
    /// </summary>
    public static Reward ExperienceReward(float exp)
    {
        Reward r = new Reward();
        r.type = EType.Experience;
        r.action = FormAction(EType.Experience);

        r.action.walue.ByIndex<VValueFloat>(0).value = exp;
        r.action.walue.ApplyValues();
        return r;
    }

    /// <summary>
    /// Goods type goes to slot 0 and the quantity to int slot 1, matching the Goods branch of Text.
    /// </summary>
    public static Reward GoodsReward(EEconomyGoodsType goodsType, int quantity)
    {
        Reward r = new Reward();
        r.type = EType.Goods;
        r.action = FormAction(EType.Goods);

        r.action.walue.ByIndex<VValueGoods>(0).value = goodsType;
        r.action.walue.ByIndex<VValueInt>(1).value = quantity;
        r.action.walue.ApplyValues();
        return r;
    }

    /// <summary>
    /// Slot layout is town 0, radius 1, person 2, attitude 3, and Text reads slots 0 and 3. The
    /// town reference is copied into a new TownRef, while the person reference is stored as passed.
    /// </summary>
    public static Reward TownAttitudeReward(float att, TownRef townRef, int radius = 0, PersonRef person = null)
    {
        Reward r = new Reward();
        r.type = EType.TownAttitude;
        r.action = FormAction(EType.TownAttitude);

        r.action.walue.ByIndex<VValueTownRef>(0).value = new TownRef(townRef);
        r.action.walue.ByIndex<VValueInt>(1).value = radius;
        // With no person given, the hero from Game.personPool fills slot 2.
        if (person == null)
            person = new PersonRef(Game.personPool.Hero().UID);
        r.action.walue.ByIndex<VValuePersonRef>(2).value = person;
        r.action.walue.ByIndex<VValueFloat>(3).value = att;
        r.action.walue.ApplyValues();
        return r;
    }

    /// <summary>
    /// Stores a new QuestItemRef copied from itemRef in slot 0 and takes the count from
    /// itemRef.quantity into int slot 1.
    /// </summary>
    public static  Reward ItemReward(QuestItemRef itemRef)
    {
        Reward r = new Reward();
        r.type = EType.Item;
        r.action = FormAction(EType.Item);

        r.action.walue.ByIndex<VValueItemRef>(0).value = new QuestItemRef(itemRef);
        r.action.walue.ByIndex<VValueInt>(1).value = itemRef.quantity;
        r.action.walue.ApplyValues();
        return r;
    }

    /// <summary>
    /// Layout is organization 0, person 1, attitude 2, the same indices the Attitude and
    /// OrganizationAttitude branch of Text reads; a missing person defaults to the hero as in
    /// TownAttitudeReward.
    /// </summary>
    public static Reward OrganizationAttitudeReward(float att, OrganizationRef org, PersonRef person = null)
    {
        Reward r = new Reward();
        r.type = EType.OrganizationAttitude;
        r.action = FormAction(EType.OrganizationAttitude);

        r.action.walue.ByIndex<VValueOrganizationRef>(0).value = new OrganizationRef(org);
        if (person == null)
            person = new PersonRef(Game.personPool.Hero().UID);
        r.action.walue.ByIndex<VValuePersonRef>(1).value = person;
        r.action.walue.ByIndex<VValueFloat>(2).value = att;
        r.action.walue.ApplyValues();
        return r;
    }

    /// <summary>
    /// Returns one tab-prefixed line, or null when the branch yields nothing: Reputation,
    /// PersonAttitude, an item id missing from ItemDataBase, or a hidden FakeText or MoveItem. The
    /// quest may be null; then TempoMoney shows its initial amount and no localization dictionary
    /// is applied.
    /// </summary>
    public string Text(Quest quest)
    {
        string result = null;

        switch (type)
        {
            case EType.Money:
                result = '\t' + "Money: {money}".Localize().Replace("{money}", UIHelper.MoneyToString(action.walue.ByIndex<VValueFloat>(0).value));
                break;

            case EType.TempoMoney:
                // Slot 0 holds the starting sum and slot 1 the daily change, which is added as is,
                // so a negative value shrinks the sum over time.
                float initialMoney = action.walue.ByIndex<VValueFloat>(0).value;
                float money = initialMoney;
                var perDayPlus = action.walue.ByIndex<VValueFloat>(1).value;
                if (quest != null)
                {
                    // Elapsed days run to now for an active quest and to its completion time
                    // otherwise.
                    var endTime = quest.IsActive ? Game.timeLine.GameDays : quest.timeDone;
                    var dt = endTime - quest.timeActivated;
                    var dMoney = dt * perDayPlus;
                    money += dMoney;
                    // Rounds toward zero to a multiple of 5, then clamps at 0. For example, 100
                    // initial with -7 per day over 3 days gives 79, shown as 75, while a sum of
                    // -12 becomes -10 and then 0.
                    money = (int)(money / 5) * 5;

                    if (money < 0)
                        money = 0;
                }

                // A completed quest shows only the final sum; otherwise the line also shows the
                // initial sum and the daily change. Replace does nothing for a placeholder the
                // chosen text lacks.
                if (quest != null && quest.IsCompleted)
                    result = '\t' + "Money: {money}".Localize();
                else
                    result = '\t' + "Money: {money} ({initialMoney}), {perDayMinus} per day".Localize();
                result = result.Replace("{initialMoney}", UIHelper.MoneyToString(initialMoney));
                result = result.Replace("{money}", UIHelper.MoneyToString(money));
                // The {perDayMinus} placeholder gets the slot 1 value with its sign as stored.
                result = result.Replace("{perDayMinus}", UIHelper.MoneyToString(perDayPlus));
                break;

            case EType.Experience:
                result = '\t' + "Experience: {exp}".Localize().Replace("{exp}", action.walue.ByIndex<VValueFloat>(0).value.ToString());
                break;

            // Reputation produces no line, so Text returns null for it.
            case EType.Reputation:
                break;

            case EType.TownAttitude:
                {
                    TownRef townRef = action.walue.ByIndex<VValueTownRef>(0).value;
                    float att = action.walue.ByIndex<VValueFloat>(3).value;
                    // UIAttitude turns the raw attitude into the whole number shown. Zero and
                    // positive values get a leading plus and negatives keep their minus, so 0
                    // shows as +0.
                    int attUI = Organization.UIAttitude(att);
                    result = '\t' + "{fraction} attitude change: {attitudeDelta}".Localize()
                        .Replace("{attitudeDelta}", (attUI < 0 ? "" : "+") + attUI.ToString())
                        .Replace("{fraction}", townRef.TownName.Localize(ELCategory.Name));
                }
                break;

            case EType.Attitude:
            // Both kinds share the ChangeAttitude layout from FormAction, with the organization in
            // slot 0 and the attitude in slot 2.
            case EType.OrganizationAttitude:
                {
                    OrganizationRef or = action.walue.ByIndex<VValueOrganizationRef>(0).value;
                    float att = action.walue.ByIndex<VValueFloat>(2).value;
                    int attUI = Organization.UIAttitude(att);
                    result = '\t' + "{fraction} attitude change: {attitudeDelta}".Localize()
                        .Replace("{attitudeDelta}", (attUI < 0 ? "" : "+") + attUI.ToString())
                        .Replace("{fraction}", or.Name.Localize(ELCategory.Name));
                }
                break;

            case Reward.EType.Goods:
                {
                    var goods = action.walue.ByIndex<VValueGoods>(0).value;
                    var quantity = action.walue.ByIndex<VValueInt>(1).value;

                    result = '\t' + goods.ToString().Localize(ELCategory.Items);
                    // A count of 1 or less shows the goods name alone.
                    if (quantity > 1)
                        result += " x " + quantity;
                }
                break;

            case Reward.EType.Item:
                {
                    QuestItemRef itemRef = action.walue.ByIndex<VValueItemRef>(0).value;
                    // The display name comes from ItemDataBase by type id; with no match the line
                    // stays null.
                    ItemStorageData item = ItemDataBase.GetItem(itemRef.itemTypeUID);

                    int quantity = action.walue.ByIndex<VValueInt>(1).value;
                    if (item != null)
                    {
                        result = '\t' + "Item: {itemName}".Localize().Replace("{itemName}", item.name.Localize(ELCategory.Items));
                        if (quantity > 1)
                            result += " x " + quantity;
                    }
                }
                break;
            case Reward.EType.FakeText:
                {
                    var visible = action.walue.ByIndex<VValueBool>(0);
                    // Text shows when the flag slot is missing or false, or once the quest is
                    // done; with no quest a done-only text is not shown.
                    if (visible == null || !visible.value || (quest != null && quest.IsDone))
                        result = '\t' + action.text.Localize();
                    break;
                }
            case EType.MoveItem:
                // The action's own visible flag decides here, not the reward's, and the action
                // writes the line itself.
                if (action.visible)
                    result = '\t' + action.Text(quest, false);
                break;
        }

        if (result != null)
        {
            // The check skips fetching all quest counters when the line has no {@ marker.
            // Otherwise each {@name} is replaced with that counter's current count.
            if (result.Contains("{@"))
            {
                var counters = Game.questManager.QuestCounters();
                foreach (var counter in counters.Values)
                    result = result.Replace("{@" + counter.name + '}', counter.counter.ToString());
            }
            // Quest-specific words are applied last, after the counters are filled.
            if (quest != null)
                result = quest.ApplyLocalizeDictionary(result, false);
        }

        return result;
    }

    /// <summary>
    /// Builds a fresh QuestAction for a reward kind. It sets the action kind, has FormWariant lay
    /// out the slots for that kind, then adds the extra slot that TempoMoney or FakeText needs.
    /// Money and TempoMoney share ProvideMoney, while Reputation, Attitude and OrganizationAttitude
    /// share ChangeAttitude.
    /// </summary>
    public static QuestAction FormAction(EType type)
    {
        QuestAction action = new QuestAction();

        switch (type)
        {
            case EType.Money:
                action.type = QuestAction.EType.ProvideMoney;
                break;
            case EType.Experience:
                action.type = QuestAction.EType.ProvideExperience;
                break;
            case EType.Goods:
                action.type = QuestAction.EType.ProvideGoods;
                break;
            case EType.TownAttitude:
                action.type = QuestAction.EType.ChangeTownAttitude;
                break;
            case EType.Reputation:
            case EType.Attitude:
            case EType.OrganizationAttitude:
                action.type = QuestAction.EType.ChangeAttitude;
                break;
            case EType.Item:
                action.type = QuestAction.EType.ProvideQuestItem;
                break;
            case EType.FakeText:
                action.type = QuestAction.EType.None;
                // FakeText actions start visible.
                action.visible = true;
                break;
            case EType.TempoMoney:
                action.type = QuestAction.EType.ProvideMoney;
                break;
            case EType.MoveItem:
                action.type = QuestAction.EType.MoveQuestItem;
                break;
            // PersonAttitude and any value outside the enum land here: the error is logged and
            // then thrown, so callers get no action.
            default:
                Debug.LogError("Action formation of '" + type.ToString() + "' not implemented");
                throw new NotImplementedException();
        }

        QuestAction.FormWariant(action.walue, action.type);

        // Extra slots go after the ones FormWariant made: a float named perDayMinus for TempoMoney
        // and a bool named onDoneOnly for FakeText.
        if (type == EType.TempoMoney)
            action.walue.AddValue<VValueFloat>("perDayMinus");
        else if (type == EType.FakeText)
            action.walue.AddValue<VValueBool>("onDoneOnly");

        action.walue.ApplyValues();
        return action;
    }
}
