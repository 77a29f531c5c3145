/*
 * Drag session for a turret. Construction lifts it from its carriage slot or grid cell, OnDrop
 * turns the target into a move, buy or sell, and Rollback puts it back at the origin. Buy and sell
 * wait for the goods dialog and act in its callback, and OnDialogComplete tells the caller once
 * the session is settled.
 */
using System;
using UnityEngine;

public class TurretMoveSession : MoveItemSession {

	public TurretMoveSession(Turret turret, Grid grid, Cell cell, Action onDialogComplete = null) : base(turret, grid, cell) {
		_turret = turret;
		_originGrid = grid;
		// Stored as a position so that Rollback can look the cell up again in the origin grid.
		_originCell = new CellPositionContext(cell);
		OnDialogComplete = onDialogComplete;

		// A GridId of zero or more marks a turret sitting in a carriage.
		if (_turret.GridId >= 0) {
			ReplaceTurretFromCarriage(_turret, cell);
		}
		else {
			ReplaceTurretFromGrid(_turret, cell);
		}
	}

	public override void OnDrop(Grid grid, Cell cell) {
		ITransactionType type = GetTransactionType(_originGrid, grid);
		switch (type) {
			case ITransactionType.Buy:
				UIManager.instance.MoveGoodsDialog.Show(
					_turret,
					1,
					grid.Id >=0 ? NUMoveGoodsDialog.Type.PlayerBuysToTrain : NUMoveGoodsDialog.Type.PlayerBuysToPlatform,
					Game.economyManager.TownEconomy,
					delegate (bool result, int value) {
						// Buying needs both the player's confirmation and the purchase check;
						// failing either puts the turret back.
						if (result && Game.player.CanBuy(Game.economyManager.TownEconomy, _turret)) {
							Game.player.Buy(Game.economyManager.TownEconomy, _turret);
							if (grid.Id >= 0) {
								InstallTurretInCarriage(_turret, grid, cell);
							}
							else {
								InstallTurretInGrid(_turret, grid, cell);
							}
						}
						else {
							Rollback();
						}
						if(OnDialogComplete != null) OnDialogComplete();
					}
				);
				break;
			case ITransactionType.Sell:
				UIManager.instance.MoveGoodsDialog.Show(
					_turret,
					1,
					NUMoveGoodsDialog.Type.PlayerSellsFromTrain,
					Game.economyManager.TownEconomy,
					delegate(bool result, int value) {
						if (result) {
							Game.player.Sell(Game.economyManager.TownEconomy, _turret);
							// A Sell type only arises when the destination is the store grid, so
							// the turret is always placed on that grid.
							InstallTurretInGrid(_turret, grid, cell);
						}
						else {
							Rollback();
						}
						if (OnDialogComplete != null) OnDialogComplete();
					}
				);

				break;
			case ITransactionType.Move:
				if (grid.Id >= 0)
				{
					InstallTurretInCarriage(_turret, grid, cell);
				}
				else
				{
					InstallTurretInGrid(_turret, grid, cell);
				}
                if (OnDialogComplete != null) OnDialogComplete();
				break;
			default:
				// For Fail, the caller is notified before the turret returns to its origin.
				if (OnDialogComplete != null) OnDialogComplete();
				Rollback();
				break;
		}
	}

	/// <summary>
	/// Frees the cell, then finds the carriage slot holding this turret and empties it with parent
	/// id -1 before unlocking the carriage grid. If the carriage is missing, only the cell is
	/// released.
	/// </summary>
	private void ReplaceTurretFromCarriage(Turret turret, Cell cell) {
		cell.Release(turret);

		var carriage = CarriageManager.instance.GetByUID(turret.GridId);
		if (carriage != null) {
			for (var i = 0; i < carriage.TurretSlots.Length; i++) {
				var slot = carriage.TurretSlots[i];
				if (slot.Current == turret) {
					slot.RemoveItem(turret, -1);
					break;
				}
			}
			turret.Unlock(carriage.Grid);
		}
	}

	private void InstallTurretInCarriage(Turret turret, Grid grid, Cell cell) {
		var carriage = CarriageManager.instance.GetById(grid.Id);

		if (carriage == null) {
			if (drawDebug) {
				Debug.LogError("TurretMoveSession:: InstallTurretInCarriage - carriage is null! grid ID: " + grid.Id);
			}
			return;
		}

		var isSetTurret = false;
		var gridCell = new CellPositionContext(cell);

		if (drawDebug) {
			Debug.Log("Install turret in grid. UID " + grid.Id);
		}

		for (var i = 0; i < carriage.TurretSlots.Length; i++) {
			var slot = carriage.TurretSlots[i];
			// Only a free slot at the drop cell's row and column takes the turret. The first match
			// is filled, the cell is occupied, and the turret is initialised with the carriage
			// UID.
			if (slot.CellPosition.col == gridCell.col && slot.CellPosition.row == gridCell.row && slot.Current == null) {
				isSetTurret = true;
				slot.AddItem(turret);
				cell.Occupy(turret);
				turret.Init(cell.Position, cell.ActionDirection, grid, carriage.UID);
				break;
			}
		}

		// With no matching slot the turret is put back at its origin, unless this already is the
		// return to the origin.
		if (isSetTurret == false) {
			Debug.LogError("Can't set turret in slot!");
			if (!_isRollingBack) Rollback();
		}
		// Reached after a failed slot search too, but not when the carriage is missing.
		Station.Instance.UpdateTurretsData();
	}

	private void InstallTurretInGrid(Turret turret, Grid grid, Cell cell) {
		cell.Occupy(turret);
		if (drawDebug) {
			Debug.Log("Install turret in grid. UID " + grid.Id);
		}
		turret.Init(cell.Position, cell.ActionDirection, grid, grid.Id);
		Station.Instance.UpdateTurretsData();
	}

	private void ReplaceTurretFromGrid(Turret turret, Cell cell) {
		cell.Release(turret);
	}

	public override void Rollback() {
		var originCell = _originGrid.GetCell(_originCell);
		if (_originGrid.Id >= 0) {
			// The flag is held only for this call; finally clears it even if the install throws.
			_isRollingBack = true;
			try {
				InstallTurretInCarriage(_turret, _originGrid, originCell);
			}
			finally {
				_isRollingBack = false;
			}
		}
		else {
			InstallTurretInGrid(_turret, _originGrid, originCell);
		}
	}

    private event Action OnDialogComplete;

	private readonly Turret _turret;
	private readonly CellPositionContext _originCell;
	private readonly Grid _originGrid;
	private bool drawDebug;
	private bool _isRollingBack;
}
