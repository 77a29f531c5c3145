/*
 * Enums naming the kinds of destruction, hit and move stages and of effects.
 */
namespace Damage.ProjectileBlocks
{
    public enum EDestructionBlock
    {
        InstantDestructionBlock = 0,
        OnTimerDestructionBlock = 1
    }
    
    public enum EHitBlock
    {
        /// <summary>
        /// Values are implicit, so OnTimerHitBlock is 0 and InstantHitBlock is 1, and reordering
        /// changes the numbers.
        /// </summary>
        OnTimerHitBlock,
        InstantHitBlock
    }

    public enum EMoveBlock
    {
        DirectMoveBlock,
        BallisticMoveBlock
    }

    public enum EEffectType
    {
        /// <summary>
        /// Later members count up from 0, so SmokeEffect is 8.
        /// </summary>
        AreaEffect = 0,
        LocalEffect,
        LocalFireEffect,
        AreaFireEffect,
        FragEffect,
        StunEffect,
        LocalStunEffect,
	    LocalPoisonEffect,
	    SmokeEffect
    }
}
