/*
 * Steps Character.LoadToFirebox until it reports leftover time. The same delegate is registered
 * for both completion and cancellation, so the caller hears about the action ending either way;
 * the overrides only forward to the base class.
 */
namespace GOAP
{
    public class LoadToFirebox : BaseAction<LoadToFirebox>
    {
        public static LoadToFirebox Instantiate(Character character, OnActionCompleteDelegate onComplete)
        {
            LoadToFirebox action = SmartObject<LoadToFirebox>.Allocate();
            action.Init(character, onComplete, onComplete);
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.LoadToFirebox(dt);
        }

        protected override void OnComplete()
        {
            base.OnComplete();
        }

        protected override void OnCancel()
        {
            base.OnCancel();
        }
    }
}
