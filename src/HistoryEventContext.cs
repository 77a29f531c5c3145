/*
 * Holds the editable description of one history event and produces independent copies of it.
 * Instances come from three places: the parameterless constructor, Create (which also assigns a
 * fresh GUID string), or an auction (which supplies the dates, GUID and town). GetCopy, also
 * reached through Clone, starts from a shallow memberwise copy. It then replaces the date
 * wrappers, the three arrays and, for mail events, the mail reference, so those can change on the
 * copy without touching the source. FinishTime derives the end moment from the start date plus the
 * effect span.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Container = System.Int32;

[Serializable]
public class HistoryEventContext : ICloneable
{
    [Serializable]
    public class NPCItem : ICloneable
    {
        public WMNpcAreaAsset area;
        public WMNpcAsset npc;
        public QuestRef quest;

        public NPCItem()
        {
        }

        /// <summary>
        /// Builds a fresh item whose area, NPC and quest are new wrappers made by their copy
        /// constructors from this item's values.
        /// </summary>
        public object Clone()
        {
            HistoryEventContext.NPCItem npcItem = new HistoryEventContext.NPCItem();

            npcItem.area = new WMNpcAreaAsset(area);
            npcItem.npc = new WMNpcAsset(npc);
            npcItem.quest = new QuestRef(quest);

            return npcItem;
        }
    }

    /// <summary>
    /// Number of names declared in EHistoryEventType, counted once when the class is first used.
    /// </summary>
    public static readonly int HistotyEventTypeEnumLenght = Enum.GetNames(typeof(EHistoryEventType)).Length;

    public static bool enableHighlightText;

    public EHistoryEventType type;

    /// <summary>
    /// Identity of the event: the manager looks events up, matches saved modifier records and picks
    /// variable events by this string, and auction events reuse the auction's sguid here.
    /// </summary>
    [NonLocalizable]
    public string strGuid;

    /// <summary>
    /// Span added to startDate in FinishTime; for auctions it is the auction's finish date minus
    /// its start date.
    /// </summary>
    public DateTimeUnityEditorSpan effectTime;

    public bool showFinishData;



    public TownRef[] townArray;

    public EconomyGoodsWithTypeContext[] goodsArray;

    [Header("Change fraction:")]
    public EFraction newFraction;
    public TownRef[] townFractionArray;

    [Header("NPCs:")]
    public NPCItemFList npcList;

    [Header("Quests:")]
    public List<QuestSpawner> eventQuestSpawners;
    public List<QuestSpawner> townQuestSpawners;
    public List<QuestRef> questsToShow;

    [Header("Mail:")]
    public MailRef mailRef;
    
    [Header("Common:")]
    public bool isEnable = true;
    public string name = "caption";
    [Multiline()]
    public string location = "location";
    [Multiline()]
    public string description = "description";
    [Multiline()]
    public string futureEffectToHistory = "futureEffectToHistory";

    [Header("Activation conditions")]
    public int gameLevel = -1;
    public DateTimeUnityEditor startDate = new DateTimeUnityEditor(GameTimeLine.startDate);

    [Header("Finish conditions")]
    public QuestCheckList finishCondition = new QuestCheckList();

    [Header("Economy:")]
    public bool saveOldEconomy = true;

    public HistoryEventContext()
    {

    }

    /// <summary>
    /// Describes an auction as an Auction-type event: its span runs from the auction's start to its
    /// finish, so a 3-day auction gets a 3-day effectTime, and its single town is looked up by the
    /// auction's town id.
    /// </summary>
    public HistoryEventContext(AuctionBase auction)
    {
        startDate = new DateTimeUnityEditor(auction.StartDate);
        effectTime = new DateTimeUnityEditorSpan(auction.FinishDate - auction.StartDate);
        strGuid = auction.sguid;
        type = EHistoryEventType.Auction;
        name = "Auction".Localize(ELCategory.GameLogic);
        futureEffectToHistory = "{companyName}, start price is: {priceStart}".Localize(ELCategory.GameLogic);

        townArray = new TownRef[1];
        townArray[0] = new TownRef(WorldMap.TownNameById(auction.TownId));

        // An empty goods array keeps GetCopy's clone of goodsArray from receiving null.
        goodsArray = new EconomyGoodsWithTypeContext[]{};
    }

    public object Clone()
    { 
        return GetCopy();
    }

    public HistoryEventContext GetCopy()
    {
        // MemberwiseClone shares every reference field with the source, so npcList, the quest
        // lists, finishCondition and, for non-mail events, mailRef stay the same objects in both
        // contexts.
        HistoryEventContext context = (HistoryEventContext)MemberwiseClone();
        // Clone instances from another references:
        context.startDate = new DateTimeUnityEditor(startDate);
        context.effectTime = new DateTimeUnityEditorSpan(effectTime);

        // The copy gets its own arrays so edits to it leave this context's arrays untouched;
        // a missing fraction array stays missing.
        context.townArray = (TownRef[])townArray.Clone();
        // Array.Clone copies only the slots, so the TownRef and goods elements themselves remain
        // shared with the source.
        context.goodsArray = (EconomyGoodsWithTypeContext[])goodsArray.Clone();
        context.townFractionArray = townFractionArray == null ? null : (TownRef[])townFractionArray.Clone();

        // Only mail events get their own MailRef; other types keep the reference taken over by the
        // memberwise copy.
        if (type == EHistoryEventType.Mail)
        {
            context.mailRef = new MailRef(mailRef);
        }

        return context;
    }

    /// <summary>
    /// Gives a new default context a newly generated GUID string, so each created event has its own
    /// identity for lookups and saves.
    /// </summary>
    public static HistoryEventContext Create()
    {
        HistoryEventContext context = new HistoryEventContext();
        context.strGuid = System.Guid.NewGuid().ToString();

        return context;
    }

    /// <summary>
    /// End of the event: a start date plus a 10-day effect span gives a moment ten days after the
    /// start.
    /// </summary>
    public DateTime FinishTime
    { 
        get
        {
            return startDate.SystemDateTime + effectTime.SystemTimeSpan;
        }
    }
}
