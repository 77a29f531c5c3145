/// <summary>
/// An always-enabled button captioned "Market" that switches the station given at construction into
/// MarketManager mode.
/// </summary>
public class SwtichToMarketManagerCommand : IButtonCommand
{
    private readonly Station _station;

    public SwtichToMarketManagerCommand(Station hangar)
    {
        _station = hangar;
    }

    public void Execute()
    {
        _station.StationMode = EStationMode.MarketManager;
    }

    public string ButtonCaption
    {
        get { return "Market"; }
    }

    public bool IsEnabled
    {
        get { return true; }
    }
}
