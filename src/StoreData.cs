/*
 * Serializable store state: last update time, seed, an assortment selector and a trade bonus. It
 * can be built with defaults, from a live Store, or as a copy of another StoreData.
 */
using System;

using UnityEngine;

[Serializable]
public class StoreData
{
    public DateTime lastUpdate;
    public int seed;
    public ItemSelector storeAssortment =
        new ItemSelector(EItemType.Assortment);
    [Range(0.5f, 5f)]
    public float tradeBonus = 1f;

    public StoreData()
    {
        storeAssortment =
            new ItemSelector(EItemType.Assortment);
        tradeBonus = 1f;
    }

    /// <summary>
    /// With a null store the field initializers stay in effect: an Assortment selector and a trade
    /// bonus of 1.
    /// </summary>
    public StoreData(Store store)
    {
        if (store != null)
        {
            storeAssortment = new ItemSelector();
            storeAssortment.itemID = store.StoreDataUID;
            storeAssortment.itemType = EItemType.Assortment;

            lastUpdate = store.LastUpdate;
            seed = store.Seed;
            tradeBonus = store.TradeBonus;
        }
    }

    public StoreData(StoreData reference)
    {
        lastUpdate = reference.lastUpdate;
        seed = reference.seed;
        storeAssortment = new ItemSelector(reference.storeAssortment);
        tradeBonus = reference.tradeBonus;
    }

    /// <summary>
    /// Active only with an Assortment selector whose itemID is not -1.
    /// </summary>
    public bool IsActive { get { return (storeAssortment != null && storeAssortment.itemID != -1 && storeAssortment.itemType == EItemType.Assortment); } }

}
