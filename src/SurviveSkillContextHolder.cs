/// <summary>
/// Component type that SurviveSkill's Holder looks up on the loaded prefab.
/// </summary>
public class SurviveSkillContextHolder : BaseSkillContextHolder<SurviveSkillContext, SurviveSkillLevelModifier>
{
    
}
