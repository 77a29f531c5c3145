/*
 * Delegates each step to Character.CollectFromTender and finishes when that reports leftover time.
 * Only a completion callback is registered, so cancelling it notifies nobody; the OnComplete and
 * OnCancel overrides only forward to the base class.
 */
namespace GOAP
{
    public class CollectFromTender : BaseAction<CollectFromTender>
    {
        public static CollectFromTender Instantiate(Character character, OnActionCompleteDelegate onComplete)
        {
            CollectFromTender action = SmartObject<CollectFromTender>.Allocate();
            action.Init(character, onComplete);
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.CollectFromTender(dt);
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
