/*
 * Wraps Character.RangeAttack as a GOAP action. Each step faces the character toward the target on
 * the horizontal plane and then attacks. A null target makes Process return dt, so the action
 * completes at once, and makes UpdatePath return false. TargetId is set at Instantiate when a
 * target exists and reset to -1 on completion or cancellation.
 */
using UnityEngine;

namespace GOAP
{
    public class RangeAttack : BaseAction<RangeAttack>
    {
        private IAttackable _target;

        public static RangeAttack Instantiate(Character character, IAttackable target,
            OnActionCompleteDelegate onComplete = null)
        {
            RangeAttack action = SmartObject<RangeAttack>.Allocate();
            action.Init(character, onComplete);
            action._target = target;
            if (target != null)
            {
                character.TargetId = target.Id;
            }

            return action;
        }

        protected override float Process(float dt)
        {
            if (_target != null)
            {
                Vector3 dir = _target.Position - _character.Position;
                Vector3 flatDir = dir;
                // Dropping the height keeps the facing level: a difference of (3, 2, 4) becomes
                // (3, 0, 4), which normalizes to (0.6, 0, 0.8).
                flatDir.y = 0;
                _character.Direction = flatDir.normalized;

                return _character.RangeAttack(dt, _target);
            }
            return dt;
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
