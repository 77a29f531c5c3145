/// <summary>
/// Scene holder for the designer-set HealZoneContext.
/// </summary>
public class HealZoneContextHolder : BaseHolder<HealZoneContext>
{
}
