/// <summary>
/// Sound modifier set that binds BaseSpecialModifiers to the sound holder and context types and
/// supplies their database path.
/// </summary>
public class SpecialModifiersSound : BaseSpecialModifiers<SpecialModifiersSound, SpecialModifiersSoundHolder, SpecialModifiersSoundContext>
{
    protected override string DbPath
    {
        get { return "Database/System/SpecialModifiersSoundStorage"; }
    }
}
