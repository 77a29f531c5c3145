/// <summary>
/// Closes the generic context holder over the mouse context type.
/// </summary>
public class SpecialModifiersMouseContextHolder : BaseSpecialModifiersContextHolder<SpecialModifiersMouseContext>
{

}
