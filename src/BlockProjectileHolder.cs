/*
 * Holder that stores a BlockProjectileContext in its inherited context field.
 */
using Damage.ProjectileBlocks;


public class BlockProjectileHolder : BaseHolder<BlockProjectileContext>
{
    public BlockProjectileHolder(BlockProjectileContext blockContext)
    {
        context = blockContext;
    }
}
