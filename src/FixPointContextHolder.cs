/// <summary>
/// Scene holder for the designer-set FixPointContext.
/// </summary>
public class FixPointContextHolder : BaseHolder<FixPointContext>
{
}
