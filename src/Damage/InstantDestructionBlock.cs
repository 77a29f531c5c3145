/*
 * Destruction block that finishes on its first Proceed call. It marks itself complete and invokes
 * the destruct callback when one is set.
 */
using Damage.ProjectileBlocks;

namespace Damage
{
    namespace ProjectileBlocks
    {
        internal class InstantDestructionBlock : DestructionBlock
        {
            public InstantDestructionBlock()
            {
            }

            /// <summary>
            /// No setting is read from the context.
            /// </summary>
            protected override DestructionBlock InitInternal(BlockProjectileContext context)
            {
                return this;
            }

            public override void Proceed(float dTime)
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
