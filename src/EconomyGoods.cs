/*
 * Models one kind of tradeable goods at an economy: a fractional stock, a base price, and current
 * buy and sell prices that drift toward a discounted target day by day. Update runs the daily step
 * in a fixed order. It first adds the per-day increment rate to the stock and clamps it, then
 * trims any excess over the cap, then moves the buy price and derives the sell price from it.
 * State comes in through EconomyGoodsContext for initial setup and moves through
 * EconomyGoodsModifiersContext as a flat snapshot of the fields. Global thresholds and rates are
 * read from SpecialModifiersEconomy.Context.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using UnityEngine;

public class EconomyGoods : ITradeable
{
  public enum EUsingType
  {
    Neutral,
    Consume,
    Produce
  }

  public bool isContraband;
  /// <summary>
  /// Stock change per day: positive values produce and negative values consume. The usage
  /// classifications below compare this raw value against thresholds.
  /// </summary>
  public float incrementRate;

  /// <summary>
  /// Kept as a float so fractional daily increments accumulate; Quantity and ExtractAllGoods expose
  /// only the whole part.
  /// </summary>
  private float _quantity;
  private float _basePrice;
  private float _currentBuyPrice;
  private float _currentSellPrice;
  public float minDeliveryAttitude;

  public EEconomyGoodsType type;

  #region Constructor

  public EconomyGoods()
  {
  }

  /// <summary> Constructor using model context container </summary>
  /// <param name="modifier">Economy goods modifiers context</param>
  public EconomyGoods(EconomyGoodsModifiersContext modifier)
  {
    ApplyModifiersContext(modifier);
  }

  /// <summary> Copy Constructor
  /// <para/> During this initialization copy of Modifier is created without any references</summary>
  /// <param name="obj">Economy Goods object for copy</param>
  public EconomyGoods(EconomyGoods obj)
  {
    this.isContraband = obj.isContraband;
    this.incrementRate = obj.incrementRate;
    this._quantity = obj._quantity;
    this._basePrice = obj._basePrice;
    this._currentBuyPrice = obj._currentBuyPrice;
    this._currentSellPrice = obj._currentSellPrice;
    this.minDeliveryAttitude = obj.minDeliveryAttitude;
    this.type = obj.type;
  }

  /// <summary> Constructor using goods context container </summary>
  /// <param name="context">Economy goods context</param>
  public EconomyGoods(EconomyGoodsContext context)
  {           
      isContraband = context.Contraband;
      // Goes through the private setter, so a negative price becomes 0; the Quantity setter on the
      // next line does the same for the stock.
      BasePrice = context.PriceBuy;
      Quantity = context.Quantity;
      incrementRate = context.QuantityIncrementRatio;
      minDeliveryAttitude = context.MinDeliveryAttitude;
      // With no economy the discount is 1, so the buy price starts at the base price (but at least
      // 2). The sell price reads Game.player, which must already exist.
      SetCurrentPrice(null);      
  }

  #endregion

  public EconomyGoodsModifiersContext GetModifier()
  {
    // Captures the raw field values, which ApplyModifiersContext can later restore exactly.
    EconomyGoodsModifiersContext modifier = new EconomyGoodsModifiersContext
    {
      isContraband = isContraband,
      incrementRate = incrementRate,
      quantity = _quantity,
      basePrice = _basePrice,
      buyPrice = _currentBuyPrice,
      sellPrice = _currentSellPrice,
      minDeliveryAttitude = minDeliveryAttitude,
      type = type,
      quantityStatistic = TradeQuantityStatistic
    };
    return modifier;
  }

  /// <summary>
  /// Restores values as they were stored, without the clamping that the BasePrice and Quantity
  /// setters apply.
  /// </summary>
  public void ApplyModifiersContext(EconomyGoodsModifiersContext modCnt)
  {
      isContraband = modCnt.isContraband;
      incrementRate = modCnt.incrementRate;
      _quantity = modCnt.quantity;
      _basePrice = modCnt.basePrice;
      _currentBuyPrice = modCnt.buyPrice;
      _currentSellPrice = modCnt.sellPrice;
      minDeliveryAttitude = modCnt.minDeliveryAttitude;
      type = modCnt.type;
      TradeQuantityStatistic = modCnt.quantityStatistic;
  }

  #region Properties

  /// <summary>
  /// Truncated toward zero, so a current price of 57.9 shows as 57 while the underlying float keeps
  /// its fraction.
  /// </summary>
  public float BuyPrice { get { return (int)_currentBuyPrice; } }

  public float SellPrice { get { return (int)_currentSellPrice; } }

  public int TradeQuantityStatistic { get; set; }

  public Sprite Icon
  {
    get
    {
      var goodsIconContext = SpecialModifiersEconomy.Context.GetEconomyItemContext(type);
      return goodsIconContext.icon;
    }
  }

  /// <summary>
  /// Checks if the goods type is allowed in game depending on game difficulty
  /// </summary>
  /// <param name="type">Goods type</param>
  /// <returns>true if goods available</returns>
  public static bool AllowedInGame(EEconomyGoodsType type)
  {
    var storageData = SpecialModifiersEconomy.Context.GetEconomyItemStorageData(type);
    return storageData.permissions.Allowed;
  }

  public float BasePriceModifier { get { return 1f; } }
  public EDiscountMask DiscountMask { get { return EDiscountMask.ByQuantity; } }
  public static bool IsEnableRandomize(int index)
  {
    // Indices 4 and 8 are never randomized, whatever the difficulty permissions say, nor the goods from
    // HumanResource on, which have no company type either.
    if (index == 4 || index == 8 || index >= (int)EEconomyGoodsType.HumanResource ||
        !AllowedInGame((EEconomyGoodsType)index))
    {
      return false;
    }

    return true;
  }
  public float BasePrice
  {
    get
    {
        return _basePrice * BasePriceModifier;
    }
    private set
    {
      // Using the value itself as the upper bound means only negatives change, and they become 0;
      // any non-negative value passes through unchanged.
      _basePrice = Mathf.Clamp(value, 0, value);
    }
  }

  public string ProductionToString
  {
    get
    {
      // Weekly amount, taken from the level-capped rate rather than the raw one.
      float productionFloat = IncrementRateByPlayerLevel * MathHelper.CnvWeekToDays;

      // Weekly amounts too small to show as at least magnitude 1 produce no text at all.
      if (-0.5f < productionFloat && productionFloat < 0.5f)
      {
        return null;
      }

      // Truncates, then keeps the magnitude between 1 and 100: 0.7 becomes 1, -0.6 becomes -1, and
      // -250.3 becomes -100.
      int convertedProduction = productionFloat < 0 ? Mathf.Clamp((int)productionFloat, -100, -1) : Mathf.Clamp((int)productionFloat, 1, 100);

      StringBuilder builder = new StringBuilder();
      // convertedProduction is a non-zero integer here, so this test only picks the sign.
      if (convertedProduction <= -0.5f)
      {
        builder.Append("Consumption rate: {rate}".Localize(ELCategory.GameLogic));
        builder.Replace("{rate}", convertedProduction.ToString().SetColor(UIHelper.clrNegativeDarkBG));
      }
      else
      {
        builder.Append("Production rate: {rate}".Localize(ELCategory.GameLogic));
        builder.Replace("{rate}", convertedProduction.ToString().SetColor(UIHelper.clrPositiveDarkBG));
      }
      string piece = UIHelper.Space + "per week".Localize(ELCategory.PhysUnits);
      builder.Append(piece);

      return builder.ToString();
    }
  }

  public bool IsMinorUsing
  {
    get
    {
      var ctx = SpecialModifiersEconomy.Context;
      // Inclusive band between the two UI thresholds. IsProduced and IsConsumed cover the values
      // above and below it, and all three read the raw incrementRate.
      return ctx.showConsumeGoodsQuantityUI <= incrementRate && incrementRate <= ctx.showProduceGoodsQuantityUI;
    }
  }

  public bool IsProduced
  {
    get
    {
      var ctx = SpecialModifiersEconomy.Context;
      return incrementRate > ctx.showProduceGoodsQuantityUI;
    }
  }

  public bool IsConsumed
  {
    get
    {
      var ctx = SpecialModifiersEconomy.Context;
      return incrementRate < ctx.showConsumeGoodsQuantityUI;
    }
  }

  public float QuantityFloat 
  { 
    get
    {
      return _quantity;
    } 
  }
  
  /// <summary>
  /// Extracts all whole goods, only the fractional remainder stays
  /// </summary>
  public int ExtractAllGoods()
  {
    // For example, a stock of 3.4 returns 3 and leaves 0.4; any stock below 1 returns 0 and is
    // left as it is.
    if(_quantity < 1)
      return 0;
    int q = (int)_quantity;
    _quantity -= q;
    return q;
  }

  public int Quantity 
  { 
    get
    {
        return (int)_quantity;
    }
    set
    {
      _quantity = Mathf.Clamp(value, 0, value);
    }
  }

  public int QuantityPerWeek
  {
    get
    {
      // Truncated, so a weekly amount of -3.9 reports -3.
      return (int)(incrementRate * MathHelper.CnvWeekToDays);
    }
  }

  public int MaxQuantity(Economy economy)
  {
    // Coal has its own cap; every other type shares the general goods cap.
    return type != EEconomyGoodsType.Coal ? economy.MaxGoodsQuantity : economy.MaxCoalQuantity;
  }

  public string Name
  {
    get
    {
      return type.ToString();
    }
  }

  #endregion

  public static string Localized(EEconomyGoodsType goodsType, int quantity)
  {
    var goodsContext = SpecialModifiersEconomy.Context.GetEconomyItemContext(goodsType);

    string localized = "{quantity} {goodsName} {goodsPieces}".Localize(ELCategory.Items);
    localized = localized.Replace("{quantity}", quantity.ToString(string.Empty));
    localized = localized.Replace("{goodsName}", goodsType.ToString().Localize(ELCategory.Items));
    // The plural word is used only above 1, so both 0 and 1 take the singular word.
    localized = localized.Replace("{goodsPieces}", (quantity > 1) ? goodsContext.piecesWord.Localize(ELCategory.Items) : goodsContext.pieceWord.Localize(ELCategory.Items));

    return localized;
  }

  /// <summary>
  /// Update goods with population agglomeration
  /// </summary>
  /// <param name="days">Count days</param>
  /// <param name="agglomerationRate">Agglomeration rate</param>
  public void UpdateWithAgglomeration(Economy economy, int days, bool enableAITrader, float agglomerationRate)
  {
    // The scaled rate lasts for this one update only. With a rate of 2 and an agglomerationRate of
    // 0.25, the update runs at 2.5, and then 2 is restored.
    float preTickIncrementRate = incrementRate;

    incrementRate *= 1.0f + agglomerationRate;

    Update(economy, days, enableAITrader);

    incrementRate = preTickIncrementRate;
  }

  /// <summary> Updates goods quantity and prices for the passed days </summary>
  /// <param name="days">Days which passed</param>
  public void Update(Economy economy, int days, bool enableAITrader = true)
  {
    // The stock is changed and capped before prices move for the same days.
    UpdateQuantityByTime(economy, days);

    CheckMaxQuantity(economy);

    UpdateCurrentPriceByTime(economy, days);
  }

  private void CheckMaxQuantity(Economy economy)
  {
    int tmp = MaxQuantity(economy);
    // Above the cap, the stock shrinks by cap times PriceIncrementRatePerDay per call but never
    // drops below the cap. With a cap of 100, a rate of 0.05 and a stock of 130, the result is
    // 125.
    if(_quantity > tmp)
    {
      _quantity -= tmp * SpecialModifiersEconomy.Context.PriceIncrementRatePerDay;
      if(_quantity < tmp)
        _quantity = tmp;
    }
  }

  /// <summary> Moves the current goods prices towards the discounted base price over the time period </summary>
  private void UpdateCurrentPriceByTime(Economy economy, int days)
  {
    // The target is the base price times the economy's discount for this goods type, truncated to
    // a whole number.
    int discountedPrice = (int)(BasePrice * economy.Discount((int)type));
    float priceInc = BasePrice * SpecialModifiersEconomy.Context.PriceIncrementRatePerDay;
    float buyPrice = _currentBuyPrice;

    // Steps one priceInc per day toward the target and stops early once the truncated price equals
    // it; each step is clamped so it cannot overshoot. With a base of 100, a discount of 0.9 and a
    // rate of 0.05, the target is 90 and the step is 5, so a price of 70 reaches 85 after three
    // days.
    for(int i = 0, count = days; i < count; i++)
    {
      if((int)buyPrice == discountedPrice)
      {
        break;
      }
      else if(buyPrice < discountedPrice)
      {
        buyPrice += priceInc;
        buyPrice = Mathf.Clamp(buyPrice, buyPrice, discountedPrice);
      }
      else
      {
        buyPrice -= priceInc;
        buyPrice = Mathf.Clamp(buyPrice, discountedPrice, buyPrice);
      }
    }
    // The buy price never falls below 2, which leaves room for a sell price of at least 1 that
    // stays strictly below it.
    _currentBuyPrice = Mathf.Clamp(buyPrice, 2, buyPrice);

    // The sell price follows the player's trade skill and is held between 1 and buy minus 1; a buy
    // price of 90 with a modifier of 0.7 gives 63.
    _currentSellPrice = _currentBuyPrice * Game.player.SkillTradeModifier;
    _currentSellPrice = Mathf.Clamp(_currentSellPrice, 1, _currentBuyPrice - 1);
  }

  public float IncrementRateByPlayerLevel
  {
    get
    {
      // Coal always uses its raw rate.
      if(type == EEconomyGoodsType.Coal)
        return incrementRate;

      if(SpecialModifiersDebugFlags.Context.economyGoodsWorth)
      {
        float maxIncrementRateByLevel = SpecialModifiersEconomy.Context.GetGoodsWorthRate(type, Game.player.Level);
        // With the debug flag on, the magnitude is capped by the player's level and the sign is
        // kept; a zero rate stays 0.
        return incrementRate > 0 ? Mathf.Clamp(incrementRate, 0, maxIncrementRateByLevel) : Mathf.Clamp(incrementRate, -maxIncrementRateByLevel, 0);
      }

      return incrementRate;
    }
  }

  private void UpdateQuantityByTime(Economy economy, int days)
  {
    // Goods not allowed in the current game keep their stock unchanged.
    if(!AllowedInGame(type))
      return;

    _quantity += IncrementRateByPlayerLevel * days;
    // After this clamp the stock cannot exceed the cap, so CheckMaxQuantity only finds excess when
    // this step returned early.
    _quantity = Mathf.Clamp(_quantity, 0, MaxQuantity(economy));
  }

  private void UpdateQuantityByRndEvent(Economy economy, int days)
  {
    if(type == EEconomyGoodsType.Coal || isContraband)
      return;

    SpecialModifiersEconomyContext modifier = SpecialModifiersEconomy.Context;

    if(MathHelper.IsFloatNull(incrementRate))
      return;

    if(modifier.RndQuantityChangeByDays == 0)
      return;

    var chance = (float)days / (float)modifier.RndQuantityChangeByDays;
    chance = Mathf.Clamp01(chance);

    if(Game.random.Value > chance)
      return;

    float incrementValue = modifier.RndQuantityValue;
    incrementValue *= ((float)economy.MaxGoodsQuantity / (float)modifier.MaxGoodsQuantityBigStation);
    incrementValue *= Game.random.Value;

    if(incrementRate < 0)
      _quantity += incrementValue;
    else
      _quantity -= incrementValue;

    _quantity = Mathf.Clamp(_quantity, 0, MaxQuantity(economy));
  }

  /// <summary> Updates buy and sell current goods prices </summary>
  public void SetCurrentPrice(Economy economy)
  {
    // A null economy means no discount, as in the context constructor.
    float discount = 1.0f;
    if(economy != null)
      discount = economy.Discount((int)type);
    _currentBuyPrice = BasePrice * discount;
    _currentBuyPrice = Mathf.Clamp(_currentBuyPrice, 2, _currentBuyPrice);

    _currentSellPrice = _currentBuyPrice * Game.player.SkillTradeModifier;
    _currentSellPrice = Mathf.Clamp(_currentSellPrice, 1, _currentBuyPrice - 1);
  }

  public void SetBaseBuyPrice(float val)
  {
    BasePrice = val;
  }

  public EUsingType GetUsingType(EEconomyType economyType)
  {
    EconomyType upsTypes = SpecialModifiersEconomy.Context.GetEconomyType(economyType);
    float rate = incrementRate;

    // Consumption is checked first, so a rate that meets both thresholds counts as consumed.
    if(rate <= upsTypes.consumeRate.max)
    {
      return EUsingType.Consume;
    }
    else if(rate >= upsTypes.produceRate.min)
    {
      return EUsingType.Produce;
    }

    return EUsingType.Neutral;
  }

  public string UsingTypeToString(EEconomyType economyType)
  {
    EUsingType type = GetUsingType(economyType);

    if(type == EUsingType.Consume)
      return "-";
    else if(type == EUsingType.Produce)
      return "+";

    return "N";
  }

  public bool IsProdused { get { return incrementRate > SpecialModifiersEconomy.Context.showProduceGoodsQuantityUI; } }

  public override string ToString()
  {
    StringBuilder str = new StringBuilder();
    str.Append(type);
    str.Append(", Buy price: " + UIHelper.MoneyToString(BuyPrice));
    str.Append(", Sell price: " + UIHelper.MoneyToString(SellPrice));

    return str.ToString();
  }
}
