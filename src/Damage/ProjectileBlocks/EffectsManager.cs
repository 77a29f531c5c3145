/*
 * Singleton that runs active effects using deferred add and remove lists. InsertEffect notifies an
 * optional listener and queues the effect. Update destroys effects marked last time, activates the
 * queued ones, ticks each with the user train's velocity, and marks completed ones for removal
 * next Update.
 */
using System.Collections.Generic;
using Damage.ProjectileBlocks;
using UnityEngine;

public delegate void OnNewEffectDelegate(EffectContext context, EffectBlock effectBlock);
namespace Damage.ProjectileBlocks
{
    public class EffectsManager : Singleton<EffectsManager>
    {
        public readonly List<IEffectBlock> _activeEffects = new List<IEffectBlock>();
        public readonly List<IEffectBlock> _effectsToRemove = new List<IEffectBlock>();
        public readonly List<IEffectBlock> _effectsToAdd = new List<IEffectBlock>();

        private OnNewEffectDelegate _onNewEffect;

        /// <summary>
        /// Replaces any earlier listener.
        /// </summary>
        public void SetOnNewEffectDelegate(OnNewEffectDelegate onNewEffect)
        {
            _onNewEffect = onNewEffect;
        }

        public void InsertEffect(EffectBlock effect, EffectContext context)
        {
            if(_onNewEffect != null)
            {
                // The listener receives the context and the effect before the effect becomes
                // active.
                _onNewEffect.Invoke(context, effect);            
            }
            _effectsToAdd.Add(effect);
           
        }

        public void MarkForDelete(IEffectBlock effect)
        {
            _effectsToRemove.Add(effect);
        }

        public void Update(float dTime)
        {
            Cleanup();
            if (_effectsToAdd.Count > 0)
            {
                _activeEffects.AddRange(_effectsToAdd);
                _effectsToAdd.Clear();
            }
            Vector3 vector = Train.userTrain != null ? Train.userTrain.Velocity : Vector3.zero;
            for (int i = 0; i < _activeEffects.Count; i++)
            {
                _activeEffects[i].Update(dTime, vector);
                // Effects inserted during this loop, such as children spawned on completion, wait
                // in the add list until the next Update.
                if (_activeEffects[i].IsComplete)
                {
                    MarkForDelete(_activeEffects[i]);
                }
            }
        }

        /// <summary>
        /// Counts only active effects, not queued ones.
        /// </summary>
        public int GetCount()
        {
            return _activeEffects.Count;
        }

        private void Cleanup()
        {
            if (_effectsToRemove.Count > 0)
            {
                for (int i = 0; i < _effectsToRemove.Count; i++)
                {
                    _activeEffects.Remove(_effectsToRemove[i]);
                    _effectsToRemove[i].Destroy();
                }
                _effectsToRemove.Clear();
            }
        }
    }
}
