/// <summary>
/// Closes the generic holder over the TNT context and modifier types for TntSkill.
/// </summary>
public class TntSkillContextHolder : BaseSkillContextHolder<TntSkillContext, TntSkillLevelMovifier>
{
}
