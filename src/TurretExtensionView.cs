/*
 * Turret view extension. At initialization it looks up the base, barrel and muzzle bones, loads a
 * target marker, and takes the Turret from the model's logic extension. It also routes the
 * weapon's shots to a muzzle effect and prepares a full-circle attack sector. Each UpdateView
 * draws the target, aims the base and barrel, passes reload progress to the view's HP bar, and
 * draws the sector only while the point is selected.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class TurretExtensionView : TacticalPointBaseViewExtension
{
    private const string BarrelBoneName = "barrel_bone";
    private const string MuzzleName = "muzzle";
    private const string TurretBaseBoneName = "turret_base";
    private const float TargetYOffset = 4f;
    
    private Transform _base;
    private Transform _barrel;
    private Transform _muzzle;

    private GameObject _turretTarget;

    private TurretView.TurretStateVisitor _stateVisitor;

    private Turret _turret;

    private bool _selected;

    private AttackSectorDrawer _attackSectorDrawer;
    
    public TurretExtensionView(TurretExtensionContext context)
    {}

    public override void UpdateView(TacticalPointView view)
    {
        TurretViewHelper.DrawTarget(_turretTarget, _turret, TargetYOffset);
        TurretViewHelper.UpdateDirectionsAndOffset(_turret, _base, _barrel, _turret.Weapon.WeaponType == EWeaponType.GatlingTurret);
        
        // Copied every frame so the owning view's HP bar shows this turret's reload state.
        view.ReloadProgress = _turret.ReloadProgress;
        
        if (_selected)
        {
            // Drawn at the turret's position with no rotation and unit scale.
            _attackSectorDrawer.Flush(Matrix4x4.TRS(_turret.Position, Quaternion.identity, Vector3.one));
        }
    }

    public override void InnerInitViewWithTacticalPointView(TacticalPointView view)
    {
        _base = view.GetBone(TurretBaseBoneName);
        _barrel = view.GetBone(BarrelBoneName);
        _muzzle = view.GetBone(MuzzleName);

        _turretTarget = TurretViewHelper.LoadTarget();
        var animators = view.transform.GetComponentsInChildren<Animator>(true);
        Animator animator = null;

        // The first Animator found, including inactive children, drives the state animations; if
        // there is none, null is passed.
        if (animators != null && animators.Length > 0)
        {
            animator = animators[0];
        }
        
        // The model's logic extension must be a TurretExtensionLogic, otherwise this cast throws.
        _turret = ((TurretExtensionLogic)view.Model.LogicExtension).Turret;
        // Assignment replaces any earlier OnShoot handler instead of adding another.
        _turret.Weapon.OnShoot = OnShoot;
        _stateVisitor = new TurretView.TurretStateVisitor(_base, _turret, animator);

        _attackSectorDrawer = new AttackSectorDrawer(SpecialModifiersCharacter.Context.attackSectorMaterial);
        _attackSectorDrawer.Reserve(3 * 1024);
        // One 0 to 360 degree sector, raised 0.2 units and sized from the turret's response
        // ranges.
        _attackSectorDrawer.AddSector(new Vector3(0f, 0.2f, 0f), Vector3.forward, _turret.ResponseRange, new AttackSector(0f, 360f, _turret.MinResponseRange, _turret.MinResponseRange));
    }

    public override void OnDestroy(TacticalPointView view)
    {
        // The target marker is hidden, not destroyed.
        _turretTarget.SetActive(false);
        _stateVisitor.OnDestroy();
    }

    private void OnShoot(Vector3 inPosition, Vector3 inDirection)
    {
        TurretViewHelper.OnShoot(_turret, _muzzle, inPosition, inDirection);
    }

    public override void SetSelection(bool selected)
    {
        _selected = selected;
    }
}
