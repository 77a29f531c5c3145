/// <summary>
/// The three town districts: station, market and depot.
/// </summary>
public enum ETownDistrict
{
    Station,
    Market,
    Depot,
}
