/*
 * Callback signatures for projectile events: penetration, sticking and collision, where the last
 * two receive the RaycastHit, plus destruction, new effects with their context, and newly created
 * projectiles.
 */
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public delegate void OnPenetrateProjectile();
    public delegate void OnStuckProjectile(RaycastHit hit);
    public delegate void OnDestructProjectile();
    public delegate void OnNewEffectDelegate(EffectContext effectContext, EffectBlock effect);
    public delegate void OnCollisionProjectile(RaycastHit inRaycastHit);
    public delegate void OnNewProjectileDelegate(BlockProjectile projectile);
}
