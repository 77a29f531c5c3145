/*
 * View for an effect block. It places itself at the model's position, spawns an optional particle
 * prefab there, and adds a ParticleMover to nested particle-system children. Update keeps the view
 * on the model's position every frame. On destroy, the parent object is handed to an
 * auto-destructor that removes it after 20 seconds.
 */
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class BaseEffectView : BaseView<EffectBlock, EffectContext>
    {
        public GameObject viewParticle = null;
        public GameObject hitDecal = null;

        protected GameObject particles;

        protected Transform cachedTransform;

        public override void InitView(EffectBlock model, EffectContext context)
        {
            base.InitView(model, context);
            cachedTransform = transform;
            cachedTransform.position = model.Position;

            AttachParticleMover(gameObject);

            if (viewParticle != null)
            {
                particles = Instantiate(viewParticle, model.Position, viewParticle.transform.rotation);
                // Movers are added under the spawned particles only when its root object itself
                // holds a ParticleSystem.
                if (particles != null && particles.GetComponent<ParticleSystem>() != null)
                {
                    AttachParticleMover(particles.gameObject);
                }
            }
        }

        private void AttachParticleMover(GameObject go)
        {
            //attach particle mover for each particle system
            var childCount = go.transform.childCount;

            // Recursion only descends through children that have a ParticleSystem, so a system
            // nested under a plain child object gets no mover.
            for (int i=0; i < childCount; ++i)
            {
                var child = go.transform.GetChild(i);

                if (child.GetComponent<ParticleSystem>() != null)
                {
                    child.gameObject.AddComponent<ParticleMover>();
                    AttachParticleMover(child.gameObject);
                }
            }
        }
        private void Update()
        {
            // This depends on InitView having already set cachedTransform and Model.
            cachedTransform.position = Model.Position;
        }

        protected override void OnDestroyView()
        {
            OnDestroyUIInternal();
        }

        protected override void OnDestroyUIInternal()
        {
            GameObject decal = null;

            if (transform != null && transform.parent != null)
            {
                decal = transform.parent.gameObject;

                if (decal != null)
                {
                    // The 20-second timer destroys the parent GameObject, not just this view, and
                    // only runs when the view has a parent.
                    var destructor = decal.AddComponent<ProjectileAutoDestructor>();
                    if (destructor != null)
                    {
                        destructor.Init(20.0f, ()=>
                            {
                                Object.Destroy(decal);
                            });
                    }
                }
            }

            base.OnDestroyUIInternal();
        }
    }
}
