/*
 * Presents a handheld weapon. InitView builds a state visitor that plays the shoot sound on attack
 * states, installs a muzzle flash callback, and shows or hides the object as the model's active
 * state changes. Subclasses add setup through InitInternal and can override the active-state
 * handling, while OnDestroyView detaches that handler and destroys the sounds.
 */
using UnityEngine;

public class WeaponView : BaseView<Weapon, WeaponContext>
{
    #region Inner class

    /// <summary>
    /// Every listed shot and attack state plays the same shoot sound; other states reach the base
    /// visitor's overloads.
    /// </summary>
    private class StateVisitor : BaseStateVisitor
    {
        private enum ESound
        {
            Shoot,
            NumOfSounds
        }

        private readonly Weapon _model;
        private readonly Transform _transform;
        private readonly Sound[] _sounds = new Sound[(int)ESound.NumOfSounds];

        public StateVisitor(Transform carriageTransform, Weapon model)
        {
            _transform = carriageTransform;
            _model = model;
            _model.OnPrimaryStateChanged += OnStateChanged;

            LoadSounds();
        }

        private void OnStateChanged(BaseState newState, BaseState oldState)
        {
            newState.Accept(this);
        }

        private void PlaySound(ESound soundType)
        {
            Sound sound = _sounds[(int)soundType];
            if (sound != null)
            {
                sound.Play();
            }
        }

        private void InitSound(ESound soundType, SoundDesc desc)
        {
            if (desc != null)
            {
                _sounds[(int)soundType] = new Sound(desc, _transform);
            }
        }

        /// <summary>
        /// An empty URI leaves the slot null, and a failed load logs a warning; PlaySound then does
        /// nothing.
        /// </summary>
        private void LoadSounds()
        {
            string soundUri = _model.SoundUri;
            if (!string.IsNullOrEmpty(soundUri))
            {
                GameObject soundGO = Preloader.LoadGameObject(soundUri);
                if (soundGO == null)
                {
                    Debug.LogWarning("Can't instantiate sound from URI: " + soundUri);
                    return;
                }
                WeaponSounds weaponSounds = soundGO.GetComponent<WeaponSounds>();
                InitSound(ESound.Shoot, weaponSounds.shoot);
            }
        }

        #region Visiting

        public override void Visit(PistolShotState state)
        {
            PlaySound(ESound.Shoot);
        }

        public override void Visit(RifleShotState state)
        {
            PlaySound(ESound.Shoot);
        }

        public override void Visit(BowAttackState state)
        {
            PlaySound(ESound.Shoot);
        }

        public override void Visit(KnifeAttackState state)
        {
            PlaySound(ESound.Shoot);
        }

        public override void Visit(AxeAttackState state)
        {
            PlaySound(ESound.Shoot);
        }

        public override void Visit(CudgelAttackState state)
        {
            PlaySound(ESound.Shoot);
        }

        #endregion

        public void OnDestroy()
        {
            if (_sounds != null)
            {
                for (int i = 0; i < (int)ESound.NumOfSounds; ++i)
                {
                    if (_sounds[i] != null)
                        _sounds[i].Destroy();
                }
            }
        }
    }

    #endregion

    public const string MuzzleBoneName = "MuzzleBone";
    private StateVisitor _stateVisitor;
 
    public float zAngleRotationOffset = 0f;
    
    /// <summary>
    /// currentWeaponHand is neither saved nor shown in the inspector and starts at NumberOf, while
    /// defaultWeaponHand is the serialized setting.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public EWeaponHand currentWeaponHand = EWeaponHand.NumberOf;
    public EWeaponHand defaultWeaponHand;

    private Transform _muzzleBone;

    public override void InitView(Weapon weapon, WeaponContext context)
    {
        base.InitView(weapon, context);
        _stateVisitor = new StateVisitor(transform, weapon);
        weapon.OnShoot = OnShoot;
        weapon.OnActiveStateChangedDelegate += OnModelSetState;


        // The muzzle bone is looked up only for weapons with their own flash URI; for the default
        // flash, _muzzleBone stays null and OnShoot uses the shot position.
        if (weapon.MuzzleFlashUri != string.Empty)
        {
            _muzzleBone = GetBone(MuzzleBoneName);
        }




        // Runs last, so overrides see the visitor, callbacks and muzzle bone already set.
        InitInternal(weapon, context);
    }

    protected virtual void InitInternal(Weapon weapon, WeaponContext context)
    {
    }

    protected virtual void OnModelSetState(bool state)
    {
        // By default the whole weapon object is activated or deactivated with the model.
        gameObject.SetActive(state);
    }

    private void OnShoot(Vector3 inPosition, Vector3 inDirection)
    {
        // An empty URI gives the default flash, which is placed at the muzzle bone pose when
        // present, else at the shot position looking along the shot direction.
        string flashUri = Model.MuzzleFlashUri != string.Empty
            ? Model.MuzzleFlashUri
            : "Database/System/Particles/MuzzleFlash";

        if (_muzzleBone)
        {
            ParticlePool.instance.Play(flashUri, _muzzleBone.position, _muzzleBone.rotation);
        }
        else
        {
            ParticlePool.instance.Play(flashUri, inPosition, Quaternion.LookRotation(inDirection, Vector3.up));
        }
    }

    protected override void OnDestroyView()
    {
        // The active-state handler is only removed while a model is still assigned.
        if (Model != null)
        {
            Model.OnActiveStateChangedDelegate -= OnModelSetState;
         }

        _stateVisitor.OnDestroy();

        base.OnDestroyView();
    }
}
