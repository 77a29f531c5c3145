/*
 * Serializable configuration for one town's economy: its type, enable flag, price modifier and one
 * goods context for each goods kind, stored at the position of its enum value.
 * Economy.InitWithContext reads it to build the live goods list and uses IsNpcEconomy to decide
 * the starting human resources.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;


#region Economy 


/// <summary>
/// Контекст - структура для сериализации
/// </summary>
[Serializable]
public class EconomyEntityContext : BaseContext
{
    /// <summary>
    /// Ignored by JSON and hidden in the inspector, so it is carried only in memory and by the copy
    /// constructor.
    /// </summary>
    [HideInInspector, JsonIgnore]
    public string townName;

    public EEconomyType economyType;
    public bool isEnable = true;
    public float priceModifier = 1f;

    /// <summary>
    /// The constructors below reassign this array, filling it with one context per kind.
    /// </summary>
    public EconomyGoodsContext[] GoodsList = new EconomyGoodsContext[Economy.GoodsKindQuantity];

    public EconomyEntityContext()
    {
        GoodsList = new EconomyGoodsContext[Economy.GoodsKindQuantity];
        for (var index = 0; index < GoodsList.Length; index++)
        {
            GoodsList[index] = new EconomyGoodsContext((EEconomyGoodsType) index);
        }
    }

    /// <summary>
    /// Takes only quantities from the economy; every other goods field keeps its per-type default.
    /// </summary>
    public EconomyEntityContext(Economy economy)
    {
        GoodsList = new EconomyGoodsContext[Economy.GoodsKindQuantity];
        for (int i = 0; i < GoodsList.Length; i++)
        {
            GoodsList[i] = new EconomyGoodsContext((EEconomyGoodsType)i);
            GoodsList[i].Quantity = economy[i].Quantity;
        }
    }

    public EconomyEntityContext(EconomyEntityContext reference)
    {
        economyType = reference.economyType;
        isEnable = reference.isEnable;
        priceModifier = reference.priceModifier;
        townName = reference.townName;
        GoodsList = new EconomyGoodsContext[reference.GoodsList.Length];
        // Each goods context is copied, so this and the source share no goods context objects.
        for (int i = 0; i < GoodsList.Length; i++)
        {
            EconomyGoodsContext goods = reference.GoodsList[i];
            GoodsList[i] = new EconomyGoodsContext(goods.economyGoodsType)
            {
                id = goods.id, Contraband = goods.Contraband, QuantityIncrementRatio = goods.QuantityIncrementRatio, PriceBuy = goods.PriceBuy,
                Quantity = goods.Quantity, PriceSellRatio = goods.PriceSellRatio, MinDeliveryAttitude = goods.MinDeliveryAttitude
            };
        }
    }

    /// <summary>
    /// Индексер
    /// </summary>
    public EconomyGoodsContext this[EEconomyGoodsType i]
    {
        get { return GoodsList[(int)i]; }
        set { GoodsList[(int)i] = value; }
    }

    /// <summary>
    /// True for exactly five NPC economy types, which start with no human resources and no growth
    /// for them.
    /// </summary>
    public bool IsNpcEconomy
    {
        get
        {
            return economyType == EEconomyType.NPC_Civilian || economyType == EEconomyType.NPC_Natives ||
                   economyType == EEconomyType.NPC_Bandit || economyType == EEconomyType.NPC_Union ||
                   economyType == EEconomyType.NPC_Confederate;
        }
    }
}

#endregion
