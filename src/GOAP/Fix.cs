/*
 * Has a character repair an IFixable, stepping Character.Fix until it returns leftover time.
 * Whether the repair completes or is cancelled, the fixable's ResetState runs first and then the
 * matching callback. The path is red for enemy characters and green otherwise.
 */
using UnityEngine;

namespace GOAP
{
    public class Fix : BaseAction<Fix>
    {
        private IFixable _fixable;

        public static Fix Instantiate(Character character, IFixable fixable,
            OnActionCompleteDelegate onComplete = null, OnActionCompleteDelegate onCancel = null)
        {
            Fix action = SmartObject<Fix>.Allocate();
            action.Init(character, onComplete, onCancel);
            action._fixable = fixable;
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.Fix(_fixable, dt);
        }

        protected override void OnComplete()
        {
            // Resetting before the base call means the callback sees the fixable already reset.
            _fixable.ResetState();
            base.OnComplete();
        }

        protected override void OnCancel()
        {
            _fixable.ResetState();
            base.OnCancel();
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() + string.Format(" FixedEntity_HP({0:F2}) ", _fixable.Hp);
        }

        public override bool UpdatePath()
        {
            _character.Target = _fixable.Position;
            _character.PathColor = _character.IsEnemy ? Color.red : Color.green;
            return true;
        }
    }
}
