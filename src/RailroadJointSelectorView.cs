/*
 * Lets the player choose a direction at upcoming railroad junctions. Each Update probes the track
 * _predictionRange ahead and moves this object to the probe point. If the probed front segment
 * branches and the locomotive has not reached it yet, the segment is queued. OnGUI takes the
 * oldest queued joint and drops it once the locomotive reaches it. Otherwise it enables the
 * junction control and writes the chosen turn into the segment's NextPathIndex.
 */
using UnityEngine;
using System.Collections.Generic;

public class RailroadJointSelectorView : MonoBehaviour
{
	#region Fields
	private float _predictionRange = 50.0f;
	
	private readonly List<RailroadSegment> _joints = new List<RailroadSegment>();
	#endregion
	
	#region MonoBehaviour
	public void Start()
	{
		// The range from the context replaces the default of 50.
		_predictionRange = SpecialModifiersTrain.Context.junctionCheckDist;
	}
	
	public void Update()
	{
		Vector3 leftPosition = Vector3.zero;
		Vector3 rightForward = Vector3.zero;
		
		Carriage locomotive = Train.userTrain != null ? Train.userTrain.Locomotive : null;
		RailroadMovableTestObject railroadMovableTestObject = RailroadHelper.GetRailroadTransformObj(_predictionRange, out leftPosition, out rightForward);
		
		if (railroadMovableTestObject != null)
		{
			int frontSegmentId =  railroadMovableTestObject.Data.FrontSegmentId;
			
			if (frontSegmentId >= 0)
			{
				RailroadSegment frontSegment = Landscape.instance.Railroad[frontSegmentId];
				
				if (frontSegment.NextPathsCount > 1)
				{
					// Index of the last queued joint, -1 when empty; comparing with the last entry
					// stops the same joint being queued every frame while the probe stays on it.
					int jointsCount = _joints.Count - 1;
					if (jointsCount < 0 || _joints[jointsCount] != frontSegment)
					{
						// ensure that train did not pass over this joint
						if (locomotive.Data.FrontSegmentId < frontSegment.Id)
						{
							_joints.Add(frontSegment);
						}
					}
				}
			}
			
			// The probe object is released each frame once it has been read.
			railroadMovableTestObject.Release();
		}
		
		// Uses the positions returned through the probe call's out parameters, even when no probe
		// object came back.
		transform.position = leftPosition;
		transform.right = rightForward;
	}
	
	public void OnGUI()
	{
		if (!UIManager.instance.ShowUI)
		{
			return;
		}
		
		Carriage locomotive = Train.userTrain != null ? Train.userTrain.Locomotive : null;
		
		if (locomotive != null && _joints.Count > 0)
		{
			RailroadSegment segment = _joints[0];

			// Segment ids are treated as increasing along the route, so once the locomotive's
			// front segment id reaches the joint's id, the joint counts as passed.
			if (locomotive.Data.FrontSegmentId >= segment.Id)
			{
				_joints.RemoveAt(0);
				segment = null;
			}
			
			if (segment != null)
			{
				if (!Landscape.instance.railroadJunction.enable)
				{
					// enable buttons => process segment with sounding gui
					// reset direction to default
					Landscape.instance.railroadJunction.isSelectedTurnLeft = segment.Flipped;
					// The control is enabled once per joint, with the default turn set from
					// segment.Flipped.
					Landscape.instance.railroadJunction.enable = true;
				}
				
				if(Landscape.instance.railroadJunction.isSelectedTurnLeft)
				{
					// Flipped segments swap path indices: left selects path 0 on a flipped segment
					// and path 1 otherwise.
					segment.NextPathIndex = segment.Flipped ? 0 : 1;
				}
				else
				{
					segment.NextPathIndex = segment.Flipped ? 1 : 0;
				}
			}
			else
			{
				// The control is switched off in the frame a joint is passed.
				Landscape.instance.railroadJunction.enable = false;
			}
		}
	}
	#endregion
}
