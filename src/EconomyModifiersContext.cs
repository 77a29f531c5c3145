/*
 * Holds the serializable economy modifier state: the goods modifier list, a cached copy of it, the
 * station company modifiers, a cached date and a subscription flag. The copy constructor rebuilds
 * each list from a source object.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class EconomyModifiersContext
{
    public List<EconomyGoodsModifiersContext> goodsList;
    public List<EconomyGoodsModifiersContext> cachedGoodsList;
    public List<StationCompanyModifier> stationCompanyModifierList;
    public DateTime cachedDate;
    public bool hasSubscription;

    public EconomyModifiersContext()
    {
    }

    /// <summary>
    /// The source's goodsList and stationCompanyModifierList are iterated without a null check, so
    /// both must be set.
    /// </summary>
    public EconomyModifiersContext(EconomyModifiersContext obj)
    {
        cachedDate = obj.cachedDate;

        goodsList = new List<EconomyGoodsModifiersContext>();
        foreach (EconomyGoodsModifiersContext m in obj.goodsList)
        {
            goodsList.Add(m.DeepCopy());
        }
        cachedGoodsList = new List<EconomyGoodsModifiersContext>();
        // When the source has no cached list, the cache is seeded from copies of its goods list,
        // so the new object always gets a non-null cache.
        List<EconomyGoodsModifiersContext> tmp = obj.cachedGoodsList ?? obj.goodsList;
        foreach (EconomyGoodsModifiersContext m in tmp)
        {
            cachedGoodsList.Add(m.DeepCopy());
        }
        stationCompanyModifierList = new List<StationCompanyModifier>();
        foreach (StationCompanyModifier modifier in obj.stationCompanyModifierList)
        {
            stationCompanyModifierList.Add(new StationCompanyModifier(modifier));
        }

    }
}
