/*
 * Three carriage drag visitors, each resolving a carriage drop differently. They put carriages
 * back through ICallbackProvider instances for the train, market and ownership lists:
 * AddAtPosition inserts at an index, and ResetOffsets is called after the move. Buying and selling
 * go through MoveGoodsDialog, whose callbacks run CompleteVisit once the player answers, in
 * addition to the immediate calls.
 */
using UnityEngine;

public class EmptyDragVisitor : BaseStationDragVisitor
{
    private readonly Train _train;
    private readonly ICallbackProvider _marketProvider;
    private readonly ICallbackProvider _ownershipProvider;

    /// <summary>
    /// The providers are stored as given and used for every later drop.
    /// </summary>
    public EmptyDragVisitor(Train train, ICallbackProvider marketProvider, ICallbackProvider ownershipProvider)
    {
        _train = train;
        _marketProvider = marketProvider;
        _ownershipProvider = ownershipProvider;
    }

    public override void Drag(StationCarriageController carriage, Vector3 position)
    {
        // Train offsets are reset on every drag frame before the base handling.
        _train.ResetOffsets();
        base.Drag(carriage, position);
    }

    public override void DragEnd(StationCarriageController carriage, Vector3 position)
    {
        // A carriage the player does not own only has the market offsets reset. An owned carriage
        // rejoins the train at its last index if it is connected, and otherwise goes to ownership
        // index 0.
        if (!carriage.Model.IsOwnedByPlayer)
        {
            _marketProvider.ResetOffsets();
        }
        else
        {
            if (carriage.Model.IsConnecterToTrain)
            {
                _train.AddCarriageAtPosition(carriage.Model, carriage.Model.LastCarriageIndex);
            }
            else
            {
                _ownershipProvider.AddAtPosition(carriage.Model,0);
            }
        }
        
        base.DragEnd(carriage, position);
    }
}

public class MarketDragVisitor : BaseStationDragVisitor
{
    private readonly ICallbackProvider _ownershipProvider;
    private readonly ICallbackProvider _trainProvider;

    public MarketDragVisitor(ICallbackProvider ownershipProvider, ICallbackProvider trainProvider)
    {
        _ownershipProvider = ownershipProvider;
        _trainProvider = trainProvider;
    }

    public override void DragEnd(StationCarriageController carriage, Vector3 position)
    {
        // Carriages the player does not own skip straight to completion.
        if (carriage.Model.IsOwnedByPlayer)
        {
            // The base check gets two callbacks. The first breaks repairing and opens the sale
            // dialog; the second puts the carriage back on the train or at the ownership index for
            // the drop position. A true result completes the drop at once; otherwise the sale
            // dialog opens directly.
            if (CheckMovingRepairedCarriage(carriage, () =>
            {
                OwnershipHelper.BreakRepairing(carriage.Model);
                ShowSellDialog(carriage);
            }, () =>
            {
                if (carriage.Model.IsConnecterToTrain)
                {
                    Debug.LogError("must not be called");
                    _trainProvider.AddAtPosition(carriage.Model, carriage.Model.LastCarriageIndex);
                }
                else
                {
                    var index = _ownershipProvider.GetIndexByPosition(position);
                    _ownershipProvider.AddAtPosition(carriage.Model, index);
                }
            }))
            {
                CompleteVisit(carriage);
                base.DragEnd(carriage, position);
                return;
            }

            ShowSellDialog(carriage);
        }

        CompleteVisit(carriage);
        base.DragEnd(carriage, position);
    }

    private void ShowSellDialog(StationCarriageController carriage)
    {
        // The carriage's items go to the warehouse grid before the dialog opens, and nothing moves
        // them back if the sale is declined.
        var items = Game.itemManager.ItemsInCarriage(carriage.Model);
        Game.itemManager.MoveItemsFromTrain(items, ItemManager.WarehouseGrid);
        var isSell = OwnershipHelper.GetTradeableEntity(carriage.Model);
        UIManager.instance.MoveGoodsDialog.Show(isSell, 1, NUMoveGoodsDialog.Type.PlayerSellsFromTrain, Game.economyManager.TownEconomy, delegate (bool dialogResult, int count)
        {
            // When the sale is declined or SellCarriage fails, the carriage returns to its train
            // slot or ownership index 0. Offsets reset, data is saved and the visit completes on
            // either outcome.
            if (dialogResult && OwnershipHelper.SellCarriage(carriage.Model))
            {
            }
            else if (carriage.Model.IsConnecterToTrain)
            {
                _trainProvider.AddAtPosition(carriage.Model, carriage.Model.LastCarriageIndex);
            }
            else
            {
                _ownershipProvider.AddAtPosition(carriage.Model, 0);
            }

            _ownershipProvider.ResetOffsets();
            Singleton<StationCarriageManager>.instance.SaveData();
            CompleteVisit(carriage);
        });
    }
}

public class OwnershipDragVisitor : BaseStationDragVisitor
{
    private readonly ICallbackProvider _marketProvider;
    private readonly ICallbackProvider _trainProvider;

    public OwnershipDragVisitor(ICallbackProvider marketProvider, ICallbackProvider trainProvider)
    {
        _marketProvider = marketProvider;
        _trainProvider = trainProvider;
    }

    public override void DragStart(StationCarriageController carriage, Vector3 position)
    {
        base.DragStart(carriage, position);
        // IsDragged is set to whatever InputProvider.Remove returns; if removal fails, camera drag
        // is re-enabled straight after the base start.
        carriage.IsDragged = InputProvider.Remove(carriage.Model);
        if (!carriage.IsDragged)
        {
            EnableCameraDrag();
        }
    }

    public override void Drag(StationCarriageController carriage, Vector3 position)
    {
        // Train offsets are reset on each drag frame.
        _trainProvider.ResetOffsets();
        base.Drag(carriage, position);
    }

    public override void DragEnd(StationCarriageController carriage, Vector3 position)
    {
        if (carriage.Model.IsOwnedByPlayer)
        {
            // A connected carriage first has its items moved to the warehouse grid, and station
            // data is saved after the insert.
            if (carriage.Model.IsConnecterToTrain)
            {
                var items = Game.itemManager.ItemsInCarriage(carriage.Model);
                Game.itemManager.MoveItemsFromTrain(items, ItemManager.WarehouseGrid);

                var index = InputProvider.GetIndexByPosition(position);
                InputProvider.AddAtPosition(carriage.Model, index);
                Singleton<StationCarriageManager>.instance.SaveData();
            }
            else
            {
                var index = InputProvider.GetIndexByPosition(position);
                InputProvider.AddAtPosition(carriage.Model, index);
            }
            InputProvider.ResetOffsets();
            CompleteVisit(carriage);
        }
        else
        {
            // A carriage the player does not own opens the buy dialog. Its callback resets market
            // offsets and completes the visit whatever the result.
            var isBuy = OwnershipHelper.GetTradeableEntity(carriage.Model);
            UIManager.instance.MoveGoodsDialog.Show(isBuy, 1, NUMoveGoodsDialog.Type.PlayerBuysToTrain, Game.economyManager.TownEconomy, delegate (bool dialogResult, int count)
            {
                if (dialogResult && OwnershipHelper.BuyCarriage(carriage.Model))
                {
                }
                _marketProvider.ResetOffsets();
                CompleteVisit(carriage);
            });
        }
        base.DragEnd(carriage, position);
        // Runs after every drop, before any dialog answer arrives.
        Game.itemManager.MovePlayerChestToNewPlaceIfNeeded();
    }
}
