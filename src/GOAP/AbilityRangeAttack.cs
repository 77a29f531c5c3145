/*
 * Wraps Character.InstantRangeAttack as a GOAP action that turns the character toward the target
 * on each step before delegating. A null target is tolerated at Instantiate, in the debug text and
 * in UpdatePath, which then returns false and sets nothing. Completion or cancellation resets
 * TargetId to -1.
 */
using UnityEngine;

namespace GOAP
{
    /**
     * Deals damage to target person instantly without any attack precondition for testing purposes
     */
    public class AbilityRangeAttack : BaseAction<AbilityRangeAttack>
    {
        private IAttackable _target;

        public static AbilityRangeAttack Instantiate(Character character, IAttackable target,
            OnActionCompleteDelegate onComplete = null)
        {
            AbilityRangeAttack action = SmartObject<AbilityRangeAttack>.Allocate();
            action.Init(character, onComplete);
            action._target = target;
            // TargetId is left untouched when no target is given.
            if (target != null)
            {
                character.TargetId = target.Id;
            }

            return action;
        }

        protected override float Process(float dt)
        {
            // This direction keeps the vertical difference, and for a target at the character's
            // own position the normalized result is the zero vector.
            Vector3 direction = (_target.Position - _character.Position).normalized;
            _character.Direction = direction;
            return _character.InstantRangeAttack(dt, _target);
        }

        protected override void OnComplete()
        {
            _character.TargetId = -1;
            base.OnComplete();
        }

        protected override void OnCancel()
        {
            _character.TargetId = -1;
            base.OnCancel();
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() +
                   (_target != null ? string.Format("Enemy_HP({0:F2})", _target.Hp) : "Enemy(Null)");
        }

        public override bool UpdatePath()
        {
            if (_target == null)
            {
                return false;
            }

            _character.Target = _target.Position;
            _character.PathColor = Color.red;
            return true;
        }
    }
}
