/*
 * Holds economy tuning values set in the Unity inspector and answers lookups over them. Callers
 * read the scalar fields directly, while the methods map enum values onto those fields: station
 * types to goods, coal and news-price limits, economy types to their configured EconomyType, and
 * goods types to worth rates. Item data for each goods type is resolved through ItemDataBase on
 * first request and cached in its itemMap entry. Payment statistics are indexed into a dictionary
 * on first request. Both caches live only in memory and are filled on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpecialModifiersEconomyContext : BaseSpecialModifiersContext
{
	/// <summary>
	/// Включить расчет изменения количество товара по рандомной формуле
	/// </summary>
    public bool enableRnd;

    [Header("Achievements")]
    public EStationCompanyType companyType;
    public List<EStationCompanyType> ownProductionCompanyList;

    public Sprite defaultGatlingIcon;
	public Sprite defaultCannonIcon;


    [Header("AI Traders")]
    public int                          aiTraderCount;                      // кол-кол ИИ торгашей
    public DateTimeUnityEditorSpan      aiTraderUpdateTime;                 // раз в сколько обновлять
    public DateTimeUnityEditorSpan      aiTraderUpdateTimeSpread;           // относительный разброс со временем обновления
    public List<EEconomyGoodsType>      disabledGoodsForModificationList;   // Товары, которые нельзя выставлять в маркет

    [Range(0f, 1f)]
    public float defaultPlayerSellPriceModifier = 0.4f;  // показатель цены

    [Range(0f, 1f)]
    public float defaultCharacterMinTradeSkillModifier = 0.9f;  // показатель минимальной цены при торговле

    [Range(0f, 0.5f)]
    public float amortizationPenalty = 0.2f;  // penalty для амортизации

    [Header("Difficulty")]
    [Range(0f, 1f)]
    public float incrementRateByDifficulty = 0.5f;

    public int maxCompanyCount = 3;

	[Header("Banks")]
	public BankOrganizationContext[] bankList;

	[Header("Common")]
	public float defaultGatlingClipCost = 30;
	public float defaultCannonBallCost = 45;
	[Obsolete("")]
	public float defaultHealCost = 5;

    [Range(1, 100)]
    public int newsPrice = 5;

    public int newsRelevanceDays = 7;

    [Header("Statistic")]
    public PaymentStatisticContextFList paymentStatisticList;


    [Header("Station company")]
    public StationCompanyContextFList       stationCompanyList;
    public StationCompanyCustomizeFList     stationCustomizeList;

    [Range(-3, 0.0f)]
    public float showConsumeGoodsQuantityUI = -0.5f; // offset value for checking to show or not min goods count of consume see StationCompanyProduction.ProductionRuleModel.CalculateMinResource
    [Range(0, 3)]
    public float showProduceGoodsQuantityUI = 0.5f; // offset value for to show or not max goods count of produce see StationCompanyProduction.ProductionRuleModel.CalculateMaxResource

    // goods count for max difficulty (in each item quantity: buy ~ half, sell ~ max)
    public int aiTraderGoodsCountMinDifficulty = 1;
    public int aiTraderGoodsCountMaxDifficulty = 3;
    public int goodsForBuyMaxDifficulty = 1; // goods quantity to buy in smallest station
    public int goodsForBuyMinDifficulty = 5; // goods quantity to buy in largest station (medium & big)
    public int goodsForSellMaxDifficulty = 1; // goods quantity to sell in smallest station
    public int goodsForSellMinDifficulty = 5; // goods quantity to sell in largest station(medium & big)
    
    [Header("Max goods quantity in station")]
	[Range(0, 200)]	public int MaxGoodsQuantityNpcStation = 25;
    [Range(0, 200)] public int MaxGoodsQuantitySmallStation = 50;
    [Range(0, 200)] public int MaxGoodsQuantityMediumStation = 120;
	[Range(0, 200)] public int MaxGoodsQuantityBigStation = 200;

	[Range(0, 100)] [Header("Max coal quantity in station")]
	public int MaxCoalQuantityNpcStation = 10;
	[Range(0, 100)] public int MaxCoalQuantitySmallStation = 20;
	[Range(0, 100)] public int MaxCoalQuantityMediumStation = 50;
	[Range(0, 100)] public int MaxCoalQuantityBigStation = 100;

	[Header("Discount/Margin by attitude")]

	[Range(-0.5f, 0)]	public float MarginAttitudeVeryBad = 0.3f;
	[Range(-0.5f, 0)]	public float MarginAttitudeBad = 0.15f;
	[Range(0, 0.5f)] 	public float DiscountAttitudeGood = -0.15f;
	[Range(0, 0.5f)] 	public float DiscountAttitudeVeryGood = -0.3f;

    [Header("Player economy")]
    [Range(0, 999)] public int MaxGoodsQuantityAtPlayer = 999; 

	[Header("Invisible hand of the market")]
    [Range(-0.9f, 0)] public float MaxDiscount = -0.3f;
	[Range(0, 3)] public float MaxMargin = 2;
    [Range(1, 14)] public int RndQuantityChangeByDays = 7;
    [Range(1, 20)] public int RndQuantityValue = 10;
	[Range(-2, 0)] public float DiscountByMaxQuantity = -1;
	[Range(0, 3)] public float PriceIncrementRatePerDay = 0.05f;

	[Header("Base goods quantity increment")]
	public float QuantityIncrementRatio = 10f;

    [Header("News")]
    public float subscriptionPricePerMonth = 3f;
    [Range(1f, 2f)]
    public float newsPriceSmallStation = 1f;
    [Range(1f, 2f)]
    public float newsPriceMediumStation = 1.2f;
    [Range(1f, 2f)]
    public float newsPriceBigStation = 1.5f;

    public float minIncrementRateForCreation = 0.2f;
    public float priceRateForProductCompany = 50f;
    public float priceRateForServiceCompany = 100f;
    public float stationCompanyPriceFoldRate = 100f;
    [Range(0f, 1f)]
    public float maxAgglomerationEffect = 0.5f;
    public float coalMainIncRate = 0.5f;
    /// <summary>
    /// Share removed from every station goods cap at full difficulty. The cap is multiplied by 1
    /// minus this value times Difficulty01, clamped to 0..1.
    /// </summary>
    public float maxGoodsQuantityByDifficulty = 0.2f;
    public int maxCoalMainCompanyInGame = 7;
    public int maxGoodsQuantityInMarket = 20;

	[Header("Bank")]
	public float BankOpProfitToAttitude = 0.0001f;
	[Tooltip("min money for open deposit")]
	public float BankOpMinDepositMoney = 100f;
	public float BankOpMinRestMoneyForPaymentOverdue = 100f;
	[Tooltip("min money for take credit")]
	public float BankOpMinCreditMoney = 100f;
	[Tooltip("base money for max credit calculation")]
	public float BankOpBaseCreditMoney = 500f;
	public float BankOpLevelMoneyBase = 100f;
	public int BankOpMinDurationDays = 14;
	public int BankOpMaxDurationDays = 90;
	public float BankOpPercentCreditMinDuration = 0.24f;
	public float BankOpPercentCreditMaxDuration = 0.20f;
	public float BankOpPercentDepositMinDuration = 0.10f;
	public float BankOpPercentDepositMaxDuration = 0.14f;
	public float BankOpPercentEarlyDissolution = 0.01f;
	[Range(-1, 0)]	public float BankOpCreditAttitudeMinus = -0.1f;
	[Range(-0.3f, 1)] public float BankOpDiscountMin = -0.3f;
	[Range(0, 0.3f)] public float BankOpDiscountMax = 0.3f;

	[Header("Contraband")]
	public float contrabandFeeRate = 2;
	public float minContrabandRate = 0.5f;
	public float townContrabandAttitudeFee = -0.5f;
	public float roadContrabandAttitudeFee = -0.2f;

    public float townWantedBustedAttitudeFee = -0.5f;
    public float roadWantedBustedAttitudeFee = -0.2f;

    [Header("Economy types")]
    public EconomyType Small_1;
    public EconomyType Small_2;
    public EconomyType Middle_1;
    public EconomyType Middle_2;
    public EconomyType Middle_3;
    public EconomyType Large_1;
    public EconomyType Large_2;
    public EconomyType Large_3;
    public EconomyType NPC_Civilian;
    public EconomyType NPC_Natives;
    public EconomyType NPC_Bandit;
    public EconomyType NPC_Union;
    public EconomyType NPC_Confederate;

    [Header("Deal Result")]
    public float DealResultGood = 0.2f;
    public float DealResultBetter = 0.35f;
    public float DealResultTheBest = 0.5f;

	[Header("Auction")]
	public TimeSpan timeSpanForCompanyNextAuction;

	[Header("EconomyGoodsWorth")]
	[Range(0, 2)] public float worthRateDelta = 0.01f;
	[Range(0, 2)][Space(10f)] public float worthRateVeryCheap = 0.5f;
	[Range(0, 2)] public float worthRateCheap = 0.4f;
	[Range(0, 2)] public float worthRateNormal = 0.3f;
	[Range(0, 2)] public float worthRateExpensive = 0.2f;
	[Range(0, 2)] public float worthRateVeryExpensive = 0.1f;

	[Header("Rnd Economy")]
	[Range(0, 1)] public float rateMinQuantityInTown = 0.1f;
	[Range(0, 1)] public float rateByMaxQuantityInTown = 0.3f;

    [Header("Economy items map")]
    public EconomyItemMapData[] itemMap = new EconomyItemMapData[Economy.GoodsKindQuantity];

    [Serializable]
    public class GoodsDef
    {
        [HideInInspector]
        public string name;

        [Multiline]
        public string description;

        public string pieceWord;
        public string piecesWord;

        [Range(0, 100)]
        public float basePrice;

        [Range(1, 200)]
        public float baseHp;

        [Range(0.1f, 10000f)]
        public float density;

        [Range(0, 5f)]
        public float flammability;
        [Range(0, 5f)]
        public float fragility;

        public bool explosive;
        public float explosiveDamage = 20f;

        public Sprite icon;
        public GameObject model;
        public GameObject pileModel;

        public PrefabRef explosionEffect;

        [HideInInspector]
        public string modelUri;
        [HideInInspector]
        public string pileModelUri;
    }

    [Serializable]
    public class EconomyItemMapData
    {
        public EEconomyGoodsType itemType;
        public ItemSelector selector;

        [NonSerialized, HideInInspector]
        public EconomyItemContext context;
        /// <summary>
        /// This field is serialized, but _itemData overwrites it from ItemDataBase on the entry's
        /// first successful lookup.
        /// </summary>
        public ItemStorageData storageData;
        [NonSerialized, HideInInspector]
        public bool preloaded;
    }

    /// <summary>
    /// Returns the itemMap entry for a goods type and loads its item data on first use. Later calls
    /// reuse the cached entry without touching ItemDataBase again.
    /// </summary>
    private EconomyItemMapData _itemData(EEconomyGoodsType type)
    { 
        var data = itemMap[(int) type];
        if (!data.preloaded)
        {
            // An unset selector returns null without setting preloaded. Every later call for the
            // same type therefore logs the error again.
            if (data.selector.itemID == -1)
            {
                Debug.LogError("Item for " + type + " in item map is not set!");
                return null;
            }

            // Both lookups use the same itemID: one fetches the storage data, the other fetches
            // the holder whose Context is cached.
            data.storageData = ItemDataBase.GetItem(data.selector.itemID);
            data.context = ItemDataBase.GetItem<EconomyItemHolder, EconomyItemContext>(data.selector.itemID).Context;
            data.preloaded = true;
        }

        return data;
    }

	/// <summary>
	/// Returns null when the item map entry is unset, so callers must handle a missing context.
	/// </summary>
	public EconomyItemContext GetEconomyItemContext(EEconomyGoodsType type)
    {

		EconomyItemMapData data = _itemData(type);
        return data == null ? null : data.context;

    }

    /// <summary>
    /// Same lazy lookup as GetEconomyItemContext, returning the cached storage data, or null when
    /// the entry is unset.
    /// </summary>
    public ItemStorageData GetEconomyItemStorageData(EEconomyGoodsType type)
    {
		EconomyItemMapData data = _itemData(type);
        return data == null ? null : data.storageData;
    }

    public int GetMaxGoodsQuantityByStationType(EStationType type)
    {
        // Station types without a case below keep the small-station cap.
        int resultQuantity = MaxGoodsQuantitySmallStation;

		switch (type)
		{
			case EStationType.BigStation:
			case EStationType.WashingtonStation:
				resultQuantity = MaxGoodsQuantityBigStation;
				break;
			case EStationType.MediumStation:
				resultQuantity = MaxGoodsQuantityMediumStation;
				break;
			case EStationType.SmallStation:
				resultQuantity = MaxGoodsQuantitySmallStation;
				break;
            case EStationType.NPCStation:
                resultQuantity = MaxGoodsQuantityNpcStation;
                break;
		}

		// Example: with maxGoodsQuantityByDifficulty 0.2 and Difficulty01 of 1, the rate is 0.8,
		// so a big station's 200 becomes 160. At Difficulty01 of 0 the cap is unchanged.
		float rateByDifficultyLevel = Mathf.Clamp01(1 - maxGoodsQuantityByDifficulty * Game.player.Difficulty01);

		// The cast truncates toward zero. For example, 25 × 0.9 = 22.5 gives 22.
		return (int)(resultQuantity * rateByDifficultyLevel);
    }

	public int GetMaxCoalQuantityByStationType(EStationType type)
	{
		switch (type)
		{
			case EStationType.BigStation:
				return MaxCoalQuantityBigStation;
			case EStationType.WashingtonStation:
			case EStationType.MediumStation:
				return MaxCoalQuantityMediumStation;
            case EStationType.SmallStation:
                return MaxCoalQuantitySmallStation;
            default:
				// This branch also covers NPCStation and reads the value through
				// SpecialModifiersEconomy.Context rather than this instance's own field.
				return SpecialModifiersEconomy.Context.MaxCoalQuantityNpcStation;
		}
	}

	public EconomyType GetEconomyType(EEconomyType type)
	{
		switch (type)
		{
			case EEconomyType.Small_1:
				return Small_1;
			case EEconomyType.Small_2:
                return Small_2;
            case EEconomyType.Middle_1:
                return Middle_1;
			case EEconomyType.Middle_2:
                return Middle_2;
			case EEconomyType.Middle_3:
                return Middle_3;
			case EEconomyType.Large_1:
                return Large_1;
			case EEconomyType.Large_2:
                return Large_2;
            case EEconomyType.NPC_Civilian:
                return NPC_Civilian;
            case EEconomyType.NPC_Natives:
                return NPC_Natives;
            case EEconomyType.NPC_Bandit:
                return NPC_Bandit;
            case EEconomyType.NPC_Union:
                return NPC_Union;

            case EEconomyType.NPC_Confederate:
                return NPC_Confederate;
            default:
                // Reached for Large_3 and for any enum value not matched above.
                return Large_3;
			}
	}

	#region StationCompany

	/// <summary>
	/// Linear scan that returns the first entry whose stationType matches, so a duplicate entry
	/// later in the list is never used.
	/// </summary>
	public StationCompanyCustomize GetStationCompanyCustomize(EStationType stationType)
	{
		foreach (var stationCompanyCustomize in stationCustomizeList)
		{
			if (stationCompanyCustomize.stationType == stationType)
			{
				return stationCompanyCustomize;
			}
		}

		Debug.LogError("Can't find StationCompanyCustomize for " + stationType);

		// When no entry matches, the method logs an error and still returns a usable default, so
		// callers never receive null here.
		return StationCompanyCustomize.GetDefault();
	}

	#endregion


	#region PaymentStatistic

	/// <summary>
	/// Built once from paymentStatisticList on the first GetPaymentContext call. Later edits to the
	/// list are not reflected until this field is reset.
	/// </summary>
	private Dictionary<EPayment, PaymentStatisticContext> _paymentStatisticMap;

	public PaymentStatisticContext GetPaymentContext(EPayment type)
	{
		if(_paymentStatisticMap == null)
		{
			_paymentStatisticMap = new Dictionary<EPayment, PaymentStatisticContext>();
			foreach(var item in paymentStatisticList)
			{
				// When the list holds duplicate types, the first entry wins and later ones are
				// skipped.
				if (_paymentStatisticMap.ContainsKey(item.type)) continue;
				_paymentStatisticMap.Add(item.type, item);
			}
		}

		// Returns null for a payment type with no configured entry.
		return _paymentStatisticMap.ContainsKey(type) ? _paymentStatisticMap[type] : null;
	}

	#endregion

    #region News

	public float GetSubscribePriceRateByStationType(EStationType type)
	{
		switch (type)
		{
			case EStationType.BigStation:
			case EStationType.WashingtonStation:
                return newsPriceBigStation;
            case EStationType.MediumStation:
                return newsPriceMediumStation;
            default:
				return newsPriceSmallStation;
		}
	}

    #endregion

	#region GoodsWorth

	/// <summary>
	/// The result is the tier rate plus worthRateDelta × level. Example: Steel at level 3 gives 0.4
	/// + 0.01 × 3 = 0.43.
	/// </summary>
	public float GetGoodsWorthRate(EEconomyGoodsType type, int level)
	{
		float result = 0;

		switch (type)
		{
			case EEconomyGoodsType.Cotton:
			case EEconomyGoodsType.Food:
			case EEconomyGoodsType.Tobacco:
			case EEconomyGoodsType.Coal:
			case EEconomyGoodsType.Cloth:
				result = worthRateVeryCheap;
				break;
			case EEconomyGoodsType.Steel:
			case EEconomyGoodsType.Oil:
			case EEconomyGoodsType.Fur:
				result = worthRateCheap;
				break;
			case EEconomyGoodsType.Tools:
			case EEconomyGoodsType.Medicines:
			case EEconomyGoodsType.Bricks:
				result = worthRateNormal;
				break;
			case EEconomyGoodsType.Alcohol:
			case EEconomyGoodsType.Weapons:
				result = worthRateExpensive;
				break;
			case EEconomyGoodsType.Jewelry:
				result = worthRateVeryExpensive;
				break;
			// An unlisted goods type logs an error and falls back to a base of 0, so the result is
			// just worthRateDelta × level.
			default:
				Debug.LogError("Unknown goods type");
				break;
		}

		return result + worthRateDelta * level;
	}

	#endregion
}
