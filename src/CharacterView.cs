/*
 * Presents one Character in the scene and keeps its visuals in step with the model. InitView
 * subscribes to the model's events and builds the HP bar, markers, auras, balloon styles, hand
 * bones and the animation wrapper. UpdateCharacterView advances its timers by Time.deltaTime, so
 * it belongs to a per-frame caller; it reads the model to move and rotate the parent transform,
 * refresh pop-ups and level-up panels, draw the paused order line and attack sectors, and switch
 * auras, while LateUpdate drives the animation wrapper. Teardown has two stages:
 * OnPrepareDestroyInternal unsubscribes and hides, and OnDestroyUIInternal runs that stage if it
 * has not run yet and then destroys what the view owns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// InitView has to run before UpdateCharacterView, LateUpdate or OnHoverStart, because
/// _selectionMarker, _hpBar, _animatedCharacterView and _cachedTransform are first created there
/// and those members use them without null checks.
/// </summary>
public class CharacterView : BaseView<Character, CharacterContext>
{
    /// <summary>
    /// Shared by the HP, evasion and money styles. The critical style scales it by
    /// CriticalPopUpHpFontSizeMultiplier: 75 * 1.5 = 112.5, which the int cast truncates to 112.
    /// </summary>
    public const int DefaultPopUpFontSize = 75;
    public const int DefaultSpeechFontSize = 50;
    /// <summary>
    /// Seconds that the canned refusal balloons stay up. Say replaces the duration with the time
    /// its caller passes.
    /// </summary>
    public const float DefaultSpeechDuration = 2f;

    /// <summary>
    /// Setting this first tells the animation wrapper, then shows or hides the selection marker.
    /// The marker type is worked out again on each set because GetMarkerType depends on the enemy
    /// and rider flags, and UpdateCharacterView may have switched the marker to the drum-boost
    /// type.
    /// </summary>
    public bool Selected
    {
        get { return _selected; }
        set
        {
            // The null checks let the setter run before InitView has created these objects.
            if (_animatedCharacterView != null)
                _animatedCharacterView.OnSelect(value);
            
            _selected = value;
            if (_selectionMarker != null)
            {
                _selectionMarker.SetType(GetMarkerType());
                _selectionMarker.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Passed to AnimatedCharacterView in InitView, so changing it later has no effect on the
    /// running animation wrapper.
    /// </summary>
    public ECharacterType characterType;
    private LineRenderer _actionRenderer;
    private AnimatedCharacterView _animatedCharacterView;
    private NUToolTip _toolTip;
    /// <summary>
    /// Assign it through IniDamagebleCollider so that _baseDamageableRadius is recorded at the same
    /// time; UpdateDamageableCollider scales from that base.
    /// </summary>
    public CapsuleCollider damageableCollider;
    private float _baseDamageableRadius;
    private bool _selected;
    /// <summary>
    /// Level-up panels that are still animating. UpdateCharacterView removes and destroys each one
    /// once IsComplete is set, and OnDestroyUIInternal destroys any that remain.
    /// </summary>
    private readonly List<LevelUpController> _levelUpControllers = new List<LevelUpController>();
    public Color highlightMarkerColor = new Color(1, 1, 1, 1);
    /// <summary>
    /// Read only once, in InitSprites, where it multiplies the actor marker prefab's scale.
    /// </summary>
    public float hightlightMarkerScale = 1;
    /// <summary>
    /// Last position written to the parent transform. It starts at zero, so the first update writes
    /// any position that differs from the origin.
    /// </summary>
    private Vector3 _previousPosition = Vector3.zero;
    private bool _wasConnectedToCarriage = false;
    /// <summary>
    /// Parent id captured while Hp is above zero, so the death branch can keep following the
    /// vehicle the character was on. Ids of -100 or less are looked up in TransportManager and ids
    /// of zero or more in CarriageManager.
    /// </summary>
    private int _lastParentID = 0;
    
    private GameObject _actorMarker;
    
    private SelectionMarkerView _selectionMarker;
    private const float CriticalPopUpHpFontSizeMultiplier = 1.5f;
    private const string LevelUpPanelPath = "UI/LevelUpPanel";
    private const string ActorMarkerPrefabPath = "UI/ActorMarker";
    private const string SelectionMarkerPrefabPath = "UI/SelectionMarker";
    private static readonly Vector3 ActionRendererOffset = new Vector3(0, 0.25f, 0);

    private CharacterHpBar _hpBar;
    private Transform _cachedTransform;
    /// <summary>
    /// The character is moved and rotated through this parent rather than through its own
    /// transform, so the markers and auras parented to _cachedTransform move along with it.
    /// </summary>
    private Transform _parentTransform;
    public bool drawStateChange = false;
    /// <summary>
    /// Set by DestroyUIPartial so that OnDestroyUIInternal does not unsubscribe and unregister a
    /// second time.
    /// </summary>
    private bool _partialDestroyed = false;
    /// <summary>
    /// Both bones are filled by InitView and are used as the parents in SwitchWeapon and for the
    /// left-hand angle fix in UpdateCharacterView.
    /// </summary>
    [HideInInspector] public Transform rightHandBone;
    [HideInInspector] public Transform leftHandBone;
    private AttackSectorDrawer _attackSectorDrawer;

    /// <summary>
    /// Calls _hpBar without a null check, so it may only be called after InitView.
    /// </summary>
    public void OnHoverStart()
    {
        _hpBar.OnHoverStart();
    }

    public void OnHoverEnd()
    {
        if (_hpBar != null)
            _hpBar.OnHoverEnd();
    }

    public WeaponView meleeWeaponView;
    public WeaponView rangedWeaponView;

    /// <summary>
    /// Created in InitPopumMessagin from the Hp the model has at that time; UpdateCharacterView
    /// advances it and OnHpChanged feeds it new values.
    /// </summary>
    private HpChangePopUpView _popUpHpChange;

    /// <summary>
    /// Styles built once in InitPopumMessagin; speech is reused by Say and by every refusal
    /// message.
    /// </summary>
    private BaloonViewProperties _speechProperties;
    private BaloonViewProperties _evasionProperties;
    private BaloonViewProperties _marauderProperties;

    /// <summary>
    /// Created hidden in InitSprites. The flags below hold the last state that was applied, so
    /// SetActive is called only when one of them changes.
    /// </summary>
    private GameObject _positiveAura;
    private GameObject _negativeAura;
    private GameObject _abilityAura;
    private GameObject _enemyBoostPointAura;
    
    private bool _isPositiveAuraState = false;
    private bool _isNegativeAuraState = false;
    private bool _isEnemyBoostPointAuraState = false;
    private bool _isAbilityAuraState = false;

    /// <summary>
    /// Phrase keys from the character settings; OnEvadeProjectile localizes one picked at random.
    /// </summary>
    private List<string> _evasionWords;
    /// <summary>
    /// Non-null only when the person pool knows the model's UID; it also decides whether a tooltip
    /// is added and refreshed.
    /// </summary>
    private Person _person;

    /// <summary>
    /// Paired with ReleaseCharacterView in OnDestroyUIInternal.
    /// </summary>
    public void Start()
    {
        CharacterViewManager.Instance.RegisterCharacterView(this);
    }

    public override void InitView(Character model, CharacterContext context)
    {
        // Later steps use both the model parameter and the Model property, so the base call comes
        // first.
        base.InitView(model, context);

        OffscreenMarkerManager.Instance.RegisterMarker(model);

        // The OnSay and skill-level handlers are removed again in DestroyUIPartial.
        model.OnHpChanged += OnHpChanged;
        model.OnEvade += OnEvadeProjectile;
        model.OnStealMoney += OnStealMoney;
        model.OnSay += Say;

        _evasionWords = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.evasionPhrases;

        // Each skill gets its own handler, so a level change in any skill spawns a level-up panel.
        for (int i = 0, c = model.GetSkillsCount(); i < c; i++)
        {
            ICommonSkill skill = model.GetSkill(i);
            skill.OnSkillLevelChanged += OnCharacterSkillLevelUp;
        }

        // Looked up by rig bone name before the animation wrapper is built, because the wrapper
        // receives both bones.
        rightHandBone = GetBone("Bip001 R Hand");
        leftHandBone = GetBone("Bip001 L Hand");

        // Cached before InitSprites, which parents every marker and aura to _cachedTransform.
        _cachedTransform = transform;
        _parentTransform = _cachedTransform.parent;
        InitSprites();
        
        _animatedCharacterView = new AnimatedCharacterView(this, model, rightHandBone, leftHandBone, characterType);

        _hpBar = CharacterHpBar.Create(transform);
        // Names are always shown only for enemies with a UID above zero in action mode, and the
        // morale bar is only drawn for enemies in action mode; on the station the name and icon
        // are hidden.
        _hpBar.Init(new HpLabelProperties
        {
            character = model,
            isEnemy = model.IsEnemy,
            alwaysShowName = model.UID > 0 && model.IsEnemy && Game.IsAction,
            hideNameOnStation = Game.IsStation,
            hideIconOnStation = Game.IsStation,
            drawHpBar = Game.IsAction,
            drawMoraleBar = Game.IsAction && Model.IsEnemy
        });
        

        _actionRenderer = GetComponent<LineRenderer>();

        _attackSectorDrawer = new AttackSectorDrawer(
            BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.attackSectorMaterial);
        _attackSectorDrawer.Reserve(3072); // was calculated based on average length of attack path stored in _attackPath

        InitPopumMessagin();

        // Only characters found in the person pool get a tooltip; UpdateCharacterView rewrites its
        // text from _person on each call.
        Person person = Game.personPool.PersonById(model.UID);
        if (person != null)
        {
            _person = person;
            NUToolTip.useBoxCollider = true;
            _toolTip = gameObject.AddComponent<NUToolTip>();
        }

        // In action mode the HP bar starts out in its not-hovered state.
        if (Game.IsAction)
            OnHoverEnd();
    }

    /// <summary>
    /// Builds every balloon style used by this view. The three HP styles share the offset, duration
    /// and speed and differ only in colour and size; speech sits 0.5 higher with a background,
    /// while evasion and money text sit at heights of 2 and 3.
    /// </summary>
    private void InitPopumMessagin()
    {
        var duration = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.poppedUpDamageDuration;

        // 1.25 units above the character's pivot; speech adds 0.5 to this, giving a height of
        // 1.75.
        Vector3 offset = new Vector3(0, 1.25f, 0);

        var negativePopUp = new BaloonViewProperties
        {
            fontSize = DefaultPopUpFontSize,
            offset = offset,
            fontColor = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.defaultDecreaseHPColor,
            outlineColor = Color.white,
            duration = duration,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };
        var positivePopUp = new BaloonViewProperties
        {
            fontSize = DefaultPopUpFontSize,
            offset = offset,
            fontColor = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.defaultIncreaseHPColor,
            outlineColor = Color.white,
            duration = duration,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };

        // The larger font lets a critical hit stand out from an ordinary change in HP.
        var criticalPopUp = new BaloonViewProperties
        {
            fontSize = (int)(DefaultPopUpFontSize * CriticalPopUpHpFontSizeMultiplier),
            offset = offset,
            fontColor = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.defaultCriticalHPColor,
            outlineColor = Color.white,
            duration = duration,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };

        _speechProperties = new BaloonViewProperties
        {
            fontSize = DefaultSpeechFontSize,
            offset = offset + new Vector3(0f, 0.5f, 0f),
            fontColor = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.defaultSpeechColor,
            outlineColor = Color.white,
            duration = DefaultSpeechDuration,
            popUpSpeed = 0.25f,
            drawBackground = true,
            drawShadow = false,
            drawOutline = true
        };

        _evasionProperties = new BaloonViewProperties
        {
            duration = 1f,
            offset = new Vector3(0, 2f, 0),
            fontSize = DefaultPopUpFontSize,
            fontColor = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.defaultSpeechColor,
            outlineColor = Color.white,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };

        _marauderProperties = new BaloonViewProperties
        {
            duration = 1.5f,
            offset = new Vector3(0, 3f, 0),
            fontSize = DefaultPopUpFontSize,
            fontColor = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.defaultStelMoneyColor,
            outlineColor = Color.black,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };

        // Starts from the current Hp, so the first reported change is measured against the value
        // the model has at creation time.
        _popUpHpChange = new HpChangePopUpView(Model.Hp,
            BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.hpDifferenceToPopUp,
            negativePopUp, positivePopUp, criticalPopUp, 0.75f);
    }

    /// <summary>
    /// The actor marker shows only when realtime shadows are off, the caller asks for it and the
    /// character is not riding. SetActive is called only when the wanted state differs from the
    /// current one.
    /// </summary>
    private void HighLight(bool state)
    {
        if (_actorMarker != null)
        {
            var show = !Options.UseRealtimeShadows && state && !Model.IsRider;
            if (_actorMarker.gameObject.activeSelf != show)
                _actorMarker.SetActive(show);
        }
    }

    /// <summary>
    /// Runs the per-frame update. A dying enemy returns early after following its last vehicle; any
    /// other character also updates movement, markers, HP bar, order line, attack sectors, weapon
    /// angle and auras.
    /// </summary>
    public void UpdateCharacterView()
    {
        // A view whose model is missing only logs and skips the whole update.
        if (Model == null)
        {
            UnityEngine.Debug.Log("model of CharacterView " + this.name + " is null");
            return;
        }

        // Runs before the death branch, so the collider radius is still adjusted while a character
        // is dying.
        UpdateDamageableCollider();

        if (_popUpHpChange != null)
            _popUpHpChange.Update(Time.deltaTime);

        // Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
        for (int i = _levelUpControllers.Count - 1; i >= 0; i--)
        {
            LevelUpController levelUpController = _levelUpControllers[i];
            levelUpController.UpdateController(_cachedTransform.position, Time.deltaTime);
            if (levelUpController.IsComplete)
            {
                _levelUpControllers.RemoveAt(i);
                Destroy(levelUpController.gameObject);
            }
        }

        if (_person != null)
        {
            _toolTip.text = _person.LocalizedToolTipText;
            _toolTip.isLocalized = true;
        }
        
        // A dying enemy stays attached to its last parent vehicle and then returns early, which
        // skips movement, markers, the HP bar and the auras for the rest of its death.
        if (Model.IsPreparingToDeath && Model.IsEnemy)
        {
            // Transport ids are followed only while AfterDeathTime is at most 0.6 and the entity
            // is still valid. With id -105 at 0.4 the body follows the horse; at 0.7 the else
            // branch needs an id of zero or more, so the body stays where it is.
            if (_lastParentID <= -100 && Singleton<TransportManager>.instance != null
                                      && Singleton<TransportManager>.instance.EntityIsValid(_lastParentID)
                                      && Model.AfterDeathTime <= 0.6f)
            {
                _parentTransform.position = Singleton<TransportManager>.instance.GetById(_lastParentID).Position;
            }
            else if (_lastParentID >= 0)
            {
                // For a carriage, the model position plus the train shake offset is written, the
                // same sum UpdateMovement uses for living characters.
                Carriage carriage = Singleton<CarriageManager>.instance.GetById(_lastParentID);
                if (carriage != null)
                {
                    Vector3 offset;
                    _parentTransform.position = Model.Position + Singleton<TrainShakeManager>.instance.GetOffsetByPosition(carriage.Position, carriage.Direction, 0f, out offset);
                }
            }
            return;
        }

        UpdateMovement();

        // A drum-boosted enemy shows the boost marker whenever it is not selected. When the boost
        // ends, the marker is hidden again and its type restored.
        if (Model.IsEnemy && Model.IsBoostedbyDrum && !Selected)
        {
            _selectionMarker.SetType(SelectionMarkerType.DrumBoost);
            _selectionMarker.gameObject.SetActive(true);
        }
        else if (Model.IsEnemy && !Selected && _selectionMarker.gameObject.activeSelf)
        {
            _selectionMarker.SetType(GetMarkerType());
            _selectionMarker.gameObject.SetActive(false);
        }


        UpdateHpBar();
        
        // Captured only while alive, so the death branch above keeps the last parent the character
        // had before dying.
        if (Model.Hp > 0)
        {
            _wasConnectedToCarriage = Model.IsConnectedToCarriage;
            _lastParentID = Model.ParentId;
        }
        
        // The order line and attack sectors are shown only for allies in action mode.
        if (Game.IsAction && !Model.IsEnemy)
        {
            if (Game.IsPaused)
            {
                // The planner decides whether this character's current action has a path worth
                // drawing.
                bool drawPath = Singleton<GOAP.Planner>.instance.UpdateActionView(Model);
                if(drawPath)
                {
                    Vector3 selfPos = Model.Position;
                    Vector3 targetPos = Model.Target;
                    Color amountColor = Model.PathColor;
                    if (_actionRenderer != null)
                    {
                        _actionRenderer.SetPosition(0, selfPos + ActionRendererOffset);
                        _actionRenderer.SetPosition(1, targetPos + ActionRendererOffset);
                        // Tiles the line texture about four times per unit of length. A 2.6-unit
                        // line gives (int)10.4 = 10 repeats.
                        _actionRenderer.GetComponent<Renderer>().material.mainTextureScale = new Vector2(((int) ((selfPos - targetPos).magnitude*4)), 1);
                        _actionRenderer.GetComponent<Renderer>().material.color = amountColor;
                        _actionRenderer.enabled = true;
                    }
                }
            }
            else
            {
                // Outside pause the order line is hidden.
                if (_actionRenderer != null)
                    _actionRenderer.enabled = false;
            }                                                                                 

            // Sectors are drawn only for the selected character. When it is not on a carriage,
            // UpdateAttackSector leaves the drawer's sectors untouched before Flush.
            if (_selected)
            {
                UpdateAttackSector();
                _attackSectorDrawer.Flush(Matrix4x4.identity);
            }
        }

         

        // Passes the inverse of the selection, so the actor marker shows on characters that are
        // not selected and gives way to the selection marker on the selected one.
        HighLight(!_selected);

        if (rangedWeaponView != null && !Model.IsRider)
        {
            Transform weaponHandBone = rangedWeaponView.currentWeaponHand == EWeaponHand.Right ? rightHandBone : leftHandBone;
            if (weaponHandBone != null)
            {
                // Only a left-hand ranged weapon gets this angle fix, subtracting
                // zAngleRotationOffset from the hand's Z angle; a right-hand weapon keeps the pose
                // it inherits from its bone.
                if (weaponHandBone == leftHandBone)
                    rangedWeaponView.transform.eulerAngles = new Vector3(weaponHandBone.eulerAngles.x, 
                        weaponHandBone.eulerAngles.y,
                        weaponHandBone.eulerAngles.z - rangedWeaponView.zAngleRotationOffset);
            }
        }

        // Auras
        bool auraStateChanged = false;
        // One-shot abilities never switch the ability aura; for other abilities a change in
        // activation is recorded.
        if (Model.MainAbility != null && _isAbilityAuraState != Model.MainAbility.IsAbilityActive && !Model.MainAbility.IsOneShotAbility)
        {
            _isAbilityAuraState = Model.MainAbility.IsAbilityActive;
            auraStateChanged = true;
        }
        // While the ability aura is on, the booster flags are not read again and keep their last
        // values.
        if (_isAbilityAuraState == false)
        {
            if (Model.IsEnemy)
            {
                if (_isEnemyBoostPointAuraState != Model.IsBoosted)
                {
                    _isEnemyBoostPointAuraState = Model.IsBoosted;
                    auraStateChanged = true;
                }
            }
            else
            {
                if (_isNegativeAuraState != Model.HasBadBooster)
                {
                    _isNegativeAuraState = Model.HasBadBooster;
                    auraStateChanged = true;
                }
                if (_isPositiveAuraState != Model.HasGoodBooster)
                {
                    _isPositiveAuraState = Model.HasGoodBooster;
                    auraStateChanged = true;
                }
            }
        }
        // All four auras are set together, and only on a frame where some flag changed.
        if (auraStateChanged)
        {
            _positiveAura.SetActive(_isPositiveAuraState);
            _enemyBoostPointAura.SetActive(_isEnemyBoostPointAuraState);
            _abilityAura.SetActive(_isAbilityAuraState);
            _negativeAura.SetActive(_isNegativeAuraState);
        }
    }

    /// <summary>
    /// Moves the parent transform to the model position plus any train shake offset, and turns it
    /// to face the model's direction or, for a rider, the horse's direction.
    /// </summary>
    private void UpdateMovement()
    {
        Vector3 position = Model.Position;

        if (Model.IsConnectedToCarriage)
        {
            Carriage carriage = Singleton<CarriageManager>.instance.GetById(Model.ParentId);

            if (carriage != null && Singleton<TrainShakeManager>.instance != null)
            {
                Vector3 offset;
                position = Model.Position + Singleton<TrainShakeManager>.instance.GetOffsetByPosition(carriage.Position, carriage.Direction, 0f, out offset);
            }
        }

        // The transform is written only when the position changed by an amount MathHelper does not
        // treat as zero. Outside pause the order line is also collapsed onto the new position.
        if (MathHelper.IsFloatNotNull((_previousPosition - position).sqrMagnitude))
        {
            _parentTransform.localPosition = _previousPosition = position;
            if (!Game.IsPaused && _actionRenderer != null)
            {
                _actionRenderer.SetPosition(0, position);
                _actionRenderer.SetPosition(1, position);
            }
        }

        // Flattened to the ground plane so the character only turns about the vertical axis.
        var direction = Model.Direction;
        direction.y = 0;
        direction.Normalize();

        if (Model.IsRider)
        {
            var horse = Singleton<TransportManager>.instance.GetById(Model.ParentId);
            var horseOrientation = horse.Direction;
            // A horse with a zero direction leaves the character's own direction in use.
            if (horseOrientation.sqrMagnitude > 0f)
                direction = horse.Direction;

            // Debug text for riders is shown in the HP bar when the debug flag is set; non-riders
            // get an empty string so no stale text remains.
            if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.drawRiderDebugInfo)
                _hpBar.SetRiderState(
                    horse.fsm.GetStateId() +
                    "\nGunfight time : " + horse.fsm.TimeInState + " of " + horse.gunfightTime +
                    "\nSpeed: " + horse.Speed.ToString("F0") + " / " + horse.MaxSpeed.ToString("F0") +
                    "\nMorale: " + Model.RelativeMorale.ToString("F1") + " Need to jump :" +
                    Model.GetRelativeMoraleToJumpIn(horse.OriginalSpeed, horse.MaxSpeed).ToString("F1") +
                    "\n jump state: " + horse._jumpInPhase + "\n enableEntering: " + Model.EnableTrainEntering);
        }
        else
        {
            if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.drawRiderDebugInfo)
                _hpBar.SetRiderState(string.Empty);
        }
        
        // A zero vector gives no usable look rotation, so the previous rotation is kept.
        if (Vector3.SqrMagnitude(direction) > 0f)
            _parentTransform.rotation = Quaternion.LookRotation(direction);
    }

    /// <summary>
    /// Sends relative HP, morale, a weapon cooldown and the warning state to the HP bar. The
    /// cooldown is 1 unless either weapon state is reloading.
    /// </summary>
    private void UpdateHpBar()
    {
        if (_hpBar != null)
        {
            var cooldown = 1.0f;
            Weapon weapon = Model.GetWeaponByType(EWeapon.PrimaryWeapon);

            // сделал дорогую проверку, чтобы меньше мигал hp бар при автоматической стрельбе
            if (weapon != null)
            {
                var state = Model.PrimaryState;
                if(state == weapon.ReloadState || Model.SecondaryState == weapon.ReloadState)
                {
                    // During a reload the cooldown is ReloadTime / BaseReloadTime; with 1.5 and 3
                    // that is 0.5. A ReloadTime of zero or less gives 1.
                    cooldown = weapon.ReloadTime <= 0f ? 1.0f : weapon.ReloadTime / weapon.BaseReloadTime;
                }
            }
            _hpBar.UpdateValues(Model.RelativeHp, Model.RelativeMorale, cooldown, Model.WarningState);
        }
    }

    /// <summary>
    /// The radius at this moment becomes the base that UpdateDamageableCollider scales from and
    /// restores.
    /// </summary>
    public void IniDamagebleCollider(CapsuleCollider dmgColldier)
    {
        damageableCollider = dmgColldier;
        _baseDamageableRadius = damageableCollider.radius;
    }

    /// <summary>
    /// Enemies that are not on a carriage get a radius between the base and the base times
    /// maxColliderScaleFactor, chosen by HitColliderScaleFactor. With base 0.5, factor 2 and scale
    /// 0.5 the radius is 0.75; Mathf.Lerp clamps the scale to 0..1. Any other character is reset to
    /// the base, written only when it differs.
    /// </summary>
    private void UpdateDamageableCollider()
    {
        if (damageableCollider != null && Model != null)
        {
            if (Model.IsEnemy && !Model.IsConnectedToCarriage)
            {
                var maxRadius = _baseDamageableRadius * BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.maxColliderScaleFactor;
                damageableCollider.radius = Mathf.Lerp(_baseDamageableRadius, maxRadius, Model.HitColliderScaleFactor);
            }
            else if (MathHelper.AreFloatsNotEqual(damageableCollider.radius, _baseDamageableRadius))
            {
                damageableCollider.radius = _baseDamageableRadius;
            }
        }
    }


    /// <summary>
    /// Moves a weapon's parent object onto the given hand bone, doing nothing when the weapon is
    /// already in that hand. Any weapon other than PrimaryWeapon uses the melee view, and the
    /// left-hand case needs the weapon transform to have at least one child.
    /// </summary>
    public void SwitchWeapon(EWeapon weapon, EWeaponHand weaponHand)
    {
        var bone = weaponHand == EWeaponHand.Right ? rightHandBone : leftHandBone;
        WeaponView view = weapon == EWeapon.PrimaryWeapon ? rangedWeaponView : meleeWeaponView;
        if (view.currentWeaponHand != weaponHand)
        {
            switch (weaponHand)
            {
                case EWeaponHand.Left:
                    // The left hand holds the weapon mirrored: the first child's Y offset is
                    // flipped and the parent is turned 180 degrees about X.
                    view.transform.parent.SetParent(bone);
                    //переворачиваем штык
                    var bayonet = view.transform.GetChild(0);
                    var bayonetPosition = bayonet.localPosition;
                    bayonetPosition.y = -bayonetPosition.y;
                    bayonet.localPosition = bayonetPosition;
                    //поворачиваем штык цепочки
                    Quaternion newQuaternionRotation = Quaternion.AngleAxis(180, Vector3.right);
                    view.transform.parent.localRotation = newQuaternionRotation;
                    //устанавливаем в новую позицию
                    view.transform.parent.localPosition = Vector3.zero;
                    break;
                // The right hand uses the weapon's own pose, so the parent is reset to zero offset
                // and no rotation.
                case EWeaponHand.Right:
                    view.transform.parent.SetParent(bone);
                    view.transform.parent.localPosition = Vector3.zero;
                    view.transform.parent.localRotation = Quaternion.identity;
                    
                    break;
            }
            // Recorded so repeated calls for the same hand are skipped and UpdateCharacterView
            // knows which bone holds the ranged weapon.
            view.currentWeaponHand = weaponHand;
        }
    }

    /// <summary>
    /// Drives the animation wrapper after every Update has run; it needs InitView to have created
    /// the wrapper.
    /// </summary>
    public void LateUpdate()
    {
        _animatedCharacterView.Update(Time.deltaTime, drawStateChange);
    }

    /// <summary>
    /// Creates the actor and selection markers and the four auras as children of the character, all
    /// hidden at first.
    /// </summary>
    private void InitSprites()
    {
        _actorMarker = Instantiate(Preloader.LoadGameObject(ActorMarkerPrefabPath, false));
        _actorMarker.transform.parent = _cachedTransform;
        // The actor marker sits 0.03 and the selection marker 0.05 above the pivot, keeping them
        // at slightly different heights.
        _actorMarker.transform.localPosition = new Vector3(0, 0.03f, 0);
        _actorMarker.transform.localScale *= hightlightMarkerScale;

        _selectionMarker = Instantiate(Preloader.LoadGameObject(SelectionMarkerPrefabPath, false)).GetComponent<SelectionMarkerView>();
        _selectionMarker.transform.parent = _cachedTransform;
        _selectionMarker.transform.localPosition = new Vector3(0, 0.05f, 0);
        _selectionMarker.transform.localScale = Vector3.one * 1.3f;
        _selectionMarker.SetType(GetMarkerType());
        _selectionMarker.gameObject.SetActive(false);

        MeshRenderer[] actorMarkerRenderers = _actorMarker.transform.GetComponentsInChildren<MeshRenderer>(true);
        if (actorMarkerRenderers != null)
        {
            // Only the first material of the first renderer found is tinted with
            // highlightMarkerColor.
            var material = actorMarkerRenderers[0].materials[0];
            material.color = highlightMarkerColor;
        }

        _actorMarker.SetActive(false);

        _positiveAura = CreateAura(BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.positiveAuraUri);
        _negativeAura = CreateAura(BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.negativeAuraUri);
        _abilityAura = CreateAura(BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.abilityAuraUri);
        _enemyBoostPointAura = CreateAura(BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.enemyBoostPointAuraUri);
    }

    /// <summary>
    /// Instantiates the aura prefab at the given path, parents it to the character and leaves it
    /// hidden until UpdateCharacterView turns it on.
    /// </summary>
    private GameObject CreateAura(string uri)
    {
        GameObject aura = Instantiate(Preloader.LoadGameObject(uri, false));
        if (aura != null)
        {
            aura.transform.parent = _cachedTransform;
            aura.SetActive(false);
        }
        return aura;
    }

    /// <summary>
    /// Enemy riders are checked before other enemies; every non-enemy gets the ally marker.
    /// </summary>
    private SelectionMarkerType GetMarkerType()
    {
        if (Model.IsEnemy && Model.IsRider) return SelectionMarkerType.EnemyHorseSelectionMarker;
        if (Model.IsEnemy) return SelectionMarkerType.EnemySelectionMarker;
        return SelectionMarkerType.AllySelectionMarker;
    }

    /// <summary>
    /// HP pop-ups appear only when damage numbers are switched on.
    /// </summary>
    private void OnHpChanged(float newHp, bool isCritical)
    {
        if (_popUpHpChange != null && Game.showDamageNumbers)
            _popUpHpChange.OnHpChanged(newHp, _cachedTransform, isCritical);
    }
    
    /// <summary>
    /// Plays the level-up sound and spawns a panel at the model's position under the balloon root.
    /// The scale is reset to one after reparenting, and the controller is added to the list that
    /// UpdateCharacterView advances.
    /// </summary>
    private void OnCharacterSkillLevelUp(int skillLevel, ESkillKind skillKind)
    {
        Game.soundManager.PlayUISound(ESoundUI.LevelUp);

        var levelBalloonObj = Instantiate(Preloader.LoadGameObject(LevelUpPanelPath, false), Model.Position, Quaternion.identity);
        levelBalloonObj.transform.SetParent(UIManager.instance.NUBalloonRoot);
        levelBalloonObj.transform.localScale = Vector3.one;
        
        LevelUpController levelUpController = levelBalloonObj.gameObject.AddComponent<LevelUpController>();
        levelUpController.Init(skillLevel, skillKind);
        _levelUpControllers.Add(levelUpController);
    }

    private void OnCharacterLevelUp()
    {
    }

    /// <summary>
    /// Unlike the other balloons, speech is not gated by showDamageNumbers, and the duration comes
    /// from the caller.
    /// </summary>
    public void Say(string text, float time) 
    {
        var balloon = UIManager.instance.BaloonManager.GetBalloon();
        var properties = _speechProperties;
        properties.duration = time;
        balloon.Show(_cachedTransform, text, properties);
    }

    private void OnEvadeProjectile()
    {
        if (Game.showDamageNumbers)
        {
            var balloon = UIManager.instance.BaloonManager.GetBalloon();
            var properties = _evasionProperties;
            
            // "Wow" is the fallback when no evasion phrases are configured; Random.Range with int
            // bounds excludes the upper bound, so any index is valid.
            var rand = SystemClassExtension.Localize("Wow", ELCategory.Balloon);
            if (_evasionWords.Count > 0)
                rand = SystemClassExtension.Localize(_evasionWords[UnityEngine.Random.Range(0, _evasionWords.Count)], ELCategory.Balloon);

            balloon.Show(_cachedTransform, rand, properties);
        }
    }

    private void OnStealMoney(float money)
    {
        if (Game.showDamageNumbers)
        {
            var balloon = UIManager.instance.BaloonManager.GetBalloon();
            // The amount uses default float formatting, so 12.5 shows as "+ $12.5".
            var text = "+ $" + money;

            balloon.Show(_cachedTransform, text, _marauderProperties);
        }
    }

    /// <summary>
    /// This and the refusal messages that follow share one pattern: when damage numbers are on, a
    /// localized line is shown in the speech style above the character.
    /// </summary>
    public void OnCantHeal()
    {
        if (Game.showDamageNumbers)
        {
            var balloon = UIManager.instance.BaloonManager.GetBalloon();
            var text = SystemClassExtension.Localize("Won't do this! I don't have Heal skill.", ELCategory.Balloon);

            balloon.Show(_cachedTransform, text, _speechProperties);
        }
    }

    public void OnNotEnoughtMedKit()
    {
        if (Game.showDamageNumbers)
        {
            var balloon = UIManager.instance.BaloonManager.GetBalloon();
            var text = SystemClassExtension.Localize("I can't heal patient because I don't have medical kit!", ELCategory.Balloon);

            balloon.Show(_cachedTransform, text, _speechProperties);
        }
    }

    public void OnNotEnoughtRepKit()
    {
        if (Game.showDamageNumbers)
        {
            var balloon = UIManager.instance.BaloonManager.GetBalloon();
            var text = SystemClassExtension.Localize("I can't repair this thing because I don't have repair kit!", ELCategory.Balloon);

            balloon.Show(_cachedTransform, text, _speechProperties);
        }
    }

    public void OnCantFix()
    {
        if (Game.showDamageNumbers)
        {
            var balloon = UIManager.instance.BaloonManager.GetBalloon();
            var text = SystemClassExtension.Localize("Won't do this! I don't have Fix skill.", ELCategory.Balloon);

            balloon.Show(_cachedTransform, text, _speechProperties);
        }
    }

    public void OnCantRangeAttack()
    {
        if (Game.showDamageNumbers)
        {
            var balloon = UIManager.instance.BaloonManager.GetBalloon();
            var text = SystemClassExtension.Localize("Won't do this! I don't have range weapon.", ELCategory.Balloon);

            balloon.Show(_cachedTransform, text, _speechProperties);
        }
    }

    public void OnCantMeleeAttack()
    {
        if (Game.showDamageNumbers)
        {
            var balloon = UIManager.instance.BaloonManager.GetBalloon();
            var text = SystemClassExtension.Localize("Won't do this! I don't have melee weapon.", ELCategory.Balloon);

            balloon.Show(_cachedTransform, text, _speechProperties);
        }
    }

    public void OnEnemyNotEntrained()
    {
        if (Game.showDamageNumbers)
        {
            var balloon = UIManager.instance.BaloonManager.GetBalloon();
            var text = SystemClassExtension.Localize("Won't do this! Enemy is not in train!", ELCategory.Balloon);

            balloon.Show(_cachedTransform, text, _speechProperties);
        }
    }

    /// <summary>
    /// When the character is on a carriage, the drawer is cleared and one sector is added for each
    /// entry, all from the same position 0.2 units up and the same direction and range.
    /// </summary>
    private void UpdateAttackSector()
    {
        if (_attackSectorDrawer == null)
            return;

        if(Model.IsConnectedToCarriage)
        {        
            AttackSectorData attackSectorData = Model.GetAttackSectorData();
        
            _attackSectorDrawer.Clear();
            for (int i = 0; i < attackSectorData.attackSectors.Length; i++)
            {            
                _attackSectorDrawer.AddSector(attackSectorData.position + new Vector3(0f, 0.2f, 0f), attackSectorData.direction, attackSectorData.range, attackSectorData.attackSectors[i]);
            }
        }
    }

    public void ResetAttackSector()
    {
    }

    /// <summary>
    /// First teardown stage; OnDestroyUIInternal runs it itself if this never happened.
    /// </summary>
    protected override void OnPrepareDestroyInternal()
    {
        DestroyUIPartial();
    }

    /// <summary>
    /// Undoes InitView's skill and speech subscriptions and the marker registration, hides the HP
    /// bar, and disables colliders. Setting Selected to false also hides the marker and notifies
    /// the animation wrapper.
    /// </summary>
    private void DestroyUIPartial()
    {
        for (int i = 0, c = Model.GetSkillsCount(); i < c; i++)
        {
            ICommonSkill skill = Model.GetSkill(i);
            skill.OnSkillLevelChanged -= OnCharacterSkillLevelUp;
        }

        Model.OnSay -= Say;
        Selected = false;
        OffscreenMarkerManager.Instance.Unregistermarker(Model);
        if (_hpBar != null)
        {
            _hpBar.Visible = false;
        }
        this.SetComponentState<Collider>(false);
        _partialDestroyed = true;
    }

    /// <summary>
    /// Final teardown: releases the view from the manager, runs the first stage if needed, and then
    /// destroys the level-up panels, the pop-up view, the animation wrapper's state and the HP bar.
    /// </summary>
    protected override void OnDestroyUIInternal()
    {
        CharacterViewManager.Instance.ReleaseCharacterView(this);

        if (!_partialDestroyed)
        {
            DestroyUIPartial();
        }

        // Entries may already have been destroyed by Unity, so each is null-checked before its
        // object is destroyed.
        for (int i = 0, c = _levelUpControllers.Count; i < c; i++)
        {
            LevelUpController levelUpController = _levelUpControllers[i];
            if (levelUpController != null)
            {
                Destroy(levelUpController.gameObject);
            }
        }
        _levelUpControllers.Clear();

        if (_popUpHpChange != null)
        {
            _popUpHpChange.Destroy();
            _popUpHpChange = null;
        }

        if(_animatedCharacterView != null)
        {
            _animatedCharacterView.OnDestroy();
        }

        if (_hpBar != null)
        {
            Destroy(_hpBar.gameObject);
            _hpBar = null;
        }
        if (_popUpHpChange != null)
        {
            _popUpHpChange.Destroy();
            _popUpHpChange = null;
        }

        // _cachedTransform is set only in InitView, so colliders are destroyed only when
        // initialisation has run.
        if (_cachedTransform != null)
        {
            this.DestroyColliders<Collider>();
        }
    }

    public struct SkillLevelUpInfo
    {
        public ESkillKind skillKind;
        [NonLocalizable]
        public string skillSprite;
        public int level;
    }
}
