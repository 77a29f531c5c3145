/*
 * Chooses a ballistic or direct move block from the context's moveBlock value and runs its Init,
 * which also creates the hit block. Any other value returns null.
 */
using Damage.ProjectileBlocks;

namespace Damage
{
    namespace ProjectileBlocks
    {
        public class MoveBlockFactory
        {
            public static MoveBlock Create(BlockProjectileContext context)
            {
                switch (context.moveBlockContext.moveBlock)
                {
                case EMoveBlock.BallisticMoveBlock:
                    return new BallisticMoveBlock().Init(context);
                case EMoveBlock.DirectMoveBlock:
                    return new DirectMoveBlock().Init(context);
                default:
                    return null;
                }
            }
        }
    }
}
