/*
 * Renders a pooled projectile. InitView parents it under a shared root, restores its first-seen
 * scale, loads impact sounds once, and hooks the move block's stuck and collide callbacks. Each
 * Update moves it to the move block's position and direction until it sticks. A hit chooses sound
 * and particle by collider tag and may leave a ground decal. Sticking parents it to the hit object
 * and schedules Destroy, which returns it to BlockProjectileManager once per use.
 */
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class BlockProjectileView : BaseView<BlockProjectile, BlockProjectileContext>
    {
        /// <summary>
        /// The array is static, so one root object per sound type is shared by every projectile
        /// view, and each view's Sound objects attach to it.
        /// </summary>
        private static readonly GameObject[] _soundObjects = new GameObject[(int) EProjectileSound.NumOfSounds];

        public string ViewURI { get; private set; }

        public GameObject hitDecal = null;

        protected GameObject effectHitDecal;

        private bool _stuck = false;
        private bool _drawDebug = false;
        private bool _groundStuck = false;
        private Vector3 _initialScale;
        /// <summary>
        /// The local scale is saved on the first InitView only, so reuse restores the scale that
        /// SetParent changed while the view was stuck to a scaled parent.
        /// </summary>
        private bool _isScaleSaved;

        public enum EProjectileSound
        {
            DefaultSound,
            HumanImpact,
            MetalImpact,
            WoodImpact,
            SandImpact,
            ConcreteImpact,
            WaterImpact,
            BigWaterImpact,
            /// <summary>
            /// NumOfSounds is a count rather than a sound; it sizes both sound arrays.
            /// </summary>
            NumOfSounds
        }

        private readonly Sound[] _sounds = new Sound[(int)EProjectileSound.NumOfSounds];
        private bool _isSoundInited;

        private void InitSound(EProjectileSound soundType, SoundDesc desc)                
        {
            if (_soundObjects[(int) soundType] == null)
            {
                _soundObjects[(int) soundType] = new GameObject(soundType + " root obj");
            }
            // A null or empty description leaves that slot null, so PlaySoundAtPosition plays
            // nothing for that type.
            if (desc != null && desc.sounds.Length > 0)
            {
                _sounds[(int) soundType] = new Sound(desc, _soundObjects[(int) soundType].transform);
            }
        }

        private void PlaySoundAtPosition(EProjectileSound soundType, Vector3 position)
        {
            var sound = _sounds[(int) soundType];
            if (sound == null)
            {
                return;
            }
          
            // Because the root is shared, it is left wherever the latest sound of that type was
            // played.
            _soundObjects[(int) soundType].transform.position = position;
            sound.PlayAt(ref position);           
        }

        private void LoadSounds()
        {
            var soundURI = Model.ProjectileSoundURI;
            if (!string.IsNullOrEmpty(soundURI))
            {
                var go = Preloader.LoadGameObject(soundURI);
                if (go != null)
                {
                    var sounds = go.GetComponent<ProjectileSounds>();
                    if (sounds != null)
                    {
                        InitSound(EProjectileSound.DefaultSound, sounds.defaultImpact);
                        InitSound(EProjectileSound.HumanImpact, sounds.humanImpact);
                        InitSound(EProjectileSound.MetalImpact, sounds.metalImpact);
                        InitSound(EProjectileSound.WoodImpact, sounds.woodImpact);
                        InitSound(EProjectileSound.SandImpact, sounds.sandImpact);
                        // The concrete slot takes the dirt impact description.
                        InitSound(EProjectileSound.ConcreteImpact, sounds.dirtImpact);
                        InitSound(EProjectileSound.WaterImpact, sounds.waterImpact);
                        InitSound(EProjectileSound.BigWaterImpact, sounds.bigWaterImpact);
                    }
                }
            }
        }

        public override void SetEnabled(bool enable)
        {
            transform.position = Model.Position;
            gameObject.SetActive(enable);
        }

        public override void InitView(BlockProjectile projectileModel, BlockProjectileContext context)
        {
            base.InitView(projectileModel, context);

            // Only the view URI at index 0 is recorded.
            ViewURI = context.GetViewURI(0);

            transform.SetParent(BlockProjectile.ProjectilesRoot);
            if (!_isScaleSaved)
            {
                _isScaleSaved = true;
                _initialScale = transform.localScale;
            }
            transform.localScale = _initialScale;
            _stuck = false;
            _groundStuck = false;

            // Sounds load once per view instance, so a reused view keeps the sounds from the first
            // model it showed.
            if (!_isSoundInited)
            {
                _isSoundInited = true;
                LoadSounds();
            }
            UpdatePosition();

            // OnStuck replaces any earlier stuck handler, while OnHit is added to the collide
            // delegate with +=.
            Model.MoveBlock.OnStuckDelegate = OnStuck;
            Model.MoveBlock.OnCollideDelegate += OnHit;            
        }

        private void UpdatePosition()
        {
            if (!_stuck)
            {
                transform.position = Model.MoveBlock.Position;

                if (Vector3.SqrMagnitude(Model.MoveBlock.Direction) > 0.0f)
                {
                    transform.forward = Model.MoveBlock.Direction;
                }
            }

            // Any view below y = -100 is destroyed, whether stuck or not.
            if (transform.position.y < -100)
            {
                Destroy();
            }
        }

        public void Update()
        {
            // A destroyed view skips both the position update and the debug ray.
            if (_isDestroyed)
            {
                return;
            }

            UpdatePosition();

            if (_drawDebug && Model != null && Model.MoveBlock != null)
            {
                Debug.DrawRay(Model.MoveBlock.Position, Model.MoveBlock.Direction * Model.MoveBlock.Distance, Color.cyan, 5.0f);
            }
        }

        protected virtual void OnHit(RaycastHit hit)
        {
            string hitParticleUri = string.Empty;
            // The particle spawns 0.02 units behind the surface along the normal, so a hit at
            // (0,0,0) with normal up spawns at y = -0.02.
            var particleHitOffset = -0.02f;

            Vector3 dir = hit.normal;
            Vector3 hitPos = hit.point + hit.normal * particleHitOffset;

            if (_drawDebug)
            {
                Debug.DrawRay(hit.point, hit.normal, Color.red, 10.0f);
            }

            // Water reuses the concrete particle URI. Untagged or unknown colliders fall back to
            // the default sound and a fixed particle path.
            switch (hit.collider.tag)
            {
                case "Sand":
                    PlaySoundAtPosition(EProjectileSound.SandImpact, hit.point);
                    hitParticleUri = SpecialModifiersParticle.Context.sandHitUri;
                    break;
                case "Wood":
                    PlaySoundAtPosition(EProjectileSound.WoodImpact, hit.point);
                    hitParticleUri = SpecialModifiersParticle.Context.woodHitUri;
                    break;
                case "Metal":
                    PlaySoundAtPosition(EProjectileSound.MetalImpact, hit.point);
                    hitParticleUri = SpecialModifiersParticle.Context.metalHitUri;
                    break;
                case "Concrete":
                    PlaySoundAtPosition(EProjectileSound.ConcreteImpact, hit.point);
                    hitParticleUri = SpecialModifiersParticle.Context.concreteHitUri;
                    break;
                case "Water":
                    PlaySoundAtPosition(EProjectileSound.WaterImpact, hit.point);
                    hitParticleUri = SpecialModifiersParticle.Context.concreteHitUri;
                    break;
                default:
                    PlaySoundAtPosition(EProjectileSound.DefaultSound, hit.point);
                    hitParticleUri = "Database/System/Particles/Projectile1";
                    break;
            }

            // Decals are placed only on colliders in the Ground layer and are registered with
            // ViewObjectManager.
            if (hitDecal != null && hit.transform.gameObject.layer == LayerMask.NameToLayer("Ground"))
            {
                effectHitDecal = Instantiate(hitDecal, hitPos, Quaternion.identity);
                ViewObjectManager.instance.Add(effectHitDecal);
            }

            if (!string.IsNullOrEmpty(hitParticleUri))
            {
                // The rotation points the particle's up axis along the hit normal.
                ParticlePool.instance.Play(hitParticleUri, hitPos,  
                    Quaternion.FromToRotation(Vector3.up, dir));
            }
        }

        protected virtual void OnStuck(RaycastHit hit)
        {
            // The model's destroy callbacks are cleared before the view schedules its own
            // destruction.
            Model.OnDestroy = null;
            Model.OnPrepareDestroy = null;
            Model.OnDestructProjectile = null;

            // A destructor left from an earlier use of this pooled object is reused rather than
            // added twice.
            var destructor = gameObject.GetComponent<ProjectileAutoDestructor>();
            if (destructor == null)
            {
                destructor = gameObject.AddComponent<ProjectileAutoDestructor>();
            }
            // The stuck view lives for the destruction time plus the hit timer, so 2 s + 0.5 s
            // calls Destroy after 2.5 s.
            float ttl = Model.DestructionBlock.DestructionTime + Model.MoveBlock.HitBlock.HitTimer;
            destructor.Init(ttl, Destroy);

            _stuck = true;

            if (hit.transform != null)
            {
                var enemy = hit.transform.GetComponent<CharacterView>() != null;

                if (enemy)
                {
                    // On a character, the projectile keeps the hit height but snaps to the
                    // character's x and z.
                    transform.position = new Vector3(hit.transform.position.x, hit.point.y, 
                        hit.transform.position.z);
                }
                else
                {
                    transform.position = hit.point;
                }
                    
                transform.SetParent(hit.transform);

                // Ground hits are reparented once more, onto the railroad view's transform instead
                // of the ground object.
                if (hit.transform.gameObject.layer == LayerMask.NameToLayer("Ground"))
                {
                    _groundStuck = true;
                    transform.SetParent(RailroadView.Instance.transform);
                }

                // SetParent keeps the world scale, so the projectile looks the same size under a
                // scaled parent.
            }
        }

        public override void Destroy()
        {
            if (Model != null && Model.MoveBlock != null)
            {
                // The stuck handler is cleared on every call, but teardown and the pool return
                // happen only on the first call.
                Model.MoveBlock.OnStuckDelegate = null;
            }

            if (!_isDestroyed)
            {
                _isDestroyed = true;
                OnDestroyUIInternal();
                BlockProjectileManager.instance.Retain(this);
            }
        }
    }
}
