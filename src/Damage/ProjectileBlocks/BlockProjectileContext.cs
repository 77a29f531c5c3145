/*
 * Serializable config that bundles the four sub-contexts used to build a projectile's move, hit,
 * main effect and destruction blocks, plus a sounds prefab and a hidden sounds URI.
 */
using System;
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
	[Serializable]
	public class BlockProjectileContext : BaseContext
	{
		public MoveBlockContext moveBlockContext;

		public HitBlockContext hitBlockContext;

		public EffectContext mainEffectContext;

		public DestructionBlockContext destructionBlockContext;

        public GameObject soundsPrefab;
        [HideInInspector]
        public string soundsUri = string.Empty;

        /// <summary>
        /// Stores the given references as they are, so every projectile built from this context
        /// shares those sub-context objects and sees changes made to them.
        /// </summary>
        public BlockProjectileContext(MoveBlockContext moveContext, HitBlockContext hitContext, EffectContext effectContext, DestructionBlockContext destructionContext)
        {
            this.moveBlockContext = moveContext;
            this.hitBlockContext = hitContext;
            this.mainEffectContext = effectContext;
            this.destructionBlockContext = destructionContext;
        }

        /// <summary>
        /// Gives every sub-context a fresh default so none is null; ProjectileInitContext depends
        /// on this. The effect context's damage settings are replaced with another new
        /// DamageBlockContext.
        /// </summary>
        public BlockProjectileContext()
        {
            this.moveBlockContext = new MoveBlockContext();
            this.hitBlockContext = new HitBlockContext();
            this.mainEffectContext = new EffectContext()
            {
              damageBlockContext = new DamageBlockContext()
            };
            this.destructionBlockContext = new DestructionBlockContext();
        }
    }
}
