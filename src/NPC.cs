/*
 * Simulates AI traders that move between towns and shift town stocks, and saves and loads them.
 * Each Update, AiTraderManager tops the trader count up to the configured number. It then drops
 * towns already holding a trader, and the player's current town, from the candidate list, and
 * updates each trader. A trader whose date has passed picks a new date, moves to a random
 * candidate town and takes stock of a below-average good and adds stock to an above-average one.
 * It then logs the result; AiTraderModifier is the saved form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class AiTrader {
    public AiTrader() {
        LogList = new List<string>();
    }

    public AiTrader(AiTraderModifier modifier) : this() {
        TownId = modifier.townId;
        NextUpdateDate = modifier.nextUpdateDate;
    }

    public int TownId { get; set; }
    public DateTime NextUpdateDate { get; set; }

    public string TownName { get { return Game.wmNodeManager.GetTown(TownId).Name; } }

    public List<string> LogList { get; set; }

    public void Update(List<WorldMapTown> townList) {
        if (NextUpdateDate > Game.timeLine.Date) return;

        var traderModifierContext = SpecialModifiersEconomy.Context;
        // The next update date is set before the town is chosen and checked, so a missing town
        // still waits a full interval.
        var updateTimespan = MathHelper.GetTimeSpanWithSpread(traderModifierContext.aiTraderUpdateTime,
                                                              traderModifierContext.aiTraderUpdateTimeSpread);
        NextUpdateDate = Game.timeLine.Date + updateTimespan;

        // The new town is drawn uniformly from the given list, using each town's ParentId as the
        // id.
        TownId = townList[Game.random.Range(0, townList.Count)].ParentId;

        var town = Game.wmNodeManager.GetTown(TownId);
        if (town == null) return;

        var economyGoodsList = town.Economy.GoodsList;

        var buyList = new List<Tuple<EconomyGoods, float>>();
        var sellList = new List<Tuple<EconomyGoods, float>>();
        foreach (var goods in economyGoodsList) {
            var isDisabledOrUnused = traderModifierContext.disabledGoodsForModificationList.Contains(goods.type) || !EconomyGoods.AllowedInGame(goods.type);
            if (isDisabledOrUnused) continue;

            var averagePriceSell = Game.economyManager.statistic.AveragePriceSell((int)goods.type);
            // Ratio to the average price; e.g. a sell price of 12 against an average of 10 gives
            // 1.2, above 1, so the good becomes a sell candidate.
            float sellDiscount = goods.SellPrice / averagePriceSell;
            if (sellDiscount > 1f)
                sellList.Add(new Tuple<EconomyGoods, float>(goods, sellDiscount));

            // Goods with fewer than 2 in stock are never buy candidates.
            if (goods.Quantity < 2) continue;
            var averagePriceBuy = Game.economyManager.statistic.AveragePriceBuy((int)goods.type);
            float buyDiscount = goods.BuyPrice / averagePriceBuy;
            if (buyDiscount < 1f)
                buyList.Add(new Tuple<EconomyGoods, float>(goods, buyDiscount));
        }

        // The amount moved and both candidate cuts come from GetRangeSize, so the player's
        // difficulty scales how much is traded and how many goods are eligible.
        int goodsCount = GetRangeSize(Game.player.Difficulty01, traderModifierContext.aiTraderGoodsCountMinDifficulty, traderModifierContext.aiTraderGoodsCountMaxDifficulty);
        Tuple<EconomyGoods, int> boughtGoods = null;
        Tuple<EconomyGoods, int> soldGoods = null;
        
        if (buyList.Count > 0) {
            // Ascending order puts the goods cheapest relative to average first, and the cut keeps
            // only the first cutIndex of them before a random pick.
            buyList.Sort(ComparisonBuyProfit);
            int cutIndex = GetRangeSize(Game.player.Difficulty01, traderModifierContext.goodsForBuyMinDifficulty, traderModifierContext.goodsForBuyMaxDifficulty);
            if (buyList.Count > cutIndex)
                buyList.RemoveRange(cutIndex, buyList.Count - cutIndex);

            var item = buyList[Game.random.Range(0, buyList.Count)];
            var buyItem = item.First;
            // The removed amount is capped at the stock on hand, so the quantity cannot drop below
            // zero.
            var count = Mathf.Min(goodsCount, buyItem.Quantity);
            buyItem.Quantity -= count;
            
            boughtGoods = new Tuple<EconomyGoods, int>(buyItem, count);
        }

        if (sellList.Count > 0) {
            // Sorted ascending and then reversed, so the goods priced furthest above average come
            // first; the amount added here is not capped.
            sellList.Sort(ComparisonBuyProfit);
            sellList.Reverse();
            var cutIndex = GetRangeSize(Game.player.Difficulty01, traderModifierContext.goodsForSellMinDifficulty, traderModifierContext.goodsForSellMaxDifficulty);
            if (sellList.Count > cutIndex)
                sellList.RemoveRange(cutIndex, sellList.Count - cutIndex);

            var sellItem = sellList[Game.random.Range(0, sellList.Count)].First;
            sellItem.Quantity += goodsCount;
            
            soldGoods = new Tuple<EconomyGoods, int>(sellItem, goodsCount);
        }

        if (LogList.Count >= 4)
            LogList.RemoveRange(3, LogList.Count - 3 - 1);

        // The line names the town and whichever trades happened; when neither list had candidates,
        // it holds only the town name.
        var str = new StringBuilder();
        
        str.Append(town.Name.SetColor(UIHelper.ClrHighlight));
        if (boughtGoods != null) {
            str.Append(", has bought ");
            str.Append(boughtGoods.Second);
            str.Append(" of ");
            str.Append(boughtGoods.First.type.ToString().SetColor(UIHelper.ClrHighlight));
        }
        if (soldGoods != null) {
            str.Append(", has sold ");
            str.Append(soldGoods.Second);
            str.Append(" of ");
            str.Append(soldGoods.First.type.ToString().SetColor(UIHelper.ClrHighlight));
        }
        
        // The newest entry goes first.
        LogList.Insert(0, str.ToString());
    }

    /// <summary>
    /// Maps a difficulty in 0..1 to a whole number between the bounds, reaching the max bound at
    /// difficulty 1. E.g. difficulty 0.25 with bounds 2 and 5: level 0.75, cutMin 5, cutMax
    /// 2.999999, range -2.000001, Floor(-1.50000075) = -2, result 3; difficulty 0 gives 2.
    /// </summary>
    public static int GetRangeSize(float difficalty, float quantityMinDifficalty, float quantityMaxDifficalty) {
        float level = 1f - difficalty;
        var cutMin = quantityMaxDifficalty;
        var cutMax = quantityMinDifficalty;
        cutMax += 0.999999f;
        
        var range = cutMax - cutMin;
        int retVal = (int)(cutMin + Mathf.Floor(range * level));
        
        // Clamps only from below, so the result is at least 1.
        return Mathf.Clamp(retVal, 1, retVal);
    }

    /// <summary>
    /// Sorts by ratio, ascending, and treats nearly equal ratios as equal.
    /// </summary>
    private static int ComparisonBuyProfit(Tuple<EconomyGoods, float> itemA, Tuple<EconomyGoods, float> itemB) {
        if (MathHelper.AreFloatsEqual(itemA.Second, itemB.Second)) {
            return 0;
        }

        return itemA.Second > itemB.Second ? 1 : -1;
    }
    
    public AiTraderModifier GetModifier() { return new AiTraderModifier { townId = TownId, nextUpdateDate = NextUpdateDate }; }
}

[Serializable]
public class AiTraderModifier {
    public int townId;
    public DateTime nextUpdateDate;

    public AiTraderModifier() { }

    public AiTraderModifier(int townId) { this.townId = townId; }

    public AiTraderModifier(AiTraderModifier old) {
        townId = old.townId;
        nextUpdateDate = old.nextUpdateDate;
    }
}

public class AiTraderManager {
    private List<AiTrader> _traderList;

    public AiTraderManager(Data data) { Load(data); }

    public void Update() {
        // Missing traders are created first, so new ones also update in this same pass.
        CheckTradersCount();

        var nextAvailableTownList = Game.wmNodeManager.TownList;
        foreach (var trader in _traderList) {
            // Towns already holding a trader, and then the player's current town, are taken out of
            // the candidates before any trader moves.
            nextAvailableTownList.RemoveAll(x => x.ParentId == trader.TownId);
        }
        //Exclude current town from available list
        nextAvailableTownList.RemoveAll(x => x.ParentId == Game.player.CurrentNodeId);

        foreach (var aiTrader in _traderList) {
            aiTrader.Update(nextAvailableTownList);
        }
    }

    private void CheckTradersCount() {
        var traderContext = SpecialModifiersEconomy.Context;
        // Only adds traders; if there are more than the configured number, the list is left as it
        // is.
        if (traderContext.aiTraderCount <= _traderList.Count)
            return;

        var nextAvailableTownList = Game.wmNodeManager.TownList;
        // Shuffling the towns and taking them in order gives each new trader a different random
        // entry.
        MathHelper.RndPermutation(nextAvailableTownList);
        var toFill = traderContext.aiTraderCount - _traderList.Count;
        for (int i = 0; i < toFill; i++) {
            var townId = nextAvailableTownList[i].ParentId;
            _traderList.Add(new AiTrader(new AiTraderModifier(townId)));
        }
    }

    public void DrawDebugInfo(Rect pos) {
        pos.x += 200f;
        var xKoof = pos.x;
        foreach (var trader in _traderList) {
            pos.x = xKoof;
            UIHelper.AlignmentLeft(100);
            UIHelper.DrawLine(ref pos, trader.TownName.SetColor(UIHelper.clrCream));
            UIHelper.AlignmentRight(100);
            UIHelper.DrawLine(ref pos, UIHelper.DateToString(trader.NextUpdateDate).SetColor(UIHelper.clrCream));
            pos.y += 22f;

            pos.x = xKoof + 20f;
            foreach (var log in trader.LogList) {
                pos.x = xKoof + 20f;
                UIHelper.AlignmentLeft(400);
                UIHelper.DrawLine(ref pos, log);
                pos.y += 22f;
            }
            pos.y += 22f;
        }
    }

    public bool IsTownContainsTraider(int townId) { return _traderList.Find(x => x.TownId == townId) != null; }

    public static Data GetInitData() { return new Data { traderModifierList = new List<AiTraderModifier>() }; }

    public Data GetSaveData() {
        var retVal = new Data { traderModifierList = new List<AiTraderModifier>() };
        foreach (var trader in _traderList) {
            retVal.traderModifierList.Add(trader.GetModifier());
        }

        return retVal;
    }

    public void Load(Data data) {
        _traderList = new List<AiTrader>();

        // Missing data leaves an empty trader list, which the next Update refills to the
        // configured count.
        if (data == null || data.traderModifierList == null) return;

        foreach (var modifier in data.traderModifierList) {
            _traderList.Add(new AiTrader(modifier));
        }
    }

    public class Data {
        public List<AiTraderModifier> traderModifierList;
    }
}
