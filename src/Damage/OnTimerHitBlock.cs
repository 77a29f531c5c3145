/*
 * Hit block that waits for hitTimer to run out. It then has the first damageable of the parent
 * move block check penetration against this block, or ends the movement when there are no
 * damageables.
 */
using Damage.ProjectileBlocks;

namespace Damage
{
    namespace ProjectileBlocks
    {
        public class OnTimerHitBlock : HitBlock
        {
            private float _hitTimer;
            public OnTimerHitBlock()
            {
            }

            /// <summary>
            /// Always allows the falling-down branch in MoveBlock.MoveNext.
            /// </summary>
            public override bool CanFallingDown
            {
                get { return true; }
            }

            public override float HitTimer
            {
                get
                {
                    return _hitTimer;
                }
            }

            protected override HitBlock InitInternal(BlockProjectileContext context)
            {
                _hitTimer = context.hitBlockContext.hitTimer;
                return this;
            }

            protected override void CheckHitInternal( float dTime )
            {
                // The countdown stops only once a Visit call sets HitComplete. Until then the
                // timer keeps going below zero, and MoveComplete is set again on every step.
                if (!HitComplete)
                {
                    _hitTimer -= dTime;
                    if (_hitTimer <= 0f)
                    {
                        if (ParentMoveBlock.Damageables == null ||
                            ParentMoveBlock.Damageables.Length <= 0)
                        {
                            ParentMoveBlock.MoveComplete = true;
                        }
                        else
                        {
                            // Only the first damageable is tested, with this block passed as the
                            // visitor, and movement ends regardless of the outcome.
                            ParentMoveBlock.Damageables[0].CheckPenetration(this);
                            ParentMoveBlock.MoveComplete = true;
                        }
                    }
                }
            }
        }
    }
}
