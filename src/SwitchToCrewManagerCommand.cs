/// <summary>
/// An always-enabled button captioned "To Crew manager" that switches the station given at
/// construction into CrewManager mode.
/// </summary>
public class SwitchToCrewManagerCommand : IButtonCommand
{
    private readonly Station _station;

    public SwitchToCrewManagerCommand(Station station)
    {
        _station = station;
    }

    public void Execute()
    {
        _station.StationMode = EStationMode.CrewManager;
    }

    public string ButtonCaption
    {
        get { return "To Crew manager"; }
    }

    public bool IsEnabled
    {
        get { return true; }
    }
}
