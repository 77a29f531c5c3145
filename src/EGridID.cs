namespace GridEnum
{
    /// <summary>
    /// Fixed grid ids of the station: Platform is the player's platform grid (Station.PlayerGridId).
    /// </summary>
    public enum EGridID
    {
        Platform = -11
    }
}
