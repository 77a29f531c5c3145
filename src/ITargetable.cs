/*
 * Aiming contract for a weapon holder. It keeps a weapon, position, direction and action commands,
 * answers whether it can aim or reload and whether it must rotate or shoot, and steps rotation and
 * firing with a time delta. Targets come as a tracked ITargeted with a position, a static point,
 * or a follow target.
 */
using UnityEngine;
using System.Collections.Generic;

public interface ITargetable
{
    Weapon Weapon { get; }
    Vector3 Position { get; set; }
    Vector3 Direction { get; set; }
    List<IActionPanelCommand> ActionCommands { get; }
    bool IsAbleToAim();
    bool IsAbleToReload();
    bool DoesNeedToRotate();
    bool DoesNeedToShoot();
    bool IsInRange(Vector3 pos);
    AttackSectorData GetAttackSectorData();
    float ApplyDirection(float dt);
    float Shoot(float dt);
    void UpdateTargets();
    ETurretCharacterRole GetCharacterRole(Character character);
    void ResetWeaponState(Character character);
    /// <summary>
    /// isUserDefined defaults to false, so callers must pass true to mark a target as user set.
    /// </summary>
    void SetTarget(ITargeted target, Vector3 position, bool isUserDefined = false);
    void SetStaticTarget(Vector3 target);
    void SetFollowTarget(ITargeted target, bool isOutside = true);
}
