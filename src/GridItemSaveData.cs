/*
 * Saves grid placement and health as a fraction of BaseHp, so 50 of 200 is stored as 0.25, for
 * economy and big items.
 */
using System;

[Serializable]
public class GridItemSaveData : ItemSaveData
{
    public float hp;
    public int gridId;
    public CellPositionContext cellPosition;

    public GridItemSaveData()
    {
    }

    public GridItemSaveData(EconomyItem model) : base(model)
    {
        hp = model.Hp / model.BaseHp;
        gridId = model.GridId;
        cellPosition = model.CellPosition;
    }

    public GridItemSaveData(BigItem model) : base(model)
    {
        hp = model.Hp / model.BaseHp;
        gridId = model.GridId;
        cellPosition = model.CellPosition;
    }
}
