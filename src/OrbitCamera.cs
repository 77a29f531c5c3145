/*
 * Orbits the camera around its target at a set pitch, yaw and distance. Pinch input changes the
 * distance within bounds, and Ctrl or Alt with mouse motion adds small rotation offsets.
 * UpdateCamera is called from outside each frame and eases toward the computed pose.
 */
using UnityEngine;

[RequireComponent(typeof(PinchRecognizer))]
[RequireComponent(typeof(Camera))]
public class OrbitCamera : MonoBehaviour
{
	public Transform target;

    private float xAngleOffset;
    private float yAngleOffset;
	
	private float yAngle;
	public float positionInterpolator = 10.0f;
	public float rotationInterpolator = 3.0f;
	
	public float xRotationAngle = 60;
	public float staticYRotationAngle = 5;
    public float mouseRotationSpeed = 2.0f;

	public float zoomAmount = 50;
	
	public float zoomSpeed = 1.5f;
	
	public float minZoomAmount = 20;
	public float maxZoomAmount = 70;

	/// <summary>
	/// Writes are clamped to [minZoomAmount, maxZoomAmount], so the bounds must be set before the
	/// value.
	/// </summary>
	public float ZoomAmount
	{
		get
		{
			return zoomAmount;
		}
		set
		{
			zoomAmount = Mathf.Clamp(value, minZoomAmount, maxZoomAmount);
		}
	}

	/// <summary>
	/// Maps zoom to 0 to 1. With bounds 20 and 70 and zoom 50, (50 - 20) / 50 gives 0.6.
	/// </summary>
	public float RelativeZoom
	{
		get
		{
			return (zoomAmount - minZoomAmount) / (maxZoomAmount - minZoomAmount);
		}
	}

    private float minXOffset = -15.0f;
    private float maxXOffset = 15.0f;
    private float minYOffset = -6.0f;
    private float maxYOffset = 6.0f;
	
	void Start()
	{
		// Without a parent, target keeps whatever was assigned in the Inspector.
		if(transform.parent != null)
		{
			target = transform.parent;
		}
	}
	
	public void SetAngle(float angle)
	{
		yAngle = angle;
	}
	
	public void ResetRotation()
	{
		xAngleOffset = 0.0f;
        yAngleOffset = 0.0f;
	}
	
	public void UpdateCamera(float dt, bool isDragEnabled)
	{
        bool isMouseButtonDown = (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));

        // Offsets are clamped to ±15 degrees of pitch and ±6 degrees of yaw, and they persist
        // until ResetRotation.
        if (CameraManager.Instance.EnableCameraRotation && isMouseButtonDown)
        {
            xAngleOffset -= Input.GetAxis("Mouse Y") * mouseRotationSpeed;
            yAngleOffset += Input.GetAxis("Mouse X") * mouseRotationSpeed;

            yAngleOffset = Mathf.Clamp(yAngleOffset, minYOffset, maxYOffset);
            xAngleOffset = Mathf.Clamp(xAngleOffset, minXOffset, maxXOffset);
        }

        if (target)
		{
			Quaternion rotation = Quaternion.Euler(xRotationAngle + xAngleOffset,
			                                      yAngle + staticYRotationAngle + yAngleOffset, 0);
			// The desired position is zoomAmount units back along the rotated view from the
			// target.
			Vector3 position = rotation * new Vector3(0, 0, -zoomAmount) + target.position;
			
			// Factors of dt times the interpolators ease toward the goal instead of snapping;
			// Slerp and Lerp clamp factors above 1.
			transform.rotation = Quaternion.Slerp(transform.rotation, rotation, dt * rotationInterpolator);
			transform.position = Vector3.Lerp(transform.position, position, dt * positionInterpolator);
		}
	}

	private void OnPinch(PinchGesture gesture)
	{
		// A positive pinch delta lowers the distance, moving the camera closer, scaled by
		// zoomSpeed.
		ZoomAmount -= zoomSpeed * gesture.Delta;
	}
}
