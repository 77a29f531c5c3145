/*
 * Wraps Character.InstantMeleeAttack as a GOAP action. Instantiate records the enemy's Id as the
 * character's TargetId, and each Process step delegates to the character. Both completion and
 * cancellation reset TargetId to -1 before the base callbacks run, and UpdatePath points the
 * character's path at the enemy in red.
 */
using UnityEngine;

namespace GOAP
{
    /**
     * Deals damage to target person instantly without any attack precondition for testing purposes
     */ 
    public class AbilityMeleeAttack : BaseAction<AbilityMeleeAttack>
    {
        private IAttackable _enemy;

        public static AbilityMeleeAttack Instantiate(Character character, IAttackable enemy,
            OnActionCompleteDelegate onComplete = null)
        {
            AbilityMeleeAttack action = SmartObject<AbilityMeleeAttack>.Allocate();
            action.Init(character, onComplete);
            action._enemy = enemy;
            // The enemy must be non-null here, since its Id is read at once.
            character.TargetId = enemy.Id;
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.InstantMeleeAttack(dt, _enemy);
        }

        protected override void OnComplete()
        {
            // -1 clears the target, so the character no longer reports one after the action ends.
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
