/// <summary>
/// Closes the generic base over the mouse holder and context types and supplies its database
/// storage path.
/// </summary>
public class SpecialModifiersMouse : BaseSpecialModifiers<SpecialModifiersMouse, SpecialModifiersMouseContextHolder, SpecialModifiersMouseContext>
{
    protected override string DbPath
    {
        get
        {
            return "Database/System/SpecialModifiersMouseStorage";
        }
    }
}
