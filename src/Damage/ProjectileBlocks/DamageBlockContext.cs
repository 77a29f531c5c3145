/*
 * Serializable tuning for a damage block: base damage, object and character multipliers,
 * penetration and its deviation, critical chance and multiplier, and dispersion. It also holds a
 * hidden attack mask and weapon critical values. Multipliers default to 1, which leaves damage
 * unchanged.
 */
using System;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    [Serializable]
    public class DamageBlockContext
    {
        public float damage;

        public float objectDamageCoeff = 1f;

        public float characterDamageCoeff = 1f;

        [HideInInspector]
        public int attackMask;

        [Range(0f, 1f)]
        public float penetration;

        [Range(0f, 1f)]
        public float penetrationDeviation = 0.15f;

        public float criticalDamageChance;

        public float criticalDamageMult = 1f;

        [Range(0f, 1f)]
        public float damageDispersion;

        [HideInInspector]
        public float weaponCriticalDamageChance;

        [HideInInspector]
        public float weaponCriticalMultiplier = 1f;

        public DamageBlockContext()
        {
        }
    }
}
