/*
 * Shows one train carriage in the scene and keeps it in step with its Carriage model. InitView
 * subscribes to the model's HP, fix point, fire, item and disconnect events and to each upgrade's
 * OnUpgrade. It also builds the HP bar, pop-ups, particles, grid marker and renderer list, and it
 * must run before LateUpdate can follow the model. OnDisconnectView removes the subscriptions and
 * paints the renderers in the death colour. OnDestroyUIInternal releases the pop-ups and grid
 * marker and then calls OnDisconnectView, so teardown unsubscribes even when no disconnect event
 * came.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#region Carriage
/// <summary>
/// Скрипт прикрепляется к префабам <see cref="Carriage"/>.<br/>
/// Содержит впомогательные методы, используемые на этапе создания объекта во вьюхе,
/// а также отвечающие за поджигание определённых объектов. В общем, своё кол-во
/// "волшебства" присутствует.
/// </summary>
public class CarriageView : BaseView<Carriage, CarriageContext>
{
    private const int DefaultPopUpHpFontSize = 80;
    private const float CriticalPopUpHpFontSizeMultiplier = 1.5f;

    private Transform[] _wheelContactPoints;
    private float _spawnRoadSparksTime;
    private float _spawnDustTime;
    private AnimatedCarriageView _animatedCarriageView;
    private ParticleControllerView _particleControllerView;

    public GameObject particlePrefab;

    public GameObject[] wallsGameObjects;

    public GameObject[] floorGameObjects;

    public BoxCollider[] windowsGameObjects;

    public FixSlot[] carriageElementSlots;

    public GameObject gridRoot;

    private CarriageHPBar _hpLabel;
    private Transform _parentTransform;
    private Transform _transform;
    /// <summary>
    /// _previousPosition and _previousDirection hold the last values written to the transforms, so
    /// LateUpdate touches a transform only when the model has moved or turned.
    /// </summary>
    private Vector3 _previousPosition = Vector3.zero;
    private Vector3 _previousDirection;
    private float _lastHP;
    private float _inertion;
    /// <summary>
    /// Sized from SpecialModifiersTrain.Context.inertionSteps when InitView runs, and null before
    /// that.
    /// </summary>
    private float[] _inertionValues;
    private long _counter;
    private bool _needInitRenderers;
    /// <summary>
    /// Mesh and skinned mesh renderers under the carriage, minus grid marker ones; UpdateColors and
    /// OnDisconnectView recolour these.
    /// </summary>
    private List<Renderer> _rendererList;
    private CarriageUpgradesViewHolder _upgradeViewsHolder;
    private HpChangePopUpView _popUpHpChange;
    private GridMarker _gridMarker;

    private bool drawDebug;

    public CarriageView()
    {
    }

    private void Awake()
    {
        // Optional component: when it is absent, InitView and OnDisconnectView skip all upgrade
        // subscriptions and upgrade view updates.
        _upgradeViewsHolder = GetComponent<CarriageUpgradesViewHolder>();
    }

    public override void InitView(Carriage carriage, CarriageContext context)
    {
        base.InitView(carriage, context);

        // Every subscription made here is removed in OnDisconnectView; otherwise the model's
        // delegates would keep a reference to this view and keep calling it after teardown.
        carriage.OnHpChanged += OnHpChanged;
        carriage.OnSpawnFixPoint += OnSpawnFixPoint;
        carriage.OnSpawnFire += OnSpawnFire;
        carriage.OnShowItemViews += OnShowItemViews;
        carriage.OnDisconnectedFromTrain += OnDisconnectView;

        if (_upgradeViewsHolder != null)
        {
            // Each upgrade forwards its OnUpgrade to the holder, and the holder is then given the
            // whole model once, so it starts from the current upgrades instead of waiting for an
            // event.
            var upgrades = carriage.enumeratedUpgrades;
            for (int i = 0, iMax = upgrades.Count; i < iMax; i++)
            {
                var upgrade = upgrades[i];
                upgrade.OnUpgrade += _upgradeViewsHolder.OnCarriageUpgrade;
            }

            _upgradeViewsHolder.UpdateCarriageUpgrades(Model);
        }

        _gridMarker = new GridMarker(carriage.Grid, gameObject);

        // Renderers are gathered before the Windows child is destroyed below, so its renderers
        // enter the list and later compare equal to null under Unity's equality; the loops over
        // the list skip those.
        InitRenderers();
        // Starting value for the change test in LateUpdate: a model direction of exactly (1,0,0)
        // is not applied until it changes.
        _previousDirection = new Vector3(1f, 0f, 0f);
        _inertionValues = new float[SpecialModifiersTrain.Context.inertionSteps];
        _animatedCarriageView = new AnimatedCarriageView(transform, Model);

        if (Model.Tender == null || Model.Tender != null && Model.Engine != null)
        {
            // The bar starts at the model's current relative HP and is refreshed from OnHpChanged
            // afterwards.
            _hpLabel = CarriageHPBar.Create(transform);
            _hpLabel.SetHP(Model.RelativeHp);
        }

        _transform = transform;
        _parentTransform = _transform.parent;

        var windowsTransform = transform.FindChild("Windows");
        if (windowsTransform != null)
        {
            // Unity's Destroy only takes effect at the end of the frame, so unparenting first
            // takes Windows out of this hierarchy at once and the child search for wheel bones
            // below cannot find anything inside it.
            windowsTransform.parent = null;
            Destroy(windowsTransform.gameObject);
        }

        if (particlePrefab != null)
        {
            var particle = Instantiate(particlePrefab);
            particle.transform.parent = transform;
            particle.transform.localPosition = Vector3.zero;
            _particleControllerView = particle.GetComponent<ParticleControllerView>();
            _particleControllerView.Init(carriage, _animatedCarriageView);
        }

        // Child transforms looked up by the name prefix WheelContactBone_.
        _wheelContactPoints = transform.GetTransformsInChildren("WheelContactBone_");

        // All three pop-up styles rise from (0,1,0) relative to the carriage and differ only in
        // colour and font size.
        var damagePopUpPosition = new Vector3(0f, 1f, 0f);
        var poppedUpDamageDuration = SpecialModifiersCharacter.Context.poppedUpDamageDuration;

        var structureDefaultDamagePopUpProperties = new BaloonViewProperties
        {
            fontSize = DefaultPopUpHpFontSize,
            offset = damagePopUpPosition,
            fontColor = SpecialModifiersGUI.Context.defaultStructureDecreaseHPColor,
            outlineColor = Color.white,
            duration = poppedUpDamageDuration,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };

        var structureDefaultHealPopUpProperties = new BaloonViewProperties
        {
            fontSize = DefaultPopUpHpFontSize,
            offset = damagePopUpPosition,
            fontColor = SpecialModifiersGUI.Context.defaultIncreaseHPColor,
            outlineColor = Color.white,
            duration = poppedUpDamageDuration,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };

        // Critical pop-ups are larger: (int)(1.5 * 80) = 120.
        var structureCriticalDamagePopUpProperties = new BaloonViewProperties
        {
            fontSize = (int) (CriticalPopUpHpFontSizeMultiplier * DefaultPopUpHpFontSize),
            offset = damagePopUpPosition,
            fontColor = SpecialModifiersGUI.Context.defaultStructureCriticalDecreaseHPColor,
            outlineColor = Color.white,
            duration = poppedUpDamageDuration,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };

        // The helper gets the starting HP, the HP difference threshold from the character context,
        // and the damage, heal and critical styles.
        _popUpHpChange = new HpChangePopUpView(Model.Hp, SpecialModifiersCharacter.Context.hpDifferenceToPopUp,
            structureDefaultDamagePopUpProperties, structureDefaultHealPopUpProperties,
            structureCriticalDamagePopUpProperties);
    }

    public void InitRenderers()
    {
        // A new list is built on each call, so calling it again after the children change replaces
        // the old contents.
        _rendererList = new List<Renderer>();

        var meshRenderers = transform.GetComponentsInChildren<MeshRenderer>(true);
        var skinnedMeshRenderers = transform.GetComponentsInChildren<SkinnedMeshRenderer>(true);

        // Passing true includes inactive children, so hidden parts are recoloured too.
        _rendererList.AddRange(skinnedMeshRenderers);
        _rendererList.AddRange(meshRenderers);

        if (_rendererList.Count > 0)
        {
            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet.
            for (int i = _rendererList.Count - 1; i >= 0; i--)
            {
                var renderer = _rendererList[i];
                // In Unity, reading material gives the renderer its own material instance, so
                // later colour writes affect only this carriage; renderers whose material name
                // contains GridMarker are dropped and never recoloured.
                if (renderer.material.name.Contains("GridMarker"))
                {
                    _rendererList.RemoveAt(i);
                }
            }
        }

        _needInitRenderers = false;
    }

    private void UpdateColors(float percentHp)
    {
        foreach (var renderer in _rendererList)
        {
            if (renderer == null) continue;

            // Bands are tested from the top: 0.8 gives fullHpColor, 0.6 gives hp75Color, 0.3 and
            // exactly 0.25 give hp50Color, and 0.1 gives hp25Color.
            if (percentHp >= 0.75f)
            {
                renderer.material.color = SpecialModifiersTrain.Context.fullHpColor;
                continue;
            }

            if (percentHp >= 0.5f)
            {
                renderer.material.color = SpecialModifiersTrain.Context.hp75Color;
                continue;
            }

            if (percentHp >= 0.25f)
            {
                renderer.material.color = SpecialModifiersTrain.Context.hp50Color;
                continue;
            }

            if (percentHp <= 0.25f)
            {
                renderer.material.color = SpecialModifiersTrain.Context.hp25Color;
            }
        }
    }

    protected void LateUpdate()
    {
        if (_animatedCarriageView != null)
        {
            // The animated view advances before the transforms below are written.
            _animatedCarriageView.Update(Time.deltaTime);
        }

        // Follows the model as the station's carriage view does: the holder takes the position, the view the direction.
        if (_parentTransform != null && MathHelper.IsFloatNotNull((_previousPosition - Model.Position).sqrMagnitude))
            _parentTransform.position = _previousPosition = Model.Position;
        if (_transform != null && MathHelper.IsFloatNotNull((_previousDirection - Model.Direction).sqrMagnitude))
        {
            _previousDirection = Model.Direction;
            // The model direction is turned a quarter turn about the vertical axis: (1,0,0)
            // becomes forward (0,0,1), and (0,0,1) becomes (-1,0,0).
            _transform.forward = new Vector3(-_previousDirection.z, _previousDirection.y, _previousDirection.x);
        }
    }

    protected void OnDrawGizmos()
    {
        // Unity calls this only in the editor, and it draws nothing until InitView has set a
        // model.
        if (Model == null) return;

        var cells = Model.Grid.Cells;

        foreach (var cell in cells)
        {
            Gizmos.color = cell.IsOccupiedByCharacter()
                ? new Color(1f, 0f, 0f, 0.3f)
                : new Color(0f, 1f, 0f, 0.3f);

            // The gizmo matrix places and turns each cell, so the cube is drawn at the local
            // origin as a flat 1 by 1 tile 0.1 high; red means a character occupies the cell and
            // green means it is free.
            Gizmos.matrix = Matrix4x4.TRS(cell.Position, Quaternion.LookRotation(cell.Direction), Vector3.one);
            Gizmos.DrawCube(Vector3.zero, new Vector3(1f, 0.1f, 1f));
        }
    }

    private void OnHpChanged(float newHp, bool isCritical)
    {
        // A carriage with a Tender and no Engine gets no bar, so the bar is updated only if it exists.
        if (_hpLabel != null)
            _hpLabel.SetHP(Model.RelativeHp);

        // The flag is read on every HP change, so switching Game.showDamageNumbers takes effect on
        // the next change.
        if (_popUpHpChange != null)
        {
            if (Game.showDamageNumbers)
                //pop up the damage numbers
                _popUpHpChange.OnHpChanged(newHp, transform, isCritical);
        }
    }

    private void OnSpawnFire(Fire fire)
    {
        FireView fireView;
        FireController fireController;
        // The factory builds the fire's view and controller, and the view's parent object is then
        // attached to this carriage so the fire moves with it.
        Fire.Factory.Instance.CreateViewController(fire, out fireView, out fireController, true, 0, null);
        fireView.transform.parent.parent = transform;
    }

    /// <summary>
    /// Вызывается <see cref="Model"/>, когда нужно создать точку ремонта.
    /// </summary>
    /// <param name="fixPoint">Точка, для которой создаётся вьюха.</param>
    /// <param name="localPosition">Локальная позиция, используемая при <paramref name="forceLocalPosition"/>.</param>
    /// <param name="forceLocalPosition">Задать позицию в локальных координатах</param>
    public void OnSpawnFixPoint(FixPoint fixPoint, Vector3 localPosition, bool forceLocalPosition = false)
    {
        FixPointView fixPointView;
        FixPointController fixPointController;
        FixPoint.Factory.Instance.CreateViewController(fixPoint, out fixPointView, out fixPointController, true, 0, null);
        if (forceLocalPosition)
        {
            // With forceLocalPosition, the view is attached to this carriage first, so the
            // position is relative to this carriage.
            fixPointView.transform.parent.parent = transform;
            fixPointView.transform.parent.localPosition = localPosition;
        }
        else
        {
            // Without forceLocalPosition, the world position comes from the model and is set
            // before reparenting; Unity's parent setter keeps world position, so the point stays
            // where the model puts it.
            fixPointView.transform.parent.position = fixPoint.Position;
        }

        // Runs in both branches; in the forced branch it repeats the parent assignment made above.
        fixPointView.transform.parent.parent = transform;
    }

    public void OnShowItemViews(bool show)
    {
        // Turrets and big turrets are taken out of the id list, so only other item types get views
        // spawned or dismissed here; the backward loop keeps RemoveAt from skipping entries.
        var items = Game.itemManager.ItemsInCarriage(Model);
        if (items.Count > 0)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var item = Game.itemManager.ItemById(items[i]);
                if (item.Type == EItemType.BigTurret || item.Type == EItemType.Turret)
                {
                    items.RemoveAt(i);
                }
            }
        }
        
        if (show)
        {
            Game.itemManager.SpawnViewsForItems(items, transform);
        }
        else
        {
            Game.itemManager.DismissViewsForItems(items);
        }
    }

    protected override void OnDestroyView()
    {
        // Item views are dismissed before the animated view and the base teardown run.
        OnShowItemViews(false);
        if (_animatedCarriageView != null)
        {
            _animatedCarriageView.Destroy();
        }

        base.OnDestroyView();
    }

    public void OnDisconnectView()
    {
        // When the carriage leaving is the player's locomotive, the camera is sent to its last
        // position.
        if (Train.userTrain != null && Model == Train.userTrain.Locomotive)
        {
            //pull camera to the last place the locomotive was
            CameraManager.CameraLocomotion.SetTarget(Model.Position);
        }

        Model.OnHpChanged -= OnHpChanged;
        Model.OnSpawnFixPoint -= OnSpawnFixPoint;
        Model.OnSpawnFire -= OnSpawnFire;
        Model.OnShowItemViews -= OnShowItemViews;
        if (Model.OnDisconnectedFromTrain != null)
            Model.OnDisconnectedFromTrain -= OnDisconnectView;

        if (_upgradeViewsHolder != null)
        {
            var upgrades = Model.enumeratedUpgrades;
            for (int i = 0, iMax = upgrades.Count; i < iMax; i++)
            {
                var upgrade = upgrades[i];
                upgrade.OnUpgrade -= _upgradeViewsHolder.OnCarriageUpgrade;
            }
        }

        // Every renderer that still exists takes the death colour, overriding whatever HP band
        // colour it had.
        foreach (var renderer in _rendererList)
        {
            if (renderer != null)
            {
                renderer.material.color = SpecialModifiersTrain.Context.deathHPColor;
            }
        }

        if (_hpLabel != null)
        {
            Destroy(_hpLabel);
        }

        this.DestroyColliders<Collider>();
        if (Model.PrimaryState == BaseState.Factory.Death)
        {
            // Only a carriage in the Death state gets explosions. The int overload of Random.Range
            // excludes its upper bound, giving 4 to 8 smoke bursts. Each burst sits within ±4 on
            // local x and ±2 on local z, turned by the carriage rotation; for example, offset
            // (3,0,-1) lands 3 units along the carriage's x and 1 unit back along its z.
            int amount = UnityEngine.Random.Range(4, 9);
            for (int i = 0; i < amount; i++)
            {
                var pos = new Vector3(UnityEngine.Random.Range(-4f, 4f), 0f, UnityEngine.Random.Range(-2f, 2f));
                Singleton<ParticlePool>.instance.Play("Database/System/Particles/WFXM_ExplosiveSmokeGround",
                    transform.position + transform.rotation * pos, UnityEngine.Random.rotation);
            }
        }
    }

    protected override void OnDestroyUIInternal()
    {
        // Pop-ups and the grid marker are released and nulled, so a second call does nothing for
        // them.
        if (_popUpHpChange != null)
        {
            _popUpHpChange.Destroy();
            _popUpHpChange = null;
        }

        if (_gridMarker != null)
        {
            _gridMarker.OnGridDestroy(Model.Grid);
            _gridMarker = null;
        }

        // Removing a delegate handler that is no longer attached leaves the delegate unchanged, so
        // the unsubscriptions inside are harmless when a disconnect already ran them.
        OnDisconnectView();
        base.OnDestroyUIInternal();
    }
}
#endregion
