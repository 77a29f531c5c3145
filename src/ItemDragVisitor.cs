/*
 * Handles market-screen drags of the player's carriages, the player chest, economy items, goods
 * piles, big items and turrets. The chest, economy item, big item and pile handlers share one
 * sequence. DragStart locks train interaction and camera drag, records where the item came from,
 * and shows grid markers. Drag moves the item or its fake view. DragEnd undoes the locks, locates
 * the drop cell through FindGrid, and then moves the item, opens the move-goods dialog, or sends
 * it back with RevertMoveItem. _itemOriginCell and _startPosition are shared between DragStart and
 * RevertMoveItem, so a revert restores the origin recorded by the latest DragStart.
 */
using System.Collections.Generic;
using Zallelia.Dbtool.Client;
using UnityEngine;

public class ItemDragVisitor : BaseDragVisitor
{
    /// <summary>
    /// Train length, in the same units as Train.userTrain.Length, above which carriage dragging
    /// scrolls the train along the market platform.
    /// </summary>
    const float PlatformLength = 30f;

    /// <summary>
    /// Cell the dragged item occupied at DragStart. It is null when the item's grid id resolves to
    /// no grid. RevertMoveItem prefers it over _startPosition and clears it after use.
    /// </summary>
    private Cell _itemOriginCell;
    /// <summary>
    /// Item world position at DragStart, used by RevertMoveItem when no origin cell is known.
    /// </summary>
    private Vector3 _startPosition;

    /// <summary>
    /// These three are captured once in the carriage DragStart so that Drag can clamp scrolling
    /// without re-reading train state each frame.
    /// </summary>
    private float _trainLength;
    private float _locomotiveOffset;
    private Vector3 _originTrainPoint;

    /// <summary>
    /// Turret move in progress. The turret DragStart creates it only when the turret stands on a
    /// grid cell, and every turret DragEnd that passes the mode check clears it.
    /// </summary>
    private TurretMoveSession _turretMoveSession;


    /// <summary>
    /// Looks up the item's grid by id, then its cell by cell position. Returns null when
    /// ItemManager has no grid with that id.
    /// </summary>
    private Cell GetItemCell(IGridableItem item)
    {
        var grid = ItemManager.GridById(item.GridId);
        if (grid != null)
        {
            return grid.GetCell(item.CellPosition);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the first grid with a cell at the position and sets cell to that cell. Carriages are
    /// searched in train order, then the player grid if it exists, then the station market grid.
    /// Because of this order, a position covered by both a carriage and the market resolves to the
    /// carriage. cell is always assigned, and it is null exactly when the result is null.
    /// </summary>
    private Grid FindGrid(Vector3 position, out Cell cell)
    {
        var carriages = Train.userTrain.Carriages;

        for (int i = 0; i < carriages.Count; i++)
        {
            cell = carriages[i].Grid.GetCellForPos(position, true);
            if (cell != null)
                return carriages[i].Grid;
        }

        // The player grid is optional, so a missing one falls straight through to the market grid.
        if (Station.Instance.PlayerGrid != null)
        {
            var playerGrid = Station.Instance.PlayerGrid;
            cell = playerGrid.GetCellForPos(position, true);
            if (cell != null)
                return playerGrid;
        }

        var marketGrid = Station.Instance.StationGrid;
        cell = marketGrid.GetCellForPos(position, true);

        if (cell != null)
            return marketGrid;

        return null;
    }

    /// <summary>
    /// Fixed ground height for drags on this screen; MainDragVisitor uses the railroad offset
    /// instead.
    /// </summary>
    public override float GroundAltitude
    {
        get { return 1.5f; }
    }

    public override void DragStart(StationCarriageController carriage, Vector3 hitPoint)
    {
        _trainLength = Train.userTrain.Length;
        if (Train.userTrain.Locomotive == null)
        {
            _locomotiveOffset = 0;
        }
        else
        {
            // Distance from the grab point to the locomotive centre plus half its length, so that
            // in Drag the pointer x plus this offset tracks the locomotive. Example: locomotive at
            // x 5 with length 10, grabbed at x 2, gives 3 + 5 = 8.
            _locomotiveOffset = (Train.userTrain.Locomotive.Position - hitPoint).x + Train.userTrain.Locomotive.Length / 2f;
        }

        // Market bone position, used in Drag as the lower bound of the scroll range.
        _originTrainPoint = Station.Instance.Context.marketTrainBonePosition;

        // DragEnd clears the dragged flag and re-enables the camera, so pointer movement scrolls
        // the train instead of panning the view only during the drag.
        carriage.IsDragged = true;
        DisableCameraDrag();

        base.DragStart(carriage, hitPoint);
    }

    public override void Drag(StationCarriageController carriage, Vector3 hitPoint)
    {
        // Only a train longer than the platform scrolls; a shorter train gets the base handling
        // alone.
        if (_trainLength > PlatformLength)
        {
            var overlenghtTrain = _trainLength - PlatformLength;
            var clampedPosition = hitPoint.x + _locomotiveOffset;
            // Example: train length 45 gives an overflow of 15, so x is clamped to [origin.x,
            // origin.x + 25]. With origin.x 0, offset 8 and the pointer at 30, the value 38
            // becomes 25.
            clampedPosition = Mathf.Clamp(clampedPosition, _originTrainPoint.x, _originTrainPoint.x + overlenghtTrain + 10f);
            Station.Instance.SetTrainInMarketPosition(new Vector3(clampedPosition, 0, 0));
        }

        base.Drag(carriage, hitPoint);
    }

    public override void DragEnd(StationCarriageController carriage, Vector3 hitPoint)
    {
        // Reverses exactly what the carriage DragStart set before handing over to the base class.
        EnableCameraDrag();
        carriage.IsDragged = false;
        base.DragEnd(carriage, hitPoint);
    }

    public override void DragStart(ChestController itemController, Vector3 hitPoint)
    {
        // Outside market manager mode, all three chest callbacks return at once, so no state is
        // set and none needs restoring.
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        // Interaction and camera drag stay off until DragEnd turns them back on.
        Train.userTrain.EnableInteraction(false, true);
        itemController.IsDragged = true;
        DisableCameraDrag();
        _itemOriginCell = GetItemCell(itemController.Model);
        _startPosition = itemController.Model.Position;
        // Only carriage grids are marked, because DragEnd accepts a chest only on a carriage grid.
        SetGridMarkers(MarkerType.Cargo, true, false, false);
    }

    public override void Drag(ChestController itemController, Vector3 position)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        itemController.SetPosition(position);
    }

    public override void DragEnd(ChestController itemController, Vector3 position)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        Train.userTrain.EnableInteraction(true, true);
        EnableCameraDrag();
        itemController.IsDragged = false;
        SetGridMarkers(MarkerType.None, false);

        Cell cell;
        var grid = FindGrid(position, out cell);

        // The chest is accepted only if its id is the player's chest id and the drop is on a
        // carriage grid. The cell must also have no character or item on it and be neither
        // disabled nor a tender cell. Any other drop snaps it back.
        if (grid != null && cell != null && itemController.Model.Id == Game.player.chestItemId && !cell.IsOccupiedByCharacter() && !cell.IsOccupiedByItem() && !cell.IsDisabled && !cell.IsTenderCell && ItemManager.IsCarriageGrid(grid.Id))
        {
            Game.itemManager.MoveItem(itemController.Model, grid, cell);
            UIManager.instance.UpdateEventPanel(false);
        }
        else
            RevertMoveItem(itemController.Model);
    }

    public override void DragStart(EconomyItemController itemController, Vector3 position)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        Train.userTrain.EnableInteraction(false, true);
        itemController.IsDragged = true;
        DisableCameraDrag();
        _itemOriginCell = GetItemCell(itemController.Model);
        _startPosition = itemController.Model.Position;

        // Both flags default to false, so a null model gets plain cargo markers and no market-grid
        // highlight.
        var isSellAllowed = false;
        var isCoal = false;
        var item = itemController.Model;
        if (item != null)
        {
            var goodsType = item.goodsType;
            var goodsInTownEconomy = Game.economyManager.TownEconomy[goodsType];
            // The market grid is highlighted as a drop target unless MathHelper.IsFloatNull flags
            // this goods type's town sell price.
            isSellAllowed = !MathHelper.IsFloatNull(goodsInTownEconomy.SellPrice);
            isCoal = goodsType == EEconomyGoodsType.Coal;

        }
        // Coal uses its own marker type; the warehouse grid is always marked for economy items.
        SetGridMarkers(isCoal ? MarkerType.Coal : MarkerType.Cargo, true, true, isSellAllowed);
    }

    public override void Drag(EconomyItemController itemController, Vector3 position)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        itemController.SetPosition(position);
    }

    public override void DragEnd(EconomyItemController itemController, Vector3 position)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        Train.userTrain.EnableInteraction(true, true);
        EnableCameraDrag();
        itemController.IsDragged = false;
        SetGridMarkers(MarkerType.None, false);
        Cell newCell = null;
        Grid newGrid = FindGrid(position, out newCell);
        int oldGridId = itemController.Model.GridId;
        // oldGridId and newGridId choose the branch below, from same-grid moves to buying or
        // selling.
        int newGridId = ItemManager.GridId(newGrid);

        if (newGrid != null)
        {
            // The drop snaps to the nearest cargo cell that holds no item, replacing the cell
            // FindGrid found. When the grid gives no cargo list, FindGrid's cell is kept.
            var cargoCells = newGrid.GetCargoCells();
            if (cargoCells != null)
            {
                // The loop runs backwards so that RemoveAt does not shift entries that are still
                // to be checked.
                for (int i = cargoCells.Count - 1; i >= 0; i--)
                {
                    if (cargoCells[i].IsOccupiedByItem())
                    {
                        cargoCells.RemoveAt(i);
                    }
                }
                newCell = OwnershipHelper.FindNearestCell(position, cargoCells);
            }
        }

        // The drop is rejected when there is no grid or cell, or when the cell is neither cargo
        // nor on a tender grid. It is also rejected when a character is on the cell, or when an
        // item occupies it that is not an IContainerItem accepting this item.
        if (newGrid == null || newCell == null ||
            (!(newCell.IsCargoCell || ItemManager.IsTenderGrid(newGridId))) ||
            (newCell.IsOccupiedByCharacter() ||
            (newCell.IsOccupiedByItem() && (!(Game.itemManager.ItemById(newCell.ItemId) is IContainerItem) || !((Game.itemManager.ItemById(newCell.ItemId) as IContainerItem).Accepts(itemController.Model))))))
            RevertMoveItem(itemController.Model);
        else
        {
            // This default stands for train-to-platform drags; market drags replace it below.
            var dialogType = NUMoveGoodsDialog.Type.MoveTrainToPlatform;
            // A move within one grid or between two carriages is done directly, with no dialog.
            if (newGridId == oldGridId || (ItemManager.IsCarriageGrid(newGridId) && ItemManager.IsCarriageGrid(oldGridId)))
            {
                // Such moves need a cargo cell, and coal may only go to the tender grid.
                if (!(newCell.IsCargoCell) || ((itemController.Model.goodsType == EEconomyGoodsType.Coal) && !(ItemManager.IsTenderGrid(newGridId))))
                {
                    RevertMoveItem(itemController.Model);
                    return;
                }
                if (ItemManager.IsTenderGrid(newGridId))
                {
                    var tender = Train.userTrain.Tender;
                    if (tender != null &&
                        itemController.Model != null &&
                        itemController.Model.goodsType == EEconomyGoodsType.Coal &&
                        tender.CoalMass < tender.CoalMaxMass)
                    {
                        // The item's mass is added to the tender coal, capped at CoalMaxMass, and
                        // the item is then removed whole. Example: 80 of 100 plus a 30-mass item
                        // gives 100, although only 20 fitted.
                        tender.CoalMass = Mathf.Clamp(tender.CoalMass + itemController.Model.Mass, 0, tender.CoalMaxMass);
                        Game.itemManager.Remove(itemController.Model);
                        // Train mass and both info panels refresh because mass moved from cargo
                        // into the tender.
                        Train.userTrain.InvalidateMass();
                        UIManager.instance.PanelTrainInfo.UpdateInfo();
                        UIManager.instance.PanelTop.UpdateInfo();
                    }
                    else
                    {
                        RevertMoveItem(itemController.Model);
                    }
                    return;
                }
                else
                {
                    Game.itemManager.MoveItem(itemController.Model, newGrid, newCell);
                    // The event panel refreshes only when the item actually changed grid.
                    if (newGridId != oldGridId)
                        UIManager.instance.UpdateEventPanel(false);
                    return;
                }
            }
            // A drag from the market grid is a purchase and a drag onto it is a sale; otherwise
            // the default stays.
            if (ItemManager.IsMarketGrid(oldGridId))
            {
                dialogType = NUMoveGoodsDialog.Type.PlayerBuysToTrain;
            }
            else if (ItemManager.IsMarketGrid(newGridId))
            {
                dialogType = NUMoveGoodsDialog.Type.PlayerSellsFromTrain;
            }

            var goodsType = itemController.Model.goodsType;
            // Counts every item of this goods type in the train, not only the dragged one, to
            // decide whether a quantity choice is needed.
            var goodItems = Game.itemManager.ItemsInTrain(goodsType);
            var itemsCount = goodItems.Count;
            // When the train holds exactly one item of this goods, there is no quantity to choose,
            // so it moves at once and refreshes mass and panels.
            if (dialogType == NUMoveGoodsDialog.Type.MoveTrainToPlatform && itemsCount == 1)
            {
                Game.itemManager.MoveEconomyItemsFromTrain(goodsType, 1, newGrid);
                Train.userTrain.InvalidateMass();
                UIManager.instance.PanelTrainInfo.UpdateInfo();
                UIManager.instance.PanelTop.UpdateInfo();
                if (newGridId != oldGridId)
                    UIManager.instance.UpdateEventPanel(false);
                return;
            }
            else
            {
                // A sale is refused when IsFloatNull flags the town sell price for this goods
                // type.
                if (dialogType == NUMoveGoodsDialog.Type.PlayerSellsFromTrain && MathHelper.IsFloatNull(Game.economyManager.TownEconomy[goodsType].SellPrice))
                {
                    RevertMoveItem(itemController.Model);
                    return;
                }
                else
                {
                    var townEconomy = Game.wmNodeManager.CurrentTown.Economy;
                    // The callback runs after the player answers, after DragEnd has returned. It
                    // uses the captured locals, and its RevertMoveItem calls read _itemOriginCell
                    // as it is at that moment.
                    UIManager.instance.MoveGoodsDialog.Show(goodItems, dialogType, townEconomy, delegate (bool dialogResult, int quantityResult)
                    {
                        if (dialogResult)
                        {
                            if (dialogType == NUMoveGoodsDialog.Type.MoveTrainToPlatform)
                            {
                                // The dragged item snaps back first, and MoveEconomyItemsFromTrain
                                // is then called with the chosen quantity and the target grid.
                                RevertMoveItem(itemController.Model);
                                Game.itemManager.MoveEconomyItemsFromTrain(goodsType, quantityResult, newGrid);
                                UIManager.instance.UpdateUI();
                                if (newGridId != oldGridId)
                                    UIManager.instance.UpdateEventPanel(false);
                            }
                            else if (dialogType == NUMoveGoodsDialog.Type.PlayerBuysToTrain)
                            {
                                // Purchases pass newGrid only when the drop is on a carriage grid;
                                // otherwise the grid argument is null.
                                var moveToPlatform = ItemManager.IsCarriageGrid(newGridId);
                                int boughtAmount = 0;
                                Game.economyManager.BuyFromTownToPlayer(goodsType, quantityResult, out boughtAmount, ItemManager.IsCarriageGrid(newGridId), moveToPlatform ? newGrid : null, newCell, true);
                            }
                            else
                            {
                                // The dragged item's id is passed only for a quantity of exactly
                                // 1; any other amount passes -1.
                                bool oldChest = quantityResult == 1;
                                Game.economyManager.SellFromPlayerToTown(goodsType, quantityResult, itemController.Model != null, oldChest ? itemController.Model.Id : -1, newCell);
                                RevertMoveItem(itemController.Model);
                            }
                        }
                        else
                            RevertMoveItem(itemController.Model);
                    });
                }
            }
        }

        // Runs after an immediate revert and after the dialog opens. The direct-move, tender and
        // single-item branches return before it.
        Train.userTrain.InvalidateMass();
    }

    public override void DragStart(BigItemController itemController, Vector3 hitPoint)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        Train.userTrain.EnableInteraction(false, true);
        itemController.IsDragged = true;
        DisableCameraDrag();
        _itemOriginCell = GetItemCell(itemController.Model);
        _startPosition = itemController.Model.Position;
        // The warehouse grid is marked but the market grid is not, because DragEnd never accepts a
        // big item there.
        SetGridMarkers(MarkerType.Cargo, true, true, false);
    }

    public override void Drag(BigItemController itemController, Vector3 position)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        itemController.SetPosition(position);
    }

    public override void DragEnd(BigItemController itemController, Vector3 position)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        Train.userTrain.EnableInteraction(true, true);
        EnableCameraDrag();
        itemController.IsDragged = false;
        SetGridMarkers(MarkerType.None, false);

        Cell newCell = null;
        var grid = FindGrid(position, out newCell);
        var oldGridId = itemController.Model.GridId;
        var newGridId = ItemManager.GridId(grid);

        if (grid != null)
        {
            var cargoCells = grid.GetCargoCells();
            // On the market grid, or with no cargo list, newCell becomes null, which forces a
            // revert.
            if (cargoCells != null && !ItemManager.IsMarketGrid(newGridId))
            {
                for (int i = cargoCells.Count - 1; i >= 0; i--)
                {
                    if (cargoCells[i].IsOccupiedByItem())
                    {
                        cargoCells.RemoveAt(i);
                    }
                }

                newCell = OwnershipHelper.FindNearestCell(position, cargoCells);
            }
            else
            {
                newCell = null;
            }
        }

        // Unlike economy goods, big items never stack into a container: any occupied cell rejects
        // the drop.
        if (grid == null || newCell == null || newCell.IsOccupiedByCharacter() || newCell.IsOccupiedByItem())
            RevertMoveItem(itemController.Model);
        else
        {
            // Within one grid or between carriages, only cargo or tender cells are valid; moves
            // between grids of different kinds skip this check.
            if (newGridId == oldGridId || (ItemManager.IsCarriageGrid(newGridId) && ItemManager.IsCarriageGrid(oldGridId)))
            {
                if (!newCell.IsCargoCell && !newCell.IsTenderCell)
                {
                    RevertMoveItem(itemController.Model);
                    return;
                }
            }

            Game.itemManager.MoveItem(itemController.Model, grid, newCell);
            UIManager.instance.UpdateEventPanel(false);
        }

        // Mass and both panels refresh on every outcome that passes the mode check, reverts
        // included.
        Train.userTrain.InvalidateMass();
        UIManager.instance.PanelTrainInfo.UpdateInfo();
        UIManager.instance.PanelTop.UpdateInfo();
    }

    public override void DragStart(EconomyPileController itemController, Vector3 position)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        Train.userTrain.EnableInteraction(false, true);
        itemController.IsDragged = true;
        DisableCameraDrag();
        _itemOriginCell = GetItemCell(itemController.Model);
        _startPosition = itemController.Model.Position;

        var isSellAllowed = false;
        var isCoal = false;
        var pile = itemController.Model;
        if (pile != null)
        {
            var goodsType = pile.goodsType;
            var goodsInTownEconomy = Game.economyManager.TownEconomy[goodsType];
            isSellAllowed = !MathHelper.IsFloatNull(goodsInTownEconomy.SellPrice);
            isCoal = goodsType == EEconomyGoodsType.Coal;

        }
        // Marker rules are the same as for single economy items: coal markers for coal, and the
        // market grid only when a sell price exists.
        SetGridMarkers(isCoal ? MarkerType.Coal : MarkerType.Cargo, true, true, isSellAllowed);
    }

    public override void Drag(EconomyPileController itemController, Vector3 position)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        // Only the fake view follows the pointer; DragEnd dismisses it before deciding what
        // happens to the pile.
        itemController.View.GetFakeView().transform.position = position;
    }

    public override void DragEnd(EconomyPileController itemController, Vector3 position)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

		Game.soundManager.PlayUISound(ESoundUI.DragAndDrop);

        Train.userTrain.EnableInteraction(true, true);
        EnableCameraDrag();
        itemController.IsDragged = false;
        SetGridMarkers(MarkerType.None, false);
        Cell newCell = null;
        Grid newGrid = FindGrid(position, out newCell);
        int oldGridId = itemController.Model.GridId;
        int newGridId = ItemManager.GridId(newGrid);

        itemController.View.DismissFakeView();

        // Cargo grids snap the drop to the nearest cargo cell that holds no item.
        if (newGrid != null)
        {
            var cargoCells = newGrid.GetCargoCells();
            if (cargoCells != null)
            {
                for (int i = cargoCells.Count - 1; i >= 0; i--)
                {
                    if (cargoCells[i].IsOccupiedByItem())
                    {
                        cargoCells.RemoveAt(i);
                    }
                }

                newCell = OwnershipHelper.FindNearestCell(position, cargoCells);
            }
            else if (ItemManager.IsTenderGrid(newGridId) && itemController.Model.goodsType == EEconomyGoodsType.Coal)
            {
                var tenderPointsCells = newGrid.GetCells(ECellType.TenderPoint);
                if (tenderPointsCells != null)
                {
                    newCell = OwnershipHelper.FindNearestCell(position, tenderPointsCells);
                }
            }
        }

        // The drop is valid on cargo cells, or on tender cells for coal, and container stacking
        // follows the same rule as economy items.
        if (newGrid == null || newCell == null || (!(newCell.IsCargoCell || (newCell.IsTenderCell && itemController.Model.goodsType == EEconomyGoodsType.Coal))) || (newCell.IsOccupiedByCharacter() || (newCell.IsOccupiedByItem() && (!(Game.itemManager.ItemById(newCell.ItemId) is IContainerItem) || !((Game.itemManager.ItemById(newCell.ItemId) as IContainerItem).Accepts(itemController.Model))))))
            RevertMoveItem(itemController.Model);
        else
        {
            var dialogType = NUMoveGoodsDialog.Type.MovePlatformToTrain;
            // Dropping a market pile back onto the market grid does nothing.
            if (newGridId == oldGridId && (ItemManager.IsMarketGrid(newGridId)))
            {
                RevertMoveItem(itemController.Model);
                return;
            }

            // Moves within one grid or between carriages bypass the dialog, and coal on them is
            // accepted only on the tender grid.
            if (newGridId == oldGridId || (ItemManager.IsCarriageGrid(oldGridId) && ItemManager.IsCarriageGrid(newGridId)))
            {
                if (!(newCell.IsCargoCell) || ((itemController.Model.goodsType == EEconomyGoodsType.Coal) && !(ItemManager.IsTenderGrid(newGridId))))
                {
                    RevertMoveItem(itemController.Model);
                    return;
                }
                else
                {
                    Game.itemManager.MoveItem(itemController.Model, newGrid, newCell);
                    if (newGridId != oldGridId)
                        UIManager.instance.UpdateEventPanel(false);
                    return;
                }
            }
            if (ItemManager.IsMarketGrid(oldGridId))
            {
                // Buying from the market goes to the train when the drop is on a carriage, and to
                // the platform otherwise.
                dialogType = ItemManager.IsCarriageGrid(newGridId) ? NUMoveGoodsDialog.Type.PlayerBuysToTrain : NUMoveGoodsDialog.Type.PlayerBuysToPlatform;
            }
            else if (ItemManager.IsMarketGrid(newGridId))
            {
                dialogType = NUMoveGoodsDialog.Type.PlayerSellsFromPlatform;
            }

            var goodsType = itemController.Model.goodsType;
            // The dialog lists the pile's own items, whereas economy items count across the whole
            // train.
            var goodItems = itemController.Model.Items;
            var itemsCount = goodItems.Count;
            // A platform-to-train move of a one-item pile happens immediately, without a dialog.
            if (dialogType == NUMoveGoodsDialog.Type.MovePlatformToTrain && itemsCount == 1)
            {
                Game.itemManager.MovePile(itemController.Model, 1, newGrid, newCell);
                if (newGridId != oldGridId)
                    UIManager.instance.UpdateEventPanel(false);
                UIManager.instance.UpdateUI();
            }
            else if (itemController.Model.goodsType == EEconomyGoodsType.Coal &&
                (dialogType != NUMoveGoodsDialog.Type.PlayerBuysToTrain && dialogType != NUMoveGoodsDialog.Type.PlayerSellsFromPlatform && dialogType != NUMoveGoodsDialog.Type.MovePlatformToTrain))
            {
                RevertMoveItem(itemController.Model);
                return;
            }
            else
            {
                if (itemController.Model.goodsType == EEconomyGoodsType.Coal)
                {
                    // Free coal space of 0 blocks a coal purchase to the train and shows the
                    // no-room alert. A missing train or tender counts as 0.
                    int oldCoalAmount = Train.userTrain != null && Train.userTrain.Tender != null ? Train.userTrain.Tender.FreeCoalSpace : 0;
                    if (oldCoalAmount == 0 && dialogType == NUMoveGoodsDialog.Type.PlayerBuysToTrain)
                    {
                        RevertMoveItem(itemController.Model);
                        UIManager.instance.ShowNoRoomForCoalAlert();
                        return;
                    }
                }

                if (dialogType == NUMoveGoodsDialog.Type.PlayerSellsFromPlatform && MathHelper.IsFloatNull(Game.economyManager.TownEconomy[goodsType].SellPrice))
                {
                    RevertMoveItem(itemController.Model);
                    return;
                }
                else
                {
                    var townEconomy = Game.wmNodeManager.CurrentTown.Economy;
                    UIManager.instance.MoveGoodsDialog.Show(goodItems, dialogType, townEconomy, delegate (bool dialogResult, int quantityResult)
                    {
                        if (dialogResult)
                        {
                            if (dialogType == NUMoveGoodsDialog.Type.MovePlatformToTrain)
                            {
                                Game.itemManager.MovePile(itemController.Model, quantityResult, newGrid, newCell);
                                UIManager.instance.UpdateUI();
                                if (newGridId != oldGridId)
                                    UIManager.instance.UpdateEventPanel(false);
                            }
                            else if (dialogType == NUMoveGoodsDialog.Type.PlayerBuysToTrain || dialogType == NUMoveGoodsDialog.Type.PlayerBuysToPlatform)
                            {
                                // Coal purchases always count as going to the train but pass a
                                // null grid. Other goods pass newGrid only when the drop is on a
                                // carriage grid.
                                var moveToTrain = ItemManager.IsCarriageGrid(newGridId) || goodsType == EEconomyGoodsType.Coal;
                                var moveToPlatform = moveToTrain && goodsType != EEconomyGoodsType.Coal;
                                int boughtAmount = 0; // count number of bought items
                                Game.economyManager.BuyFromTownToPlayer(goodsType, quantityResult, out boughtAmount, moveToTrain, moveToPlatform ? newGrid : null, newCell, true);
                            }
                            else
                            {
                                // A platform sale names no single item, so -1 is passed with
                                // false.
                                Game.economyManager.SellFromPlayerToTown(goodsType, quantityResult, false, -1, newCell);
                                RevertMoveItem(itemController.Model);
                            }
                        }
                        else
                            RevertMoveItem(itemController.Model);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Moves the item back to its origin cell and clears that cell, so a second revert uses
    /// _startPosition. With no origin cell it uses the start position directly.
    /// </summary>
    private void RevertMoveItem(IGridableItem item)
    {
        if (_itemOriginCell != null)
        {
            item.SetPosition(_itemOriginCell.Position);
            _itemOriginCell = null;
        }
        else
            item.SetPosition(_startPosition);
    }

    public override void DragStart(TurretController turret, Vector3 hitPoint)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        Train.userTrain.EnableInteraction(false, true);
        DisableCameraDrag();
        SetGridMarkers(MarkerType.Turret, true);
        turret.IsDragged = true;

        Cell cell = null;
        // A session starts only when the turret's current position maps to a cell, and it takes
        // the view's DismissFakeView to call later.
        Grid grid = FindGrid(turret.Position, out cell);
        if (cell != null)
        {
            _turretMoveSession = new TurretMoveSession(turret.Model, grid, cell, turret.View.DismissFakeView);
        }

        base.DragStart(turret, hitPoint);
    }

    public override void Drag(TurretController turret, Vector3 hitPoint)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        if (turret.IsDragged)
        {
            Cell cell = null;
            FindGrid(hitPoint, out cell);

            var fakeView = turret.View.GetFakeView();
            // The fake view snaps to a free turret cell and faces that cell's action direction;
            // anywhere else it follows the pointer.
            if (cell != null && cell.IsTurretCell && !cell.IsOccupiedByAny)
            {
                fakeView.transform.position = cell.Position;
                fakeView.transform.forward = cell.ActionDirection;
            }
            else
            {
                fakeView.transform.position = hitPoint;
            }
        }

        base.Drag(turret, hitPoint);
    }

    public override void DragEnd(TurretController turret, Vector3 hitPoint)
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        Train.userTrain.EnableInteraction(true, true);
        EnableCameraDrag();
        SetGridMarkers(MarkerType.Turret, false);
        turret.IsDragged = false;

        Cell cell = null;
        Grid grid = FindGrid(hitPoint, out cell);
        // A drop on a free turret cell is committed through the session. Otherwise the session
        // rolls back and the fake view is dismissed here. With no session, a valid drop does
        // nothing more here.
        if (cell != null && cell.IsTurretCell && !cell.IsOccupiedByAny)
        {
            if (_turretMoveSession != null)
            {
                _turretMoveSession.OnDrop(grid, cell);
            }
        }
        else
        {
            if (_turretMoveSession != null)
            {
                _turretMoveSession.Rollback();
            }

            turret.View.DismissFakeView();
        }
        
        // The session is cleared on every drop so that the next drag starts fresh.
        _turretMoveSession = null;

        base.DragEnd(turret, hitPoint);
    }

    /// <summary>
    /// With on false, every grid gets None whatever the flags. Carriage grids ignore both flags.
    /// The warehouse grid is set only when the station has a player grid.
    /// </summary>
    private void SetGridMarkers(MarkerType markerType, bool on, bool withPlayerGrid = true, bool withMarketGrid = true)
    {
        var carriages = Train.userTrain.Carriages;
        ItemManager.MarketGrid.GridVisibility = (on && withMarketGrid) ? markerType : MarkerType.None;
        if (Station.Instance.PlayerGrid != null)
            ItemManager.WarehouseGrid.GridVisibility = (on && withPlayerGrid) ? markerType : MarkerType.None;
        for (int i = 0, c = carriages.Count; i < c; i++)
        {
            var carriage = carriages[i];
            carriage.Grid.GridVisibility = on ? markerType : MarkerType.None;
        }
    }

    protected void EnableCameraDrag()
    {
        StationCameraController.Instance.SetDragAndZoomEnabled(true);
    }

    protected void DisableCameraDrag()
    {
        StationCameraController.Instance.SetDragAndZoomEnabled(false);
    }
}
