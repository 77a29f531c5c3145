/*
 * Wraps Character.MeleeAttack as a GOAP action against an attackable enemy. Instantiate sets the
 * character's TargetId to the enemy's Id, so the enemy must not be null. Completion or
 * cancellation sets TargetId back to -1 before the base callback, and UpdatePath draws a red path
 * to the enemy.
 */
using UnityEngine;

namespace GOAP
{
    public class MeleeAttack : BaseAction<MeleeAttack>
    {
        private IAttackable _enemy;

        public static MeleeAttack Instantiate(Character character, IAttackable enemy,
            OnActionCompleteDelegate onComplete = null)
        {
            MeleeAttack action = SmartObject<MeleeAttack>.Allocate();
            action.Init(character, onComplete);
            action._enemy = enemy;
            character.TargetId = enemy.Id;
            return action;
        }

        protected override float Process(float dt)
        {
            // Unlike AbilityMeleeAttack, this calls the regular MeleeAttack rather than
            // InstantMeleeAttack.
            return _character.MeleeAttack(dt, _enemy);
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
            return base.DebugContextInformation() + string.Format("Enemy_HP({0:F2})", _enemy.Hp);
        }

        public override bool UpdatePath()
        {
            _character.Target = _enemy.Position;
            _character.PathColor = Color.red;
            return true;
        }
    }
}
