/*
 * Base for projectile effects. Each one carries a damage block, radius, duration and child effect
 * contexts, and subclasses supply ApplyEffect and per-target visits. The nested factory picks the
 * concrete class from the context's effect type. After InitWithContext and PrepareEffect, Update
 * is called every tick: ApplyEffect fires once per default effect interval until Duration runs
 * out. On completion, each child whose spawn roll passed is created at the same position with the
 * same targets and queued in EffectsManager.
 */
using System.Collections.Generic;
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    /// <summary>
    /// Отвечает за урон и визуальные эффекты
    /// </summary>
    public abstract class EffectBlock : TypedModel<EffectContext, EffectBlock>, IEffectVisitor, IEffectBlock
    {
        public class Factory : BaseFactory<EffectBlock, BaseEffectView, BaseEffectController, EffectContext, EffectHolder, EffectBlock.Factory>
        {
            protected override EffectBlock InternalCreateModel(EffectContext context)
            {
                switch (context.effectType)
                {
                    case EEffectType.AreaEffect:
                        return (new AreaEffect()).InitWithContextMain(context);
                    case EEffectType.StunEffect:
                        return (new StunEffect()).InitWithContextMain(context);
                    case EEffectType.LocalStunEffect:
                        return (new LocalStunEffect()).InitWithContextMain(context);
                    case EEffectType.LocalEffect:
                        return (new LocalEffect()).InitWithContextMain(context);
                    case EEffectType.LocalFireEffect:
                        return (new LocalFireEffect()).InitWithContextMain(context);
                    case EEffectType.AreaFireEffect:
                        return (new AreaFireEffect()).InitWithContextMain(context);
                    case EEffectType.FragEffect:
                        return (new FragEffect()).InitWithContextMain(context);
                    case EEffectType.LocalPoisonEffect:
                        return (new LocalPoisonEffect()).InitWithContextMain(context);
                    case EEffectType.SmokeEffect:
                        return (new SmokeEffect()).InitWithContextMain(context);
                }
                // An unlisted effect type yields null.
                return null;
            }
        }

        /// <summary>
        /// Time accumulated since the last application.
        /// </summary>
        private float _timer;

        public bool IsComplete { get; protected set; }

        public IDamageable[] Damageables { get; protected set; }

        public float Duration { get; private set; }

        /// <summary>
        /// Keeps the configured duration while Duration counts down.
        /// </summary>
        protected float BaseDuration { get; private set; }

        public float EffectSpawnChance { get; private set; }

        public bool IsSpawnAllowed { get; private set; }

        public float Radius { get; private set; }

        public IDamageableBlock DamageBlock { get; protected set; }

        public List<EffectContext> ChildEffects { get; private set; }

        protected EffectBlock()
        {
        }

        public void PrepareEffect(Vector3 position, IDamageable[] originDamageables)
        {
            // The targets the effect was spawned with; local effects act on these, while area
            // effects run their own overlap query.
            Damageables = originDamageables;
            Position = position;
            IsComplete = false;
        }

        protected override EffectBlock InitWithContext(EffectContext context)
        {
            // The damage block is built from this same effect context.
            DamageBlock = BaseDamageBlock.Factory.CreateDamageBlock(context);
            BaseDuration = context.effectTimeDuration;
            EffectSpawnChance = context.effectSpawnChance;
            Radius = context.effectRadius;
            // The list is copied, so children added by ApplyModifiers do not grow the context's
            // own list.
            ChildEffects = new List<EffectContext>(context.ChildEffectsContexts);
            foreach (var childEffect in ChildEffects)
            {
                // The roll is stored on the shared child context object, so every effect built
                // from it sees the latest roll. A chance of 0.3 against a roll of 0.5 means that
                // child is not spawned.
                childEffect.isSpawnAllowed = childEffect.effectSpawnChance >= GameRandom.random.Value;
            }
            Duration = context.effectTimeDuration;
            IsSpawnAllowed = EffectSpawnChance >= GameRandom.random.Value;
            return this;
        }

        /// <summary>
        /// Forwards the modifiers to the damage block. An extra effect context in the modifiers
        /// becomes one more child, with its own spawn roll.
        /// </summary>
        public void ApplyModifiers(ProjectileInitContext modifiersContext)
        {
            DamageBlock.ApplyModifiers(modifiersContext);
            if (modifiersContext.EffectContext != null)
            {
                modifiersContext.EffectContext.isSpawnAllowed = modifiersContext.EffectContext.effectSpawnChance >=
                                                                GameRandom.random.Value;
                ChildEffects.Add(modifiersContext.EffectContext);
            }
        }

        public void Update(float deltaTime, Vector3 offset)
        {
            if (!IsComplete)
            {
                // When the timer reaches the interval, one interval is taken off Duration and the
                // effect applies. With Duration 3 and interval 1, it applies at 1, 2 and 3 and
                // completes on the third application.
                if ((_timer += deltaTime) >= SpecialModifiers.Context.defaultEffectDuration)
                {
                    Duration -= SpecialModifiers.Context.defaultEffectDuration;
                    _timer = 0f;
                    ApplyEffect();
                    IsComplete = Duration <= 0f;
                }
                else if (MathHelper.AreFloatsEqual(BaseDuration, SpecialModifiers.Context.defaultEffectDuration))
                {
                    ApplyEffect();
                    IsComplete = true;
                }
            }
            // Every Update that finds the effect complete spawns the children again, so updates
            // must stop after completion; EffectsManager removes the effect on its next Update.
            if (IsComplete)
            {
                foreach (var childEffect in ChildEffects)
                {
                    if (childEffect.isSpawnAllowed)
                    {
                        var child = EffectBlock.Factory.Instance.CreateModel(childEffect);
                        child.PrepareEffect(Position, Damageables);
                        Singleton<EffectsManager>.instance.InsertEffect(child, childEffect);
                    }
                }
            }
        }
        protected abstract void ApplyEffect();

        /// <summary>
        /// The visits do nothing by default; subclasses override the target kinds they affect.
        /// </summary>
        public virtual void EffectVisit(Character character)
        {
        }

        public virtual void EffectVisit(Transport transport)
        {
        }

        public virtual void EffectVisit(Wall wall)
        {
        }

        public virtual void EffectVisit(Floor floor)
        {
        }

        public virtual void EffectVisit(TacticalPoint tacticalPoint)
        {
        }

        public virtual void EffectVisit(Wheel wheel)
        {
        }

        public virtual void EffectVisit(Boiler boiler)
        {
        }

        public virtual void EffectVisit(Ground ground)
        {
        }

        public virtual void EffectVisit(EconomyItem item)
        {
        }

        public virtual void EffectVisit(Chest item)
        {
        }
    }
}
