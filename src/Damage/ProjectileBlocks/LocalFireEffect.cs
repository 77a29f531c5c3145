/*
 * Applies fire to the damageables given to PrepareEffect, so walls and floors among them get small
 * fires, then damages them; null targets skip both steps.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class LocalFireEffect : FireEffect
    {
        public LocalFireEffect()
        {
        }

        protected override void ApplyEffect()
        {
            if (Damageables != null)
            {
                for (int i = 0; i < Damageables.Length; i++)
                {
                    Damageables[i].AcceptEffect(this);
                }
                DamageBlock.ApplyDamage(Position, Damageables);
            }
        }
    }
}
