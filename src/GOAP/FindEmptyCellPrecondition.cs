/*
 * Finds a free cell within diameter 3 of an origin cell and moves the character there. Once the
 * character is centred in that cell, it can optionally be turned toward the origin. The search
 * runs in two passes: first with GetNearestEmptyCell's default filter, then with false passed as
 * its extra argument. When the second pass runs, detaching is disabled for the resulting move.
 */
using UnityEngine;

namespace GOAP
{
	public class FindEmptyCellPrecondition : BasePrecondition<FindEmptyCellPrecondition>
	{
		private Character _character;
		private Carriage _carriage;
		private Cell _originCell;
		/// <summary>
		/// When true, a character already centred in the found cell is turned to face the origin
		/// cell.
		/// </summary>
		private bool _afterMoveRotation;

		public static FindEmptyCellPrecondition Instantiate
		(Character character, Carriage carriage, Cell cell, bool afterMoveRotation = false)
		{
			var precondition = SmartObject<FindEmptyCellPrecondition>.Allocate();			
			precondition._character			= character;
			precondition._carriage			= carriage;
			precondition._originCell		= cell;
			precondition._afterMoveRotation = afterMoveRotation;

			return precondition;
		}

		protected override IAction NextActionInternal 
		{
			get
			{
				int diameter;
				Cell currentCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
				Cell emptyCell = null;
				diameter = 1;
				bool isDetachAvailable = true;
				while (emptyCell == null && diameter <= 3)
					emptyCell = _carriage.GetNearestEmptyCell(_character, _originCell, diameter++);
				// The second pass runs only when the first found nothing. isDetachAvailable is
				// cleared whether or not this pass succeeds, and it is then handed to
				// MoveToCellAction.
				if (emptyCell == null)
				{
					diameter = 1;
					while (emptyCell == null && diameter <= 3)
						emptyCell = _carriage.GetNearestEmptyCell(_character, _originCell, diameter++, false);
					isDetachAvailable = false;
				}

				if (emptyCell != null)
				{
					var distSqr = Vector3.SqrMagnitude(_character.Position - emptyCell.Position);
					if (currentCell != emptyCell || distSqr > 0.0001f)
					{
						var moveAction = Planner.MoveToCellAction(_character, _carriage, emptyCell, null, isDetachAvailable);
						return moveAction;
					}
					else
					{
						// Reached only when the character is in emptyCell and within 0.01 units of
						// its centre. No turn happens when ShouldRotate, given the character's
						// ActionAngle, returns false.
						if (_afterMoveRotation && distSqr <= 0.0001f)
						{
							// The dummy target sits at the origin cell's position, so the
							// character faces the cell the search started from.
							var rotationTarget = new DummyDirectionTarget(_originCell.Position);
							if (DirectionTarget.ShouldRotate(_character, rotationTarget.Position, _character.ActionAngle)) {
								return Planner.RotateToTargetAction(_character, rotationTarget);
							}
						}
					}
				}

				return null;
			}
		}
	}
}
