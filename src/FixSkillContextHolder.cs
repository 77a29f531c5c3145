/// <summary>
/// Binds the fix context and level modifier types to the generic holder base.
/// </summary>
public class FixSkillContextHolder : BaseSkillContextHolder<FixSkillContext, FixSkillLevelModifier>
{
}
