/// <summary>
/// Closes the generic holder over the melee context and modifier types for MeleeSkill.
/// </summary>
public class MeleeSkillContextHolder : BaseSkillContextHolder<MeleeSkillContext, MeleeSkillLevelModifier>
{
}
