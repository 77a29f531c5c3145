/*
 * Lets Character.Idle consume each step's time and completes whenever it returns leftover time.
 * Both a complete and a cancel callback can be set.
 */
namespace GOAP
{
    class Idle : BaseAction<Idle>
    {
        public static Idle Instantiate(Character character, OnActionCompleteDelegate onComplete = null,
            OnActionCompleteDelegate onCancel = null)
        {
            Idle action = SmartObject<Idle>.Allocate();
            action.Init(character, onComplete, onCancel);
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.Idle(dt);
        }
    }
}
