/*
 * Presents a turret model in the scene, keeping mesh tint, aim, HP bar, target cursor and station
 * price label in step with the model every frame, and turning weapon state changes into animator
 * parameters and sounds. InitView wires everything once: it registers with the train view in
 * action mode, hands the weapon its shoot callback, creates the nested state visitor that
 * subscribes to the weapon's primary state events, and loads mode-specific objects. Update then
 * reads the model each frame, and OnDestroyUIInternal releases what InitView created and
 * unregisters.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TurretView : BaseView<Turret, TurretContext>
{
    #region Inner class

    /// <summary>
    /// Receives the weapon's primary state through the visitor pattern: each new state calls back
    /// into the matching Visit overload, which sets animator parameters and plays sounds for that
    /// turret kind.
    /// </summary>
    public class TurretStateVisitor : BaseStateVisitor
    {
        private enum ESound
        {
            Shoot,
            Select,
            NumOfSounds
        }

        private readonly Turret _model;
        private readonly Transform _transform;
        /// <summary>
        /// Indexed by ESound, where NumOfSounds is only the array length; a slot stays null when
        /// the sound prefab has no clip for it.
        /// </summary>
        private readonly Sound[] _sounds = new Sound[(int)ESound.NumOfSounds];
        private readonly Animator _animator;

        /// <summary>
        /// Parameter names are hashed once here rather than on each animator call.
        /// </summary>
        private readonly int _turretShot = Animator.StringToHash("TurretShot");
        private readonly int _turretLongShot = Animator.StringToHash("TurretLongShot");
        private readonly int _aimForce = Animator.StringToHash("AimForce");

        public TurretStateVisitor(Transform carriageTransform, Turret model, Animator turretAanimator)
        {
            _transform = carriageTransform;
            _model = model;
            _model.Weapon.OnPrimaryStateChanged += OnStateChanged;
            _animator = turretAanimator;

            LoadSounds();
        }

        public void OnSelect(bool value)
        {
            if (value)
            {
                PlaySound(ESound.Select);
            }
        }

        private void OnStateChanged(BaseState newState, BaseState oldState)
        {
            // With no animator the state is ignored entirely, sounds included, so Visit calls made
            // from here always have an animator.
            if (_animator != null && newState != null)
            {
                newState.Accept(this);
            }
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

        private void LoadSounds()
        {
            // An empty URI means no sounds, and a URI that fails to load logs a warning and leaves
            // every slot null; PlaySound tolerates null slots.
            string soundUri = _model.Weapon.SoundUri;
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
                InitSound(ESound.Select, weaponSounds.select);
            }
        }

        #region Visiting

        /// <summary>
        /// Idle and all three prepare states clear the long-shot flag that the gatling shot visit
        /// sets.
        /// </summary>
        public override void Visit(IdleState state)
        {
            if (_animator != null)
            {
                _animator.SetBool(_turretLongShot, false);
            }
        }

        public override void Visit(GatlingTurretPrepareState state)
        {
            if (_animator != null)
            {
                _animator.SetBool(_turretLongShot, false);
            }
        }

        public override void Visit(CannonTurretPrepareState state)
        {
            if (_animator != null)
            {
                _animator.SetBool(_turretLongShot, false);
            }
        }

        public override void Visit(HowitzerTurretPrepareState state)
        {
            if (_animator != null)
            {
                _animator.SetBool(_turretLongShot, false);
            }
        }

        public override void Visit(CannonTurretShotState state)
        {
            PlaySound(ESound.Shoot);
            if (_animator != null)
            {
                // Converts barrel pitch to a fraction of a right angle: a direction with y = 0.5
                // gives asin of 30 degrees, so AimForce is 30 / 90 ≈ 0.33, and straight up gives
                // 1.
                float angle = Mathf.Asin(_model.Direction.y) * Mathf.Rad2Deg / 90f;
                _animator.SetFloat(_aimForce, angle);
                _animator.SetTrigger(_turretShot);
            }
        }

        public override void Visit(GatlingTurretShotState state)
        {
            // Gatling shot states can arrive repeatedly, so the shoot sound is started only when
            // it is not already playing.
            if (_sounds[(int)ESound.Shoot] != null && !_sounds[(int)ESound.Shoot].IsPlaying)
            {
                PlaySound(ESound.Shoot);
            }
            // Stays true until an idle or prepare state clears it.
            _animator.SetBool(_turretLongShot, true);
        }

        public override void Visit(HowitzerTurretShotState state)
        {
            if (_sounds[(int)ESound.Shoot] != null && !_sounds[(int)ESound.Shoot].IsPlaying)
            {
                PlaySound(ESound.Shoot);
            }

            // Uses the same single-shot trigger as the cannon, but without setting the aim
            // parameter.
            _animator.SetTrigger(_turretShot);
        }

        #endregion Visiting

        /// <summary>
        /// Called from the view's teardown to release every sound this visitor created.
        /// </summary>
        public void OnDestroy()
        {
            for (int i = 0; i < (int)ESound.NumOfSounds; ++i)
            {
                if (_sounds[i] != null)
                    _sounds[i].Destroy();
            }
        }
    }

    #endregion Inner class

    private const string MuzzleBoneName = "MuzzleBone";
    private TurretStateVisitor _stateVisitor;

    public Transform cannonTransform;
    public Transform turretBase;
    public GameObject rammer;
    public GameObject rammerInitial;
    public GameObject turretSelectionMarker;

    private TurretHpBar _turretHpBar;

    /// <summary>
    /// Collected once in InitView from all child renderers and recoloured every frame by
    /// UpdateColors.
    /// </summary>
    private MeshRenderer[] _turretRenderers;
    private SkinnedMeshRenderer[] _turretSkinnedRenderers;
    private readonly Color _inactiveColor = Color.gray;
    private readonly Color _normalColor = Color.white;

    private GameObject _turretTarget;

    private List<Transform> _slotMarkers;

    private Transform _muzzleBone;

    /// <summary>
    /// Backing field of Selected; Update reads it for the charge text and the target cursor.
    /// </summary>
    private bool _selected;

    private GameObject _pileLabel;
    private GameObject _fakeView;
    /// <summary>
    /// _prevPrice and _prevIsMarket cache the last values shown on the pile label so
    /// UpdatePriceLabel rebuilds it only on change; they start at 0 and false.
    /// </summary>
    private float _prevPrice;
    private bool _prevIsMarket;

    public override void InitView(Turret turretModel, TurretContext context)
    {
        base.InitView(turretModel, context);

        // The train view only tracks this turret in action mode; OnDestroyUIInternal unregisters
        // under the same condition.
        if (Game.IsAction)
        {
            TrainView.Instance.RegisterTurretView(this);
        }

        _turretRenderers = transform.GetComponentsInChildren<MeshRenderer>();
        _turretSkinnedRenderers = transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        _turretHpBar = TurretHpBar.Create(transform);
        _turretHpBar.Init(turretModel);
        _muzzleBone = GetBone(MuzzleBoneName);
        //Set callback for wepon represents in 3d scene
        Model.Weapon.OnShoot = OnShoot;
        Animator animator = transform.GetComponentInChildren<Animator>();
        // The visitor is created before Selected is assigned below, and assigning false plays no
        // sound.
        _stateVisitor = new TurretStateVisitor(transform, Model, animator);
        _slotMarkers = new List<Transform>();
        Selected = false;

        if (Game.IsAction)
        {
            // The target cursor exists only in action mode; DrawTarget ignores a null cursor, so
            // Update can call it in any mode.
            _turretTarget = TurretViewHelper.LoadTarget(this);
        }

        if (Game.IsStation)
        {
            // Station mode gets a price label parented to the turret with its local layout kept;
            // UpdatePriceLabel relies on it existing.
            _pileLabel = UnityEngine.Object.Instantiate(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder,
                    SpecialModifiersGUIContext>.Context.PrefEconomyPileLabel);
            _pileLabel.transform.SetParent(transform, false);
        }
        NUToolTip tooltip = transform.GetComponent<NUToolTip>();
        if (tooltip != null)
        {
            // The tooltip shows the highlighted localized name on the first line and a fixed
            // localized description below it.
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(Model.Name.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight));
            stringBuilder.Append("Gatling gun. Powerful turret. Operated by one person.".Localize(ELCategory.Tooltip));
            tooltip.text = stringBuilder.ToString();
            tooltip.useReachText = false;
            tooltip.isLocalized = true;
        }
    }

    public bool Selected
    {
        get { return _selected; }
        // The value is forwarded to the state visitor, so each assignment of true plays the select
        // sound, even when already selected.
        set
        {
            _selected = value;

            if (_stateVisitor != null)
            {
                _stateVisitor.OnSelect(value);
            }
        }
    }

    public void EnableRammer()
    {
        if (rammer != null)
        {
            rammer.gameObject.SetActiveOnce(true);
        }
    }

    public void DisableRammer()
    {
        if (rammer != null)
        {
            rammer.gameObject.SetActiveOnce(false);
        }
    }

    public void SetRammer(Vector3 handPosition)
    {
        if (rammer != null)
        {
            // The rammer slides along its local Z to the distance between its start point and the
            // hand; rammerInitial is read whenever rammer is set.
            float zPosition = Vector3.Distance(rammerInitial.transform.position, handPosition);
            rammer.transform.localPosition = new Vector3(rammer.transform.localPosition.x, rammer.transform.localPosition.y, zPosition);
        }
    }

    public GameObject GetFakeView()
    {
        // Built lazily from the first view URI and then reused; DismissFakeView only hides it, and
        // OnDestroyUIInternal destroys it.
        if (_fakeView == null)
        {
            GameObject fakeViewPrefab = Preloader.LoadPrefab(Model.ViewUris[0]);
            _fakeView = UnityEngine.Object.Instantiate(fakeViewPrefab);
        }
        _fakeView.gameObject.SetActive(true);
        return _fakeView;
    }

    public void DismissFakeView()
    {
        if (_fakeView != null)
        {
            _fakeView.SetActive(false);
        }
    }

    public void HideLabels()
    {
        // Hides the HP bar and every slot marker.
        _turretHpBar.Visible = false;
        for (int i = 0; i < _slotMarkers.Count; i++)
        {
            _slotMarkers[i].gameObject.SetActive(false);
        }
    }

    private void DrawDebug()
    {
        if (drawDebug)
        {
            Carriage parent = CarriageManager.instance != null ? CarriageManager.instance.GetById(Model.ParentId) : null;
            if (parent != null)
            {
            }
            for (int i = 0; i < Model.Slots.Length; i++)
            {
            }
        }
    }

    private bool drawDebug = true;

    protected void Update()
    {
        // Nothing is updated until a model has been assigned.
        if (Model == null)
        {
            return;
        }

        DrawDebug();

        // Tint is reapplied every frame, grey when the model is disabled and white otherwise.
        UpdateColors(Model.Enabled);

        if (Game.IsStation)
        {
            if (Station.Instance != null)
            {
                // In station mode the model drives the transform: position is copied on any
                // difference, while facing is copied only when it differs by more than 0.0001 in
                // squared length, about 0.01 in length.
                if ((transform.position - Model.Position).sqrMagnitude > 0)
                {
                    transform.position = Model.Position;
                }
                if ((transform.forward - Model.Direction).sqrMagnitude > 0.0001f)
                {
                    transform.forward = Model.Direction;
                }
                UpdatePriceLabel();
            }
        }

        // The charge text stays empty unless the turret is selected, and for weapon types not
        // listed below.
        string chargeStatstr = string.Empty;

        switch (Model.Weapon.WeaponType)
        {
            case EWeaponType.GatlingTurret:
                if (Selected)
                    chargeStatstr = Model.Weapon.MagazineSize + " / " +
                                    Model.Weapon.TotalBullets;
                break;
            case EWeaponType.CannonTurret:
            case EWeaponType.HowitzerTurret:
                // The parentheses make the sum numeric before it joins the string; with 1 loaded,
                // 10 in reserve and a base magazine of 5, it reads "x 3".
                if (Selected)
                    chargeStatstr = "x " + (Model.Weapon.MagazineSize +
                                    Model.Weapon.TotalBullets / Model.Weapon.BaseMagazineSize);

                // Only cannon and howitzer turrets drive the target cursor, lifted 0.3 units above
                // the target.
                TurretViewHelper.DrawTarget(_turretTarget, Model, 0.3f, _selected);
                break;
        }

        if (_turretHpBar != null)
        {
            _turretHpBar.SetValues(Selected, chargeStatstr, Model.ReloadProgress);
        }

        // Gatling turrets aim the barrel alone along the full direction; the others yaw the base
        // and pitch the barrel separately.
        TurretViewHelper.UpdateDirectionsAndOffset(Model, turretBase, cannonTransform, Model.Weapon.WeaponType == EWeaponType.GatlingTurret);
    }

    private void UpdatePriceLabel()
    {
        bool isMarket = ItemManager.IsMarketGrid(Model.GridId);
        // Rebuilds only when the base price or market flag changes; with the initial cache, the
        // first rebuild waits until the price is non-zero or the turret sits on a market grid.
        if (MathHelper.AreFloatsNotEqual(_prevPrice, Model.BasePrice) || (_prevIsMarket != isMarket))
        {
            _prevPrice = Model.BasePrice;
            _prevIsMarket = isMarket;

            // The label is shown only on a market grid, though its price text is still refreshed
            // when hidden.
            _pileLabel.gameObject.SetActive(isMarket);

            GameObject tagGO = _pileLabel.transform.FindChild("Panel/Tag").gameObject;
            UnityEngine.UI.Text priceLabel = tagGO.transform.FindChild("Price").GetComponent<UnityEngine.UI.Text>();
            // A turret on a market grid shows the town buy price and any other the sell price,
            // both for a quantity of one.
            float price = isMarket ? Game.economyManager.GetTownBuyPrice(Model, 1) : Game.economyManager.GetTownSellPrice(Model, 1);
            priceLabel.text = UIHelper.MoneyToString(price);
            priceLabel.color = isMarket ? new Color(1.0f, 1.0f, 7f) : new Color(0.3f, 0.9f, 0.3f);
            tagGO.SetActive(isMarket);

            UnityEngine.UI.Text quantityLabel = _pileLabel.transform.FindChild("Panel/Quantity").GetComponent<UnityEngine.UI.Text>();
            quantityLabel.text = string.Empty;
        }
    }

    private void UpdateColors(bool isEenabled)
    {
        // Renderer.material gives each renderer its own material instance, so the tint affects
        // this turret only.
        Color c = !isEenabled ? _inactiveColor : _normalColor;

        int length = _turretRenderers == null ? 0 : _turretRenderers.Length;
        if (_turretRenderers != null)
        {
            for (int i = 0; i < length; ++i)
            {
                _turretRenderers[i].material.color = c;
            }

            // Skinned renderers are recoloured only when the mesh renderer array exists;
            // GetComponentsInChildren returns an empty array rather than null, so after InitView
            // both are handled.
            length = _turretSkinnedRenderers == null ? 0 : _turretSkinnedRenderers.Length;
            if (_turretSkinnedRenderers != null)
            {
                for (int i = 0; i < length; ++i)
                {
                    _turretSkinnedRenderers[i].material.color = c;
                }
            }
        }
    }

    private void OnShoot(Vector3 inPosition, Vector3 inDirection)
    {
        // The flash comes from the muzzle bone when found, otherwise from the shot's own position
        // and direction.
        TurretViewHelper.OnShoot(Model, _muzzleBone, inPosition, inDirection);
    }

    protected override void OnDestroyUIInternal()
    {
        if (Game.IsAction)
        {
            if (TrainView.Instance != null)
            {
                TrainView.Instance.UnRegisterTurretView(this);
            }
        }

        // Resets the active click handler only when its exact type is TurretClickVisitor; this
        // type comparison does not match subclasses.
        if (ClickVisitorHolder.CurrentClickVisitor != null
            && ClickVisitorHolder.CurrentClickVisitor.GetType() == typeof(TurretClickVisitor))
        {
            ClickVisitorHolder.CurrentClickVisitor.Reset();
        }

        if (_turretHpBar != null)
        {
            // Teardown mirrors InitView: HP bar, sounds, slot markers, target cursor and fake view
            // are released before the base cleanup runs.
            UnityEngine.Object.Destroy(_turretHpBar.gameObject);
        }
        if (_stateVisitor != null)
        {
            _stateVisitor.OnDestroy();
        }
        if (_slotMarkers != null)
        {
            for (int i = 0; i < _slotMarkers.Count; ++i)
            {
                UnityEngine.Object.Destroy(_slotMarkers[i].gameObject);
            }
            _slotMarkers.Clear();
        }
        if (_turretTarget != null)
        {
            _turretTarget.SetActive(false);
            UnityEngine.Object.Destroy(_turretTarget);
        }
        if (_fakeView != null)
        {
            GameObject.Destroy(_fakeView);
            _fakeView = null;
        }
        base.OnDestroyUIInternal();
    }
}
