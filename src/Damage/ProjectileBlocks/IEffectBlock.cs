/*
 * Effect tied to a projectile, advanced by Update with a time step and offset, then torn down by
 * Destroy.
 */
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public interface IEffectBlock
    {
        void Update(float deltaTime, Vector3 offset);

        bool IsComplete { get; } 
    
        void Destroy();
    }
}
