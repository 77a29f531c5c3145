/*
 * Base for fire effects whose visits spawn small fires at the effect's position on walls and
 * floors; its own ApplyEffect does nothing.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public abstract class FireEffect : EffectBlock
    {
        protected FireEffect()
        {
        }

        protected override void ApplyEffect()
        {
        }

        public override void EffectVisit(Wall wall)
        {
            wall.SpawnFire(Position, FireType.Small);
        }

        public override void EffectVisit(Floor floor)
        {
            floor.SpawnFire(Position, FireType.Small);
        }
    }
}
