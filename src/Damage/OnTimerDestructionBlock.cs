/*
 * Destruction block that counts down destructionTimer by dTime on each Proceed call and invokes
 * the destruct callback once the timer is below zero.
 */
using Damage.ProjectileBlocks;

namespace Damage
{
    namespace ProjectileBlocks
    {
        class OnTimerDestructionBlock : DestructionBlock
        {
            public OnTimerDestructionBlock()
            {
            }

            public float DestructionTimer { get; private set; }

            protected override DestructionBlock InitInternal(BlockProjectileContext context)
            {
                DestructionTimer = context.destructionBlockContext.destructionTimer;
                return this;
            }

            public override void Proceed(float dTime)
            {
                // The check runs before the decrement and requires a strictly negative timer. With
                // a timer of 0.1 and dTime of 0.1, the first call reaches 0, the second reaches
                // -0.1, and only the third call destructs.
                DestructionComplete = DestructionTimer < 0;

                if (!DestructionComplete)
                {
                    DestructionTimer -= dTime;
                }
                else
                {
                    DestructionComplete = true;
                    if (onProjectileDestruct != null)
                    {
                        onProjectileDestruct.Invoke();
                    }
                }
            }
        }
    }
}
