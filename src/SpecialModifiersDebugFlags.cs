/// <summary>
/// Ties the debug-flag holder and context types into the shared modifiers base and supplies their
/// database path.
/// </summary>
public class SpecialModifiersDebugFlags : BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>
{
    protected override string DbPath
    { 
        get {
            return "Database/System/SpecialModifiersDebugFlags_DONT_COMMIT";
        }
    }
}
