/*
 * Sends a character to the user train's nearest enemy spawn cell. It skips this only while the
 * character follows an unfinished waypoint target and is still at least the minimum distance from
 * the train.
 */
using UnityEngine;

namespace GOAP
{
	public class MoveBeforeReloadPrecondition : BasePrecondition<MoveBeforeReloadPrecondition>
	{
		Character _character;

		public static MoveBeforeReloadPrecondition Instantiate
		(Character character)
		{
			var precondition = SmartObject<MoveBeforeReloadPrecondition>.Allocate();			
			precondition._character			= character;

			return precondition;
		}

		protected override IAction NextActionInternal 
		{
			get
			{
				// The threshold is squared so it can be compared with SqrDistanceTo directly. For
				// example, a minimum of 4 gives 16.
				float minDistToTrainSqr = SpecialModifiersCharacter.Context.minDistToTrain * SpecialModifiersCharacter.Context.minDistToTrain;
				if (_character.WaypointTarget != null 
					&& !_character.WaypointTarget.IsOver 
					&& Train.userTrain.SqrDistanceTo(_character.Position) >= minDistToTrainSqr)
					return null;
				Carriage targetCarriage;
                // targetCarriage comes from the out parameter. Every call that gets past the
                // waypoint test yields a new global move.
                var targetCell = Train.userTrain.FindNearestSpawnPointForEnemy(_character, out targetCarriage);
                return Planner.GlobalMoveToCellAction(_character, targetCarriage, targetCell);
			}
		}
	}
}
