/*
 * Pool of projectile views that loads its prefab from the given Resources path through the base
 * pool.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

public class ProjectileViewObjectPool : BaseObjectPool<BlockProjectileView, BlockProjectile, BlockProjectileContext>
{
    public ProjectileViewObjectPool(string prefabPath) : base(prefabPath)
    {
    }
}
