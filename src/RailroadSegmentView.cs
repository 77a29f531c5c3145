/*
 * Holds the key of a pooled railroad curve view and frees it in RenderingHelper's curve pool when
 * Unity reports the renderer is no longer seen by any camera.
 */
using UnityEngine;

public class RailroadSegmentView : MonoBehaviour
{
	#region Fields
	private IKeyable _keyable;
	#endregion
	
	
	#region Properties
	public IKeyable Keyable
	{
		get
		{
			return _keyable;
		}
		set
		{
			_keyable = value;
		}
	}
	#endregion
	
	#region Methods
	public void OnBecameInvisible()
	{
		RenderingHelper.railroadCurvesPool.Free(_keyable);
	}
	#endregion
}
