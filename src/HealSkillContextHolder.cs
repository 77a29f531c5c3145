/// <summary>
/// Binds the heal context and level modifier types to the generic holder base.
/// </summary>
public class HealSkillContextHolder : BaseSkillContextHolder<HealSkillContext, HealSkillLevelModifier>
{
}
