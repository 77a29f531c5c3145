/// <summary>
/// Concrete holder that fixes the generic base holder to the global context type.
/// </summary>
public class SpecialModifiersContextHolder : BaseSpecialModifiersContextHolder<SpecialModifiersContext>
{
}
