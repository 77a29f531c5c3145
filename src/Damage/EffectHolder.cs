/*
 * Empty holder for EffectContext, used as a type argument of the effect block factory.
 */
namespace Damage
{
    namespace ProjectileBlocks
    {
        public class EffectHolder : BaseHolder<EffectContext>
        {
            public EffectHolder()
            {
            }
        }
    }
}
