/// <summary>
/// Closes the generic holder over the bow context and modifier types for BowSkill.
/// </summary>
public class BowSkillContextHolder : BaseSkillContextHolder<BowSkillContext, BowSkillLevelModifiers>
{
}
