/// <summary>
/// Closes the generic base over the skills holder and context types and supplies its database
/// storage path.
/// </summary>
public class SpecialModifiersSkills : BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>
{
    protected override string DbPath
    {
        get
        {
            return "Database/System/SpecialModifiersSkillsStorage";
        }
    }
}
