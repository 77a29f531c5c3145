public enum EStationMode
{
    /// <summary>
    /// The tab or view active at a station.
    /// </summary>
    CarriageManager,
    MarketManager,
    CrewManager,
    ZoomIn,
}
