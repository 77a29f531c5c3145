namespace GOAP
{
	/// <summary>
	/// Checks if we'd got some one healed up, or should be healed up
	/// </summary>
	public class IsHealedPrecondition : BasePrecondition<IsHealedPrecondition>
	{
		private Character _character;

		public static IsHealedPrecondition 	Instantiate	(Character character){
			var precondition = SmartObject<IsHealedPrecondition>.Allocate();
			
			precondition._character = character;

			return precondition;
		}

        protected override IAction NextActionInternal
		{
			get
            {
				// While under treatment the character idles until the state changes.
				if (_character.PrimaryState == BaseState.Factory.UnderTreatment) {
					return Planner.HealedIdleAction(_character);
				}
				return null;
			}
		}
	}
}
