/// <summary>
/// Pairs an experience receiver with a skill kind and is passed along with damage to AcceptDamage.
/// </summary>
public class ExpReceiver
{
    public IExperienceReceiver dealer;
    public ESkillKind skillKind;
}
