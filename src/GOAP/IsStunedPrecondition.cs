/*
 * While the character is stunned it returns a wait-on-stun action; otherwise it returns null.
 */
namespace GOAP {
	/// <summary>
	/// Checks if character is stunned and should wait
	/// </summary>
	public class IsStunedPrecondition : BasePrecondition<IsStunedPrecondition> {
		private Character _character;

		public static IsStunedPrecondition 	Instantiate(Character character){
            var precondition = SmartObject<IsStunedPrecondition>.Allocate();			
            precondition._character = character;

            return precondition;
		}
		
		protected override IAction NextActionInternal {
			get {
				if (_character.IsStuned) {
					return WaitOnStun.Instantiate(_character);
				}
				return null;
			}
		}
	}
}
