/*
 * In the station scene, places the selected person on a clicked cell they can stay on. Grids with
 * non-negative ids are looked up as carriages; the station's player grid is handled separately. A
 * negative ParentId is treated as standing at the station. Together with the grid kind, it picks
 * one of four moves: station to train, carriage to carriage, station to station, or train to
 * station. In market-manager mode, train interaction is then re-enabled.
 */
using UnityEngine;

public class StationSceneActionVisitor : BaseActionVisitor
{
	public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.StationSceneHoverVisitor; } }

	public override void Interact(CarriageCellInfo cellInfo)
	{
		PersonController person = Actor;
		// A cell the person cannot stay on ends the handler, including the market-manager step.
		if (person != null && cellInfo.cell.CharacterCanStay(person.Model))
		{
			if (cellInfo.grid.Id >= 0)
			{
				if (person.Model.ParentId < 0)
				{
					// A person under treatment in the current town needs confirmation. Only a true
					// result with value 1 unregisters the patient and moves them, and only if the
					// train has room of their kind.
					if (Station.Instance.CurrentTown.CharacterHealService != null &&
					    Station.Instance.CurrentTown.CharacterHealService.ContainsEntity(person.Model.UID))
					{
						UIManager.instance.InfoDialog.Show("Warning".Localize(ELCategory.UGUI),
						                                   "Moving of person on treatment".Localize(ELCategory.UGUI),
						                                   "This person is now on treatment. \n If you move this person in train the treatment will be terminated.\n Money will not be returned".Localize(ELCategory.UGUI),
						                                   "Ok".Localize(ELCategory.UGUI),
						                                   "Cancel".Localize(ELCategory.UGUI),
														   null,
						                                   (result, value) =>
						                                   {
							                                   if (result && value == 1)
							                                   {
								                                   // Crew members need crew space and passengers need
								                                   // passenger space. Without it, nothing happens and
								                                   // the person stays registered for treatment.
								                                   if ((person.Model.IsCrewMember && Train.userTrain.TrainHaveSpaceForCrew)
								                                    || (person.Model.IsPassenger && Train.userTrain.TrainHaveSpaceForPassenger))	
							                                   	{
							                                   		Station.Instance.CurrentTown.CharacterHealService.UnregisterPatient(person.Model.UID);
							                                   		Singleton<StationCrewManager>.instance.MoveCharacterFromStationToTrain(person.Model, cellInfo.cell, cellInfo.grid.Id, true);
							                                   	}	
							                                   }
						                                   });
					}
					else if ((person.Model.IsCrewMember && Train.userTrain.TrainHaveSpaceForCrew)
					         || (person.Model.IsPassenger && Train.userTrain.TrainHaveSpaceForPassenger))	
				  	{
				  		Singleton<StationCrewManager>.instance.MoveCharacterFromStationToTrain(person.Model, cellInfo.cell, cellInfo.grid.Id, true);
				  	}	 
				}
				else
				{
					// The old train cell is released first. The facing direction is taken from the
					// current position before EnterCharacter places the person in the new cell.
					Train.userTrain.ReleaseOccupiedCell(person.Model);

					Carriage carriage = CarriageManager.instance.GetById(cellInfo.grid.Id);
					if (carriage != null)
					{
						Vector3 direction = (cellInfo.cell.Position - person.Model.Position).normalized;
						carriage.EnterCharacter(person.Model, cellInfo.cell);
						person.Model.Direction = direction;

						// Crew data is saved after a carriage-to-carriage move.
						Singleton<StationCrewManager>.instance.SaveData();
					}
					else
					{
						Debug.LogError("Could not find target carriage with id " + cellInfo.grid.Id);
					}
				}
			}
			else if (cellInfo.grid.Id == Station.Instance.PlayerGrid.Id)
			{
				if (person.Model.ParentId < 0)
				{
					// Releases the player-grid cell under the person's current position and
					// occupies the target. The direction is computed before Position is
					// overwritten; afterwards the difference would be zero.
					Cell tmpCell = Station.Instance.PlayerGrid.GetCellForPos(person.Model.Position, false);
					tmpCell.Release(person.Model);
					cellInfo.cell.Occupy(person.Model);

					Vector3 worldPosition = (cellInfo.cell.Position - person.Model.Position).normalized;
					person.Model.Position = cellInfo.cell.Position;
					person.Model.Direction = worldPosition;
				}
				else
				{
					Singleton<StationCrewManager>.instance.MoveCharacterFromTrainToStation(person.Model, cellInfo.cell, true);
				}
			}

			// The market-manager step runs after any of the moves, whenever the cell check passed.
			if (Station.Instance.StationMode == EStationMode.MarketManager)
			{
				Train.userTrain.EnableInteraction(true, true);
			}
		}
	}
}
