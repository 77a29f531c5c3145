/*
 * Grid item save data extended with the goods type and purchase price copied from an EconomyItem.
 */
using System;

[Serializable]
public class EconomyItemSaveData : GridItemSaveData
{
    public EEconomyGoodsType goodsType;
    public float boughtPrice;

    public EconomyItemSaveData() : base()
    {
    }

    public EconomyItemSaveData(EconomyItem model) : base(model)
    {
        goodsType = model.goodsType;
        boughtPrice = model.boughtPrice;
    }

}
