/*
 * Serializable choice of destruction block kind and the timer that Init copies into
 * DestructionTime.
 */
using System;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    [Serializable]
    public class DestructionBlockContext
    {
        public EDestructionBlock destructionBlock;

        public float destructionTimer;

        public DestructionBlockContext()
        {
        }
    }
}
