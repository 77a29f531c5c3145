/*
 * Serializable hit block settings: the hit block kind, which defaults to instant hit, and its
 * timer.
 */
using System;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    [Serializable]
    public class HitBlockContext
    {
        public float hitTimer;

        public EHitBlock hitBlock = EHitBlock.InstantHitBlock;

        public HitBlockContext()
        {
        }
    }
}
