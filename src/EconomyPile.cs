/*
 * Models a pile of one kind of economy goods that sits in a grid cell and holds item ids. Its mass
 * is the sum of its items' masses, looked up by id through the item manager. Its price reads the
 * current town economy's buy or sell price, depending on whether the pile is on a market grid. The
 * nested factory builds the model from a context and save data, then places its view in a cargo
 * cell. It first tries the first cargo cell in a row, then a middle empty cargo cell, then the
 * nearest empty one.
 */
using GridEnum;
using UnityEngine;
using System.Collections.Generic;

public class EconomyPile : GridableContainer<EconomyPileContext, EconomyPile>
{
    public EEconomyGoodsType goodsType;

    public EconomyPile()
    {
        DestroyIfEmpty = true;
        // A column of -1 marks a pile with no saved cell; CreateVCFromModel tests for it to decide
        // whether to search for a free cell.
        CellPosition = new CellPositionContext(-1, -1);
    }

    // BaseItem-----------------------------------------------------------
    public override float Mass
    {
        get
        {
            float items_mass = 0;

            for (int i = 0; i < Items.Count; i++)
            {
                items_mass += Game.itemManager.ItemById(Items[i]).Mass;
            }

            return items_mass;
        }
    }

    public float Price
    {
        get
        {
            // Goods on a market grid are offered to the player, so they show the buy price;
            // anywhere else they show the sell price. With no town economy the price is 0.
            bool isPurchase = ItemManager.IsMarketGrid( GridId );
            int goodsTypeIndex = (int)goodsType;
            Economy economy = Game.economyManager.TownEconomy;
            if (economy == null)
            {
                return 0f;
            }
            EconomyGoods goods = economy[goodsTypeIndex];
            return isPurchase ? goods.BuyPrice : goods.SellPrice;
        }
    }

    public override EItemType Type
    {
        get { return EItemType.EconomyItemContainer; }
    }

    //EConomyItemPile -------------------
    protected override EconomyPile InitWithContext(EconomyPileContext context)
    {
        InitItem(context);
        BaseTypeID = -1;
        goodsType = context.goodsType;
        // The ids are copied into a new list, so later changes to the pile do not alter the
        // context's list.
        Items = new List<int>(context.Items);
        return this;
    }
    //Item Holder----------------------------------------------------------------------------------

    public override EItemHolderType HolderType
    {
        get
        {
            return EItemHolderType.PlayerChest;
        }
    }
    //Item Holder----------------------------------------------------------------------------------
    public override bool Accepts(IItemable item)
    {
        EconomyItem otherEconomyItem = item as EconomyItem;
        // A null item, or any item that is not an EconomyItem, yields false; a pile takes only
        // goods of its own type.
        return item != null && otherEconomyItem != null && otherEconomyItem.goodsType == goodsType;
    }

    public override bool AllowsRemoval(IItemable item = null)
    {
        return true;
    }

    public override void DestroyViewController()
    {
        // The HasView guard turns a repeated call into a no-op.
        if (HasView)
        {
            base.DestroyViewController();
            HasView = false;
        }
    }

    /// <summary>
    /// Moves the first quantity ids from the other pile into this one and reparents each moved item
    /// to this pile and grid. For example, with source [7, 8, 9] and quantity 2, ids 7 and 8 move
    /// and the source keeps [9]. If quantity is larger than the source count, GetRange throws
    /// before anything changes.
    /// </summary>
    public override List<int> AddContainer(EconomyPile anotherContainer, int quantity)
    {
        List<int> list = anotherContainer.Items.GetRange(0, quantity);
        Items.AddRange(list);
        foreach (int itemId in list)
        {
            var item = Game.itemManager.ItemById( itemId );
            item.SetParentId( Id );
            if (item is IGridableItem)
            {
                (item as IGridableItem).GridId = GridId;
            }
        }

        // The ids are removed from the source only after they have been read out and reparented.
        // Both piles are then refreshed.
        anotherContainer.Items.RemoveRange(0, quantity);
        anotherContainer.UpdateContainer();
        UpdateContainer();

        return list;
    }

    public override bool IsStackable { get { return false; } }

    public class Factory : BaseFactory<EconomyPile, EconomyPileView, EconomyPileController,
        EconomyPileContext, EconomyPileHolder, Factory>
    {
        public Factory() { }

        protected override sealed EconomyPile InternalCreateModel(EconomyPileContext context)
        {
            // This overload always throws; models are built through the overload that also takes
            // save data.
            throw new System.NotImplementedException("CreateModel(EconomyPileContext context) is deprecated. Use CreateModel(EconomyPileContext context, int ID)");
        }

        protected override EconomyPile InternalCreateModel(EconomyPileContext context, ItemSaveData saveData)
        {
            EconomyPile pile = new EconomyPile();
            pile.InitWithContextMain(context);
            pile.ApplyModifiers(saveData);

            return pile;
        }

        public override bool CreateVCFromModel(EconomyPile model, int index = 0, EconomyPileContext context = null)
        {
            // A model that already has a view is left alone and reports false.
            if (model.HasView)
                return false;

            var grid= ItemManager.GridById(model.GridId);            

            // On the platform grid the search uses the last row; on every other grid it uses row
            // 0.
            var toCell = OwnershipHelper.GetFirstCargoCellInRow(grid, grid.Id==(int)EGridID.Platform? grid.RowCount - 1: 0);


            if (toCell == null)
            {
                toCell = grid.GetMidEmtpyCell(ECellType.Cargo);

                if (toCell == null)
                {
                    // The search fails only when no cargo cell exists and the model has no saved
                    // position. A model with a saved position goes on to its own cell.
                    if (model.CellPosition.col == -1)
                        return false;
                }
            }

            // An unplaced model takes the nearest empty cargo cell to the chosen target; a placed
            // one goes back to its saved column and row.
            Cell cell = model.CellPosition.col == -1 ? grid.GetNearestEmptyCell(toCell.Position, ECellType.Cargo) : grid[model.CellPosition.col, model.CellPosition.row];

            if (cell == null)
            {
                Debug.LogError("Item " + model.Id + ": Can't create EconomyPile view - no empty cell found");
                return false;
            }

            model.CellPosition = new CellPositionContext(cell);
            model.InitTransform(cell.Position, cell.Direction);

            EconomyPileView view; EconomyPileController controller;
            if (CreateViewController(model, out view, out controller))
            {
                // The cell is occupied and HasView is set only when the view and controller were
                // created.
                cell.Occupy(model);
                model.HasView = true;
            }

            return true;
        }
    }
}
