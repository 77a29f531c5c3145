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
    NPCStation,
    SmallStanion,
    QuasiCrewManager,
    ArtifactGeneration,
    Defense,
    // The depot (the carriage manager) under the names the depot code reads it by.
    Depot = CarriageManager,
    Locomotive = CarriageManager,
}
