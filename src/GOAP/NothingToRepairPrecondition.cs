/*
 * Acts when the weakest tactical point is missing or at or above the character's maximum fix
 * coefficient, and the character is not at a Forge tactical point. It then walks the character to
 * a mini-game target. On arrival, it attaches the character to the slot in its mini-game data and
 * clears that tactical point id.
 */
namespace GOAP
{
	/// <summary>
	/// Checks if we have no blocks to repair
	/// </summary>
	public class NothingToRepairPrecondition : BasePrecondition<NothingToRepairPrecondition>
	{
		private Character _character;

		public static NothingToRepairPrecondition Instantiate
		(
			Character character)
		{
			var precondition = SmartObject<NothingToRepairPrecondition>.Allocate();			
			precondition._character			= character;

			return precondition;
		}

		protected override IAction NextActionInternal
		{
			get
			{
				var weekestPoint = Singleton<TacticalPointManager>.instance.GetWeekestPoint(_character);
				// For example, with a coefficient of 0.9, a point at 0.85 still needs repair and
				// yields null.
				if (weekestPoint != null && weekestPoint.RelativeHp < _character.FixSkill.MaxFixHpCoefficient) return null;
				if (_character.TacticalPointId == -1
					|| Singleton<TacticalPointManager>.instance.GetById(_character.TacticalPointId).Kind != ETacticalPointKind.Forge)
				{
					// Both flags are false here, unlike the patient variant of this walk.
					var movementProperties = new OutdoorMovementProperties(false, false);
					WalkableTarget point = Planner.MiniGameTarget(_character, _character.Position, movementProperties);
					if (point == null) return null;
					// The slot comes from MiniGameData.SlotId, and the tactical point id is reset
					// to -1 after the attach attempt.
					OnActionCompleteDelegate attachToSlot = x =>
					{
						TacticalPointSlot slot = TacticalPointSlot.FindSlotById(x.MiniGameData.SlotId);
						slot.AttachIfInRangeAndAvailable(x);
						x.MiniGameData.TacticalPointId = -1;
					};
					// The second delegate sets the character's PrimaryState to None. The move then
					// turns toward the point and ends if the character dies.
					var move = Move.Instantiate(_character, point, attachToSlot,
						x => {x.PrimaryState = BaseState.Factory.None;});
					move.EnqueuePrecondition( RotatePrecondition.Instantiate(_character, point));
					move.AddCondition( IsDeadCondition.Instantiate(_character));
					return move;
				}
				return null;
			}
		}
	}
}
