/*
 * Component holding a goods type and an array of economy tuning records, each pairing a quantity,
 * price or ratio value with its spread. The array starts with Economy.GoodsKindQuantity empty
 * slots, and both fields are hidden from the Inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class EconomyEditorSerialize : MonoBehaviour {
    [Serializable]
    public class EconomySerializeData {
        public float quantityIncrementRatio;
        public float quantityIncrementRatioSpread;
        public float quantity;
        public float quantitySpread;
        public float priceBuyInTown;
        public float priceBuyInTownSpread;
        public float priceSellRatio;
        public float priceSellRatioSpread;
    }

    [HideInInspector]
    public EEconomyGoodsType goodsType;

    [HideInInspector]
    public EconomySerializeData[] dataList = new EconomySerializeData[Economy.GoodsKindQuantity];
}
