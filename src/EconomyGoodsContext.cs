/*
 * Holds the designer-set starting values for one goods type, which the EconomyGoods context
 * constructor copies in. The Range attributes only bound editing in the inspector.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class EconomyGoodsContext
{
  [HideInInspector]
  public string id;

  /// <summary>
  /// Excluded from JSON, so its value comes from the constructor argument.
  /// </summary>
  [HideInInspector]
  [JsonIgnore]
  public EEconomyGoodsType economyGoodsType;

  public bool Contraband;

  [Range(-20f, 20f)]
  public float QuantityIncrementRatio;

  [Range(0f, 200f)]
  public float PriceBuy;

  [Range(0, 200)]
  public int Quantity;

  [HideInInspector]
  [JsonIgnore]
  [Range(0f, 1f)]
  [Obsolete]
  public float PriceSellRatio = 0.7f;

  public float MinDeliveryAttitude = -0.2f;

  public EconomyGoodsContext(EEconomyGoodsType goodsType)
  {
    economyGoodsType = goodsType;
  }
}
