/// <summary>
/// Concrete holder that fixes the generic base holder to the character context type.
/// </summary>
public class SpecialModifiersCharacterContextHolder : BaseSpecialModifiersContextHolder<SpecialModifiersCharacterContext>
{
}
