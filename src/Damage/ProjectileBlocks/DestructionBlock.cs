/*
 * Base for blocks that decide when a projectile is finished. Init copies the timer, clears
 * completion, adds the callback and then defers to the subclass. BlockProjectileManager removes a
 * projectile once DestructionComplete becomes true.
 */
using Damage.ProjectileBlocks;

public delegate void OnDestructProjectile();
namespace Damage.ProjectileBlocks
{
    public abstract class DestructionBlock : IDestructableBlock
    {
        public bool DestructionComplete { get; protected set; }

        public float DestructionTime { get; private set; }

        protected OnDestructProjectile onProjectileDestruct;

        public DestructionBlock Init(BlockProjectileContext context, OnDestructProjectile onDestruct)
        {
            DestructionTime = context.destructionBlockContext.destructionTimer;
            DestructionComplete = false;
            // The callback is added with +=, so calling Init again on the same block registers it
            // a second time.
            onProjectileDestruct += onDestruct;
            return InitInternal(context);
        }

        public abstract void Proceed(float dTime);

        protected abstract DestructionBlock InitInternal(BlockProjectileContext context);
    }
}
