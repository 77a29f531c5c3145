/// <summary>
/// Receives a callback when an event update occurs.
/// </summary>
public interface IEventUpdateable
{
    void OnEventUpdate();
}
