/// <summary>
/// Scene holder for the designer-set EventMarkerContext.
/// </summary>
public class EventMarkerHolder : BaseHolder<EventMarkerContext>
{
}
