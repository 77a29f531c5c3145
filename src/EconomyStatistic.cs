/*
 * Tracks two kinds of statistics: average buy and sell prices per goods kind across all towns, and
 * payment records per month, keyed by a year-month string. Update recomputes the averages from
 * every town's economy. The deal-forecast methods grade a purchase by how far the town average
 * sell price exceeds it, using thresholds from the economy modifiers. Payment operations write
 * into the current month's record, creating it on first use, and then refresh the bank and cash
 * figures. Load creates the payment map, so it must run before any payment method.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EconomyStatistic
{
    /// <summary>
    /// One slot per goods kind; the constructor fills every slot, so lookups by goods index never
    /// meet a null entry.
    /// </summary>
    public EconomyGoodsStatistic[] goodsArray = new EconomyGoodsStatistic[Economy.GoodsKindQuantity];

    public EconomyStatistic()
    {
        for (int i = 0, count = goodsArray.Length; i < count; i++)
        {
            goodsArray[i] = new EconomyGoodsStatistic();
        }
    }

    public DateTime LastUpdateDate { get; private set; }
    public Dictionary<string, PaymentStatistic> PaymentStatisticMap { get; private set; }

    public PaymentStatistic CurrentPaymentStatistic
    {
        get { return GetPaymentStatisticByDate(Game.timeLine.Date); }
    }

    /// <summary>
    /// A month not yet in the map gets a new empty statistic, which is stored, so later calls for
    /// the same month return the same object.
    /// </summary>
    public PaymentStatistic GetPaymentStatisticByDate(DateTime date)
    {
        string key = MathHelper.YearMonthToStringKey(date);
        Dictionary<string, PaymentStatistic> dict = PaymentStatisticMap;

        if (dict.ContainsKey(key))
        {
            return dict[key];
        }

        PaymentStatistic newStatistic = new PaymentStatistic(date);

        dict.Add(key, newStatistic);

        return newStatistic;
    }

    /// <summary>
    /// Adds the money to the current month's record for the payment type, then refreshes the bank
    /// and cash records, so these always reflect the latest balances.
    /// </summary>
    public void UpdateEconomyOperateion(float money, EPayment type)
    {
        PaymentRecord record = CurrentPaymentStatistic.GetRecord(type);
        record.Update(money);
        UpdateBankAndCash();
    }

    /// <summary>
    /// The bank record receives credit and debit from the bank manager. The cash record's debit is
    /// overwritten with the player's current money, not accumulated.
    /// </summary>
    public void UpdateBankAndCash()
    {
        PaymentRecord PaymentRecord = CurrentPaymentStatistic.GetRecord(EPayment.Bank);

        float credit = 0;
        float debit = 0;

        Game.economyManager.bankManager.GetCurrentMoneyState(ref credit, ref debit);

        PaymentRecord.SetCredit(credit);
        PaymentRecord.SetDebet(debit);

        PaymentRecord = CurrentPaymentStatistic.GetRecord(EPayment.Cash);

        PaymentRecord.SetDebet(Game.player.Money);
    }

    public float AveragePriceBuy(int goodsIndex)
    {
        return goodsArray[goodsIndex].averagePriceBuy;
    }

    public float AveragePriceSell(int goodsIndex)
    {
        return goodsArray[goodsIndex].averagePriceSell;
    }

    /// <summary>
    /// Sums each goods kind's prices over all towns, then divides by the town count and rounds. For
    /// example, buy prices 10, 11 and 13 give 34 / 3 = 11.33, stored as 11.
    /// </summary>
    public void Update()
    {
        int count = 0;

        foreach (WorldMapTown town in Game.wmNodeManager.TownList)
        {
            Economy economy = town.Economy;

            for (int goodsIndex = 0, span = Economy.GoodsKindQuantity; goodsIndex < span; goodsIndex++)
            {
                var statObj = goodsArray[goodsIndex];
                var itemGoods = economy[goodsIndex];
                // The first town starts the sums from zero.
                if (count == 0)
                {
                    statObj.averagePriceBuy = 0;
                    statObj.averagePriceSell = 0;
                }
                statObj.averagePriceBuy += itemGoods.BuyPrice;
                statObj.averagePriceSell += itemGoods.SellPrice;
            }
            count++;
        }

        // With no towns the previous averages are kept unchanged, and the division by zero is
        // avoided.
        if (count == 0)
        {
            return;
        }

        for (int goodsIndex = 0, span = Economy.GoodsKindQuantity; goodsIndex < span; goodsIndex++)
        {
            EconomyGoodsStatistic statObj = goodsArray[goodsIndex];

            statObj.averagePriceBuy /= count;
            statObj.averagePriceSell /= count;

            statObj.averagePriceBuy = Mathf.Round(statObj.averagePriceBuy);
            statObj.averagePriceSell = Mathf.Round(statObj.averagePriceSell);
        }
    }

    public void UpdatePaymentStatistic()
    {
        if (!Options.ShowMonthlyReport)
        {
            return;
        }

        DateTime currentDate = Game.timeLine.Date;
        // Fires when the date is in a later year than LastUpdateDate, or has a higher month number
        // than it.
        if (currentDate.Year > LastUpdateDate.Year || currentDate.Month > LastUpdateDate.Month)
        {
            if (UIManager.IsAlive && !Game.IsAction)
            {
                UIManager.instance.StatisticDialog.Show(true);
            }

            // The date is recorded even when the dialog could not be shown, so that month's report
            // is not offered again.
            LastUpdateDate = currentDate;
        }
    }

    /// <summary>
    /// A buy counts as profitable when the price is at or below the average buy price. Indices at
    /// or beyond the goods count return false.
    /// </summary>
    public bool IsPriceBuyProfitable(int goodsIndex, float price)
    {
        if (goodsIndex >= Economy.GoodsKindQuantity)
        {
            return false;
        }

        return price <= goodsArray[goodsIndex].averagePriceBuy;
    }

    public bool IsGoodPriceSell(int goodsIndex, float price)
    {
        if (goodsIndex >= Economy.GoodsKindQuantity)
        {
            return false;
        }

        return price >= goodsArray[goodsIndex].averagePriceSell;
    }

    /// <summary>
    /// Grades a purchase by rate = (average sell - price) / price, checking the highest threshold
    /// first. For example, average sell 150 at price 100 gives rate 0.5, which earns the first
    /// grade whose threshold is 0.5 or lower. No profit gives an empty string.
    /// </summary>
    public string GetTradeBuyResultString(int goodsIndex, float price)
    {
        SpecialModifiersEconomyContext modifiers = SpecialModifiersEconomy.Context;
        float profit = goodsArray[goodsIndex].averagePriceSell - price;

        if (profit <= 0)
        {
            return string.Empty;
        }

        float rate = profit / price;
        if (rate >= modifiers.DealResultTheBest)
        {
            return "XXX";
        }
        if (rate >= modifiers.DealResultBetter)
        {
            return "XX";
        }
        if (rate >= modifiers.DealResultGood)
        {
            return "X";
        }

        return string.Empty;
    }

    /// <summary>
    /// Uses the same grading as GetTradeBuyResultString, but returns the matching icon from the GUI
    /// modifiers, or null when the deal earns no grade.
    /// </summary>
    public Sprite GetDealBuyForecastSprite(int goodsIndex, float price)
    {
        SpecialModifiersGUIContext gui_modifiers = SpecialModifiersGUI.Context;
        SpecialModifiersEconomyContext modifiers = SpecialModifiersEconomy.Context;

        float profit = goodsArray[goodsIndex].averagePriceSell - price;

        if (profit <= 0)
        {
            return null;
        }

        float rate = profit / price;

        if (rate >= modifiers.DealResultTheBest)
        {
            return gui_modifiers.DealResultIconTheBest;
        }
        if (rate >= modifiers.DealResultBetter)
        {
            return gui_modifiers.DealResultIconBetter;
        }
        if (rate >= modifiers.DealResultGood)
        {
            return gui_modifiers.DealResultIconGood;
        }

        return null;
    }

    public class EconomyGoodsStatistic
    {
        public float averagePriceBuy;
        public float averagePriceSell;
    }
    [Serializable]
    public class Data
    {
        public DateTime lastUpdateDate;
        public List<PaymentStatisticModifier> paymentList;
    }

    /// <summary>
    /// Starting data holds one empty payment entry dated at the game start date, so the first month
    /// already has a record.
    /// </summary>
    public static Data GetInitData()
    {
        var data = new Data();
        data.lastUpdateDate = GameTimeLine.startDate;
        data.paymentList = new List<PaymentStatisticModifier>();

        var modifier = new PaymentStatisticModifier();
        modifier.date = GameTimeLine.startDate;

        data.paymentList.Add(modifier);
        return data;
    }

    public Data GetSaveData()
    {
        Data data = new Data();
        data.lastUpdateDate = LastUpdateDate;
        data.paymentList = new List<PaymentStatisticModifier>();
        foreach (var item in PaymentStatisticMap)
        {
            data.paymentList.Add(item.Value.GetModifier());
        }

        return data;
    }

    /// <summary>
    /// Missing payment data is replaced wholesale by GetInitData, and that also resets
    /// lastUpdateDate. When two entries fall in the same month, only the first one is kept.
    /// </summary>
    public void Load(Data data)
    {
        PaymentStatisticMap = new Dictionary<string, PaymentStatistic>();

        if (data.paymentList == null)
        {
            data = GetInitData();
        }

        LastUpdateDate = data.lastUpdateDate;

        foreach (PaymentStatisticModifier modifier in data.paymentList)
        {
            PaymentStatistic paymentStatistic = new PaymentStatistic(modifier);
            string strKey = MathHelper.YearMonthToStringKey(paymentStatistic.Date);
            if (!PaymentStatisticMap.ContainsKey(strKey))
            {
                PaymentStatisticMap.Add(strKey, paymentStatistic);
            }
        }
    }
}
