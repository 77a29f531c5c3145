/*
 * Handles dragging station carriages into the player's train. DragStart takes the carriage from
 * the input provider and marks it dragged, falling back to camera drag if that fails. Drag opens a
 * gap in the train where the carriage would land; for a new locomotive the gap is at the front.
 * DragEnd buys an unowned carriage through a confirmation dialog, or moves an owned one, possibly
 * after a repair prompt. InsertCarriageInTrain does the placement, displacing an existing caboose
 * or locomotive.
 */
using UnityEngine;

public class TrainDragVisitor : BaseStationDragVisitor
{
	private readonly Train _train;
	private readonly ICallbackProvider _ownershipProvider;
	private readonly ICallbackProvider _marketProvider;

	public TrainDragVisitor(Train train, ICallbackProvider ownershipProvider, ICallbackProvider marketProvider)
	{
		_train = train;
		_ownershipProvider = ownershipProvider;
		_marketProvider = marketProvider;
	}

	public override void DragStart( StationCarriageController carriage, Vector3 hitPoint )
	{
		base.DragStart( carriage, hitPoint );

		// Remove reports whether the carriage could be taken from its source. That result becomes
		// IsDragged, and false hands the drag to the camera.
		carriage.IsDragged = InputProvider.Remove( carriage.Model );
		if ( carriage.Model.IsLocomotive )
		{
			UIManager.instance.UpdateUI();
		}

		if ( !carriage.IsDragged )
		{
			EnableCameraDrag();
		}
	}

	public override void Drag( StationCarriageController carriage, Vector3 position )
	{
		// A locomotive that is neither the current locomotive nor the tender carriage needs room
		// at the head. Its length includes any containable carriage, for example 12 + 8 = 20.
		if ( carriage.Model.IsLocomotive && carriage.Model != _train.Locomotive && carriage.Model != _train.TenderCarriage)
		{
			// Add a place for the locomotive at the beginning of the train
			float carriageExceptLength = carriage.Model.Length;
			if ( carriage.Model.ContainableCarriage != null )
			{
				carriageExceptLength += carriage.Model.ContainableCarriage.Length;
			}
			_train.ResetOffsets();
			_train.PrepareInsert( -1, carriageExceptLength, _train.Locomotive != null );
		}
		else
		{
			float carriageExceptLength = carriage.Model.Length;

			float moveOffset = _train.GetOffset( carriage.Model, position );
			// Offsets are reset before each PrepareInsert, so the gap is recomputed from the
			// current pointer offset every Drag call.
			_train.ResetOffsets();
			_train.PrepareInsert( moveOffset, carriageExceptLength, false );
		}

		base.Drag( carriage, position );
	}

	public override void DragEnd( StationCarriageController carriage, Vector3 position )
	{
		// For an unowned carriage, insertion and payment run inside the dialog callback rather
		// than in this call.
		if ( !carriage.Model.IsOwnedByPlayer )
		{
			var carriageAddCost = OwnershipHelper.GetTradeableEntity( carriage.Model );

			UIManager.instance.MoveGoodsDialog.Show( carriageAddCost, 1, NUMoveGoodsDialog.Type.PlayerBuysToTrain, Game.economyManager.TownEconomy, ( dialogResult, count ) =>
																											  {
																												  // Affordability is rechecked on confirm. A declined
																												  // or unaffordable purchase resets the market offsets
																												  // and completes the visit without inserting.
																												  if ( dialogResult && Game.economyManager.CheckPossibleToBuy( carriageAddCost, 1 ) )
																												  {
																													  InsertCarriageInTrain( _train, InputProvider, _ownershipProvider, carriage, position, CompleteVisit );
																													  Game.player.Buy( Game.economyManager.TownEconomy, carriageAddCost, EPayment.None, 1 );
																													  // A UID of 0 is treated as unassigned, so the
																													  // carriage and any containable carriage get fresh
																													  // UIDs from the player.
																													  if (carriage.Model.UID == 0 )
																													  {
																															carriage.Model.SetNewUID( Game.player.GetNextCarriageUID() );
																													  }
																													  if ( carriage.Model.ContainableCarriage != null && carriage.Model.ContainableCarriage.UID == 0 )
																														  carriage.Model.ContainableCarriage.SetNewUID( Game.player.GetNextCarriageUID() );
																													  _marketProvider.Remove( carriage.Model );
																													  Game.itemManager.MovePlayerChestToNewPlaceIfNeeded();

																													  Singleton <StationCarriageManager> .instance.OnBuyCarriage(carriage.Model);
																													  Singleton <StationCarriageManager> .instance.SaveData();
																													  DepoHolder.Instance.CheckAchievementCollectAllLocomotives();
																												  }
																												  else
																												  {
																													  _marketProvider.ResetOffsets();
																													  CompleteVisit( carriage );
																												  }
																											  } );
		}
		else
		{
			// Returns whether the decision is deferred to the callbacks. The first breaks off
			// repairing and inserts; the second puts the carriage back at index 0 of the ownership
			// provider and un-drags it. When false, the carriage is inserted directly below.
			var deferred =
				CheckMovingRepairedCarriage(
											carriage,
											() =>
											{
												OwnershipHelper.BreakRepairing( carriage.Model );
												InsertCarriageInTrain( _train, InputProvider, _ownershipProvider, carriage, position, CompleteVisit );
												Game.itemManager.MovePlayerChestToNewPlaceIfNeeded();
												Singleton <StationCarriageManager> .instance.SaveData();
											},
											() =>
											{
												_ownershipProvider.AddAtPosition( carriage.Model, 0 );
												carriage.IsDragged = false;
												_ownershipProvider.ResetOffsets();
												CompleteVisit( carriage );
											} );

			if ( !deferred )
			{
				InsertCarriageInTrain( _train, InputProvider, _ownershipProvider, carriage, position, CompleteVisit );
				Game.itemManager.MovePlayerChestToNewPlaceIfNeeded();
				Singleton <StationCarriageManager> .instance.SaveData();
			}
		}

		// Runs immediately in every branch, including while the purchase dialog is still waiting.
		base.DragEnd( carriage, position );
	}

	/// <summary>
	/// Carriage types are flags tested with bitwise AND, so one carriage can match both blocks
	/// below.
	/// </summary>
	public static void InsertCarriageInTrain( Train train, ICallbackProvider destinationProvider, ICallbackProvider ownershipProvider, StationCarriageController carriage, Vector3 position, AfterInsertDelegate onFinish = null )
	{
		if ( ( carriage.Model.CarriageType & ECarriageType.Caboose ) > 0 )
		{
			// An incoming caboose displaces the train's first caboose to index 0 of the ownership
			// provider and marks it disconnected.
			var caboose = train.GetFirstCarriageByType( ECarriageType.Caboose );
			if ( caboose != null )
			{
				destinationProvider.Remove( caboose );
				ownershipProvider.AddAtPosition( caboose, 0 );
				caboose.IsConnecterToTrain = false;
			}
		}

		// Locomotives and tenders go to index 0 of the destination, and any current locomotive is
		// moved to the ownership provider first.
		if ( ( carriage.Model.CarriageType & ECarriageType.Locomotive ) > 0 || ( carriage.Model.CarriageType & ECarriageType.Tender ) > 0 )
		{
			if ( train.Locomotive != null )
			{
				var oldLocomotive = train.Locomotive;
				destinationProvider.Remove( oldLocomotive );
				ownershipProvider.AddAtPosition( oldLocomotive, 0 );
				oldLocomotive.IsConnecterToTrain = false;
			}

			destinationProvider.AddAtPosition( carriage.Model, 0 );
			carriage.Model.IsConnecterToTrain = true;
		}
		else
		{
			// The offset is measured on Train.userTrain, then mapped to an index on the given
			// train.
			var moveOffset = Train.userTrain.GetOffset( carriage.Model, position );
			var index      = train.GetCarriageIndexByOffset( moveOffset );
			destinationProvider.AddAtPosition( carriage.Model, index );
		}

		// Callers pass CompleteVisit here, so the visit finishes only after placement.
		if ( onFinish != null )
			onFinish( carriage );
	}
}
