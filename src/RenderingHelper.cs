/*
 * Static holder of the railroad curve view pool. Init must run before any railroad view uses the
 * pool; Fini releases the pool and nulls the field.
 */
using UnityEngine;

public static class RenderingHelper
{
	/// <summary>
	/// 11 × 10 gives 110 reserved items.
	/// </summary>
	public const int ItemsToReserve = 11 * 10;
	public const int KeyableItems = 10;
	
	public static RailroadSegmentCurveViewsPool railroadCurvesPool;

	public static void Init()
	{
		RailroadSegmentCurveFactory.Init();
		railroadCurvesPool = new RailroadSegmentCurveViewsPool(null, ItemsToReserve, KeyableItems);
	}
	
	public static void Fini()
	{
		railroadCurvesPool.Fini();
		railroadCurvesPool = null;
	}
}
