/// <summary>
/// Closes the generic holder over the revolver context and modifier types for RevolverSkill.
/// </summary>
public class RevolverSkillContextHolder : BaseSkillContextHolder<RevolverSkillContext, RevolverSkillLevelModifier>
{
}
