/*
 * Designer data for an economy cargo item: its goods type, singular and plural item words, a pile
 * model path, and defaults for attitude and the delivery quest limit.
 */
using System;

using UnityEngine;

[Serializable]
public class EconomyItemContext : GridItemContext
{
  [Header("EconomyItem data")]
  public EEconomyGoodsType goodsType;

  public string pieceWord;
  public string piecesWord;

  [HideInInspector]
  public string pileModelUri;

  public float minProviderAttitude = -0.2f;

  public int deliveryQuestsLimit = 1;
}
