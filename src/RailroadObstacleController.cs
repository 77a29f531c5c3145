using UnityEngine;

/// <summary>
/// Binds a RailroadObstacle model to its view with no behaviour of its own.
/// </summary>
public class RailroadObstacleController : BaseController<RailroadObstacle, RailroadObstacleView, RailroadObstacleContext>
{
    public RailroadObstacleController()
    {
    }
}
