using UnityEngine;

/// <summary>
/// Scene holder for the designer-set RailroadContext.
/// </summary>
public class RailroadHolder : BaseHolder<RailroadContext> 
{
	#region Distanced
	#endregion
}
