/*
 * Runs Character.ProceedConsuming on each step and finishes when it returns leftover time. It sets
 * no path target, so UpdatePath keeps the base default of false.
 */
namespace GOAP
{
    public class Consume : BaseAction<Consume>
    {
        public static Consume Instantiate(Character character, OnActionCompleteDelegate onComplete = null)
        {
            Consume action = SmartObject<Consume>.Allocate();
            action.Init(character, onComplete);
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.ProceedConsuming(dt);
        }
    }
}
