/*
 * Acts only when no patient is below full HP and the character is not at a Hospital tactical
 * point. It then walks the character to a mini-game target. On arrival, it attaches the character
 * to the slot stored in its mini-game data and clears that tactical point id. The walk turns
 * toward the point first and ends if the character dies.
 */
namespace GOAP
{
	/// <summary>
	/// Checks if we have no patients to patch up
	/// </summary>
	public class NoPatientsPrecondition : BasePrecondition<NoPatientsPrecondition>
	{
		private Character _character;

		public static NoPatientsPrecondition Instantiate
		(
			Character character)
		{
			var precondition = SmartObject<NoPatientsPrecondition>.Allocate();			
			precondition._character			= character;

			return precondition;
		}

		protected override IAction NextActionInternal
		{
			get
			{
				var weekestPatient = Singleton<CharacterManager>.instance.GetWeekestPatient(_character);
				// A hurt patient, for example RelativeHp 0.8, makes this return null, so no walk
				// is planned.
				if (weekestPatient != null && weekestPatient.RelativeHp < 1) return null;
				int tacticalPointId = _character.TacticalPointId;
				if (tacticalPointId == -1
					|| Singleton<TacticalPointManager>.instance.GetById(tacticalPointId).Kind != ETacticalPointKind.Hospital)
				{
					// The second flag here is true, while the repair variant of this walk passes
					// false for both flags.
					var movementProperties = new OutdoorMovementProperties(false, true);
					WalkableTarget point = Planner.MiniGameTarget(_character, _character.Position, movementProperties);
					if (point == null) return null;
					// Runs with the moving character. The slot comes from MiniGameData.SlotId, and
					// the tactical point id is reset to -1 afterwards.
					OnActionCompleteDelegate attachToSlot = x =>
					{
						TacticalPointSlot slot = TacticalPointSlot.FindSlotById(x.MiniGameData.SlotId);
						slot.AttachIfInRangeAndAvailable(x);
						x.MiniGameData.TacticalPointId = -1;
					};
					// The second delegate sets the character's PrimaryState to None.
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
