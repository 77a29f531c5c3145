/// <summary>
/// Binds EventMarker model, view and context through BaseController, adding nothing else.
/// </summary>
public class EventMarkerController : BaseController<EventMarker, EventMarkerView, EventMarkerContext>
{
    public EventMarkerController(){
    }
}
