/*
 * Maps the context's hitBlock value to an implementation: InstantHitBlock creates a DirectHitBlock
 * and OnTimerHitBlock creates an OnTimerHitBlock. Each is initialised with the context and the
 * owning move block.
 */
using Damage.ProjectileBlocks;

namespace Damage
{
    namespace ProjectileBlocks
    {
        public class HitBlockFactory
        {

            public static HitBlock Create( BlockProjectileContext context, MoveBlock parent )
            {
                switch (context.hitBlockContext.hitBlock)
                {
                case EHitBlock.InstantHitBlock:
                    return new DirectHitBlock().Init(context, parent);
                case EHitBlock.OnTimerHitBlock:
                    return new OnTimerHitBlock().Init(context, parent);
                // Unmatched values return null, and MoveBlock stores that as its HitBlock.
                default:
                    return null;
                }
            }
        }
    }
}
