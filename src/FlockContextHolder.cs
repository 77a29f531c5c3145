/// <summary>
/// Scene holder for the designer-set FlockContext.
/// </summary>
public class FlockContextHolder : BaseHolder<FlockContext>
{
}
