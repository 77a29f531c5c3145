/// <summary>
/// Closes the generic holder over the rifle context and modifier types for RifleSkill.
/// </summary>
public class RifleSkillContextHolder : BaseSkillContextHolder<RifleSkillContext, RifleSkillLevelModifiers>
{
}
