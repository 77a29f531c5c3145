public enum EStationMode
{
    /// <summary>
    /// The tab or view active at a station.
    /// </summary>
    None,
    CarriageManager,
    MarketManager,
    CrewManager,
    ZoomIn,
    Default,
    Depot,
    Locomotive,
    NPCStation,
    SmallStanion,
    QuasiCrewManager,
    ArtifactGeneration,
    Defense,
}
