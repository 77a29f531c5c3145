/*
 * Destruction stage of a projectile: Init takes a context and a destruct callback, and Proceed
 * advances it by a time step.
 */
namespace Damage.ProjectileBlocks
{
    public interface IDestructableBlock
    {
        DestructionBlock Init(BlockProjectileContext context, OnDestructProjectile onDestruct);

        void Proceed(float dTime);

        bool DestructionComplete { get; }
    }
}
