/*
 * Lets a character that holds its place still fight fire. When FireManager counts a fire in the
 * character's carriage, it picks the nearest one. It returns an extinguish action with a rotation
 * precondition, but only if that fire is within the minimum response distance.
 */
namespace GOAP
{
    public class OnHoldExtinguishPrecondition : BasePrecondition<OnHoldExtinguishPrecondition>
    {
        private Character _character;

        public static OnHoldExtinguishPrecondition 	Instantiate	(Character character)
        {
            var precondition = SmartObject<OnHoldExtinguishPrecondition>.Allocate();
            precondition._character = character;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                bool fireExists = Singleton<FireManager>.instance.GetCountForParent(_character.ParentId) > 0;
                if (fireExists) {
                    var carriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
                    Fire fire = Singleton<FireManager>.instance.GetNearestInCarriage(carriage.Grid, _character.Position);
                    // Uses true distance rather than squared distance. For example, a
                    // minResponseDistance of 3 accepts a fire exactly 3 units away.
                    if (UnityEngine.Vector3.Distance(_character.Position, fire.Position) <= SpecialModifiersCharacter.Context.minResponseDistance) {
                        IAction action = ExtinguishFire.Instantiate(_character, fire);
                        action.EnqueuePrecondition( RotatePrecondition.Instantiate(_character, fire));
                        return action;
                    }
                }
                return null;
            }
        }
    }
}
