/// <summary>
/// Binds the driving context and level modifier types to the generic holder base.
/// </summary>
public class DrivingSkillContextHolder : BaseSkillContextHolder<DrivingSkillContext, DrivingSkillLevelModifier>
{
}
