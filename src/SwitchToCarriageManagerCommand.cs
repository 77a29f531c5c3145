/// <summary>
/// An always-enabled button captioned "To Hangar" that switches the station given at construction
/// into CarriageManager mode.
/// </summary>
public class SwitchToCarriageManagerCommand : IButtonCommand
{
    private readonly Station _station;

    public SwitchToCarriageManagerCommand(Station station)
    {
        _station = station;
    }

    public void Execute()
    {
        _station.StationMode = EStationMode.CarriageManager;
    }

    public string ButtonCaption
    {
        get { return "To Hangar"; }
    }

    public bool IsEnabled
    {
        get { return true; }
    }
}
