/*
 * Gives obstacles their own EntityManager, reached as a singleton for Add and Remove.
 */
using UnityEngine;

public class RailroadObstacleManager : EntityManager<RailroadObstacle, RailroadObstacleManager, RailroadObstacleContext>
{
}
