/*
 * Per-level turret entry that adds a splash radius increase and the ability's reload time
 * coefficient to the shared weapon stats.
 */
using System;
using UnityEngine;

[Serializable]
public class TurretWeaponSkillLevelModifier : BaseWeaponSkillLevelModifier
{
    public float radiusIncreaseValue;
    [Header("Turret ability properties")]
    public float abilityReduceReloadTimeCoefficient;
}
