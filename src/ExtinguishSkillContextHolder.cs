/// <summary>
/// Empty subclass that closes the generic base over the extinguish types.
/// </summary>
public class ExtinguishSkillContextHolder : BaseSkillContextHolder<ExtinguishSkillContext, ExtinguishSkillLevelModifier>
{
}
