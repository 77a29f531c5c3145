/*
 * Models the market of one town: a list of goods kept in enum order, so that a good's position
 * equals its goods-type value. It also holds a snapshot copy of those goods for stale display, the
 * station's companies and a newspaper subscription flag. State is built either from a config
 * context by InitWithContext or from saved modifiers by ApplyModifiers, and GetModifier turns it
 * back into a saveable context. Update advances goods and player-owned companies by a number of
 * days, and Randomize reshapes increment rates, base prices and stock by difficulty. CachedEconomy
 * pairs a modifiers snapshot with a date and node id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Economy : IPriceProvider
{
    /// <summary>
    /// Количество типов товаров или элементов экономики
    /// </summary>
    public static readonly int GoodsKindQuantity = Enum.GetNames(typeof(EEconomyGoodsType)).Length;
    
    /// <summary>
    /// Для отладки. Хранение информации о знаениях ресурсов, которые сгенерированы случайно
    /// </summary>
    public static string[,] debugInfoTable = new string[Enum.GetNames(typeof(EDebugInfoColums)).Length, GoodsKindQuantity];
    /// <summary>
    /// Randomize writes into table rows by these positions: 0 for the rate before randomizing, 2
    /// for the using type and 3 for the randomized rate.
    /// </summary>
    private enum EDebugInfoColums
    {
        IncRate,
        Using,
        UsingRnd,
        RateRnd
    }        
    
    /// <summary>
    /// Работает ли экономика
    /// </summary>
    public bool IsEnable { get; private set; }
    
    /// <summary>
    /// Тип экономики - крупная прод., крупная потреб., Город и т.д.
    /// </summary>
    public EEconomyType Type { get; private set; }
    
    /// <summary>
    /// Дата последней актуальности информации
    /// </summary>
    public DateTime CachedDate { get; private set; }
    
    /// <summary>
    /// Город, в котором расположена экономика
    /// </summary>
    public WorldMapTown Town { get; private set; }
    
    /// <summary>
    /// Тип станции
    /// </summary>
    public EStationType StationType { get { return Town.StationType; } }
    
    /// <summary>
    /// Компании, имеющиеся на станции
    /// </summary>
    public List<StationCompany> StationCompanyList { get; private set; }
    
    /// <summary>
    /// Список ресурсов в экономике
    /// </summary>
    public List<EconomyGoods> GoodsList
    {
        // Returns the live list, so changes made through it change the economy; InitWithContext
        // and ApplyModifiers replace the list, which leaves references taken earlier pointing at
        // the old one.
        get { return _goodsList; }
    }

    /// <summary>
    /// Ресурсы, доступные в экономике
    /// </summary>
    private List<EconomyGoods> _goodsList = new List<EconomyGoods>();
    
    /// <summary>
    /// Ресурсы, закешированные для экономики, чтобы можно было узнать stale информацию
    /// </summary>
    private List<EconomyGoods> _cachedGoodsList = new List<EconomyGoods>();

    /// <summary>
    /// Guarantees StationCompanyList is non-null after construction, which ApplyModifiers relies on
    /// when it appends companies.
    /// </summary>
    private Economy()
    {
        StationCompanyList = new List<StationCompany>();
    }

    //конструктор. Вызывается в игре, если мы хотим создать полную copy экономики
    public Economy(WorldMapTown town) : this()
    {
        // Town must be set before StationType, MaxGoodsQuantity, Update or the subscription setter
        // are used, since they dereference it without a null check.
        Town = town;
    }
    
    //Игрок имеет компанию определенного типа
    public bool HasPlayerCompanyByGoodsType(EEconomyGoodsType type)
    {
        // Only player-owned companies count, and the loop returns on the first one whose goods
        // type matches.
        foreach (StationCompany stationCompany in StationCompanyList)
        {
            if (stationCompany.IsOwnedByPlayer &&
                StationCompany.GetGoodsType(stationCompany.Type) == type)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Builds a serializable snapshot with the cache date, the subscription flag, one goods
    /// modifier per list entry in list order, and one modifier per company; it does not fill
    /// cachedGoodsList, and ApplyModifiers rebuilds the cache from goodsList when that field is
    /// null.
    /// </summary>
    public EconomyModifiersContext GetModifier()
    {
        EconomyModifiersContext result = new EconomyModifiersContext();

        result.cachedDate = CachedDate;
        result.hasSubscription = HasSubscription;

        result.goodsList = new List<EconomyGoodsModifiersContext>();
        foreach (EconomyGoods goodsList in _goodsList)
        {
            result.goodsList.Add(goodsList.GetModifier());
        }
            
        result.stationCompanyModifierList = new List<StationCompanyModifier>();
        
        foreach (StationCompany com in StationCompanyList)
        {
            result.stationCompanyModifierList.Add(com.GetModifier());
        }

        return result;
    }

    #region Economy other stuff

    /// <summary>
    /// Подписан ли игрок на газету?
    /// </summary>
    public bool HasSubscription
    {
        get { return _hasSubscription; }
        // Runs its side effects on every assignment, even when the value is unchanged; turning the
        // subscription off snapshots current goods so the player keeps seeing data from that
        // moment, while turning it on charges one monthly price.
        set
        {
            if (!value)
            {
                UpdateCachedGoods();
            }
            else
            {
                float prise = Game.economyManager.GetSubscriptionPricePerMonth(Town.StationType);
                // Raises any price below 1 to 1 and leaves larger prices as they are: 0.4 becomes
                // 1, and 5 stays 5.
                prise = Mathf.Clamp(prise, 1, prise);

                StringBuilder sb = new StringBuilder();
                sb.Append("You have subscribed for the newspaper for {money}".Localize(ELCategory.GameLogic));
                // The placeholder is replaced after localization, so translated text has to keep
                // the {money} token.
                sb.Replace("{money}", UIHelper.MoneyToString(prise, true, false, false).SetColor(UIHelper.ClrHighlight));
                UIManager.instance.InfoPanel.AddText(sb.ToString());

                Game.player.ChangeMoney(-prise, EPayment.SubscriptionEconomyNews);
            }

            // The flag is stored only after the snapshot or charge, and the market panel is
            // refreshed only while the game is at a station.
            _hasSubscription = value;
            if (Game.IsStation)
                UIManager.instance.MarketGoodsPanel.UpdateInfo();
        }
    }
    private bool _hasSubscription;

    /// <summary>
    /// Установить данные подписка
    /// </summary>
    public void SetSubscriptionData(bool val)
    {
        // Sets the flag without charging money, snapshotting goods or touching the UI, which is
        // why ApplyModifiers uses it when restoring saved state.
        _hasSubscription = val;
    }
    
    /// <summary>
    /// Индексер
    /// </summary>
    public EconomyGoods this[int index] 
    {
        get 
        {
            // Positions follow enum values; an index outside the list throws
            // ArgumentOutOfRangeException.
            return _goodsList[index];
        }
        set
        {
            _goodsList[index] = value;
        }
    }
    /// <summary>
    /// Индексер - обертка над другим индексером
    /// </summary>
    public EconomyGoods this[EEconomyGoodsType i]
    {
        get 
        {
            // Depends on the list position matching the enum's integer value, which
            // InitWithContext and the padding in ApplyModifiers keep.
            return _goodsList[(int)i];
        }
        set
        {
            _goodsList[(int)i] = value;
        }
    }

    /// <summary>
    /// Получить информацию по товару, который сохранился в кеше
    /// </summary>
    public EconomyGoods GetCachedGoods(EEconomyGoodsType type)
    {
        //сохранение произошло
        if (_cachedGoodsList.Count > (int)type)
            return _cachedGoodsList[(int)type];

        // Null when the cache has no entry at that position, as on an economy set up only by
        // InitWithContext, whose cache stays empty until UpdateCachedGoods or ApplyModifiers fills
        // it.
        return null;
    }

    /// <summary>
    /// Максимальное количество товара
    /// </summary>
    public int MaxGoodsQuantity
    {
        get
        {
            // Looked up from config on every access and not stored, so DiscountByQuantity and
            // Randomize reread it each time.
            return SpecialModifiersEconomy.Context.GetMaxGoodsQuantityByStationType(StationType);
        }
    }
    
    /// <summary>
    /// Максимальное количество угля
    /// </summary>
    public int MaxCoalQuantity
    {
        get
        {
            return SpecialModifiersEconomy.Context.GetMaxCoalQuantityByStationType(StationType);
        }
    }

    /// <summary>
    /// Контрабандные товары
    /// </summary>
    public List<EEconomyGoodsType> ContrabandGoods
    {
        get
        {
            // Builds a new list on each call, with types in goods-list order.
            List<EEconomyGoodsType> res = new List<EEconomyGoodsType>();
            foreach (EconomyGoods good in _goodsList)
            {
                if (good.isContraband)
                    res.Add(good.type);
            }
            return res;
        }
    }
    #endregion

    #region Price/Demand methods

    /// <summary>
    /// Скидка в зависимости от количества товара на станции
    /// </summary>
    private float DiscountByQuantity(int index)
    {
        // Human resources get no quantity discount, and a zero maximum returns 0 to avoid dividing
        // by zero.
        if (index == (int)EEconomyGoodsType.HumanResource || MaxGoodsQuantity == 0)
            return 0;

        // The cast to float avoids integer division, and the result scales linearly with fullness:
        // 50 units of a 200-unit maximum give 0.25 × DiscountByMaxQuantity.
        return (float)_goodsList[index].Quantity / MaxGoodsQuantity * SpecialModifiersEconomy.Context.DiscountByMaxQuantity;
    }

    /// <summary>
    /// Скидка относительно отношения игрока к жителям стации
    /// </summary>
    /// <returns></returns>
    private float DiscountByAttitude()
    {
        // With no town there is no attitude, so no adjustment is made.
        if (Town == null)
            return 0;

        float attitude = Town.government.Attitude(0);
        SpecialModifiersEconomyContext modifiersContext = SpecialModifiersEconomy.Context;
        float attitudeMargin = 0;
        // The lower thresholds are tested first because anything under -0.66 is also under -0.33.
        // Values from -0.33 to 0.33 inclusive keep 0, and 0.5 picks DiscountAttitudeGood.
        if (attitude < -0.66f)
            attitudeMargin = modifiersContext.MarginAttitudeVeryBad;
        else if (attitude < -0.33f)
            attitudeMargin = modifiersContext.MarginAttitudeBad;
        else if (attitude > 0.66f)
            attitudeMargin = modifiersContext.DiscountAttitudeVeryGood;
        else if (attitude > 0.33f)
            attitudeMargin = modifiersContext.DiscountAttitudeGood;

        return attitudeMargin;
    }

    public void Update(int days = 1)
    {
        // A disabled economy neither changes stock nor runs companies.
        if (!IsEnable)
            return;

        //обновление экономики
        for (int i = 0; i < _goodsList.Count; i++)
            _goodsList[i].Update(this, days);

        // During an epidemic goods still update, but companies are skipped.
        if (Town.Epidemy)
            return;

        //обновление состояния фабрик
        if (StationCompanyList != null)
        {
            // The player's goods on the platform are fetched lazily, once, at the first
            // player-owned company, and shared by the rest; with no player company nothing is
            // fetched.
            Dictionary<EEconomyGoodsType, List<int>> goodsDict = null;
            foreach (StationCompany com in StationCompanyList)
            {
                if (!com.IsOwnedByPlayer)
                    continue;
            
                if (goodsDict == null)
                {
                    goodsDict = Game.itemManager.PlayerGoodsOnTownPlatform(Town.ParentId);
                }
                com.Update(days, goodsDict);
            }
        }
    }

    /// <summary>
    /// Инициализировать экономику с помощью контекста
    /// </summary>
    public void InitWithContext(EconomyEntityContext context)
    {
        // Replaces the goods list wholesale and takes each good's type from its array position.
        IsEnable = context.isEnable;
        Type = context.economyType;

        EconomyGoodsContext[] goodsContext = context.GoodsList;
        _goodsList = new List<EconomyGoods>(goodsContext.Length);
        //специфично инициализируем список ресурсов в экономике
        for (int i = 0, count = context.GoodsList.Length; i < count; i++)
        {
            EconomyGoods good = new EconomyGoods(goodsContext[i])
            {
                type = (EEconomyGoodsType)i
            };
            _goodsList.Add(good);
            // Each good is priced right after it is added, so later goods are not yet in the list
            // when SetCurrentPrice runs.
            good.SetCurrentPrice(this);
        }

        //количество жертв
        EconomyGoods eseGoods = _goodsList[(int)EEconomyGoodsType.HumanResource];
        // NPC economies hold no human resources and gain none; other economies start full at
        // MaxQuantity. This throws if the context's array is shorter than the HumanResource
        // position.
        if (context.IsNpcEconomy)
        {
            eseGoods.Quantity = 0;
            eseGoods.incrementRate = 0;
        }
        else
        {
            eseGoods.Quantity = eseGoods.MaxQuantity(this);
        }
    }

    /// <summary>
    /// Применить изменения, сохраненные в контексте
    /// </summary>
    public void ApplyModifiers(EconomyModifiersContext modifier)
    {
        // Rebuilds goods from saved modifiers in saved order; the subscription is restored through
        // SetSubscriptionData so loading never charges money.
        _goodsList = new List<EconomyGoods>();
        CachedDate = modifier.cachedDate;

        SetSubscriptionData(modifier.hasSubscription);

        //заполняем список изменений
        foreach (var good in modifier.goodsList)
        {
            EconomyGoods goodsContext = new EconomyGoods();
            goodsContext.ApplyModifiersContext(good);
            _goodsList.Add(goodsContext);
        }

        //дозаполняем список
        for (int i = _goodsList.Count; i < GoodsKindQuantity; i++)
        {
            // Saved data shorter than the enum is padded with default goods, each typed by its
            // position and priced, so the list reaches GoodsKindQuantity entries.
            _goodsList.Add(new EconomyGoods()
            {
                type = (EEconomyGoodsType) i
            });
            _goodsList[i].SetCurrentPrice(this);
        }

        //подчистка - кешированная версия списка имеет приоритет в таком случае
        _cachedGoodsList = new List<EconomyGoods>();
        if (modifier.cachedGoodsList == null)
        {
            // Writes copies of goodsList entries back into the passed modifier, so the caller's
            // object gains a cache list as a side effect.
            modifier.cachedGoodsList = new List<EconomyGoodsModifiersContext>();
            foreach (var good in modifier.goodsList)
            {
                modifier.cachedGoodsList.Add(good.DeepCopy());
            }
        }

        foreach (var cachedGood in modifier.cachedGoodsList)
        {
            EconomyGoods goodsContext = new EconomyGoods();
            goodsContext.ApplyModifiersContext(cachedGood);
            _cachedGoodsList.Add(goodsContext);
        }

        //дозаполняем список
        for (int i = _cachedGoodsList.Count; i < GoodsKindQuantity; i++)
        {
            _cachedGoodsList.Add(new EconomyGoods()
            {
                type = (EEconomyGoodsType) i
            });
            // The cache is padded the same way, so GetCachedGoods finds an entry for every kind
            // after loading.
            _cachedGoodsList[i].SetCurrentPrice(this);
        }

        //компании станции
        if (modifier.stationCompanyModifierList != null)
            foreach (StationCompanyModifier modifiersContext in modifier.stationCompanyModifierList)
            {
                // Companies are appended to the existing list, not replacing it.
                StationCompanyList.Add(new StationCompany(modifiersContext, this));
            }
    }

    /// <summary>
    /// Прибыль игрока в деньгах от компаний
    /// </summary>
    public float GetStationCompanyMoneyProfit()
    {
        // Sums IntegerProfit of player-owned companies only, and returns 0 when there are none.
        float profit = 0;
        foreach (StationCompany company in StationCompanyList)
        {
            if (company.IsOwnedByPlayer)
                profit += company.ProfitMoney.IntegerProfit;
        }
        return profit;
    }

    public void FillStationCompanyList(bool isCoalMinePresent)
    {
        // Replaces the company list with product companies first, then service companies; this
        // order is the order GetModifier saves.
        StationCompanyList = new List<StationCompany>();
        //создать списки для товаров
        List<StationCompany> myList = StationCompany.CreateProductCompany(this, isCoalMinePresent);
        foreach (var comp in myList)
        {
            StationCompanyList.Add(comp);  
        }
        //создать списки для услуг
        myList = StationCompany.CreateServicesCompany(this);
        foreach (var comp in myList)
        {
            StationCompanyList.Add(comp);
        }
    }


    #region massrandomize

    public void Randomize(float difficulty = 0.5f)
    {
        // Difficulty outside 0..1 is clamped, so 1.7 acts as 1.
        difficulty = Mathf.Clamp01(difficulty);

        SpecialModifiersEconomyContext modifiersContext = SpecialModifiersEconomy.Context;

        // When randomization is switched off in config, the method returns before changing any
        // state.
        if (!modifiersContext.enableRnd)
            return;

        bool showDebugInfo = SpecialModifiersDebugFlags.Context.ShowDebugInfoRndGoodsPermutation;

        EconomyType eType = modifiersContext.GetEconomyType(Type);

        List<int> consumeList = new List<int>();  //все товары, потребляемые в экономике
        List<int> produceList = new List<int>();  //все товары, производимые в экономике

        if (showDebugInfo)
        {
            for (int i = 0, count = Economy.GoodsKindQuantity; i < count; i++)
                debugInfoTable[0, i] = _goodsList[i].incrementRate.ToString("0.00");
        }

        // Coal and goods not allowed in game never enter the consume or produce lists; every other
        // good is sorted into one of them by its using type for this economy.
        for (int i = 0, count = _goodsList.Count; i < count; i++)
        {
            EconomyGoods good = _goodsList[i];
            if (good.type == EEconomyGoodsType.Coal || !EconomyGoods.AllowedInGame(good.type))
            {
                continue;
            }
            else
            {
                EconomyGoods.EUsingType type = good.GetUsingType(Type);
                if (type == EconomyGoods.EUsingType.Consume)
                    consumeList.Add(i);
                else if (type == EconomyGoods.EUsingType.Produce)
                    produceList.Add(i);
            }
        }

        //сначала заполним вс. элементы нейтрального товаром
        for (int i = 0, count = Economy.GoodsKindQuantity; i < count; i++)
        {
            // Every allowed good except human resources, coal included, first gets a neutral rate;
            // the picked consumers and producers are overwritten below.
            if (i == (int)EEconomyGoodsType.HumanResource || !EconomyGoods.AllowedInGame((EEconomyGoodsType) i))
                continue;
            EconomyGoods good = _goodsList[i];
            good.incrementRate = QuantityIncrementRate(eType.NeutralRate);
        }

        //рандомим, что они производят и что потребляют
        MathHelper.RndPermutation(consumeList);
        // After shuffling, the first consumeGoods and produceGoods entries are a random pick from
        // each list.
        MathHelper.RndPermutation(produceList);

        //коэффициент, от которого зависит достаток и дефицит каждого продукта. На экономку сочного
        //и убогого города он должен быть одинаковым.
        float add = 1 + modifiersContext.incrementRateByDifficulty*(1 - 2*difficulty);

        //этот вариант позволяет задать сложность, разумеется это не совсем верный путь, но тем не менее.
        for (int i = 0, count = eType.consumeGoods; i < count; i++)
        {
            if (!EconomyGoods.AllowedInGame((EEconomyGoodsType) i))
                continue;
            // Stops early when fewer candidates exist than the economy type asks for.
            if (consumeList.Count <= i)
                break;

            // add is 1 + incrementRateByDifficulty × (1 − 2 × difficulty): at 0.5 it is 1, and
            // with a coefficient of 0.2 it is 1.2 at difficulty 0. A consume range of [-0.3, -0.1]
            // with add 1.2 shifts down by 0.12 to [-0.42, -0.22].
            MinMaxRange mmr = new MinMaxRange(eType.consumeRate);
            float offset = Mathf.Abs(mmr.max)*add;
            mmr.min -= offset;
            mmr.max -= offset;

            _goodsList[consumeList[i]].incrementRate = QuantityIncrementRate(mmr);
        }

        for (int i = 0, count = eType.produceGoods; i < count; i++)
        {
            if (!EconomyGoods.AllowedInGame((EEconomyGoodsType) i))
                continue;
            if (produceList.Count <= i)
                break;

            // The produce range shifts up by min × add, so [0.1, 0.3] with add 1.2 becomes [0.22,
            // 0.42].
            MinMaxRange mmr = new MinMaxRange(eType.produceRate);
            float offset = mmr.min*add;
            mmr.min += offset;
            mmr.max += offset;

            EconomyGoods g = _goodsList[produceList[i]];
            g.incrementRate = QuantityIncrementRate(mmr);
        }

        // Only goods allowed by IsEnableRandomize get a new base price and stock.
        for (int i = 0, count = _goodsList.Count; i < count; i++)
        {
            if (!EconomyGoods.IsEnableRandomize(i))
                continue;
            EconomyGoods good = (_goodsList[i]);

            // A rate of 0.2 with a combined factor of 0.5 gives percent 0.1, so the base buy price
            // is 90% of the config base price; negative rates raise it above base.
            float percent = good.incrementRate*(eType.DependBasePriceByIncrementRate + EconomyManager.TradeMarginOffset);
            float basePrice = modifiersContext.GetEconomyItemContext((EEconomyGoodsType)i).basePrice;
            
            float val = basePrice*(1f - percent);
            good.SetBaseBuyPrice(val);

            // Produced goods start with at least rateMinQuantityInTown of the maximum, while
            // others may start empty; the random fraction times MaxGoodsQuantity is truncated to
            // an integer.
            float minValue = good.IsProdused ? modifiersContext.rateMinQuantityInTown : 0;
            good.Quantity = (int) (Game.random.Range(minValue, modifiersContext.rateByMaxQuantityInTown) * MaxGoodsQuantity);
            good.SetCurrentPrice(this);
        }

        // Sorting a copy keeps _goodsList in enum order, but the entries are shared, so the
        // zeroing below changes the real goods.
        List<EconomyGoods> currentGoodsList = new List<EconomyGoods>(_goodsList);
        //отсоритовали по инкр.индексу
        currentGoodsList.Sort(SortByQuantityIncrementRatio);

        //kinGoods - количество ресурсов, которые должны быть на станции. Они собственно забиты в конфиг.
        //это можно предварительно просортировать.  сделано для удобства настройки, когда мы посмотрим на экономку вначале игры.
        int maxKindGoods = ((int) Type < (int) EEconomyType.NPC_Civilian) ? eType.maxKindGoods + 1 : eType.maxKindGoods;  //иф для прав. станции

        // Types below NPC_Civilian in the enum keep one extra kind. For example, maxKindGoods 5
        // becomes 6, futureCount becomes 7, and every good after the seven highest rates gets
        // Quantity 0; those goods keep the prices already set from their earlier stock.
        int futureCount = Mathf.Min(maxKindGoods + 1, currentGoodsList.Count);
        for (int i = futureCount, count = currentGoodsList.Count; i < count; i++)
        {
            currentGoodsList[i].Quantity = 0;
        }

        if (showDebugInfo)
        {
            for (int i = 0, count = Economy.GoodsKindQuantity; i < count; i++)
            {
                debugInfoTable[3, i] = _goodsList[i].incrementRate.ToString("0.00");
                debugInfoTable[2, i] = _goodsList[i].UsingTypeToString(Type);
            }

            // Towns with an empty name are printed as NONAME.
            string title = Town.Name;
            if (string.IsNullOrEmpty(title))
                title = "NONAME";

            string msg = string.Format("{0} {1} {2}", title.ToUpper(), " [" + Type + "]", ", MaxGoodsQuantity: " + MaxGoodsQuantity);
            WMNodeManager.WriteLine(msg); ;

            // Fixed column widths keep the printed debug table aligned, with negative widths
            // left-aligning the goods name.
            string formatter = "{0,-10} {1,7} {2, 6} {3,8} {4,8} {5, 11} {6, 8} {7, 9}";

            string caption = string.Format(formatter, "Goods", EDebugInfoColums.IncRate, EDebugInfoColums.Using,
                EDebugInfoColums.RateRnd, EDebugInfoColums.UsingRnd, "Price/base", "Margin", "Quantity");
            WMNodeManager.WriteLine(caption);

            for (int i = 0, count = Economy.GoodsKindQuantity; i < count; i++)
            {
                EconomyGoods good = _goodsList[i];
                float priceVal = (float)good.BuyPrice;
                float defaultPrice = modifiersContext.GetEconomyItemContext((EEconomyGoodsType) i).basePrice;

                string str = string.Format(formatter, 
                    (EEconomyGoodsType)i, 
                    debugInfoTable[0, i], 
                    debugInfoTable[1, i],
                    debugInfoTable[3, i], 
                    debugInfoTable[2, i], 
                    UIHelper.MoneyToString(priceVal, true, false, false) + " / " + UIHelper.MoneyToString( defaultPrice, true, false, false),
                    UIHelper.PercentToString(-(1f - priceVal / defaultPrice)),
                    good.Quantity == 0 ? string.Empty : good.Quantity.ToString());

                WMNodeManager.WriteLine(str);
            }

            WMNodeManager.WriteLine(new string('=', 72) + Environment.NewLine);

        }
    }


    //Сортировка по индексу
    static int SortByQuantityIncrementRatio(EconomyGoods x, EconomyGoods y)
    {
        // Sorts by rate in descending order and treats near-equal floats as equal; List.Sort is
        // not stable, so equal-rate goods end up in no fixed order.
        float xIndex = x.incrementRate;
        float yIndex = y.incrementRate;

        if (MathHelper.AreFloatsEqual(xIndex, yIndex))
            return 0;

        if (xIndex > yIndex)
            return -1;
        return 1;
    }

    private float QuantityIncrementRate(MinMaxRange mmr)
    {
        return Game.random.Range(mmr.min, mmr.max);
    }

    #endregion

    #endregion

    #region Methods for player handling

    /// <summary>
    /// Null entries are skipped; each other entry replaces the slot of its own type with new goods
    /// built from its context.
    /// </summary>
    public void ExchangeGoods(EconomyGoodsWithTypeContext[] goodsContextArray)
    {
        for (int i = 0, count = goodsContextArray.Length; i < count; i++)
        {
            EconomyGoodsWithTypeContext it = goodsContextArray[i];
            if (it == null)
                continue;
            EconomyGoods goods = new EconomyGoods(it.context);
            goods.type = it.type;
            _goodsList[(int) it.type] = goods;
        }
    }

    /// <summary>
    /// Имена контрабандных товаров
    /// </summary>
    public List<string> ContrabandGoodsNames
    {
        get
        {
            List<string> names = new List<string>();
            foreach (EconomyGoods goods in _goodsList)
            {
                if (goods.isContraband)
                    names.Add(goods.Name);
            }
            return names;
        }
    }

    #region prices and discounts

    /// <summary>
    /// Скидка в процентах, зависит от экономики
    /// </summary>
    public float Discount(int index)
    {
        // Adds the quantity and attitude components, clamps the sum between MaxDiscount and
        // MaxMargin and returns a multiplier: components of -0.05 and 0.1 give 1.05 when inside
        // the bounds.
        float margin = 0;
        margin += DiscountByQuantity(index);
        margin += DiscountByAttitude();

        SpecialModifiersEconomyContext modifiersContext = SpecialModifiersEconomy.Context;

        return 1 + Mathf.Clamp(margin, modifiersContext.MaxDiscount, modifiersContext.MaxMargin);
    }

    /// <summary>
    /// Максимальное колиество товара, которое позволит купить игрок
    /// </summary>
    public int MaxQuantityPlayerCanBuy(int index)
    {
        EconomyGoods good = _goodsList[index];
        int val = (int)(Game.player.Money / good.BuyPrice);
        // Clamp with val as its own lower bound reduces to the smaller of val and stock: 1000
        // money at price 30 gives 33, capped at 20 when only 20 are in stock.
        return Mathf.Clamp(val, val, good.Quantity);
    }
    #endregion

    #endregion
    
    //для загрузки сохранения
    public void RestoreFromCache(EconomyModifiersContext modContext)
    {
        // Rebuilds each good from saved modifiers but keeps the current quantity; positions beyond
        // the saved list become default goods carrying their old quantity.
        for (int i = 0, count = _goodsList.Count; i < count; i++)
        {
            int qnt = _goodsList[i].Quantity;
            EconomyGoods goodsContext = new EconomyGoods();
            if (i < modContext.goodsList.Count)
                goodsContext.ApplyModifiersContext(modContext.goodsList[i]);
            goodsContext.Quantity = qnt;
            _goodsList[i] = goodsContext;
        }
    }

    #region IPriceProvider members

    /// <summary>
    /// Цена покупки товара
    /// </summary>
    /// <param name="tradeable">Сущность, реализующая <see cref="ITradeable"/></param>
    /// <param name="count">Количество</param>
    /// <returns>Цену за группу товаров</returns>
    public float BuyPrice(ITradeable tradeable, int count = 1)
    {
        // Goods of this economy use their own computed price; any other tradeable uses its base
        // price.
        EconomyGoods economyGoods = tradeable as EconomyGoods;
        if (economyGoods != null)
            return economyGoods.BuyPrice;

        return tradeable.BasePrice;
    }

    /// <summary>
    /// Цена продажи товара
    /// </summary>
    /// <param name="tradeable">Сущность, реализующая <see cref="ITradeable"/></param>
    /// <param name="count">Количество</param>
    /// <returns>Цену за группу товаров</returns>
    public float SellPrice(ITradeable tradeable, int count = 1)
    {
        EconomyGoods economyGoods = tradeable as EconomyGoods;
        if (economyGoods != null)
            return economyGoods.SellPrice;

        // The percentage starts at 1, and each set flag in the discount mask adjusts it.
        float basePrice = tradeable.BasePrice;
        float percent = 1;

        if ((tradeable.DiscountMask & EDiscountMask.TraderSkill) != 0)
        {
            // A skill modifier of 1.1 adds 0.1 to the percentage.
            percent += Game.player.SkillTradeModifier - 1;
        }

        if (count > 1)
        {
            if ((tradeable.DiscountMask & EDiscountMask.ByQuantity) != 0)
            {
                
            }
        }

        if ((tradeable.DiscountMask & EDiscountMask.Amortization) != 0)
        {
            percent -= Game.player.AmortizationPenalty;
        }

        // The result stays between 20% and 100% of base: skill 1.1 with a 0.3 amortization penalty
        // gives 0.8, and skill alone never sells above base.
        return basePrice * Mathf.Clamp(percent, 0.2f, 1);
    }
    #endregion

    /// <summary>
    /// Обновить закешированные данные
    /// </summary>
    public void UpdateCachedGoods()
    {
        // Stamps the snapshot with the current game date and copies every good, so the cache and
        // the live list hold separate objects.
        CachedDate = Game.timeLine.Date;

        _cachedGoodsList = new List<EconomyGoods>();
        foreach (EconomyGoods good in _goodsList)
            _cachedGoodsList.Add(new EconomyGoods(good));
    }

    /// <summary>
    /// Описание подписки
    /// </summary>
    public string SubscriptionToolTipText
    {
        get
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("This information is dated {date}".Localize(ELCategory.Tooltip));
            sb.Append("In order to have always the updated information you should subscribe to the newspaper in the local Post Office.".Localize(ELCategory.Tooltip));
            // Dates earlier than the game start are shown as the start date.
            sb.Replace("{date}", CachedDate < GameTimeLine.startDate
                ? UIHelper.DateToString(GameTimeLine.startDate).SetColor(UIHelper.ClrHighlight)
                : UIHelper.DateToString(CachedDate).SetColor(UIHelper.ClrHighlight));
            return sb.ToString();
        }
    }
}

/// <summary>
/// A serializable snapshot of one town's economy modifiers, tagged with a date and the town's
/// parent node id.
/// </summary>
[Serializable]
public class CachedEconomy
{
    public EconomyModifiersContext modContext;
    public DateTime date;
    public int nodeId;

    public CachedEconomy()
    {
    }

    public CachedEconomy(WorldMapTown town, DateTime date)
    {
        // The GetModifier result is passed through EconomyModifiersContext's constructor before it
        // is stored.
        modContext = new EconomyModifiersContext(town.Economy.GetModifier());
        this.date = date;
        this.nodeId = town.ParentId;
    }

    /// <summary>
    /// A restore is allowed once the game date reaches the stored date, the same date included.
    /// </summary>
    public bool EnableRestore { get { return date <= Game.timeLine.Date; } }
}
