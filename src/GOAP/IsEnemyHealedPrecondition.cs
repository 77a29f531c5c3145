namespace GOAP
{
	/// <summary>
	/// Checks if we'd got some one healed up, or should be healed up
	/// </summary>
	public class IsEnemyHealedPrecondition : BasePrecondition<IsEnemyHealedPrecondition>
	{
		private Character _character;

		public static IsEnemyHealedPrecondition Instantiate(Character character)
		{
            var precondition = SmartObject<IsEnemyHealedPrecondition>.Allocate();
            precondition._character = character;
            return precondition;
		}

		protected override IAction NextActionInternal {
			get {
                // Waits frame by frame for as long as a doctor is assigned; -1 means none.
                if (_character.DoctorId != -1) return Planner.WaitOneFrameAction(_character);
                return null;
			}
		}
	}
}
