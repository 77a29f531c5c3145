/// <summary>
/// Empty holder that stores a StationContext through the generic BaseHolder.
/// </summary>
public class StationContextHolder : BaseHolder<StationContext>
{
}
