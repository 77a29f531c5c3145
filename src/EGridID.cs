namespace GridEnum
{
    /// <summary>
    /// Fixed grid ids of the station (see Station.PlayerGridId): the player's platform grid.
    /// </summary>
    public enum EGridID
    {
        Platform = Station.PlayerGridId
    }
}
