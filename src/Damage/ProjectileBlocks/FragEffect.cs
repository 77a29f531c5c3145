/*
 * Each application finds damageables overlapping a sphere of Radius around Position, lets each
 * accept the effect and damages all of them; a null result applies nothing. Unlike AreaEffect it
 * counts no kills.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class FragEffect : EffectBlock
    {
        public FragEffect()
        {
        }

        protected override void ApplyEffect()
        {
            RaycastHit[] damageables;
            IDamageable[] overlapped = Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics.CheckAreaOverlap(Radius, Position, Vector3.zero, ProjectileMaskProvider.DamageAllMask, out damageables);
            if (overlapped != null)
            {
                for (int i = 0; i < overlapped.Length; i++)
                {
                    overlapped[i].AcceptEffect(this);
                }
                DamageBlock.ApplyDamage(Position, overlapped);
            }
        }
    }
}
