/*
 * Hit-checking stage of a projectile, advanced by CheckHit with a time step, with a hit timer and
 * state flags.
 */
namespace Damage.ProjectileBlocks
{
    public interface IHitableBlock
    {
        void CheckHit(float dTime);

        float HitTimer { get; }

        bool HitComplete { get; }
        bool CanFallingDown { get; }
    }
}
