/*
 * Component holding a RailroadObstacleContext through BaseHolder, adding no members.
 */
using UnityEngine;

#region Distanced
#endregion


public class RailroadObstacleHolder : BaseHolder<RailroadObstacleContext> {

	#region Distanced
	#endregion
}
