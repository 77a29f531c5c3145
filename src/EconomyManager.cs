/*
 * Runs the trade economy across every town: it holds the bank, fee, auction, contraband, share,
 * company and AI trader managers, and the time line's daily callback drives them in a fixed order,
 * then charges monthly newspaper subscriptions and pays weekly company profit. Player trades at
 * the current town move economy items between the market, warehouse and train grids, then change
 * money and the town's goods stock by the number of items actually moved. History events either
 * cache a town economy for later restoration or take the player's companies away in the affected
 * towns. Load must run before any daily update, because it creates the sub-managers and the cache
 * list, and the nested Data class carries this state through saves; the rest draws a debug panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Registers itself with the time line as a daily listener when constructed; Destroy must be called
/// to unregister it, or the time line keeps calling OnDayUpdate.
/// </summary>
public class EconomyManager : ITimeDayUpdateable
{
	public BankManager bankManager;
	public FeeManager feeManager;
	public AuctionManager auctionManager;
	public Contraband contraband;
	public ShareManager shareManager;
	public CompanyManager companyManager;
	public AiTraderManager aiTraderManager;
	/// <summary>
	/// Created once in the constructor and never replaced; Load refills its contents instead of
	/// assigning a new instance.
	/// </summary>
	public readonly EconomyStatistic statistic;

	/// <summary>
	/// Town economies saved by history events and waiting to be restored, keyed by town node id;
	/// CreateCachedEconomy searches before it adds, so each id has at most one entry. The field
	/// stays null until Load assigns it, so OnDayUpdate and ApplyHistoryEvent need Load to have run
	/// first.
	/// </summary>
	private List<CachedEconomy> _cachedEconomyList;
	private bool _tradingClues;
	/// <summary>
	/// Last day subscriptions were charged; GetSubscriptionPayment compares its year and month, so
	/// a first-of-month day processed twice charges only once.
	/// </summary>
	private DateTime SubscriptionPaymentDate { get; set; }
	/// <summary>
	/// Last day company profit was computed; GetCompanyProfit compares it by day, so a Monday
	/// processed twice pays out only once.
	/// </summary>
	private DateTime CompanyPaymentDate { get; set; }
	/// <summary>
	/// Optional listener called by BuyFromTownToPlayer with the total price of each purchase, after
	/// the money has been taken.
	/// </summary>
	public OnBuyFromTownToPlayer OnBuyFromTownToPlayer { get; set; }
	public bool TradingClues { get { return this._tradingClues; } }
	/// <summary>
	/// Static, so it is shared by every instance: the constructor resets it to 1, GetInitData sets
	/// it from the trading-profit hardcore option, and Load restores it from the save.
	/// AddBricksProductionForDLC1 adds it to the price-lowering rate.
	/// </summary>
	public static float TradeMarginOffset { get; protected set; }

	/// <summary>
	/// Debug panel state: which right-hand view is drawn and which town's goods table is shown.
	/// </summary>
	private EconomyManager.EShowType _showType;
	private Economy _selectedEconomy;

	public EconomyManager()
	{
		Game.timeLine.RegisterOneDayListener(this);
		this.statistic = new EconomyStatistic();
		EconomyManager.TradeMarginOffset = 1.0f;
		this._tradingClues = true;
	}

	/// <summary>
	/// Null when the player is at no town. GetTownBuyPrice, GetTownSellPrice and both trade methods
	/// read through this property without a check, so they require a current town.
	/// </summary>
	public Economy TownEconomy
	{
		get
		{
			if (Game.wmNodeManager.CurrentTown == null) return null;
			return Game.wmNodeManager.CurrentTown.Economy;
        }
	}

	//DLC1======
	public void AddBricksProductionForDLC1()
	{
		// Picks towns that lack the Dlc1 content flag and hold a Bricks goods entry that the town
		// does not consume.
		var dlc1TownList = 
			Game.wmNodeManager.TownList.FindAll(mt => 
			                                    (mt.ContentFlag & EGameContentFlags.Dlc1) == 0 && 
			                                    mt.Economy.GoodsList.Find(goods =>goods.type == EEconomyGoodsType.Bricks && !goods.IsConsumed) != null);
		var smec = SpecialModifiersEconomy.Context;
		var bricksItem = smec.GetEconomyItemContext(EEconomyGoodsType.Bricks);
		dlc1TownList.ForEach(delegate(WorldMapTown town)
		                     {
		                     	var economy = town.Economy;
		                     	var bricksGoods = economy.GoodsList.Find(goods =>goods.type == EEconomyGoodsType.Bricks);
		                     	var type = smec.GetEconomyType(economy.Type);
		                     	// The rate lowers the base price. For example incrementRate 0.2,
		                     	// DependBasePriceByIncrementRate 0.5 and TradeMarginOffset 1 give
		                     	// rate 0.3, so a base price of 100 becomes 70 at the next line.
		                     	var rate = bricksGoods.incrementRate*(type.DependBasePriceByIncrementRate + TradeMarginOffset);
		                     	var basePrice = bricksItem.basePrice;
		                     	var price = basePrice*(1f - rate);
		                     	bricksGoods.SetBaseBuyPrice(price);
		                     	// Producing towns start from the configured minimum share of
		                     	// capacity, other towns from zero; the random share is then scaled
		                     	// by the town's MaxGoodsQuantity and truncated to an int.
		                     	var fix = bricksGoods.IsProdused ? smec.rateMinQuantityInTown : 0;
		                     	var maxGoodsQuantity = (int)(Game.random.Range(fix, smec.rateByMaxQuantityInTown) * economy.MaxGoodsQuantity);
		                     	bricksGoods.Quantity = maxGoodsQuantity;

		                     	// Recomputes the current price only after both the base price and
		                     	// the quantity have been set.
		                     	bricksGoods.SetCurrentPrice(economy);
		                     });


		// Company count falls with difficulty and is rounded to nearest: Difficulty01 of 0 gives
		// 3+4=7, 0.5 gives 3+(int)2.5=5, and 1 gives 3.
		var c = 3 + (int)((1f - Game.player.Difficulty01) * 4f + .5f);

		// After the shuffle, taking the first entry and removing it each pass gives every chosen
		// town exactly one bricks company, and the count stops early if fewer towns qualify.
		dlc1TownList.Randomize();
		while (c > 0 && dlc1TownList.Count > 0)
		{
			var town = dlc1TownList.First();
			var economy = town.Economy;
			var bricksGoods = economy.GoodsList.Find(goods =>goods.type == EEconomyGoodsType.Bricks);
			// Chosen towns get a random increment rate between 0.5 and 1.5, which replaces
			// whatever the rate was when the price above was set.
			bricksGoods.incrementRate = Game.random.Range(.5f, 1.5f);


			var stockCompanyType = StationCompany.GetStationCompanyType(EEconomyGoodsType.Bricks);
			var context = StationCompany.GetContext(stockCompanyType);
			// The company is bound to this town's bricks goods and economy, and its profit
			// increment rate comes from the per-type context.
			var stationCompany = new StationCompany(stockCompanyType, bricksGoods, economy);
			stationCompany.ProfitMoney.SetMoneyIncrementRate(context.moneyIncrementRate);
			town.Economy.StationCompanyList.Add(stationCompany);
			c--;
			dlc1TownList.RemoveAt(0);
		}
	}
	//DLC1======
	public void UpdateAgglomeration()
	{
		// Recomputes agglomeration for every company in every town; it is called again whenever a
		// company's owner changes, here and from the debug panel.
		foreach (var wmTown in Game.wmNodeManager.TownList)
		{
			foreach (var sc in wmTown.Economy.StationCompanyList)
				sc.UpdateAgglomeration();
		}
	}

	public void UpdateStatistic(float amount, EPayment type) { this.statistic.UpdateEconomyOperateion(amount, type); }

	/// <summary>
	/// Returns the profit of all town companies only on a Monday that has not been paid yet, and
	/// zero on any other call; the day is stored before summing. Only positive town profits are
	/// added, so a town with a loss never lowers the total. The caller pays the money.
	/// </summary>
	public float GetCompanyProfit()
	{
		if (Game.timeLine.Date.DayOfWeek != DayOfWeek.Monday)
			return 0.0f;
		if (this.CompanyPaymentDate.IsTheSameDay(Game.timeLine.Date))
			return 0.0f;
		this.CompanyPaymentDate = Game.timeLine.Date;
		var totalProfit = 0.0f;
		foreach (var wmTown in Game.wmNodeManager.TownList)
		{
			var profit = wmTown.Economy.GetStationCompanyMoneyProfit();
			if (profit > 0.0f)
			{
				totalProfit += profit;
				// Floating profit text is added to the town only while the world map is shown.
				if (Game.IsWorldMap)
					wmTown.TownEffectList.Add(new NUTownEffect(UIHelper.MoneyToString(profit, true), null));
			}
		}
		return totalProfit;
	}
	/// <summary>
	/// Price scaled by the station-type rate, then kept at 1 or more and truncated to an int: 2.7
	/// gives 2 and 0.4 gives 1.
	/// </summary>
	public float GetSubscriptionPricePerMonth(EStationType stationType = EStationType.SmallStation)
	{
		var mcc = SpecialModifiersEconomy.Context;
		var stationTypeRate = mcc.GetSubscribePriceRateByStationType(stationType);
		var val = mcc.subscriptionPricePerMonth * stationTypeRate;
		return (int)Mathf.Clamp(val, 1f, val);
	}
	/// <summary>
	/// Runs only on the first day of a month and only once per calendar month. A local copy of the
	/// player's money is reduced town by town, so towns earlier in TownList are served first: with
	/// 150 money and two towns at 100 each, the first is paid and the second loses its
	/// subscription. The total is charged in one ChangeMoney call.
	/// </summary>
	private void GetSubscriptionPayment()
	{
		if (!Game.timeLine.Date.IsFirstDayInMonth()) return;
		var date = Game.timeLine.Date;
		if (this.SubscriptionPaymentDate.Year == date.Year && this.SubscriptionPaymentDate.Month == date.Month)
			return;
		this.SubscriptionPaymentDate = date;
		var mcc = SpecialModifiersEconomy.Context;
		var sum = 0f;
		var list = new List<string>();
		var playerMoney = Game.player.Money;
		var townList = Game.wmNodeManager.TownList;
		foreach (var town in townList)
		{
			if (town.Economy.HasSubscription)
			{
				// This per-town price uses the same formula as GetSubscriptionPricePerMonth but
				// without its minimum of 1 or its truncation.
				var stationTypeRate = SpecialModifiersEconomy.Context.GetSubscribePriceRateByStationType(town.StationType);
				var price = mcc.subscriptionPricePerMonth * stationTypeRate;
				// Money must exceed the price; money exactly equal to it cancels the subscription.
				if (playerMoney > price)
				{
					playerMoney -= price;

					sum += price;
				}
				else
				{
					// The cancelled town is no longer charged in later months until
					// HasSubscription is set again.
					town.Economy.HasSubscription = false;
					list.Add(town.Name.Localize(ELCategory.Name));
				}
			}
		}
		if (sum.IsNotZero())
		{
			// Keeps a nonzero total at 1 or more before it is shown and charged.
			sum = Mathf.Clamp(sum, 1f, sum);
			var sb = new StringBuilder();
			sb.Append("Post Offices charged {money} for the newspaper monthly subscriptions".Localize()
			          .Replace("{money}", UIHelper.MoneyToString(sum, true).SetColor(UIHelper.ClrHighlight)));
			UIManager.instance.InfoPanel.AddText(sb.ToString());
			Game.player.ChangeMoney(-sum, EPayment.SubscriptionEconomyNews);
		}
		if (list.Count > 0)
		{
			var sb = new StringBuilder();

			sb.AppendLine("Due to non-payment your newspaper subscription was canceled in:".Localize());
			for (int i = 0, count = list.Count; i < count; i++)
			{
				sb.Append(list[i].SetColor(UIHelper.ClrHighlight));
				if (i < count - 1) sb.Append(", ");
			}
			UIManager.instance.InfoPanel.AddText(sb.ToString());
		}
	}

	public void UpdatePrices()
	{
		foreach (var wmTown in Game.wmNodeManager.TownList) wmTown.Update(0.0f);
	}
	public void UpdateStatistics()
	{
		this.statistic.Update();
		this.statistic.UpdatePaymentStatistic();
	}
	/// <summary>
	/// Restores every cached economy whose EnableRestore is set and whose town still exists.
	/// Restored entries are gathered first and removed after the loop, since removing them from the
	/// list inside its own foreach would throw.
	/// </summary>
	private void ChackCachedEconomyList()
	{
		var restoreEconomyList = new List<CachedEconomy>();
		foreach (var cachedEconomy in this._cachedEconomyList)
		{
			if (!cachedEconomy.EnableRestore)
				continue;
			var town = Game.wmNodeManager.GetTown(cachedEconomy.nodeId);
			// An entry whose town is not found stays in the list and is tried again the next day.
			if (town == null) continue;
			town.Economy.RestoreFromCache(cachedEconomy.modContext);
			restoreEconomyList.Add(cachedEconomy);

			// Goods piles on the platform are rebuilt only when the player stands at the station
			// of the restored town.
			if (Game.IsStation && town.ParentId == Game.wmNodeManager.CurrentNodeId)
				Game.itemManager.UpdateTownEconomyPiles();
		}
		foreach (var cachedEconomy in restoreEconomyList)
			this._cachedEconomyList.Remove(cachedEconomy);
	}

	/// <summary>
	/// Takes the player's companies in the towns a Fire event lists, or in the towns a Revolution
	/// or War event moves to another faction; other event types change nothing. Owned companies
	/// become town-owned and their names are collected per town into one message, which is shown
	/// only if at least one company was lost.
	/// </summary>
	private void ApplyStationCompanyInfluence(HistoryEvent historyEvent)
	{
		var townList=new List<WorldMapTown>();

		if (historyEvent.Type == EHistoryEventType.Fire)
		{
			// A missing id list is treated as empty, so the event adds no towns.
			var townIdList = historyEvent.TownIdList??new List<int>();
			foreach (var id in townIdList)
			{
				var town = Game.wmNodeManager.GetTown(id);
				if(town == null)continue;
				townList.Add(town);
			}
		}
		
		if(historyEvent.Type == EHistoryEventType.Revolution || historyEvent.Type == EHistoryEventType.War)
		{
			var townIdList = historyEvent.TownIdForChangeFractionList??new List<int>();
			foreach (var id in townIdList)
			{
				var town = Game.wmNodeManager.GetTown(id);
				if(town == null)continue;
				townList.Add(town);
			}
		}

		// The header is written once; each town that lost companies adds a line with its name and
		// a comma-separated list of the lost companies.
		var sb = new StringBuilder();
		sb.Append("You lose your property by {hisEv}".Localize());
		sb.Replace("{hisEv}",historyEvent.LocalizedCaption.SetColor(UIHelper.ClrHighlight));
		bool needPrint = false;
		foreach (var town in townList)
		{
			var playerProperty = new List<string>();
			foreach (var sc in town.Economy.StationCompanyList)
			{
				if(!sc.IsOwnedByPlayer) continue;
				needPrint = true;
				sc.IsOwnedByPlayer = false;
				Game.economyManager.UpdateAgglomeration();
				playerProperty.Add(sc.Name.Localize());
				Game.economyManager.UpdateAgglomeration();
			}
			if (playerProperty.Count > 0)
			{
				sb.AppendLine(String.Empty);
				sb.Append(town.Name.Localize().SetColor(UIHelper.ClrHighlight)); sb.Append(": ");
				for (int i = 0, count = playerProperty.Count;  i < count;  i++)
				{
					sb.Append(playerProperty[i]);

					if (i < count - 1) sb.Append(", ");
				}		
			}
		}
		if(needPrint)UIManager.instance.InfoPanel.AddText(sb.ToString());
	}
	/// <summary>
	/// Counts player-owned companies of one type across all towns, skipping towns without an
	/// economy.
	/// </summary>
	public int PlayerCompanyCount(EStationCompanyType companyType)
	{
		var companyCount = 0;
		foreach (var wmTown in Game.wmNodeManager.TownList)
		{
			var economy = wmTown.Economy;
			if(economy == null)continue;
			foreach (var sc in economy.StationCompanyList)
				if (sc.IsOwnedByPlayer && sc.Type == companyType)
					companyCount++;
		}
		return companyCount;
	}
	/// <summary>
	/// Gives up to count player-owned companies of the type back to the towns, visiting towns and
	/// their companies in list order, and returns how many were given back. A count of zero returns
	/// zero at once.
	/// </summary>
	public int RemovePlayerCompany(EStationCompanyType companyType, int count)
	{
		var removeCount = 0;
		foreach (var wmTown in Game.wmNodeManager.TownList)
		{
			var economy = wmTown.Economy;
			if(economy == null)continue;
			if(count == 0)break;
			foreach (var sc in economy.StationCompanyList)
			{
				if (sc.IsOwnedByPlayer && sc.Type == companyType)
				{
					sc.IsOwnedByPlayer = false;
					removeCount++;
					// Ends the inner loop when the quota is used up; the outer loop then stops at
					// its count check before the next town.
					if((--count) == 0)break;
				}
				
			}
		}
		return removeCount;
	}

	/// <summary>
	/// A null town list stops the whole method, so even Fire, War and Revolution effects are
	/// skipped. For each listed town, events other than Production, Consumption and GoodsNeutral
	/// update the economy cache before ExchangeGoods changes the goods.
	/// </summary>
	public void ApplyHistoryEvent(HistoryEvent hEvent)
	{
		var townIDs = hEvent.TownIdList;
		if (townIDs == null) return;
		this.ApplyStationCompanyInfluence(hEvent);
		for (var index = 0; index < townIDs.Count; ++index)
		{
			var town = Game.wmNodeManager.GetTown(townIDs[index]);
			if (town == null) continue;
			if (hEvent.Type != EHistoryEventType.Production
			    && hEvent.Type != EHistoryEventType.Consumption
			    && hEvent.Type != EHistoryEventType.GoodsNeutral)
				this.CreateCachedEconomy(town, hEvent);

			town.Economy.ExchangeGoods(hEvent.GoodsArray);
		}
		// Rebuilds the platform piles once after all towns are processed, and only when the player
		// is at a station.
		if (Game.IsStation)Game.itemManager.UpdateTownEconomyPiles();
	}

	/// <summary>
	/// Keeps the cache in step with an event. An existing entry for the town is kept and moved to
	/// the later finish date when the event saves the old economy, or dropped when it does not. If
	/// there is no entry, one is added only when the event saves the old economy.
	/// </summary>
	private void CreateCachedEconomy(WorldMapTown town, HistoryEvent hEvent)
	{		
		var date = hEvent.FinishDate;
		var cachedEconomy = this._cachedEconomyList.Find(x => x.nodeId == town.ParentId);
		if (cachedEconomy != null)
		{
			if (hEvent.SaveOldEconomy)
			{
				if (cachedEconomy.date < date)
					cachedEconomy.date = date;
			}
			else
				this._cachedEconomyList.Remove(cachedEconomy);
		}
		else if (hEvent.SaveOldEconomy)
			this._cachedEconomyList.Add(new CachedEconomy(town, date));
	}

	/// <summary>
	/// True when the player's money is at least the town buy price for the quantity multiplied by
	/// the quantity; exactly equal money counts as affordable.
	/// </summary>
	public bool CheckPossibleToBuy(ITradeable tradeableEntity, int quantity = 1)
	{
		var price = GetTownBuyPrice(tradeableEntity, quantity) * quantity;
		return Game.player.Money >= price;
	}
	public float GetTownBuyPrice(ITradeable tradeableEntity, int count = 1)
	{
		return this.TownEconomy.BuyPrice(tradeableEntity, count);
	}
	public float GetTownSellPrice(ITradeable tradeableEntity, int count = 1)
	{
		return this.TownEconomy.SellPrice(tradeableEntity, count);
	}
	/// <summary>
	/// Moves up to quantity items of a goods type from the market to the player and returns how
	/// many actually moved. By default the train is filled first (the first carriage grid unless
	/// targetGrid is given) and the rest goes to the warehouse; with toTrainFirst false the order
	/// is reversed. Money, town stock and trade statistics all use the moved count, not the
	/// requested one: asking for 5 when 3 fit the train and 2 fit the warehouse charges for 5, and
	/// if only 4 move in total it charges for 4.
	/// </summary>
	public int BuyFromTownToPlayer(EEconomyGoodsType goodsType, int quantity, out int consumed, bool toTrainFirst = true, Grid targetGrid = null, Cell targetCell = null, bool forceTargetCell = false)
	{
		var type = (int)goodsType;
		var goods = this.TownEconomy[type];
		// With no grid given and no carriages, targetGrid stays null and no items go to the train
		// at all.
		if (targetGrid == null && Train.userTrain.Carriages.Count > 0)
		{
			targetGrid = ItemManager.GridById(Train.userTrain.Carriages[0].UID);
		}
		var moveItemIDs = new List<int>();
		if (toTrainFirst)
		{
			if (targetGrid != null)
			{
				moveItemIDs.AddRange(Game.itemManager.MoveEconomyItemsFromPlatform(goodsType, quantity, ItemManager.MarketGrid, targetGrid,targetCell));
			}

			quantity -= moveItemIDs.Count;
			// When the items could not all go to the target cell, the warehouse move receives no
			// target cell.
			if (forceTargetCell && quantity > 0)
			{
				targetCell = null;
			}

			moveItemIDs.AddRange(Game.itemManager.MoveEconomyItemsFromPlatform(goodsType, quantity, ItemManager.MarketGrid, ItemManager.WarehouseGrid,targetCell));
		}
		else
		{
			moveItemIDs.AddRange(Game.itemManager.MoveEconomyItemsFromPlatform(goodsType, quantity, ItemManager.MarketGrid, ItemManager.WarehouseGrid, targetCell));
			quantity -= moveItemIDs.Count;
			if (targetGrid != null)
			{
				moveItemIDs.AddRange(Game.itemManager.MoveEconomyItemsFromPlatform(goodsType, quantity, ItemManager.MarketGrid, targetGrid, targetCell));
			}
		}
		quantity = moveItemIDs.Count;

		// The unit price is read before goods.Quantity is lowered below, and the same value is
		// stored on each bought item as its boughtPrice.
		var oneItemPrice = goods.BuyPrice;
		float totalPrice = oneItemPrice * quantity;

		Game.player.ChangeMoney(-totalPrice, EPayment.Goods, true);
		if (this.OnBuyFromTownToPlayer != null)
			this.OnBuyFromTownToPlayer(totalPrice);

		Game.statisticManager.SendEvent(EStatKey.BuyGoods, goodsType.ToString());

		goods.Quantity -= quantity;
		goods.TradeQuantityStatistic -= quantity;
		consumed = 0;
		// An id of -1 counts as consumed on arrival and is returned through the out parameter;
		// other ids that resolve to economy items get their bought price set.
		foreach (var moveItemId in moveItemIDs)
		{
			if (moveItemId == -1)
				consumed++;
			else if (Game.itemManager.ItemById(moveItemId) is EconomyItem economyItem)
				economyItem.boughtPrice = oneItemPrice;
		}

		// After every purchase the station crew data is saved and the quest and person pools are
		// updated.
		Singleton<StationCrewManager>.instance.SaveData();
		Game.questManager.Update(false);
		Game.personPool.Update();
		return quantity;
	}

	/// <summary>
	/// Moves up to quantity items from the player into the market and returns the number moved;
	/// payment and the town stock use that count. Train items go first by default, then warehouse
	/// items; with fromTrainFirst false the order is reversed.
	/// </summary>
	public int SellFromPlayerToTown(EEconomyGoodsType goodsType, int quantity, bool fromTrainFirst = true, int singleItemId = DefaultConstants.InvalidItemId, Cell targetCell = null)
	{
		var type = (int)goodsType;
		var goods = this.TownEconomy[type];
		var moveItemIDs = new List<int>();
		if (fromTrainFirst)
		{
			// A single item with a valid id is moved directly and always counted as one sold item,
			// without the type-based search.
			if (quantity == 1 && singleItemId != DefaultConstants.InvalidItemId)
			{
				var item = Game.itemManager.ItemById(singleItemId);
				Game.itemManager.MoveItemFromTrain(item as EconomyItem, ItemManager.MarketGrid);
				moveItemIDs.Add(singleItemId);
			}
			else
			{
				moveItemIDs.AddRange(Game.itemManager.MoveEconomyItemsFromTrain(goodsType, quantity, ItemManager.MarketGrid));
				quantity -= moveItemIDs.Count;

				moveItemIDs.AddRange(Game.itemManager.MoveEconomyItemsFromPlatform(goodsType, quantity, ItemManager.WarehouseGrid, ItemManager.MarketGrid, targetCell));
			}
		}
		else
		{
			moveItemIDs.AddRange(Game.itemManager.MoveEconomyItemsFromPlatform(goodsType, quantity, ItemManager.WarehouseGrid, ItemManager.MarketGrid, targetCell));
			quantity -= moveItemIDs.Count;
			moveItemIDs.AddRange(Game.itemManager.MoveEconomyItemsFromTrain(goodsType, quantity, ItemManager.MarketGrid));
		}

		quantity = moveItemIDs.Count;
		// Pays the town's current sell price for each moved item.
		var totalPrice = goods.SellPrice * quantity;

		Game.player.ChangeMoney(totalPrice, EPayment.Goods, true);

		goods.Quantity += quantity;
		goods.TradeQuantityStatistic += quantity;

		Singleton<StationCrewManager>.instance.SaveData();
		Game.questManager.Update(false);
		Game.personPool.Update();
		return quantity;
	}
	// Tender automatically fills with coal
	public bool BuyCoalFullTender(WorldMapTown town, Action callback = null)
	{
		// Buys coal at the given town to fill the tender, without going over the train's free mass
		// or the town's coal stock, and returns false with no money spent when there is no tender,
		// no town, an NPC town, no economy, nothing to buy or too little money.
		var tender = Train.userTrain != null ? Train.userTrain.Tender : null;
		if (tender == null) return false;
		if (town == null) return false;
		if (town.IsNpcTown) return false;
		var economy = town.Economy;
		if (economy == null) return false;
		var emptyCount = tender.FreeCoalSpace;
		// Capacity is the available mass divided by 1000 and truncated: 4500 gives 4 units.
		var capacity = (int)(Train.userTrain.AvailableMass / 1000f);
		if (emptyCount > capacity) emptyCount = capacity;
		if (emptyCount == 0) return false;
		var coalPrice = economy[(int)EEconomyGoodsType.Coal];
		if (emptyCount > coalPrice.Quantity) emptyCount = coalPrice.Quantity;
		if (emptyCount <= 0) return false;
		var oneItemPrice = coalPrice.BuyPrice;
		// The total is truncated to an int, so 3 units at 12.6 cost 37, and that truncated sum is
		// both checked against money and charged.
		var price = (int)(emptyCount * oneItemPrice);
		if (Game.player.Money < price) return false;
		Game.player.ChangeMoney(-price, EPayment.Goods, true);
		coalPrice.Quantity -= emptyCount;
		coalPrice.TradeQuantityStatistic -= emptyCount;
		var coalMass = SpecialModifiersEconomy.Context.GetEconomyItemContext(EEconomyGoodsType.Coal).mass;
		// Coal mass grows by units times the configured mass per unit and is clamped to the
		// tender's maximum, so any extra units bought are not loaded.
		tender.CoalMass = Mathf.Clamp(tender.CoalMass + (emptyCount * coalMass), 0f, tender.CoalMaxMass);
		var msg = "Coal x {quantity} automatically purchased for {price} and loaded to tender";
		msg = msg.Localize().Replace("{quantity}", emptyCount.ToString()).Replace("{price}", UIHelper.MoneyToString(price, true));
		UIManager.instance.InfoPanel.AddText(msg);
		Train.userTrain.InvalidateMass();
		if(UIManager.IsAlive)UIManager.instance.PanelTrainInfo.UpdateInfo();
		callback?.Invoke();
		return true;
	}

	/// <summary>
	/// Refreshes every town with a zero time step so prices reflect the new trade skill; it does
	/// the same as UpdatePrices.
	/// </summary>
	public void UpdateByChangePlayerSkillTrade()
	{
		foreach (var town in Game.wmNodeManager.TownList)
			town.Update(0.0f);
	}

	#region ITimeDayUpdateable implementation
	public void Destroy()
	{
		Game.timeLine.UnregisterOneDayListener(this);
	}

	/// <summary>
	/// Daily order matters: banks update, cached economies are restored, AI traders move, and then
	/// town economies advance by the elapsed days before auctions, subscriptions and the company
	/// profit check run. Platform piles and statistics are refreshed before the company profit is
	/// paid, so that payment lands after the statistics update.
	/// </summary>
	public void OnDayUpdate(int days)
	{
		this.bankManager.Update();
		this.ChackCachedEconomyList();
		this.aiTraderManager.Update();

		foreach (var node in Game.wmNodeManager.NodeMap)
		{
			var worldMapNode = node.Value;
			// Only real towns that are enabled advance; NPC camps advance only when the debug flag
			// for random traders is on.
			if (worldMapNode.IsRealTown && worldMapNode.Town.IsEnabled)
			{
				var economy = worldMapNode.Town.Economy;
				economy.Update(days);
			}
			if (worldMapNode.IsNpcTown && SpecialModifiersDebugFlags.Context.EnableRndTraderInNpcCamp)
			{
				worldMapNode.Town.Economy.Update(days);
			}
		}
		this.auctionManager.Update();
		this.GetSubscriptionPayment();
		// Profit is computed here, which also marks the day as paid, but it is credited to the
		// player only at the end of the method.
		var companyProfit = GetCompanyProfit();
		if (Game.IsStation)
			Game.itemManager.UpdateTownEconomyPiles();
		this.UpdateStatistics();

		if (companyProfit > 0.0f)
		{
			Game.player.ChangeMoney(companyProfit, EPayment.StationCompany);
			var sb = new StringBuilder();

			sb.Append("You have received profit from your companies: {money}".Localize());
			sb.Replace("{money}", UIHelper.MoneyToString(companyProfit, true).SetColor(UIHelper.ClrHighlight));
			UIManager.instance.InfoPanel.AddText(sb.ToString());
		}
	}
	#endregion

	/// <summary>
	/// True when the player owns at least one company of every type in the configured list. Each
	/// owned company removes one matching entry, so a type listed twice needs two companies, and an
	/// empty list always returns true.
	/// </summary>
	public bool IsOwnProductionChain()
	{
		var companyProductList = new List<EStationCompanyType>(SpecialModifiersEconomy.Context.ownProductionCompanyList);
		var townList = Game.wmNodeManager.TownList;
		foreach (var town in townList)
		{
			var economy = town.Economy;
			foreach (var sc in economy.StationCompanyList)
			{
				if(!sc.IsOwnedByPlayer)continue;
				companyProductList.Remove(sc.Type);
			}
		}
		return companyProductList.Count == 0;
	}

	/// <summary>
	/// Counts every player-owned company in towns that have an economy.
	/// </summary>
	public int OwnedCompaniesCount()
	{
		var count = 0;
		var townList = Game.wmNodeManager.TownList;
		foreach (var town in townList)
		{
			var economy = town.Economy;
			if (economy == null) continue;
			foreach (var sc in economy.StationCompanyList)
			{
				if (sc.IsOwnedByPlayer)
				{
					count++;
				}
			}
		}
		return count;
	}

	#region Debug UI-------------------------------------------------

	/// <summary>
	/// Selects the right-hand view of the debug panel; CachedEconomyList draws the goods of the
	/// selected town but no town list.
	/// </summary>
	private enum EShowType
	{
		RealTownEconomyList,
		NpcTownEconomyList,
		CachedEconomyList,
		StationAgglomeration,
		Statistic
	}
	/// <summary>
	/// One row of the trade quantity ranking: a goods type, its net trade quantity, and the town it
	/// belongs to.
	/// </summary>
	private class EconomyGoodsStatistic
	{
		public readonly EEconomyGoodsType type;
		public readonly int quantity;
		public readonly int townId;

		public EconomyGoodsStatistic(EEconomyGoodsType type, int quantity, int townId)
		{
			this.type = type;
			this.quantity = quantity;
			this.townId = townId;
		}
	}
	/// <summary>
	/// Draws a fixed left column of view buttons, bank buttons, auction dates and fees, then the
	/// view chosen in _showType at 210 pixels to the right of the start.
	/// </summary>
	public void DrawDebugInfo(Rect pos)
	{
		UIDebugPanel.DrawBackGround(pos);
		var startX = pos.x;
		var startY = pos.y;

		pos.width = 200f;
		if (GUI.Button(pos, "ECONOMY", UIHelper.GUIStyleButton))
			this._showType = EconomyManager.EShowType.RealTownEconomyList;
		pos.y += 22f;
		if (GUI.Button(pos, "AGGLOMERATION", UIHelper.GUIStyleButton))
			this._showType = EconomyManager.EShowType.StationAgglomeration;
		pos.y += 22f;
		pos.y += 22f;

		pos.y += 22f;


		UIHelper.CurrentWidth = 200;
		pos.width = 200f;
		UIHelper.CurrentGuiStyle.normal.textColor = Color.white;
		pos.x = startX;
		UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleLeft;
		pos.y += 22f;
		UIHelper.DrawLine(ref pos, "Banks".SetColor(Color.yellow), false);
		pos.y += 22f;


		foreach (var bank in Game.economyManager.bankManager.Banks)
		{
			if (GUI.Button(pos, bank.Name, UIHelper.GUIStyleButton))
			{
				NUBank.currentBank = bank;
				UIManager.instance.Bank.Show();
			}
			pos.y += 22f;
		}
		
		pos.x = startX;
		this.DrawAuctionInfo(ref pos);

		pos.x = startX;
		UIHelper.CurrentWidth = 200;
		var feeList = this.feeManager.FeeTxtList;
		if (feeList.Count > 0)
		{
			pos.x = startX;
			pos.y += 22f;
			UIHelper.AlignmentLeft();
			UIHelper.DrawLine(ref pos, "Fee".SetColor(Color.yellow), true);

			pos.y += 22f;

			UIHelper.AlignmentRight();
			foreach (var fee in feeList)
			{
				pos.x = startX;
				UIHelper.DrawLine(ref pos, fee, true);

				pos.y += 22f;
			}
		}

		pos.x = startX + 210f;
		pos.y = startY;
		switch (this._showType)
		{
			case EconomyManager.EShowType.RealTownEconomyList:
			case EconomyManager.EShowType.NpcTownEconomyList:
			case EconomyManager.EShowType.CachedEconomyList:
				this.DrawEconomyList(ref pos);
				break;
			case EconomyManager.EShowType.StationAgglomeration:
				DrawAgglomerationInfo(ref pos);
				break;
				case EconomyManager.EShowType.Statistic:
				this.DrawEconomyOperationStatistic(ref pos);
				break;
		}
	}

	/// <summary>
	/// Draws the ranking from GetTradeQuantityStat at a fixed screen position, three columns per
	/// line.
	/// </summary>
	private void DrawEconomyOperationStatistic(ref Rect pos)
	{
		pos.x = 500;
		pos.y = 200;
		var startX = pos.x;
		
		var list = GetTradeQuantityStat();
		foreach (var line in list)
		{
			pos.x = startX;
			// Each line has the form town|type|quantity, which GetTradeQuantityStat produces.
			var arr = line.Split('|');
			UIHelper.AlignmentLeft(100);
			UIHelper.DrawLine(ref pos, arr[0].SetColor(UIHelper.clrCream), true);
			
			UIHelper.AlignmentCenter(80);
			UIHelper.DrawLine(ref pos, arr[1].SetColor(UIHelper.clrCream), true);
			
			UIHelper.AlignmentCenter(80);
			UIHelper.DrawLine(ref pos, arr[2].SetColor(UIHelper.clrCream), true);
			
			pos.y += 22;
		}
	}

	/// <summary>
	/// Lists every company type with its agglomeration effects and rates.
	/// </summary>
	private void DrawAgglomerationInfo(ref Rect pos)
	{
		pos.x = 500;
		var startX = pos.x;
		// Casting each index to the enum assumes its values run from zero without gaps.
		var count = Enum.GetNames(typeof(EStationCompanyType)).Length;
		for (var i = 0; i < count; i++)
		{
			pos.x = startX;
			var type = (EStationCompanyType)i;
			var context = StationCompany.GetContext(type);
			UIHelper.AlignmentRight(200);
			UIHelper.DrawLine(ref pos, context.name.ToUpper().SetColor(UIHelper.clrHeader), true);
			pos.x += 3;
			var sb = new StringBuilder();
			for (int j = 0, k = context.agglomerationEffectList.Count; j < k; j++)
			{
				var ae = context.agglomerationEffectList[j];
				sb.Append(" ");
				sb.Append(ae.type);
				sb.Append(" ");
				sb.Append(("+" + UIHelper.PercentToString(ae.rate, true)).SetColor(UIHelper.ClrHighlight));
				if(j<k-1)sb.Append(", ".SetColor(UIHelper.clrCream));
			}
			UIHelper.AlignmentLeft(700);
			UIHelper.DrawLine(ref pos, sb.ToString().SetColor(UIHelper.clrCream), true);
			pos.y += 26;
		}
	}

	/// <summary>
	/// Shows the selected town's goods and companies, plus buttons to switch between the real and
	/// NPC town lists drawn 900 pixels to the right.
	/// </summary>
	private void DrawEconomyList(ref Rect pos)
	{
		if (_selectedEconomy == null)
		{
			// When nothing is selected, a fixed town id is used as the default selection.
			var town = Game.wmNodeManager.GetTown(5);
			_selectedEconomy = town.Economy;
		}
		var startX = pos.x;
		var startY = pos.y;
		UIHelper.GUIStyleFontBold.alignment = TextAnchor.MiddleRight;
		var realList = new List<Economy>();
		var npcList = new List<Economy>();
		foreach (var pair in Game.wmNodeManager.NodeMap)
		{
			var worldMapNode = pair.Value;
			if (worldMapNode.IsRealTown)
				realList.Add(worldMapNode.Town.Economy);
			else if (worldMapNode.IsNpcTown)
				npcList.Add(worldMapNode.Town.Economy);
		}
		// Lists are ordered by ordinal comparison of town names.
		realList.Sort(SortEconomyByTownName);
		npcList.Sort(SortEconomyByTownName);
		if (_selectedEconomy != null)
		{
			pos.width = UIHelper.CurrentWidth;
			pos.height = 22f;
			this.DrawGoods(ref pos, _selectedEconomy);

			pos.x = startX;
			DrawCompanyList(ref pos, _selectedEconomy.StationCompanyList);
		}
		pos.x = startX + 900f;
		pos.y = startY;
		pos.width = 120f;
		if (GUI.Button(pos, "REAL TOWNS", UIHelper.GUIStyleButton))
			this._showType = EconomyManager.EShowType.RealTownEconomyList;
		pos.x += pos.width;
		if (GUI.Button(pos, "NPC TOWNS", UIHelper.GUIStyleButton))
			this._showType = EconomyManager.EShowType.NpcTownEconomyList;
		pos.x += pos.width;
		if (GUI.Button(pos, "CACHED ECO", UIHelper.GUIStyleButton))
			this._showType = EconomyManager.EShowType.CachedEconomyList;
		
		pos.x = startX + 900f;
		pos.y += pos.height * 1.5f;
		switch (this._showType)
		{
			case EconomyManager.EShowType.RealTownEconomyList:
				DrawEconomyList(pos, realList);
				break;
			case EconomyManager.EShowType.NpcTownEconomyList:
				DrawEconomyList(pos, npcList);
				break;
		}
	}

	private int SortEconomyByTownName(Economy a, Economy b)
	{
		var aTownName = a.Town.Name;
		var bTownName = b.Town.Name;
		return String.CompareOrdinal(aTownName, bTownName);
	}
	/// <summary>
	/// Draws one row per economy; clicking a name selects that economy for the goods table. pos is
	/// passed by value, so the caller's rectangle is not moved.
	/// </summary>
	private void DrawEconomyList(Rect pos, IEnumerable<Economy> _economyList)
	{
		var startX = pos.x;
		foreach (var _economy in _economyList)
		{
			pos.x = startX;
			
			UIHelper.CurrentWidth = 65;
			UIHelper.GUIStyleFontBold.normal.textColor = UIHelper.clrCream;
			var name = _economy.Town.Name;
			if(string.IsNullOrEmpty(name))name = "NPC stan";
			
			UIHelper.CurrentGuiStyle = UIHelper.GUIStyleFontBold;
			UIHelper.GUIStyleFontBold.normal.textColor = UIHelper.clrCream;
			
			pos.width = 120f;
			pos.height = 22f;
			// The button text colour is changed for this row only and restored after the button is
			// drawn.
			var oldColor = UIHelper.GUIStyleButton.normal.textColor;
			UIHelper.GUIStyleButton.normal.textColor = UIHelper.clrCream;
			if (GUI.Button(pos, name, UIHelper.GUIStyleButton))
				this._selectedEconomy = _economy;
			UIHelper.GUIStyleButton.normal.textColor = oldColor;
			pos.x += pos.width;
			var town = _economy.Town;
			
			//id
			UIHelper.AlignmentCenter(30);
			UIHelper.DrawLine(ref pos, town.ParentId.ToString().SetColor(Color.gray), true);
			
			//attitude
			UIHelper.AlignmentCenter(40);
			var attitude = Organization.LocalizedAttitudeWord(town.government.Attitude());
			// Attitude words longer than five characters are cut to four: a seven-letter word
			// shows its first four letters, while a five-letter word is kept whole.
			if(attitude.Length > 5)attitude = attitude.Substring(0,4);
			UIHelper.DrawLine(ref pos, attitude, true);
			
			//StationType
			UIHelper.AlignmentCenter(30);
			UIHelper.DrawLine(ref pos, Station.StationTypeToString(town.StationType).SetColor(Color.gray), true);
			
			//Jail
			UIHelper.AlignmentCenter(40);
			var jail = town.Jail != null ? "Jail".SetColor(UIHelper.clrCream) : "-".SetColor(Color.gray);
			UIHelper.DrawLine(ref pos, jail, true);


			UIHelper.AlignmentCenter(40);
			var isTraiderTown = Game.economyManager.aiTraderManager.IsTownContainsTraider(town.ParentId);
			var content = isTraiderTown ? "Traid".SetColor(UIHelper.clrCream) : "-".SetColor(Color.gray);
			UIHelper.DrawLine(ref pos, content, true);

			UIHelper.AlignmentCenter(20);
			var content4 = _economy.Town.Economy.HasSubscription ? "S".SetColor(UIHelper.clrCream) : "-".SetColor(Color.gray);
			UIHelper.DrawLine(ref pos, content4, true);
			
			//health station
			UIHelper.AlignmentLeft(100);
			var healService = _economy.Town.CharacterHealService;
			if (healService == null)
			{
				UIHelper.DrawLine(ref pos, "-".SetColor(Color.gray), true);
			}
			else
			{
				if (healService.Entities.Count == 0)
				{
					UIHelper.DrawLine(ref pos, "Hosp is empty".SetColor(Color.gray), true);
				}
				else
				{
					var sb = new StringBuilder();
					foreach (var d in healService.Entities)
					{
						sb.Append(d.entityUID + " ");
					}
					UIHelper.DrawLine(ref pos, sb.ToString(), true);
				}
			}
			
			pos.y += 22f;
		}
	}

	/// <summary>
	/// The first pass draws the column headers; at its end i is set to -1, so the loop's increment
	/// starts the companies at index 0. An empty list draws no header.
	/// </summary>
	private void DrawCompanyList(ref Rect pos, List<StationCompany> companyList)
	{
		if (companyList.Count == 0) return;
		var startX = pos.x;
		pos.width = 200f;
		pos.height = 20f;
		pos.y += 20;
		
		var isHeader = true;
		UIHelper.IsHeader = true;
		UIHelper.CurrentGuiStyle.normal.textColor = UIHelper.clrCream;
		for (int i = 0, count = companyList.Count; i < count; i++)
		{
			pos.x = startX;
			pos.y += 20f;
			var company = companyList[i];
			UIHelper.AlignmentCenter(180);
			UIHelper.DrawLine(ref pos, isHeader ? "COMPANIES:" : company.Name, true);
			if (isHeader)
			{
				UIHelper.AlignmentCenter(70);
				UIHelper.DrawLine(ref pos, "Owner", true);
			}
			else
			{
				var player = company.IsOwnedByPlayer ? "Player".SetColor(Color.green) : "Town";
				pos.width = 70f;
				if (GUI.Button(pos, player, UIHelper.GUIStyleButton))
				{
					// Toggles ownership for testing and recomputes agglomeration right away.
					company.IsOwnedByPlayer = !company.IsOwnedByPlayer;
					Game.economyManager.UpdateAgglomeration();
				}
				pos.x += 70f;
			}
			var incrDelta = isHeader?  "IncRate/day":(StationCompany.IsProductCompany(company.Type)? company.Goods.incrementRate.ToString("0.00"):
			                                           (company.ProfitMoney.IncrementRate.ToString("0.0") + " $"));
			UIHelper.AlignmentCenter(120);
			UIHelper.DrawLine(ref pos, incrDelta, true);
			
			//money
			var money = isHeader? "Money": (StationCompany.IsServiceCompany(company.Type)? 
			                                    UIHelper.MoneyToString(company.ProfitMoney.CurrentMoney, true): "-".SetColor(Color.gray));
			UIHelper.AlignmentCenter(80);
			UIHelper.DrawLine(ref pos, money, true);
			
			//quantity
			var quantity = isHeader? "Quantity":(StationCompany.IsProductCompany(company.Type) ? (company.Goods.QuantityFloat.ToString("0.00")) : "-".SetColor(Color.gray));
			UIHelper.AlignmentCenter(70);
			UIHelper.DrawLine(ref pos, quantity, true);

			//nextAuction
			var auctionDate = company.NextAuctionDate - Game.timeLine.Date;
			// Days until the next auction, shown as 0 once the date has passed and as a dash for
			// companies the player owns.
			var nextAuctionTxt = isHeader? "Auction (d)": (company.IsOwnedByPlayer? "-": (auctionDate.TotalDays > 0)? auctionDate.TotalDays.ToString("0"): "0");
			UIHelper.AlignmentCenter(80);
			UIHelper.DrawLine(ref pos, nextAuctionTxt, true);

			//price
			var price = isHeader? "Price": (company.IsOwnedByPlayer? "-": UIHelper.MoneyToString(company.Price, true));
			UIHelper.AlignmentCenter(70);
			UIHelper.DrawLine(ref pos, price, true);

			//profit
			var profit = isHeader? "Profit": company.ProfitToStringForDegugUI;
			UIHelper.AlignmentCenter(120);
			UIHelper.DrawLine(ref pos, profit, true);

			//agglomeration
			var agglomeration = isHeader? "Agglo": UIHelper.PercentToString(company.AgglomerationRate, true);
			UIHelper.AlignmentCenter(60);
			UIHelper.DrawLine(ref pos, agglomeration, true);

			if (isHeader)
			{
				i = -1;
				isHeader = false;
				UIHelper.IsHeader = false;
			}
		}
	}
	/// <summary>
	/// Draws a right-aligned label and a left-aligned value on one row.
	/// </summary>
	private void DrawPairText(ref Rect pos, string textLeft, string textRight)
	{
		UIHelper.AlignmentRight(200);
		UIHelper.DrawLine(ref pos, textLeft, true);

		UIHelper.AlignmentLeft(500);
		UIHelper.DrawLine(ref pos, textRight, true);
	}
	/// <summary>
	/// Draws the town summary, debug toggles and the goods table. The table repeats index 0: the
	/// first pass is the header row, and i-- at the end of that pass makes the next pass draw goods
	/// 0 as data.
	/// </summary>
	private void DrawGoods(ref Rect pos, Economy economy)
	{
		var startX = pos.x;
		var town = economy.Town;
		pos.width = 120f;
		var name = town.Name;
		if (string.IsNullOrEmpty(name)) name = "NPC STATION";
		DrawPairText(ref pos, name.ToUpper().SetColor(Color.yellow), string.Empty);
		pos.x = startX;
		pos.y += 22f;
		var context = SpecialModifiersEconomy.Context;
		var txt1 = "id: ".SetColor(Color.grey);
		var txt2 = town.ParentId.ToString();
		txt2 = txt2.SetColor(UIHelper.clrCream);
		DrawPairText(ref pos, txt1, txt2);

		
		pos.x = startX;
		pos.y += 22f;
		txt1 = "station type: ".SetColor(Color.grey);
		txt2 = economy.StationType.ToString();
		txt2 = txt2.SetColor(UIHelper.clrCream);
		DrawPairText(ref pos, txt1, txt2);
		
		pos.x = startX;
		pos.y += 22f;
		txt1 = "economy type: ".SetColor(Color.grey);
		txt2 = economy.Type.ToString();
		txt2 = txt2.SetColor(UIHelper.clrCream);
		DrawPairText(ref pos, txt1, txt2);

		pos.x = startX;
		pos.y += 22f;
		txt1 = "max Goods: ".SetColor(Color.grey);
		txt2 = context.GetMaxGoodsQuantityByStationType(economy.StationType).ToString();
		txt2 = txt2.SetColor(UIHelper.clrCream);
		DrawPairText(ref pos, txt1, txt2);
		
		pos.x = startX;
		pos.y += 22f;
		txt1 = "max Coal: ".SetColor(Color.gray);
		txt2 = context.GetMaxCoalQuantityByStationType(economy.StationType).ToString();
		txt2 = txt2.SetColor(UIHelper.clrCream);
		DrawPairText(ref pos, txt1, txt2);

		pos.x = startX;
		pos.y += 22f;
		txt1 = "skill trade: ".SetColor(Color.gray);
		txt2 = UIHelper.BankPercentToString(Game.player.SkillTradeModifier, true);
		txt2 = txt2.SetColor(UIHelper.clrCream);
		DrawPairText(ref pos, txt1, txt2);

		pos.x = startX;
		pos.y += 22f;
		txt1 = "attitude: ".SetColor(Color.gray);
		txt2 = town.government.AttitudeText();
		txt2 = txt2.SetColor(UIHelper.clrCream);
		DrawPairText(ref pos, txt1, txt2);
		pos.x = startX;
		pos.width = 20f;
		pos.x += 380;
		// Attitude steps of 0.05 per click, up or down.
		if (GUI.Button(pos, "+")) 
			town.government.ChangeAttitude(0.05f);
		pos.x += 20;
		if (GUI.Button(pos, "-")) 
			town.government.ChangeAttitude(-0.05f);

		pos.x = startX;
		pos.y += 22f;
		txt1 = "Last update news: ".SetColor(Color.gray);
		txt2 = economy.CachedDate.ToShortDateString();
		txt2 = txt2.SetColor(UIHelper.clrCream);
		DrawPairText(ref pos, txt1, txt2);

		if (town.Jail != null)
		{
			pos.x = startX;
			pos.y += 22f;
			txt1 = "jail: ".SetColor(Color.gray);
			txt2 = town.Jail.ToString();
			DrawPairText(ref pos, txt1, txt2);
		}
		pos.x = startX;
		pos.y += 22f;
		pos.width = 200f;
		if (GUI.Button(pos, ("Subscription news: " + economy.HasSubscription).SetColor(Color.yellow)))
			economy.HasSubscription = !economy.HasSubscription;

		pos.x = startX;
		pos.y += 22f;
		UIHelper.CurrentWidth = 450;
		var header = true;
		UIHelper.IsHeader = true;
		for (int i = 0, count = Economy.GoodsKindQuantity; i < count; i++)
		{
			// Data rows alternate between two styles by index parity; the header always uses the
			// bold style.
			UIHelper.CurrentGuiStyle = i % 2 == 1 || header
				? UIHelper.GUIStyleFontBold
				: UIHelper.GUIStyleFontBold2;
			UIHelper.CurrentGuiStyle.normal.textColor = UIHelper.clrCream;
			UIHelper.CurrentGuiStyle.fontSize = 14;
			if (header)
				UIHelper.AlignmentCenter();
			else
				UIHelper.AlignmentRight();
			pos.y += 21f;
			pos.x = startX; 
			var goods = economy[i];
			var goodsType = header ? "NAME" : goods.type.ToString();
			UIHelper.CurrentWidth = 80;
			UIHelper.DrawLine(ref pos, goodsType, true);
			
			// Only the fractional part of the quantity is appended, and fractions of 0.9 or more
			// show as zero: 3.45 prints as 3 followed by .45.
			var countInt = goods.QuantityFloat - (int)goods.QuantityFloat;
			if (countInt >= 0.9f)	countInt = 0;
			var clrInt = goods.Quantity == 0 ? Color.gray : UIHelper.clrCream;
			var quantityString = header ? "QUANT" : goods.Quantity.ToString().SetColor(clrInt) + countInt.ToString(".00").SetColor(Color.gray);
			UIHelper.CurrentWidth = 60;
			UIHelper.DrawLine(ref pos, quantityString, true);
			
			var quantityTrade = header ? "QuSTAT" : (goods.TradeQuantityStatistic != 0? goods.TradeQuantityStatistic.ToString("0"): goods.TradeQuantityStatistic.ToString("0").SetColor(Color.gray));
			UIHelper.CurrentWidth = 60;
			UIHelper.DrawLine(ref pos, quantityTrade, true);
			
			// Quantity +/- buttons are offered only away from a station; the header still reserves
			// their 44-pixel width so columns line up.
			if (!Game.IsStation)
			{
				if (!header)
				{
					var posInc = pos;
					posInc.width = 22f;
					if (GUI.Button(posInc, "+"))
						goods.Quantity++;
					pos.x += 22f;
					posInc.x += 22f;
					if (GUI.Button(posInc, "-"))
						goods.Quantity--;
					pos.x += 22f;
				}
				else
				{
					pos.x += 44f;
				}
			}
			var incRate = "INC RATE";
			if (!header)
			{
				var incr = goods.IncrementRateByPlayerLevel;
				var usingType = goods.GetUsingType(economy.Type);
				incRate = incr.ToString("0.00");
				switch (usingType)
				{
						case EconomyGoods.EUsingType.Consume: incRate = incRate.SetColor(UIHelper.clrNegativeDarkBG);
						break;
						case EconomyGoods.EUsingType.Produce: incRate = incRate.SetColor(UIHelper.clrPositiveDarkBG);
						break;
						default:incRate = incRate.SetColor(Color.gray);
						break;
				}
				// For produced goods, the base increment rate is appended when the player-level
				// rate differs from it.
				if (usingType == EconomyGoods.EUsingType.Produce && goods.IncrementRateByPlayerLevel.AreFloatsNotEqual(goods.incrementRate))
					incRate += ("/" + goods.incrementRate.ToString("0.00")).SetColor(Color.grey);
			}
			UIHelper.CurrentWidth = 80;
			UIHelper.DrawLine(ref pos, incRate, true);

			var goodsItem = economy[((int)goods.type)];
			var buyPriceInt = goodsItem.BuyPrice;
			// Base price times the town discount, truncated to an int; it is shown after the buy
			// price only when the two differ, followed by the average buy price.
			var profitsPercentage = (int)(goods.BasePrice * economy.Discount((int)goods.type));
			var buySplitSign = "/";
			var buyPriceIntStr = UIHelper.MoneyToString(buyPriceInt, true);
			if (buyPriceInt.AreFloatsNotEqual(profitsPercentage)) 
				buyPriceIntStr += (buySplitSign + profitsPercentage).SetColor(Color.gray);
			buyPriceIntStr += (buySplitSign + statistic.AveragePriceBuy(i)).SetColor(Color.gray);
			var buyInt = header ? "BUY" : buyPriceIntStr;
			UIHelper.CurrentWidth = 100;
			UIHelper.DrawLine(ref pos, buyInt, true);

			var tradeResult = header ? "Deal" : statistic.GetTradeBuyResultString(i, goodsItem.BuyPrice);
			UIHelper.CurrentWidth = 40;
			var oldAnchor = UIHelper.CurrentGuiStyle.alignment;
			UIHelper.AlignmentCenter();
			UIHelper.DrawLine(ref pos, tradeResult, true);
			UIHelper.CurrentGuiStyle.alignment = oldAnchor;

			// kF is the discount minus one: below zero is shown in the positive colour, above zero
			// in the negative colour, and zero in grey.
			var kF = economy.Discount(i) - 1f;
			var margin = header ? "MARGIN" : UIHelper.PercentToString(1 + kF, true);
			Color clrDiscount = kF.IsZero() ? Color.grey : kF < 0f ? UIHelper.clrPositiveDarkBG : UIHelper.clrNegativeDarkBG;
			UIHelper.CurrentWidth = 80;
			if (!header) margin = margin.SetColor(clrDiscount);
			UIHelper.DrawLine(ref pos, margin, true);

			var sellSplitSign = "/";
			var sellPrice = UIHelper.MoneyToString(goods.SellPrice, true) + (sellSplitSign + statistic.AveragePriceSell(i)).SetColor(Color.gray);
			var sell = header ? "SELL" : sellPrice;
			UIHelper.CurrentWidth = 100;
			UIHelper.DrawLine(ref pos, sell, true);
            
			// Sell price as a share of buy price: sell 80 and buy 100 show 80.0%; a zero buy price
			// shows 0.
			var sellBuyRate = goods.BuyPrice.IsNotZero() ? (goods.SellPrice / goods.BuyPrice) : 0;
			var sellRateTxt = header ? "SELL RATE" : (sellBuyRate * 100).ToString("0.0") + "%";
			UIHelper.CurrentWidth = 80;
			UIHelper.DrawLine(ref pos, sellRateTxt, true);

			// Daily price delta: base price times the town discount times the configured daily
			// increment rate.
			var energy = header
				? "PriceDelta"
				: UIHelper.MoneyWithCentsToString(goods.BasePrice * economy.Discount((int)goods.type) * context.PriceIncrementRatePerDay, true);
			UIHelper.CurrentWidth = 70;
			UIHelper.DrawLine(ref pos, energy, true);

			var isContraband = goods.isContraband;
			var contra = header ? "CONTRAB" : isContraband.ToString();
			var posInc2 = pos;
			posInc2.width = 80f;
			Color color6 = isContraband ? UIHelper.clrNegativeDarkBG : Color.grey;
			if (header)
			{
				UIHelper.CurrentWidth = 80;
				UIHelper.DrawLine(ref pos, contra.SetColor(color6), true);
			}
			else if (GUI.Button(posInc2, contra.SetColor(color6), UIHelper.GUIStyleButton)) 
				goods.isContraband = !goods.isContraband;

			if (header)
			{
				i--;
				header = false;
				UIHelper.IsHeader = false;
			}
		}
	}

	/// <summary>
	/// Shows whole days until the next company and share auctions, then each pending auction.
	/// </summary>
	private void DrawAuctionInfo(ref Rect pos)
	{
		var am = Game.economyManager.auctionManager;
		UIHelper.DrawLine(ref pos, "Auctions".SetColor(Color.yellow), false);
		pos.y += 22f;
		int dayCount = (int)(am.NextCompanyAuctionDate - Game.timeLine.Date).TotalDays;
		// A date already passed would give a negative count; the clamp shows it as 0, so -3
		// becomes 0.
		dayCount = Mathf.Clamp(dayCount, 0, dayCount);
		UIHelper.DrawLine(ref pos, ("Next company auction: " + dayCount).SetColor(Color.yellow), false);
		pos.y += 22f;
		
		dayCount = (int)(am.NextShareAuctionDate - Game.timeLine.Date).TotalDays;
		dayCount = Mathf.Clamp(dayCount, 0, dayCount);
		UIHelper.DrawLine(ref pos, ("Next share auction: " + dayCount).SetColor(Color.yellow), false);

		UIHelper.AlignmentRight();
		for (var i = 0; i < this.auctionManager.AuctionList.Count; ++i)
		{
			pos.y += 22f;
			UIHelper.DrawLine(ref pos, this.auctionManager.AuctionList[i].ToString(), false);
		}
	}

	/// <summary>
	/// Builds the debug ranking of goods trade quantities across towns, skipping coal and zero
	/// entries.
	/// </summary>
	public List<string> GetTradeQuantityStat()
	{
		var townList = Game.wmNodeManager.TownList;
		var goodsList = new List<EconomyGoodsStatistic>();
		foreach (var town in townList)
		{
			var economy = town.Economy;
			foreach (var goods in economy.GoodsList)
			{
				if (goods.type == EEconomyGoodsType.Coal || goods.TradeQuantityStatistic == 0) continue;
				goodsList.Add(new EconomyGoodsStatistic(goods.type, goods.TradeQuantityStatistic, town.ParentId));
			}
		}
		// Sorted on the signed value from high to low, so the largest net sales come first and
		// negative quantities come last.
		goodsList.Sort((x,y)=> x.quantity == y.quantity ? 0 : (x.quantity > y.quantity ? -1 : 1));
		// Keeps only the first ten entries.
		if (goodsList.Count > 10)
		{
			var pos = 10;
			goodsList.RemoveRange(pos,goodsList.Count - pos);
		}
		var results = new List<string>();
		foreach (var good in goodsList)
		{
			// The | separator is what DrawEconomyOperationStatistic splits on.
			results.Add($"{WorldMap.TownNameById(good.townId)}|{good.type}|{good.quantity}");
		}
		return results;
	}
	#endregion


	#region Save and Load
	/// <summary>
	/// Builds the state for a new game from the chosen difficulties. The trade margin defaults to 1
	/// and trading clues default to on, then the GoodsTradingProfit and NoTradingClues options
	/// override them. The static TradeMarginOffset is also set here as a side effect.
	/// </summary>
	public static Data GetInitData(Difficulties difficulties)
	{
		var data = new EconomyManager.Data();
		data.tradeMarginOffset = 1f;
		data.tradingClues = true;
		var difficulty = 1f;
		foreach (var d in difficulties.list)
		{
			if (d.flag == EHardcoreOptions.GoodsTradingProfit)
				data.tradeMarginOffset = d.value;
			if (d.flag == EHardcoreOptions.NoTradingClues)
				data.tradingClues = false;
			difficulty += d.koeff;
		}
		data.feeManagerData = FeeManager.GetInitData();
		data.bankManagerData = BankManager.GetInitData();
		data.aiTraderManagerData = AiTraderManager.GetInitData();
		data.contraband = Contraband.GetInitData();
		data.auctionManagerData = AuctionManager.GetInitData();
		data.cachedEconomyList = new List<CachedEconomy>();
		data.economyStatisticData =  EconomyStatistic.GetInitData();
		// Both payment dates start at the game start date, so the first payment checks compare
		// against it.
		data.subscriptionPayment = GameTimeLine.startDate;
		data.companyPayment = GameTimeLine.startDate;
		TradeMarginOffset = data.tradeMarginOffset;
		return data;
	}

	/// <summary>
	/// Collects each sub-manager's data together with the payment dates and flags.
	/// </summary>
	public Data GetSaveData()
	{
		var data = new EconomyManager.Data();
		data.feeManagerData =  this.feeManager.GetSaveDate();
		data.bankManagerData = this.bankManager.GetSaveData();
		data.contraband = this.contraband.GetSaveData();
		data.auctionManagerData = this.auctionManager.GetSaveData();
		// The save data references the live cache list, not a copy, since a List is a reference
		// type.
		data.cachedEconomyList = this._cachedEconomyList;
		data.economyStatisticData =  this.statistic.GetSaveData();
		data.subscriptionPayment = this.SubscriptionPaymentDate;
		data.companyPayment = this.CompanyPaymentDate;
		data.tradeMarginOffset = TradeMarginOffset;
		data.tradingClues = this._tradingClues;
		data.shareManagerData = shareManager.GetData();
		data.aiTraderManagerData = aiTraderManager.GetSaveData();
		return data;
	}

	/// <summary>
	/// Rebuilds the bank, contraband, fee and auction managers from saved data and reloads the
	/// existing statistic object. It then recomputes statistics and agglomeration so derived values
	/// match the loaded companies.
	/// </summary>
	public void Load(SaveGameData saveData)
	{
		_selectedEconomy = null;
		var eM = saveData.economyManagerData;
		this.SubscriptionPaymentDate = eM.subscriptionPayment;
		this.CompanyPaymentDate = eM.companyPayment;
		this.bankManager = new BankManager();
		this.bankManager.Load(eM.bankManagerData);
		this.contraband = new Contraband();
		this.contraband.Load(eM.contraband);
		this.feeManager = new FeeManager();
		this.feeManager.Load(eM.feeManagerData);
		this.auctionManager = new AuctionManager();
		this.auctionManager.Load(eM.auctionManagerData);
		this._cachedEconomyList = eM.cachedEconomyList;
		// A save without statistic data gets fresh initial data before the statistic object loads
		// it.
		if (eM.economyStatisticData == null)
			eM.economyStatisticData = EconomyStatistic.GetInitData();

		this.statistic.Load(eM.economyStatisticData);
		// Missing share or AI trader data is replaced by empty Data objects, so both managers are
		// always created.
		this.shareManager = new ShareManager(AuctionManager.Holder, eM.shareManagerData ?? new ShareManager.Data());
		this.aiTraderManager = new AiTraderManager(eM.aiTraderManagerData ?? new AiTraderManager.Data());
		EconomyManager.TradeMarginOffset = eM.tradeMarginOffset;
		this._tradingClues = eM.tradingClues;
		this.UpdateStatistics();
		this.UpdateAgglomeration();
	}
	
	#region Update Save
	/// <summary>
	/// Migrates save data by version number; only 9120 has a step, and any other version is left
	/// unchanged.
	/// </summary>
	public static void UpdateSave(SaveGameData gameData, int version)
	{
		switch (version)
		{
			case 9120: Update9120(gameData);
				break;
		}
	}
	
	/// <summary>
	/// Creates temporary world map nodes from the node contexts, chooses which real towns get a
	/// coal company, and rebuilds the company modifiers of each saved town from its own economy
	/// modifiers. The temporary nodes are destroyed at the end.
	/// </summary>
	private static void Update9120(SaveGameData gameData)
	{
		var nCList = WorldMap.NodeContextList;

		var nList = new List<WorldMapNode>();
		var cList = new List<WorldMapNode>();
		foreach (var nc in nCList)
		{
			var node = WorldMapNode.Factory.Instance.CreateModel(nc);
			nList.Add(node);
			if (node.IsRealTown)
				cList.Add(node);
		}
		// Towns in this list are built with a coal production company.
		var topIDs = WMNodeManager.GetRndTownIdListForCoalMain(cList);
		var wmNMgr = gameData.wmNodeManagerData;
		foreach (var nodeMod in wmNMgr.nodeModifierList)
		{
			// Saved nodes without a town context are skipped. Nodes that are not real towns have
			// their company modifier list reset to empty.
			if (nodeMod.townModifierContext == null)
				continue;
			var cNode = cList.Find(x => x.Id == nodeMod.id);
			if (cNode != null)
			{
				var town = cNode.Town;
				var economy = town.Economy;
				var hasCoalProductComapny = topIDs.Contains(cNode.Id);
				economy.ApplyModifiers(nodeMod.townModifierContext.economyModifiersContext);
				economy.FillStationCompanyList(hasCoalProductComapny);
				// The rebuilt modifier, with its new company list, is written back into the save.
				nodeMod.townModifierContext.economyModifiersContext = economy.GetModifier();
			}
			else nodeMod.townModifierContext.economyModifiersContext.stationCompanyModifierList = new List<StationCompanyModifier>();
		}
		foreach (var node in nList)
			node.Destroy();
	}
	#endregion
	
	
	/// <summary>
	/// Serializable snapshot of the economy state written by GetSaveData and GetInitData and read
	/// back by Load.
	/// </summary>
	[System.Serializable]
	public class Data
	{
		public BankManager.Data bankManagerData;
		public Contraband.Data contraband;
		public AuctionManager.Data auctionManagerData;
		public EconomyStatistic.Data economyStatisticData;
		public FeeManager.Data feeManagerData;
		public List<CachedEconomy> cachedEconomyList;
		public ShareManager.Data shareManagerData;
		public AiTraderManager.Data aiTraderManagerData;
		public DateTime subscriptionPayment;
		public DateTime companyPayment;
		public float tradeMarginOffset;
		public bool tradingClues;
	}
	#endregion
}
