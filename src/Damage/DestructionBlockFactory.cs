/*
 * Picks the destruction block implementation from the context's destructionBlock value and
 * initialises it with the context and the callback to run on destruction.
 */
using Damage.ProjectileBlocks;

namespace Damage
{
    namespace ProjectileBlocks
    {
        public class DestructionBlockFactory
        {
            public static DestructionBlock Create(BlockProjectileContext context, OnDestructProjectile onDestructDelegate)
            {
                switch (context.destructionBlockContext.destructionBlock)
                {
                    case EDestructionBlock.InstantDestructionBlock:
                        return new InstantDestructionBlock().Init(context, onDestructDelegate);
                    case EDestructionBlock.OnTimerDestructionBlock:
                        return new OnTimerDestructionBlock().Init(context, onDestructDelegate);
                    // Any other enum value yields null, so no destruction block exists for that
                    // projectile.
                    default:
                        return null;
                }
            }
        }
    }
}
