/*
 * Produces a move that brings a character to a seat cell of a turret, or null when no move is
 * needed. Instantiate fills a pooled instance from Allocate, and the NextActionInternal getter
 * does the work each time it is read. The getter checks whether the character is already in the
 * turret. If not, it asks the turret for its best empty cell, and if that fails it widens a search
 * around the turret's cell on the carriage.
 */
using UnityEngine;

namespace GOAP
{
	public class FindEmptyBestTurretSlotPrecondition : BasePrecondition<FindEmptyBestTurretSlotPrecondition>
	{
		private Character _character;
		private Carriage _carriage;
		private Turret _interactiveObject;
		private OnActionCompleteDelegate _onComplete;

		public static FindEmptyBestTurretSlotPrecondition Instantiate 
		(Character character, Carriage carriage, Turret turret, OnActionCompleteDelegate onComplete = null)
		{
			var precondition = SmartObject<FindEmptyBestTurretSlotPrecondition>.Allocate();			
			precondition._character				= character;
			precondition._carriage				= carriage;
			precondition._interactiveObject		= turret;
			precondition._onComplete			= onComplete;
			
			return precondition;
		}

		protected override IAction NextActionInternal
		{
			get
			{
				// A character already seated in the turret needs nothing more, so no action is
				// produced.
				if (_interactiveObject.IsCharacterIn(_character))
					return null;

				int diameter;
				Cell currentCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
				Cell turretCell = _interactiveObject.GetBestEmptyCellForCharacter(_character);
				diameter = 1;
				Cell originCell = _carriage.GetCellForPos(_interactiveObject.Position);
				// Fallback search that widens the diameter from 1 up to 6 around the turret's
				// cell. For example, if diameters 1 and 2 find nothing and 3 finds a cell, the
				// loop stops with diameter left at 4.
				while (turretCell == null && diameter <= 6)
					turretCell = _carriage.GetNearestEmptyCell(_character, originCell, diameter++);
				// A move is needed if the character is in another cell, or in the right cell but
				// more than 0.01 units from its centre (a squared distance of 0.0001).
				if (turretCell != null && (currentCell != turretCell
					|| Vector3.SqrMagnitude(_character.Position - turretCell.Position) > 0.0001f))
				{
					var moveAction = Planner.MoveToCellAction(_character, _carriage, turretCell, _onComplete);
					return moveAction;
				}
				return null;
			}
		}
	}
}
