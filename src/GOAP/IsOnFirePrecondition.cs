/*
 * Looks at the interactive object's burning cell and returns an action to put out that fire on the
 * given carriage. It returns null when no cell is burning, or when FireManager finds no fire for
 * the cell's fire id.
 */
namespace GOAP
{
	/// <summary>
	/// Checks if character should fight with fire
	/// </summary>
	public class IsOnFirePrecondition : BasePrecondition<IsOnFirePrecondition>
	{
		private Character _character;
		private Carriage _carriage;
		private IInteractiveObject _interactiveObject;

		public static IsOnFirePrecondition 	Instantiate	(Character character, Carriage carriage, IInteractiveObject obj)
		{
            var precondition = SmartObject<IsOnFirePrecondition>.Allocate();
            precondition._character = character;
            precondition._carriage = carriage;
            precondition._interactiveObject = obj;
            return precondition;
		}
		
		protected override IAction NextActionInternal {
			get {
				Cell firedCell = _interactiveObject.FiredCell;
				if (firedCell != null)
				{
					Fire fire = Singleton<FireManager>.instance.GetById(firedCell.FireId);
					// Covers a fire id that FireManager no longer resolves to a fire.
					if (fire == null) return null;

					IAction action = Planner.ExtinguishFireAction( _character, _carriage, fire);
					return action;
				}
				return null;
			}
		}
	}
}
