/*
 * A planner action that makes a character throw an object at an attackable target. Instantiate
 * takes an instance from Allocate, runs Init with the callbacks, then stores the throwable and the
 * target. Each Process step turns the character toward the target and returns whatever
 * Character.Throw returns for that step.
 */
using UnityEngine;

namespace GOAP
{
    public class Throw : BaseAction<Throw>
    {
        private IAttackable _target;
        private IThrowable _throwable;

        public static Throw Instantiate(Character character,
            IThrowable throwable, IAttackable target, OnActionCompleteDelegate onComplete = null, OnActionCompleteDelegate onCancel = null)
        {
            var action = Allocate();
            action.Init(character, onComplete, onCancel);
            action._target = target;
            action._throwable = throwable;
            return action;
        }

        override protected float Process(float dt)
        {
            Vector3 dir = (_target.Position - _character.Position);
            // Zeroing the height difference keeps the facing on the horizontal plane even when the
            // target stands higher or lower.
            dir.y = 0;
            _character.Direction = dir.normalized;
            return _character.Throw(dt, _throwable, _target);
        }

        override public string DebugContextInformation()
        {
            return base.DebugContextInformation() + _target.ToString();
        }
    }
}
