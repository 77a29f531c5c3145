using UnityEngine;

/// <summary>
/// Scene holder for the designer-set RailroadContext.
/// </summary>
public class RailroadHolder : BaseHolder<RailroadContext> 
{
	#region Distanced
	private Railroad _railroad;

	/// <summary>
	/// The railroad model built from the context, in the holder's local space; built on first use.
	/// </summary>
	public Railroad Railroad
	{
		get
		{
			if (_railroad == null)
			{
				_railroad = Railroad.Factory.Instance.CreateModel(context);
			}
			return _railroad;
		}
	}

	/// <summary>
	/// Applies a change of the context's segments (e.g. after a merge or push): segments, when
	/// given, replace the context's list; the holder moves by offset; the model is rebuilt and the
	/// connection triggers are refreshed on request.
	/// </summary>
	public void UpdateSegments(RailroadSegmentContext[] segments, Vector3 offset, bool rebuildModel, bool updateTriggers)
	{
		if (segments != null)
		{
			context.railroadSegments = segments;
		}
		transform.position += offset;
		if (rebuildModel)
		{
			_railroad = Railroad.Factory.Instance.CreateModel(context);
		}
		if (updateTriggers)
		{
			var triggers = GetComponent<RailroadTriggersManager>();
			if (triggers != null)
			{
				triggers.SetDirty(true);
			}
		}
	}
	#endregion
}
