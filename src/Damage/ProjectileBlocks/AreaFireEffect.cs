/*
 * Finds damageables overlapping a sphere of Radius around Position, passing an up vector where
 * AreaEffect passes zero. Each one accepts this fire effect, so walls and floors get small fires,
 * and then all of them take damage.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class AreaFireEffect : FireEffect
    {
        protected override void ApplyEffect()
        {
            RaycastHit[] damageables;
            IDamageable[] overlapped = Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics.CheckAreaOverlap(Radius, Position, Vector3.up, ProjectileMaskProvider.DamageAllMask, out damageables);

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
