/*
 * Serializable settings for one effect: type, duration, spawn chance, radius, a variable that
 * subclasses use as stun time or booster value, damage settings, and child effects held as
 * EffectHolder references.
 */
using System;
using System.Collections.Generic;
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    [Serializable]
    public class EffectContext : BaseContext
    {
        /// <summary>
        /// Runtime spawn flag written by EffectBlock; it is not serialized.
        /// </summary>
        [NonSerialized]
        [HideInInspector]
        public bool isSpawnAllowed;

        public float effectTimeDuration = 1f;

        [Range(0f, 1f)]
        public float effectSpawnChance = 1;

        public List<EffectHolder> childEffects;

        [Range(0f, 1f)]
        public float effectDisctanceCoefficient = 1f;

        public DamageBlockContext damageBlockContext;

        [NonSerialized]
        private List<EffectContext> _childEffects = new List<EffectContext>();

        public EEffectType effectType;

        public float effectRadius;

        public float effectVariable;

        public EffectContext()
        {
            damageBlockContext = new DamageBlockContext();
        }

        /// <summary>
        /// Built lazily from the holders while the cache is empty. Once it is filled, later changes
        /// to childEffects are not reflected. With no holders, an empty list is returned.
        /// </summary>
        public List<EffectContext> ChildEffectsContexts
        {
            get
            {
                if (childEffects != null)
                {
                    if (_childEffects.Count == 0)
                    {
                        _childEffects.Clear();
                        foreach (EffectHolder holder in childEffects)
                        {
                            _childEffects.Add(holder.Context);
                        }
                    }
                }

                return _childEffects;
            }
            set { _childEffects = value; }
        }
    }
}
