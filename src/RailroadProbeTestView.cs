/*
 * Each frame places this object offset units along the railroad, measured from the locomotive when
 * locomotiveRelative is set, with its right axis along the track direction.
 */
using UnityEngine;

public class RailroadProbeTestView : MonoBehaviour
{
	#region Properties
	public bool locomotiveRelative = true;
	public float offset = 20.0f;
	#endregion

	#region Methods
	public void Update()
	{
		Vector3 railroadTransformPosition = Vector3.zero;
		Vector3 railroadTransformRotation = Vector3.zero;

		RailroadHelper.GetRailroadTransform(offset, out railroadTransformPosition, out railroadTransformRotation, locomotiveRelative);

		transform.position = railroadTransformPosition;
		transform.right = railroadTransformRotation;
	}
	#endregion
}
