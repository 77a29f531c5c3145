/// <summary>
/// Binds the leadership context and level modifier types to the generic holder base.
/// </summary>
[System.Serializable]
public class LeadSkillContextHolder : BaseSkillContextHolder<LeadSkillContext, LeadSkillLevelModifier>
{
}
