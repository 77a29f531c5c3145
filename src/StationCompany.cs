/*
 * Models a company in a town's economy. Product companies wrap an EconomyGoods and deliver its
 * output to the player's platform in the town. Service companies accrue money through
 * MoneyPerformance. Static factories fill an Economy with both kinds. The modifier constructor and
 * GetModifier round-trip the state for saving. Update does nothing unless the player owns the
 * company. When it runs, it recomputes the agglomeration bonus from companies in nearby towns and
 * the same town, then advances goods and money. Per-type data comes from a lazily built static map
 * of StationCompanyContext.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
public class StationCompany
{
	/// <summary>
	/// Accumulates fractional money at IncrementRate per day. The whole part is withdrawn through
	/// IntegerProfit.
	/// </summary>
	public class MoneyPerformance
	{
		public MoneyPerformance(float rate = 0)
		{
			SetMoneyIncrementRate(rate);
		}

		/// <summary>
		/// Restores both the saved balance and the saved rate.
		/// </summary>
		public MoneyPerformance(StationCompanyModifier modifier)
		{
			CurrentMoney = modifier.currentMoney;
			IncrementRate = modifier.moneyIncrementRate;
		}

		public float CurrentMoney { get; private set; }
		public float IncrementRate { get; private set; }
		public bool IsActive
		{
			get { return IncrementRate > 0; }
		}

		public void SetMoneyIncrementRate(float rate)
		{
			IncrementRate = rate;
		}

		/// <summary>
		/// Reading this withdraws the money: 3.7 returns 3 and leaves 0.7. A negative balance such
		/// as -2.5 returns -2 and is left unchanged.
		/// </summary>
		public float IntegerProfit
		{
			get
			{
				int result = (int)CurrentMoney;
				if (result > 0)
				{
					CurrentMoney -= (result);
				}
				return result;
			}
		}

		public void Update(float days, float agglomerationRate)
		{
			// For example, a rate of 10 with agglomeration 0.2 over 7 days adds 10 × 1.2 × 7 = 84.
			float increment = (IncrementRate) * (1f + agglomerationRate);
			CurrentMoney += increment * days;
		}
	}

	private bool _isOwnedByPlayer;
	private string _agglomerationInfo;

	/// <summary>
	/// The IsOwnedByPlayer setter dereferences ParentEconomy.Town, so the economy must already have
	/// a town.
	/// </summary>
	public StationCompany(EStationCompanyType type, Economy economy)
	{
		Type = type;
		sguid = Guid.NewGuid().ToString();
		NextAuctionDate = GameTimeLine.startDate;
		ProfitMoney = new MoneyPerformance();
		ParentEconomy = economy;
		IsOwnedByPlayer = false;
	}

	public StationCompany(EStationCompanyType type, EconomyGoods goods, Economy economy)
		: this(type, economy)
	{
		// Works on a copy of the goods; the caller's instance is not changed.
		Goods = new EconomyGoods(goods);
		Goods.Quantity = 0; //all goods is used for production

		SpecialModifiersEconomyContext mod = SpecialModifiersEconomy.Context;
		float price = mod.priceRateForProductCompany * Goods.BasePrice;
		// The price scales with the goods' base price and is rounded by the configured fold rate.
		Price = (int)MathHelper.RoundIntegerPart(price, mod.stationCompanyPriceFoldRate);
	}

	public StationCompany(EStationCompanyType type, StationCompanyContext context, Economy economy)
		: this(type, economy)
	{
		Goods = new EconomyGoods();
		ProfitMoney.SetMoneyIncrementRate(context.moneyIncrementRate);

		SpecialModifiersEconomyContext mod = SpecialModifiersEconomy.Context;
		// For a service company, the price scales with its daily money rate instead.
		float price = mod.priceRateForServiceCompany * context.moneyIncrementRate;
		Price = (int)MathHelper.RoundIntegerPart(price, mod.stationCompanyPriceFoldRate);
	}

	/// <summary>
	/// This constructor does not chain to the base one. ParentEconomy is set before IsOwnedByPlayer
	/// because the setter marks that town dirty. AgglomerationRate stays 0 until
	/// UpdateAgglomeration runs.
	/// </summary>
	public StationCompany(StationCompanyModifier modifier, Economy economy)
	{
		Goods = modifier.goodsModifier != null ? new EconomyGoods(modifier.goodsModifier) : new EconomyGoods();
		sguid = modifier.sguid;
		NextAuctionDate = modifier.nextAuctionDate;
		Price = modifier.price;
		ProfitMoney = new MoneyPerformance(modifier);
		Type = modifier.type;

		ParentEconomy = economy;
		IsOwnedByPlayer = modifier.isOwnedByPlayer;
	}

	public EStationCompanyType Type { get; set; }
	public DateTime NextAuctionDate { get; private set; }
	public string sguid { get; private set; }
	public EconomyGoods Goods { get; private set; }
	public int Price { get; private set; }
	public float AgglomerationRate { get; private set; }
	public MoneyPerformance ProfitMoney { get; private set; }
	public string AgglomerationInfo
	{
		// Recomputes the agglomeration text and, as a side effect, AgglomerationRate itself.
		get
		{
			//Suppose AgglomerationInfo is called only on UserInterface activating (new StationCompanyItemView item)
			UpdateAgglomeration();
			return _agglomerationInfo;
		}
	}
	public Economy ParentEconomy { get; private set; }
	public bool IsOwnedByPlayer
	{
		get
		{
			return _isOwnedByPlayer;
		}

		// Every change marks the parent town dirty, even when the value is unchanged.
		set
		{
			_isOwnedByPlayer = value;
			ParentEconomy.Town.IsDirty = true;
		}
	}
	public string ToolTipText { get; private set; }

	/// <summary>
	/// Uses the last computed AgglomerationRate without refreshing it. The weekly figure is (1 +
	/// rate) × CnvWeekToDays × the goods or money increment rate.
	/// </summary>
	public string ProfitToStringForDegugUI
	{
		get
		{
			float profit = (1f + AgglomerationRate) * MathHelper.CnvWeekToDays;
			StringBuilder sb = new StringBuilder();
			if (IsProductCompany(Type))
			{
				profit *= Goods.incrementRate;
				sb.Append(profit.ToString("0"));
			}
			else
			{
				profit *= ProfitMoney.IncrementRate;
				sb.Append(UIHelper.MoneyToString(profit));
			}
			sb.Append(UIHelper.Space + "per week".Localize(ELCategory.PhysUnits));
			return sb.ToString();
		}
	}

	public string ProfitToString
	{
		get
		{
			StringBuilder sb = new StringBuilder();
			if (IsProductCompany(Type))
			{
				sb.Append("Production rate is: {profit}".Localize());
				// Both branches insert the same figure; only the localized prefix differs.
				sb.Replace("{profit}", ProfitToStringForDegugUI);
			}
			else
			{
				sb.Append("Profit is: {profit}".Localize());
				sb.Replace("{profit}", ProfitToStringForDegugUI);
			}
			return sb.ToString();
		}
	}

	public Sprite ProductIcon
	{
		get
		{
			if (IsProductCompany(Type))
			{
				// Assumes an item holder exists for the goods type.
				return ItemDataBase.GetItems<EconomyItemHolder, EconomyItemContext>(EItemType.EconomyItem).Find(x => x.goodsType == Goods.type).icon;
			}
			return SpecialModifiersGUI.Context.MoneyIcon;
		}
	}

	public Sprite SmallIcon
	{
		get
		{
			return GetContext(Type).smallIcon;
		}
	}

	public Sprite Icon
	{
		get
		{
			return GetContext(Type).icon;
		}
	}

	private static Dictionary<EStationCompanyType, StationCompanyContext> _contextMap = null;

	/// <summary>
	/// The map is built once from the configured list and never refreshed. A duplicate type would
	/// throw during the build, and an unknown type throws on lookup.
	/// </summary>
	public static StationCompanyContext GetContext(EStationCompanyType type)
	{
		if (_contextMap == null)
		{
			_contextMap = new Dictionary<EStationCompanyType, StationCompanyContext>();
			SpecialModifiersEconomyContext mod = SpecialModifiersEconomy.Context;
			StationCompanyContextFList companyContextFList = mod.stationCompanyList;
			foreach (StationCompanyContext context in companyContextFList)
			{
				_contextMap.Add(context.type, context);
			}
		}
		return _contextMap[type];
	}

	/// <summary>
	/// Filled with nearby town Ids on the first UpdateAgglomeration and cached after that.
	/// </summary>
	private List<int> TownList { get; set; }

	public bool CanUseInAuction
	{
		get
		{
			if (IsOwnedByPlayer)
			{
				return false;
			}
			// The auction date must be strictly before the current game date.
			return NextAuctionDate < Game.timeLine.Date;
		}
	}

	public string Name
	{
		get { return GetContext(Type).name; }
	}

	public static bool IsProductCompany(EStationCompanyType type)
	{
		SpecialModifiersEconomyContext mod = SpecialModifiersEconomy.Context;
		// Indexes the list by enum value, whereas GetContext looks contexts up by their type
		// field. The list order must therefore match the enum.
		return mod.stationCompanyList[(int)type].producesGoods;
	}

	public static bool IsServiceCompany(EStationCompanyType type)
	{
		SpecialModifiersEconomyContext mod = SpecialModifiersEconomy.Context;
		return !mod.stationCompanyList[(int)type].producesGoods;
	}

	public StationCompanyModifier GetModifier()
	{
		return new StationCompanyModifier()
		{
			type = Type,
			goodsModifier = Goods != null ? Goods.GetModifier() : null,
			sguid = sguid,
			nextAuctionDate = NextAuctionDate,
			isOwnedByPlayer = IsOwnedByPlayer,
			price = Price,
			currentMoney = ProfitMoney.CurrentMoney,
			moneyIncrementRate = ProfitMoney.IncrementRate
		};
	}

	/// <summary>
	/// goodsMap lists, per goods type, the player's items in this town. Their count limits how much
	/// new product is delivered.
	/// </summary>
	public void Update(int days, Dictionary<EEconomyGoodsType, List<int>> goodsMap)
	{
		if (!IsOwnedByPlayer)
		{
			return;
		}

		UpdateAgglomeration();
		float agglomerationRate = AgglomerationRate;
		Goods.UpdateWithAgglomeration(ParentEconomy, days, false, agglomerationRate);
		//set current goods quantity and check for maxGoodsQuantity
		int product = Goods.ExtractAllGoods();

		//Move goods to PlayerGoodsQuantity
		bool productCompany = IsProductCompany(Type);
		if (productCompany)
		{
			EEconomyGoodsType goodsType = GetGoodsType(Type);
			if (goodsMap.ContainsKey(goodsType))
			{
				int playerGoods = goodsMap[goodsType].Count;
				int maxQuantity = ParentEconomy.MaxGoodsQuantity - playerGoods;
				// For example, with a maximum of 50 and 45 already held, a product of 8 becomes 5.
				// When the player is already over the maximum, the result is not positive and
				// nothing is delivered.
				product = Mathf.Clamp(product, 0, maxQuantity);
			}

			if (product > 0)
			{
				Game.player.AddGoodsToPlayerPlatformInTown(Goods.type, product, ParentEconomy.Town.ParentId);
				if (Game.IsWorldMap)
				{
					ParentEconomy.Town.TownEffectList.Add(new NUTownEffect("+" + product, ProductIcon));
				}
			}
		}

		// Money accrues for both kinds of company, using the rate just computed.
		ProfitMoney.Update(days, agglomerationRate);
	}

	public static List<StationCompany> CreateServicesCompany(Economy economy)
	{
		List<StationCompany> list = new List<StationCompany>();

		if (SpecialModifiersDebugFlags.Context.AddAllServiceCompanyInTown)
		{
			// In debug mode the list gets one company of every value from just after the
			// production marker up to and including the service marker.
			for (int i = (int)EStationCompanyType.__PRODUCTION__END__ + 1; i <= (int)EStationCompanyType.__SERVICE__END__; i++)
			{
				EStationCompanyType type = (EStationCompanyType)i;
				StationCompanyContext context = GetContext(type);
				list.Add(new StationCompany(type, context, economy));
			}
		}
		else
		{
			StationCompanyCustomize stationCompanyCustomize = SpecialModifiersEconomy.Context.GetStationCompanyCustomize(economy.StationType);
			for (int i = 0, COUNT = stationCompanyCustomize.serviceCompany; i < COUNT; ++i)
			{
				// Each draw is independent, so the same service type may appear more than once.
				EStationCompanyType type = (EStationCompanyType)Game.random.Range((int)EStationCompanyType.__PRODUCTION__END__ + 1, (int)EStationCompanyType.__SERVICE__END__ + 1);
				StationCompanyContext context = GetContext(type);
				list.Add(new StationCompany(type, context, economy));
			}
		}

		return list;
	}

	public static List<StationCompany> CreateProductCompany(Economy economy, bool isCoalMinePresent)
	{
		SpecialModifiersEconomyContext mod = SpecialModifiersEconomy.Context;
		float MinIncRate = mod.minIncrementRateForCreation;
		List<EconomyGoods> goods = new List<EconomyGoods>();

		//Checking for competition
		foreach (var item in economy.GoodsList)
		{
			// Only goods allowed for randomization and growing at least at the minimum rate become
			// candidates.
			if (!EconomyGoods.IsEnableRandomize((int)item.type) || item.incrementRate < MinIncRate)
			{
				continue;
			}
			goods.Add(new EconomyGoods(item));
		}

		// Sorts by increment rate, highest first; near-equal rates keep no set order.
		goods.Sort((x, y) =>
		{
			float xRate = x.incrementRate;
			float yRate = y.incrementRate;
			if (MathHelper.AreFloatsEqual(xRate, yRate))
			{
				return 0;
			}
			return xRate < yRate ? 1 : -1;
		});

		if (isCoalMinePresent)
		{
			EconomyGoods goodsCoal = new EconomyGoods();
			goodsCoal.type = EEconomyGoodsType.Coal;
			goodsCoal.incrementRate = mod.coalMainIncRate;
			goodsCoal.SetBaseBuyPrice(economy[goodsCoal.type].BasePrice);

			// Coal goes to the front and counts toward the company quota computed below.
			goods.Insert(0, goodsCoal);
		}

		List<StationCompany> list = new List<StationCompany>();

		if (SpecialModifiersDebugFlags.Context.AddAllProductCompanyInTown)
		{
			for (int i = 0, count = Economy.GoodsKindQuantity; i < count; ++i)
			{
				EEconomyGoodsType goodsType = (EEconomyGoodsType)i;
				if (goodsType == EEconomyGoodsType.Fur) continue; //Fur factory is not exist
				EStationCompanyType type = GetStationCompanyType(goodsType);
				EconomyGoods economyGoods = new EconomyGoods();
				economyGoods.type = goodsType;
				economyGoods.incrementRate = 0.77f;
				economyGoods.SetBaseBuyPrice(55);

				StationCompany stationCompany = new StationCompany(type, economyGoods, economy);
				list.Add(stationCompany);
			}
		}
		else
		{
			StationCompanyCustomize customize = mod.GetStationCompanyCustomize(economy.StationType);
			// If the candidates already exceed the quota, all of them are kept.
			int remains = (customize.productCompany - goods.Count);

			if (remains > 0)
			{
				List<EEconomyGoodsType> types = new List<EEconomyGoodsType>();
				for (int i = 0, count = Economy.GoodsKindQuantity; i < count; ++i)
				{
					var goodsType = (EEconomyGoodsType)i;
					if (EconomyGoods.IsEnableRandomize(i) && goods.Find(x => x.type == goodsType) == null)
					{
						types.Add(goodsType);
					}
				}

				MathHelper.RndPermutation(types);

				// Here the minimum equals the value, so this only caps it at types.Count. For
				// example, 3 remaining with 2 unused types creates 2.
				for (int i = 0, count = Mathf.Clamp(remains, remains, types.Count); i < count; ++i)
				{
					var goodsType = types[i];
					var goodsTMP = new EconomyGoods();
					goodsTMP.incrementRate = customize.incrementRate;
					goodsTMP.type = goodsType;

					var contextTMP = mod.GetEconomyItemContext(goodsType);
					goodsTMP.SetBaseBuyPrice(contextTMP.basePrice);
					goods.Add(goodsTMP);
				}
			}

			for (int i = 0, COUNT = goods.Count; i < COUNT; ++i)
			{
				EStationCompanyType type = GetStationCompanyType(goods[i].type);
				list.Add(new StationCompany(type, goods[i], economy));
			}
		}

		return list;
	}

	/// <summary>
	/// Gathers the companies in nearby towns, plus the other companies of this town matched by
	/// sguid. For each configured effect, every player-owned company of the effect's type adds the
	/// effect rate, so two owned companies add it twice. Effects with no owned match are listed in
	/// gray once each. The total is clamped to [0, maxAgglomerationEffect]; for example, effects of
	/// 0.1 and 0.2 with a cap of 0.25 give 0.25.
	/// </summary>
	public void UpdateAgglomeration()
	{
		if (TownList == null)
		{
			TownList = Game.wmNodeManager.TownsByRadius(ParentEconomy.Town.ParentId, 1, 1);
		}

		List<Tuple<StationCompany, int>> companies = new List<Tuple<StationCompany, int>>();

		for (int i = 0, COUNT = TownList.Count; i < COUNT; ++i)
		{
			int id = TownList[i];
			WorldMapTown town = Game.wmNodeManager.GetTown(id);
			if (town == null)
			{
				continue;
			}

			for (int j = 0, n = town.Economy.StationCompanyList.Count; j < n; ++j)
			{
				StationCompany stationCompany = town.Economy.StationCompanyList[j];
				companies.Add(new Tuple<StationCompany, int>(stationCompany, town.ParentId));
			}
		}

		for (int i = 0, n = ParentEconomy.StationCompanyList.Count; i < n; ++i)
		{
			StationCompany stationCompany = ParentEconomy.StationCompanyList[i];
			if (stationCompany.sguid != sguid)
			{
				companies.Add(new Tuple<StationCompany, int>(stationCompany, ParentEconomy.Town.ParentId));
			}
		}

		float rate = 0f;
		CompanyAgglomerationEffectFList effects = GetContext(Type).agglomerationEffectList;

		List<string> infoPlayerCompaniesList = new List<string>();
		List<string> infoOthersList = new List<string>();

		foreach (CompanyAgglomerationEffect item in effects)
		{
			bool hasNoCompany = true;
			foreach (Tuple<StationCompany, int> tuple in companies)
			{
				StationCompany stationCompany = tuple.First;
				int townId = tuple.Second;
				if (stationCompany.Type != item.type)
				{
					continue;
				}
				StringBuilder sb = new StringBuilder();
				sb.Append("\t" + stationCompany.Name.Localize());
				sb.Append(" +");
				sb.Append((item.rate * 100f).ToString("0") + "%");

				if (stationCompany.IsOwnedByPlayer)
				{
					rate += item.rate;
					sb.Append(" (" + WorldMap.TownNameById(townId).Localize() + ")");
					infoPlayerCompaniesList.Add(sb.ToString().SetColor(UIHelper.clrPositiveDarkBG));
					// Companies the player does not own neither add to the rate nor clear this
					// flag.
					hasNoCompany = false;
				}
			}

			if (hasNoCompany)
			{
				string text = "\t" + GetContext(item.type).name.Localize();
				text += " +";
				text += (item.rate * 100f).ToString("0") + "%";
				text = text.SetColor(Color.gray);

				if (!infoOthersList.Contains(text))
				{
					infoOthersList.Add(text);
				}
			}
		}

		StringBuilder infoSB = new StringBuilder();
		if (infoPlayerCompaniesList.Count > 0 || infoOthersList.Count > 0)
		{
			infoSB.Append("Agglomeration with:".Localize());
			for (int i = 0, n = infoPlayerCompaniesList.Count; i < n; ++i)
			{
				infoSB.Append("\n" + infoPlayerCompaniesList[i]);
			}
			for (int i = 0, n = infoOthersList.Count; i < n; ++i)
			{
				infoSB.Append("\n" + infoOthersList[i]);
			}
			_agglomerationInfo = infoSB.ToString();
		}
		else
		{
			// With no configured effects, the info text is empty.
			_agglomerationInfo = string.Empty;
		}

		AgglomerationRate = Mathf.Clamp(rate, 0f, SpecialModifiersEconomy.Context.maxAgglomerationEffect);
	}

	/// <summary>
	/// An unmapped type logs an error and falls back to Cotton.
	/// </summary>
	public static EEconomyGoodsType GetGoodsType(EStationCompanyType type)
	{
		switch (type)
		{
			case EStationCompanyType.CottonPlantation: return EEconomyGoodsType.Cotton;
			case EStationCompanyType.SteelFactory: return EEconomyGoodsType.Steel;
			case EStationCompanyType.OilWell: return EEconomyGoodsType.Oil;
			case EStationCompanyType.FoodFarm: return EEconomyGoodsType.Food;
			case EStationCompanyType.TobaccoPlantation: return EEconomyGoodsType.Tobacco;
			case EStationCompanyType.AlcoholDistiller: return EEconomyGoodsType.Alcohol;
			case EStationCompanyType.WeaponFactory: return EEconomyGoodsType.Weapons;
			case EStationCompanyType.CoalMine: return EEconomyGoodsType.Coal;
			case EStationCompanyType.TextileManufactory: return EEconomyGoodsType.Cloth;
			case EStationCompanyType.JewelryManufactory: return EEconomyGoodsType.Jewelry;
			case EStationCompanyType.ToolsFactory: return EEconomyGoodsType.Tools;
			case EStationCompanyType.Drugstore: return EEconomyGoodsType.Medicines;
			case EStationCompanyType.Brickworks: return EEconomyGoodsType.Bricks;

			default:
				{
					Debug.LogError("Can't find correct GoodsType");
					return EEconomyGoodsType.Cotton;
				}
		}
	}

	/// <summary>
	/// Fur has no company here, so it hits the default branch, which logs an error and returns
	/// CottonPlantation.
	/// </summary>
	public static EStationCompanyType GetStationCompanyType(EEconomyGoodsType type)
	{
		switch (type)
		{
			case EEconomyGoodsType.Cotton: return EStationCompanyType.CottonPlantation;
			case EEconomyGoodsType.Steel: return EStationCompanyType.SteelFactory;
			case EEconomyGoodsType.Oil: return EStationCompanyType.OilWell;
			case EEconomyGoodsType.Food: return EStationCompanyType.FoodFarm;
			case EEconomyGoodsType.Tobacco: return EStationCompanyType.TobaccoPlantation;
			case EEconomyGoodsType.Alcohol: return EStationCompanyType.AlcoholDistiller;
			case EEconomyGoodsType.Weapons: return EStationCompanyType.WeaponFactory;
			case EEconomyGoodsType.Coal: return EStationCompanyType.CoalMine;
			case EEconomyGoodsType.Cloth: return EStationCompanyType.TextileManufactory;
			case EEconomyGoodsType.Jewelry: return EStationCompanyType.JewelryManufactory;
			case EEconomyGoodsType.Tools: return EStationCompanyType.ToolsFactory;
			case EEconomyGoodsType.Medicines: return EStationCompanyType.Drugstore;
			case EEconomyGoodsType.Bricks: return EStationCompanyType.Brickworks;

			default:
				{
					Debug.LogError("Can't find correct StationCompanyType");
					return EStationCompanyType.CottonPlantation;
				}
		}
	}
}
