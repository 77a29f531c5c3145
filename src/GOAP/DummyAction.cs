/*
 * Does no work: Process hands back the whole dt, so any Run with a positive dt completes it at
 * once and fires its callback.
 */
namespace GOAP
{
    public class DummyAction : BaseAction<DummyAction>
    {
        public static DummyAction Instantiate(Character character, OnActionCompleteDelegate onComplete = null)
        {
            DummyAction action = SmartObject<DummyAction>.Allocate();
            action.Init(character, onComplete);
            return action;
        }

        protected override float Process(float dt)
        {
            return dt;
        }
    }
}
