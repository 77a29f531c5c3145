/*
 * Hit block for straight-flying projectiles. Each check passes the move block's collided
 * damageables to a penetration test. The wall and floor visits then decide whether the projectile
 * stops there or resumes movement.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class DirectHitBlock : HitBlock
    {
        public DirectHitBlock()
            : base()
        {
        }

        protected override HitBlock InitInternal(BlockProjectileContext context)
        {
            return this;
        }

        protected override void CheckHitInternal(float dTime)
        {
            if (!HitComplete)
            {
                // Damageables take precedence; raw hit objects are only looked at when no
                // damageable was found.
                if (ParentMoveBlock.Damageables != null && ParentMoveBlock.Damageables.Length > 0)
                {
                    foreach (var damageable in ParentMoveBlock.Damageables)
                    {
                        damageable.CheckPenetration(this);
                    }
                }
                else if (ParentMoveBlock.HitObjects != null && ParentMoveBlock.HitObjects.Length > 0)
                {
                    // A hit with no damageable logs the first object's name and ends the hit, so
                    // the same collision is not tested again.
                    Debug.LogWarning("Catch hit but object don't have damageable reference! Check gameObject: " +
                                     ParentMoveBlock.HitObjects[0].transform.name);
                    HitComplete = true;
                }
            }
        }

        public override bool CanFallingDown
        {
            get { return false; }
        }

        public override void Visit(Wall wall)
        {
            // The hit ends when penetration does not exceed armor or the move block can stick. The
            // effect is created in either case.
            HitComplete = (MainEffectBlock.DamageBlock.Penetration <= wall.ArmorCoeff || ParentMoveBlock.CanStuck);
            CheckAndCreateEffect(wall);
            if (!HitComplete)
            {
                // A penetrating projectile restarts movement from its current position and
                // direction.
                ParentMoveBlock.InitMovement(ParentMoveBlock.Position, ParentMoveBlock.Direction);
            }
        }

        public override void Visit(Floor floor)
        {
            HitComplete = (MainEffectBlock.DamageBlock.Penetration <= floor.ArmorCoeff || ParentMoveBlock.CanStuck);
            CheckAndCreateEffect(floor);
            if (!HitComplete)
            {
                ParentMoveBlock.InitMovement(ParentMoveBlock.Position, ParentMoveBlock.Direction);
            }
        }
    }
}
