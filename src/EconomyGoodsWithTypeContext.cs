/*
 * Pairs a goods type with its starting context, plus a name hidden from the inspector.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class EconomyGoodsWithTypeContext
{
  [HideInInspector]
  public string name;

  public EEconomyGoodsType type;
  public EconomyGoodsContext context;
}
