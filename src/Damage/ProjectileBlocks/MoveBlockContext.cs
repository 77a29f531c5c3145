/*
 * Serializable movement settings: move block kind, maximum and minimum distance, speed, and
 * whether the projectile can stick.
 */
using System;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    [Serializable]
    public class MoveBlockContext
    {
        public EMoveBlock moveBlock;

        public float maxDistance;

        public float minDistance = 5f;

        public float speed;

        public bool canStuck;

        public MoveBlockContext()
        {
        }
    }
}
