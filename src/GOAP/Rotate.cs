/*
 * Turns a character toward a DirectionTarget through Character.Turn and finishes when it returns
 * leftover time. The debug text appends the target's own string form.
 */
namespace GOAP
{
    public class Rotate : BaseAction<Rotate>
    {
        private DirectionTarget _target;

        public static Rotate Instantiate(Character character, DirectionTarget target, OnActionCompleteDelegate onComplete)
        {
            Rotate action = SmartObject<Rotate>.Allocate();
            action.Init(character, onComplete);
            action._target = target;
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.Turn(_target, dt);
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() + _target;
        }
    }
}
