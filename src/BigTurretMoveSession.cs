using UnityEngine;
using System;

/// <summary>
/// Сессия перетаскивания больших туррелей
/// </summary>
public class BigTurretMoveSession : MoveItemSession
{
	/// <summary>
	/// Переносимая турель
	/// </summary>
	private readonly Turret _turret;
	/// <summary>
	/// Позиция клетки
	/// </summary>
	private readonly CellPositionContext _originCell;
	/// <summary>
	/// Грид
	/// </summary>
	private readonly Grid _originGrid;



	/// <summary>
	/// Оповещение о конце перетаскивания
	/// </summary>
	private event Action OnDialogComplete;

	private bool drawDebug = false;
	private bool _isRollingBack;

	/// <summary>
	/// Конструктор.
	/// </summary>
	/// <param name="turret">Turret.</param>
	/// <param name="grid">Grid.</param>
	/// <param name="cell">Cell.</param>
	public BigTurretMoveSession(Turret turret, Grid grid, Cell cell,Action onDialogComplete = null) : base(turret, grid, cell)
	{
		OnDialogComplete = onDialogComplete;
		_turret = turret;
		_originGrid = grid;
		_originCell = new CellPositionContext(cell);
		// A GridId of zero or more means the turret sits in a carriage slot; a negative id means a
		// station grid.
		if (_turret.GridId >= 0)
		{
			ReplaceBigTurretFromCarriage(_turret, cell);
		}
		else
		{
			ReplaceBigTurretFromGrid(_turret, cell);
		}
	}

	/// <summary>
	/// Вызывается, когда пользователь отпускает мышь, чтобы выбросить объект.
	/// </summary>
	/// <param name="grid">Grid, на котором отпустили мышь, или <c>null</c>.</param>
	/// <param name="cell">Cell, над которой отпустили мышь, или <c>null</c>.</param>
	public override void OnDrop(Grid grid, Cell cell)
	{
		ITransactionType transType = GetTransactionType (_originGrid, grid);

		switch (transType) {
		case ITransactionType.Buy:
			// A Buy or Sell waits on a dialog, so installing or rolling back happens later in the
			// callback.
			UIManager.instance.MoveGoodsDialog.Show(_turret, 1, grid.Id >= 0 ? NUMoveGoodsDialog.Type.PlayerBuysToTrain : NUMoveGoodsDialog.Type.PlayerBuysToPlatform, Game.economyManager.TownEconomy, (result, value) =>
				{
					// Affordability is checked again after confirmation, because funds may have
					// changed while the dialog was open.
					if (result && Game.player.CanBuy(Game.economyManager.TownEconomy, _turret, 1) && !(grid.Id >= 0 && IsCarriageSlotOccupied(grid)))
					{
						Game.player.Buy(Game.economyManager.TownEconomy, _turret, EPayment.None, 1);
						if (grid.Id >= 0)
						InstallBigTurretInCarriage(_turret, grid, cell);
						else
						InstallBigTurretInGrid(_turret, grid, cell);
					}
					else
					{
						Rollback();
					}
					if (OnDialogComplete != null){
						OnDialogComplete();	
					}
				});
			break;
		case ITransactionType.Sell:
			UIManager.instance.MoveGoodsDialog.Show(_turret, 1, NUMoveGoodsDialog.Type.PlayerSellsFromTrain, Game.economyManager.TownEconomy, (result, value) =>
				{
					if (result)
					{
						Game.player.Sell(Game.economyManager.TownEconomy, _turret, EPayment.None, 1);
						InstallBigTurretInGrid(_turret, grid, cell);
					}
					else
					{
						Rollback();
					}
					if (OnDialogComplete != null){
						OnDialogComplete();		
					}
				});
			break;
		case ITransactionType.Move:
			if (grid.Id >= 0) 
			{
				InstallBigTurretInCarriage (_turret, grid, cell);
			} 
			else
			{
				InstallBigTurretInGrid (_turret, grid, cell);
			}
			if (OnDialogComplete != null){
				OnDialogComplete();
			}
			break;
		default:
			// On an unknown transaction the callback fires before Rollback runs.
			if (OnDialogComplete != null){
				OnDialogComplete();
			}
			Rollback ();
			break;
		}
	}
	/// <summary>
	/// Замена турели из вагона
	/// </summary>
	/// <param name="turret">Turret.</param>
	/// <param name="cell">Cell.</param>
	private void ReplaceBigTurretFromCarriage(Turret turret, Cell cell)
	{
		cell.Release(turret);
		var carriage = Singleton<CarriageManager>.instance.GetByUID (turret.GridId);
		// The slot is emptied only if it still holds this turret.
		if (carriage != null && carriage.DeviceSlot != null && carriage.DeviceSlot.Current == turret) {
			carriage.DeviceSlot.RemoveItem (turret, -1, false);
			turret.Unlock (carriage.Grid);
		}
	}

	/// <summary>
	/// Установка турели в вагон
	/// </summary>
	/// <param name="turret">Turret.</param>
	/// <param name="grid">Grid.</param>
	/// <param name="cell">Cell.</param>
	private void InstallBigTurretInCarriage(Turret turret, Grid grid, Cell cell)
	{
		var carriage = Singleton<CarriageManager>.instance.GetById (grid.Id);
		if(drawDebug)Debug.Log ("Install turret in grid. UID " + grid.Id);
		if (carriage != null && carriage.DeviceSlot != null) {
			//Если слот занят, устанавливать турель запрещено
			if (carriage.DeviceSlot.Current == null) {
				carriage.DeviceSlot.AddItem (turret);
				cell.Occupy (turret);
				turret.Init (cell.Position, cell.ActionDirection, grid, carriage.UID);
			} else if (!_isRollingBack) {
				Rollback ();
			}
		}
		Station.Instance.UpdateDevicesData();
	}
	/// <summary>
	/// Занят ли слот устройства вагона
	/// </summary>
	/// <param name="grid">Grid.</param>
	private bool IsCarriageSlotOccupied(Grid grid)
	{
		var carriage = Singleton<CarriageManager>.instance.GetById (grid.Id);
		return carriage != null && carriage.DeviceSlot != null && carriage.DeviceSlot.Current != null;
	}
	/// <summary>
	/// Установка турели в грид
	/// </summary>
	/// <param name="turret">Turret.</param>
	/// <param name="grid">Grid.</param>
	/// <param name="cell">Cell.</param>
	private void InstallBigTurretInGrid(Turret turret, Grid grid, Cell cell)
	{
		cell.Occupy(turret);
		if(drawDebug)Debug.Log ("Install big turret in grid. UID " + grid.Id);
		turret.Init (cell.Position, cell.ActionDirection, grid, grid.Id);
		Station.Instance.UpdateDevicesData();
	}
	/// <summary>
	/// Замена турели из грида
	/// </summary>
	/// <param name="turret">Turret.</param>
	/// <param name="cell">Cell.</param>
	private void ReplaceBigTurretFromGrid(Turret turret, Cell cell)
	{
		cell.Release(turret);
	}
	/// <summary>
	/// Rollback
	/// </summary>
	public override void Rollback()
	{
		// The original cell is rebuilt from its stored position, not from a cached Cell object.
		Cell cell = _originGrid.GetCell(_originCell);
		if (_originGrid.Id >= 0)
		{
			_isRollingBack = true;
			InstallBigTurretInCarriage(_turret, _originGrid, cell);
			_isRollingBack = false;
		}
		else
		{
			InstallBigTurretInGrid(_turret, _originGrid, cell);
		}
	}

}
