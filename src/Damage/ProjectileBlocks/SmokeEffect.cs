/*
 * Each application lets everything overlapping a sphere of Radius around Position accept the
 * effect. Characters get a SmokeAntiBooster whose value comes from effectVariable. Transports and
 * all other targets are unchanged, and no damage is dealt.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class SmokeEffect : EffectBlock
    {
        /// <summary>
        /// A single booster instance is shared by every character the smoke visits.
        /// </summary>
        private readonly SmokeAntiBooster _booster;

        public SmokeEffect()
        {
            _booster = new SmokeAntiBooster(1f);
        }

        protected override EffectBlock InitWithContext(EffectContext context)
        {
            // The booster value is set before base initialisation runs.
            _booster.UpdateBooster(context.effectVariable, 1f);
            return base.InitWithContext(context);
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
            }
        }

        public override void EffectVisit(Character character)
        {
            character.AddBooster(_booster);
        }

        public override void EffectVisit(Transport transport)
        {
        }
    }
}
