/*
 * Moves the character to a free cell near a given cell, searching from diameter maxRadius down to
 * 1. It returns null when the character is already centred there or when nothing is free.
 */
using UnityEngine;

namespace GOAP
{
	public class FindEmptyCellRangePrecondition : BasePrecondition<FindEmptyCellRangePrecondition>
	{
		Character _character;
		Carriage _carriage;
		Cell _cell;
		float _maxRadius;

		public static FindEmptyCellRangePrecondition Instantiate
		(Character character, Carriage carriage, Cell cell, float maxRadius = 1)
		{
			var precondition = SmartObject<FindEmptyCellRangePrecondition>.Allocate();			
			precondition._character			= character;
			precondition._carriage			= carriage;
			precondition._cell				= cell;
			precondition._maxRadius			= maxRadius;

			return precondition;
		}

		protected override IAction NextActionInternal 
		{
			get
			{
				var currentCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
				Cell emptyCell = null;
				// maxRadius is truncated, so 2.9 becomes 2 and diameters 2 then 1 are tried. The
				// largest diameter that yields a cell wins.
				int diameter = (int)_maxRadius;
				while (emptyCell == null && diameter >= 1)
					emptyCell = _carriage.GetNearestEmptyCell(_character, _cell, diameter--);
				if (emptyCell != null) {
					// 0.0001 is a squared tolerance, meaning the character may sit up to 0.01
					// units from the cell centre without a move.
					if (currentCell != emptyCell || Vector3.SqrMagnitude(_character.Position - emptyCell.Position) > 0.0001f) {
						var moveAction = Planner.MoveToCellAction(_character, _carriage, emptyCell);
						return moveAction;
					}
				}
				return null;
			}
		}
	}
}
