/*
 * Abstract base that decides when a projectile has hit something and spawns the projectile's main
 * effect. Init stores the context and the parent move block, creates one main EffectBlock from
 * mainEffectContext, and then hands over to the subclass's InitInternal. MoveBlock calls CheckHit
 * on each step, which defers to the subclass. Each Visit overload is one case of the visitor over
 * hittable object types: it tries to spawn the effect against the visited object and marks the hit
 * complete.
 */
namespace Damage
{
    namespace ProjectileBlocks
    {
        public abstract class HitBlock : IPenetrableVisitor, IHitableBlock
        {
            public bool HitComplete { get; set; }
            public abstract bool CanFallingDown { get; }
            /// <summary>
            /// By default a hit block has no timer; OnTimerHitBlock overrides this with its
            /// remaining time.
            /// </summary>
            public virtual float HitTimer
            {
                get
                {
                    return 0;
                }
            }
            protected BlockProjectileContext Context { get; set; }
            protected MoveBlock ParentMoveBlock { get; set; }
            public HitBlock Init(BlockProjectileContext context, MoveBlock parent)
            {
                ParentMoveBlock = parent;
                Context = context;
                // The effect block is created once in Init, so every hit reuses the same
                // MainEffectBlock instance.
                MainEffectBlock = BaseFactory<EffectBlock, BaseEffectView, BaseEffectController, EffectContext, EffectHolder, EffectBlock.Factory>.Instance.CreateModel(Context.mainEffectContext);

                return InitInternal(context);
            }

            public EffectBlock MainEffectBlock { get; private set; }

            public void CheckHit(float dTime)
            {
                CheckHitInternal(dTime);
            }

            protected abstract HitBlock InitInternal(BlockProjectileContext context);
            protected abstract void CheckHitInternal( float dTime );

            /// <summary>
            /// The effect is centred on the parent move block's current position, with the hit
            /// object as its only target. It is inserted only when IsSpawnAllowed is true.
            /// </summary>
            protected void CheckAndCreateEffect(IDamageable damageable)
            {
                if (MainEffectBlock.IsSpawnAllowed)
                {
                    MainEffectBlock.PrepareEffect(ParentMoveBlock.Position, new IDamageable[] { damageable });
                    Singleton<EffectsManager>.instance.InsertEffect(MainEffectBlock, Context.mainEffectContext);
                }
            }

            /// <summary>
            /// HitComplete is set whether or not the effect was allowed to spawn, and the other
            /// overloads follow the same pattern.
            /// </summary>
            public virtual void Visit(Character character)
            {
                CheckAndCreateEffect(character);
                HitComplete = true;
            }

            public virtual void Visit(Transport transport)
            {
                CheckAndCreateEffect(transport);
                HitComplete = true;
            }

            public virtual void Visit(Wall wall)
            {
                CheckAndCreateEffect(wall);
                HitComplete = true;
            }

            public virtual void Visit(Floor floor)
            {
                CheckAndCreateEffect(floor);
                HitComplete = true;
            }

            public virtual void Visit(Wheel wheel)
            {
                CheckAndCreateEffect(wheel);
                HitComplete = true;
            }

            public virtual void Visit(Boiler boiler)
            {
                CheckAndCreateEffect(boiler);
                HitComplete = true;
            }

            public virtual void Visit(Ground ground)
            {
                CheckAndCreateEffect(ground);
                HitComplete = true;
            }

            public virtual void Visit(EconomyItem item)
            {
                CheckAndCreateEffect(item);
                HitComplete = true;
            }

            public virtual void Visit (Chest chest)
            {
                CheckAndCreateEffect(chest);
                HitComplete = true;
            }
        }
    }
}
