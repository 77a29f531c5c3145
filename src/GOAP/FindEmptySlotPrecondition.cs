/*
 * Moves a character to a free slot cell of an interactive object, preferring the slot nearest a
 * given target cell. If the object has no such slot, it falls back to a widening search around the
 * object's cell on the carriage. It returns null once the character is inside the object or
 * already centred in the chosen cell.
 */
using UnityEngine;

namespace GOAP
{
	public class FindEmptySlotPrecondition : BasePrecondition<FindEmptySlotPrecondition>
	{	
		private Character _character;
		private Carriage _carriage;
		private IInteractiveObject _interactiveObject;
		private Cell _targetCell;

		public static FindEmptySlotPrecondition 	Instantiate	(
			Character character,
			Carriage carriage,
			IInteractiveObject obj,
			Cell targetCell
			){
			var precondition = SmartObject<FindEmptySlotPrecondition>.Allocate();			
			precondition._character				= character;
			precondition._carriage				= carriage;
			precondition._interactiveObject		= obj;
			precondition._targetCell			= targetCell;
			
			return precondition;
		}
		
		protected override IAction NextActionInternal {
            get {
                if (_interactiveObject.IsCharacterIn(_character)) return null;
                int diameter;
                Cell playerCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
                // The object's own slot is tried first. Only a null result here triggers the
                // diameter 1 to 6 search below.
                Cell turretCell = _interactiveObject.NearestEmptySlotCell(_targetCell);
                diameter = 1;
                Cell originCell = _carriage.GetCellForPos(_interactiveObject.Position);
                while (turretCell == null && diameter <= 6)
                    turretCell = _carriage.GetNearestEmptyCell(_character, originCell, diameter++);

                // A move is needed when the character is in a different cell, or more than 0.01
                // units from the chosen cell's centre.
                if (turretCell != null && (playerCell != turretCell || (Vector3.SqrMagnitude(_character.Position - turretCell.Position) > 0.0001f)))
			    {	
				    var moveAction = Planner.MoveToCellAction(_character, _carriage, turretCell);
                    return moveAction;
                }
                return null;
            }
        }
    }
}
