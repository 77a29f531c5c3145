/*
 * Damages only the damageables given to PrepareEffect, with no area query; a null target list does
 * nothing.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class LocalEffect : EffectBlock
    {
        public LocalEffect()
            : base()
        {
        }

        protected override void ApplyEffect()
        {
            if (Damageables != null)
            {
                DamageBlock.ApplyDamage(Position, Damageables);
            }
        }
    }
}
