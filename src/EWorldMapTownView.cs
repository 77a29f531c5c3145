/// <summary>
/// Index of a world-map town's view among its view URIs.
/// </summary>
public enum EWorldMapTownView
{
    Default = 0
}
