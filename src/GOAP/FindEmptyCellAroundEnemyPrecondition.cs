/*
 * Returns a move into a free cell near an enemy, on the carriage found from the enemy's parent id.
 * It returns null when the character already stands centred there or when nothing is free.
 */
using UnityEngine;

namespace GOAP
{
	public class FindEmptyCellAroundEnemyPrecondition : BasePrecondition<FindEmptyCellAroundEnemyPrecondition>
	{
		private Character _character;
		private IAttackable _enemy;
		private float _maxDist;

		public static FindEmptyCellAroundEnemyPrecondition Instantiate(Character character, IAttackable enemy, float maxDist = 1)
		{
			var precondition = SmartObject<FindEmptyCellAroundEnemyPrecondition>.Allocate();			
			precondition._character		= character;
			precondition._enemy			= enemy;
			precondition._maxDist		= maxDist;
			
			return precondition;
		}

		protected override IAction NextActionInternal
		{
			get
			{
				var carriage = Singleton<CarriageManager>.instance.GetById(_enemy.ParentId);
				var origin = carriage.GetCellForPos(_enemy.Position);
				var currentCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
				// The search starts at the widest diameter and shrinks. For example, maxDist 3.7
				// truncates to 3, and diameters 3, then 2, then 1 are tried until one yields a
				// cell. A maxDist below 1 skips the search entirely and yields null.
				int diameter = (int)_maxDist;
				Cell targetCell = null;
				while (targetCell == null && diameter >= 1)
					targetCell = carriage.GetNearestEmptyCell(_character, origin, diameter--);
				// This check uses >=, so a squared offset of exactly 0.0001 still counts as
				// off-centre and triggers a move.
				if (
					targetCell != null
					&& (currentCell != targetCell
					|| Vector3.SqrMagnitude(_character.Position - targetCell.Position) >= 0.0001f))
				{
					var moveAction = Planner.MoveToCellAction(_character, carriage, targetCell);
					return moveAction;
				}

				return null;
			}
		}
	}
}
