/*
 * Stuns the characters among the given targets for the effectVariable time. Unlike LocalEffect it
 * deals no damage, and other target kinds are left unchanged.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class LocalStunEffect : LocalEffect
    {
        private float _stunEffectTime;

        public LocalStunEffect()
        {
        }

        protected override EffectBlock InitWithContext(EffectContext context)
        {
            // The stun time is read once at init and used for every character visited.
            _stunEffectTime = context.effectVariable;
            return base.InitWithContext(context);
        }

        protected override void ApplyEffect()
        {
            if (Damageables != null)
            {
                foreach (IDamageable damageable in Damageables)
                {
                    damageable.AcceptEffect(this);
                }
            }
        }

        public override void EffectVisit(Character character)
        {
            character.SetStunTime(_stunEffectTime);
        }
    }
}
