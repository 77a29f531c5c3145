/// <summary>
/// Closes the generic holder over the turret context and modifier types for TurretSkill.
/// </summary>
public class TurretSkillContextHolder : BaseSkillContextHolder<TurretSkillContext, TurretWeaponSkillLevelModifier>
{
}
