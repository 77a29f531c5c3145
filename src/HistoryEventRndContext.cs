/*
 * Inspector-edited template from which one random history event is rolled. GetHistoryEventContext
 * is the entry point: it maps the random type to an event type, picks towns through TownArray,
 * rolls a duration, and builds a per-goods economy table through GetEconomyEntityContext, which
 * for Wealth and Demand first narrows the goods to a random subset through GetRndGoodsArrayList.
 * Every random roll goes through Game.random, so repeated calls on the same template give
 * different events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Properties for random event generation.
/// </summary>
[Serializable]
public class HistoryEventRndContext
{
  /// <summary>
  /// Counts the names in EHistoryEventRndType, so it follows the enum as values are added;
  /// HistoryEventRndHolder uses it to size its array of templates.
  /// </summary>
  public static readonly int EventTypeQuantity = Enum.GetNames(typeof(EHistoryEventRndType)).Length;

  #region Rnd History Event Context

  [HideInInspector]
  public string Name;

  [HideInInspector]
  public EHistoryEventRndType type;

  [Header("Common")]
  [Range(0f, 1f)]
  public float probability = 0.1f;
  //Quest spawn.
  public List<QuestSpawner> eventQuestSpawners;
  public List<QuestSpawner> townQuestSpawners;

  //[Location]
  [Range(1, 5)]
  [Header("Location")]
  public int townCount = 1;

  [Range(0, 5)]
  public int townCountSpread = 1;

  [Range(1, 3)]
  public int worldMapRadius = 1;

  //[Economy]
  [Header("Economy")]
  public GoodsContext[] goodsArray = new GoodsContext[Economy.GoodsKindQuantity];

  //[Duration]
  [Range(0, 30)]
  [Header("Duration")]
  public int effectTime = 10;

  [Range(0, 30)]
  public int effectTimeSpread = 3;

  /// <summary>
  /// Per-goods settings; in GetEconomyEntityContext each base value is raised by a random fraction
  /// up to its matching spread.
  /// </summary>
  [Serializable]
  public class GoodsContext
  {
    [HideInInspector]
    public string Name;

    [Range(-10f, 10f)]
    public float quantityIncrementRate = 0;

    [Range(0f, 1f)]
    public float quantityIncrementRateSpread = 0.1f;

    [Range(0, 100)]
    public int quantity = 0;

    [Range(0f, 1f)]
    public float quantitySpread = 0f;

    [Range(0, 200)]
    public int priceBuy = 10;

    [Range(0f, 1f)]
    public float priceBuySpread = 0.1f;
  }

  //[Text]
  [Header("Text")]
  [TextArea(1, 2)]
  public string caption = "caption";

  [TextArea(1, 4)]
  public string description = "description";

  [TextArea(1, 4)]
  public string futureEffect = "futureEffect";

  #endregion

  #region Dependents

  /// <summary>
  /// Maps each random event type to the event type of the same name; any unlisted value logs an
  /// error and falls back to Fire, so a new enum value must be added here too.
  /// </summary>
  public EHistoryEventType HistoryEventType
  {
    get
    {
      switch (type)
      {
        case EHistoryEventRndType.Fire:
            return EHistoryEventType.Fire;
        case EHistoryEventRndType.Wealth:
            return EHistoryEventType.Wealth;
        case EHistoryEventRndType.Epidemic:
            return EHistoryEventType.Epidemic;
        case EHistoryEventRndType.Demand:
            return EHistoryEventType.Demand;
        case EHistoryEventRndType.Wanted:
            return EHistoryEventType.Wanted;
        case EHistoryEventRndType.Production:
            return EHistoryEventType.Production;
        case EHistoryEventRndType.Consumption:
            return EHistoryEventType.Consumption;
        case EHistoryEventRndType.GoodsNeutral:
            return EHistoryEventType.GoodsNeutral;
        default:
            Debug.LogError("Unknown rnd history event type " + type);
            return EHistoryEventType.Fire;
      }
    }
  }

  /// <summary>
  /// Get warehouses by rnd.
  /// </summary>
  public TownRef[] TownArray
  {
    get
    {
      // Town count is townCount plus a random extra from townCountSpread; with townCount 2 and an
      // extra of 1 the count is 3, so the neighbours within worldMapRadius are trimmed at random
      // to 2 and the first town is appended, giving 3 towns.
      int townQuantity = townCount + Game.random.Range(0, townCountSpread);

      //Warehouse randomize.
      int firstTownId = Game.wmNodeManager.RndTown;
      List<int> townIndexList = null;
      // With a count of one or less no neighbours are looked up and the result holds only the
      // random first town; if fewer neighbours exist than wanted, the result is shorter than the
      // count.
      if (townQuantity > 1)
      {
        townIndexList = Game.wmNodeManager.TownsByRadius(firstTownId, worldMapRadius, 1);
        while (townIndexList.Count > townQuantity - 1)
        {
          townIndexList.RemoveAt(Game.random.Range(0, townIndexList.Count));
        }
      }

      if (townIndexList == null)
        townIndexList = new List<int>();
      townIndexList.Add(firstTownId);

      TownRef[] townArray = new TownRef[townIndexList.Count];
      for (int i = 0, count = townIndexList.Count; i < count; i++)
      {
        townArray[i] = new TownRef(WorldMap.TownNameById(townIndexList[i]));
      }
      return townArray;
    }
  }

  /// <summary>
  /// Get new history event context by this rnd context.
  /// </summary>
  public HistoryEventContext GetHistoryEventContext()
  {
    HistoryEventContext newHistoryEvent = new HistoryEventContext();
    newHistoryEvent.strGuid = Guid.NewGuid().ToString();
    newHistoryEvent.type = HistoryEventType;
    newHistoryEvent.startDate = new DateTimeUnityEditor(Game.timeLine.Date);
    // TownArray rolls again on every read, so it is read once here and stored.
    newHistoryEvent.townArray = TownArray;
    // Production, Consumption and GoodsNeutral events ignore effectTime and its spread and get a
    // span built from 1.
    int eventTime = effectTime + Game.random.Range(0, effectTimeSpread);
    if (type == EHistoryEventRndType.Production ||
      type == EHistoryEventRndType.Consumption ||
      type == EHistoryEventRndType.GoodsNeutral)
    {
      eventTime = 1;
    }
    newHistoryEvent.effectTime = new DateTimeUnityEditorSpan(eventTime);

    //Economy.
    var enableRegulation = 
      type == EHistoryEventRndType.Wealth || 
      type == EHistoryEventRndType.Demand;

    // Only Wealth and Demand draw a random subset of goods; every other type uses the whole
    // configured goods array.
    EconomyEntityContext economyGoods = GetEconomyEntityContext(enableRegulation);
    newHistoryEvent.goodsArray = new EconomyGoodsWithTypeContext[Economy.GoodsKindQuantity];

    //Rnd possible goods.
    List<EconomyGoodsContext> enableGoodsList = new List<EconomyGoodsContext>();
    foreach (EconomyGoodsContext context in economyGoods.GoodsList)
    {
      enableGoodsList.Add(context);
    }
      
    // Index i doubles as the goods type, so GoodsList order must match EEconomyGoodsType; entries
    // with a zero increment ratio stay null unless the type is Production, Consumption or
    // GoodsNeutral, for which every entry is copied.
    for (int i = 0, count = enableGoodsList.Count; i < count; i++)
    {
      EconomyGoodsContext context = enableGoodsList[i];
      //Check empty context.
      if (MathHelper.IsZero(context.QuantityIncrementRatio) &&
        type != EHistoryEventRndType.Production &&
        type != EHistoryEventRndType.Consumption &&
        type != EHistoryEventRndType.GoodsNeutral)
      {
        continue;
      }

      newHistoryEvent.goodsArray[i] = new EconomyGoodsWithTypeContext();
      newHistoryEvent.goodsArray[i].type = (EEconomyGoodsType)i;
      newHistoryEvent.goodsArray[i].context = new EconomyGoodsContext((EEconomyGoodsType)i);
      EconomyGoodsContext goodsContext = newHistoryEvent.goodsArray[i].context;
      goodsContext.QuantityIncrementRatio = context.QuantityIncrementRatio;
      goodsContext.Quantity = context.Quantity;
      goodsContext.PriceBuy = context.PriceBuy;
    }

    // For these three types one random index survives and all other slots are set to null, so the
    // event touches at most one goods kind.
    if (type == EHistoryEventRndType.Production ||
      type == EHistoryEventRndType.Consumption ||
      type == EHistoryEventRndType.GoodsNeutral)
    {
      int goodIndex = Game.random.Range(0, newHistoryEvent.goodsArray.Length);

      if (goodIndex == 8)
        goodIndex--;

      for (int i = 0, count = newHistoryEvent.goodsArray.Length; i < count; i++)
      {
        if (i != goodIndex)
          newHistoryEvent.goodsArray[i] = null;
      }
    }
    
    newHistoryEvent.name = Name;
    newHistoryEvent.description = description;
    newHistoryEvent.futureEffectToHistory = futureEffect;
    newHistoryEvent.location = string.Empty;
    newHistoryEvent.npcList = new NPCItemFList();
    newHistoryEvent.eventQuestSpawners = new List<QuestSpawner>();
    // Each configured spawner is passed to the QuestSpawner constructor into a fresh list; a null
    // source list leaves the event with an empty list.
    if (eventQuestSpawners != null)
    {
      for (int i = 0, count = eventQuestSpawners.Count; i < count; i++)
      {
        newHistoryEvent.eventQuestSpawners.Add(new QuestSpawner(eventQuestSpawners[i]));
      }
    }

    newHistoryEvent.townQuestSpawners = new List<QuestSpawner>();
    if (townQuestSpawners != null)
    {
      for (int i = 0, count = townQuestSpawners.Count; i < count; i++)
      {
        newHistoryEvent.townQuestSpawners.Add(new QuestSpawner(townQuestSpawners[i]));
      }
    }
    newHistoryEvent.townFractionArray = new TownRef[0];
    return newHistoryEvent;
  }
  #endregion

  #region Implementation
  /// <summary>
  /// Is random goods uses in wealth events.
  /// </summary>
  private bool EnableUseWealthGoods
  {
    get
    {
      HistoryEventRndHolder holder = HistoryEventManager.HolderRndEvents;
      return Game.random.Value > holder.maxGoodsInWealth / Economy.GoodsKindQuantity;
    }
  }

  /// <summary>
  /// Get randomized economy situation.
  /// </summary>
  private GoodsContext[] GetRndGoodsArrayList()
  {
    // Only goods that EconomyGoods.IsEnableRandomize allows take part; the list is shuffled and
    // the first maxGoodsInWealth entries go back to their type index, leaving the rest null, so 10
    // eligible goods with maxGoodsInWealth 3 give three non-null slots.
    List<GoodsWithType> goodsList = new List<GoodsWithType>();
    for (int i = 0, count = goodsArray.Length; i < count; i++)
    {
      GoodsContext context = goodsArray[i];
      if (!EconomyGoods.IsEnableRandomize(i))
        continue;

      goodsList.Add(new GoodsWithType(context, (EEconomyGoodsType)i));
    }

    MathHelper.RndPermutation(goodsList);

    HistoryEventRndHolder holder = HistoryEventManager.HolderRndEvents;
    GoodsContext[] goodsContexts = new GoodsContext[Economy.GoodsKindQuantity];
    int maxGoods = Mathf.Min(holder.maxGoodsInWealth, goodsList.Count);
    for (int i = 0, count = maxGoods; i < count; i++)
    {
      GoodsWithType goods = goodsList[i];
      goodsContexts[(int)goods.type] = goods.goods;
    }
    return goodsContexts;
  }

  /// <summary>
  /// Pairs a goods entry with its type so it can return to the right slot after the shuffle.
  /// </summary>
  private class GoodsWithType
  {
    public GoodsContext goods;
    public EEconomyGoodsType type;

    public GoodsWithType(GoodsContext goods, EEconomyGoodsType type)
    {
      this.goods = goods;
      this.type = type;
    }
  }

  /// <summary>
  /// Writes into the GoodsList entries that the new EconomyEntityContext already holds, skipping
  /// goods whose source entry is null.
  /// </summary>
  private EconomyEntityContext GetEconomyEntityContext(bool enableRegulation)
  {
    EconomyEntityContext entityContext = new EconomyEntityContext();
    GoodsContext[] goodsContexts = 
      enableRegulation ? GetRndGoodsArrayList() : goodsArray;

    for (int i = 0, count = Economy.GoodsKindQuantity; i < count; i++)
    {
      GoodsContext goodsContext = goodsContexts[i];
      if (goodsContext == null)
        continue;

      //Add one time pattern in goods wealth.
      if (MathHelper.IsZero(goodsContext.quantityIncrementRate))
      {
        // With a zero increment rate only the price is copied, with no spread applied.
        entityContext.GoodsList[i].PriceBuy = goodsContext.priceBuy;
      }
      else
      {
        EconomyGoodsContext context = entityContext.GoodsList[i];
        context.QuantityIncrementRatio =
          goodsContext.quantityIncrementRate * (1f + Game.random.Range(0f, goodsContext.quantityIncrementRateSpread));
        // Each value is multiplied by one plus a random fraction up to its spread; quantity 40
        // with a roll of 0.25 gives (int)(40 * 1.25) = 50, the cast dropping any fraction.
        context.Quantity = (int)(goodsContext.quantity * (1f + Game.random.Range(0f, goodsContext.quantitySpread)));
        context.PriceBuy = goodsContext.priceBuy * (1f + Game.random.Range(0f, goodsContext.priceBuySpread));
      }
    }
    return entityContext;
  }
  #endregion

}
