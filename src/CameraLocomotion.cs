using UnityEngine;

/// <summary>
/// The action-scene camera rig on the main camera's parent. Each UpdateCamera moves the rig towards
/// its target, kept within minWidth..maxWidth along x and minHeight..maxHeight along z around the
/// player's locomotive, and then updates the child OrbitCamera. With trainLockCam the target
/// follows the locomotive at defaultCameraOffsetPosition, shifted by onLockHeightOffset along z.
/// </summary>
public class CameraLocomotion : MonoBehaviour
{
    public float maxHeight = 20f;
    public float minHeight = -20f;
    public float maxWidth = 50f;
    public float minWidth = -50f;

    public Vector3 defaultCameraOffsetPosition;
    public bool trainLockCam;
    public float onLockHeightOffset;

    /// <summary>
    /// Weight per second of the approach to the target, as in OrbitCamera: a weight of 1 or more
    /// reaches the target at once.
    /// </summary>
    private const float PositionInterpolator = 5f;

    private Vector3 _target;
    private OrbitCamera _orbitCamera;

    /// <summary>
    /// While set, UpdateCamera puts the rig on the target at once.
    /// </summary>
    public bool SetDirectPosition { get; set; }

    public OrbitCamera OrbitCamera
    {
        get
        {
            if (_orbitCamera == null)
            {
                _orbitCamera = GetComponentInChildren<OrbitCamera>();
            }
            return _orbitCamera;
        }
    }

    private void Awake()
    {
        _target = transform.position;
    }

    public void SetTarget(Vector3 target)
    {
        _target = target;
    }

    public void UpdateCamera(float dt)
    {
        Carriage locomotive = Train.userTrain != null ? Train.userTrain.Locomotive : null;
        if (locomotive != null)
        {
            Vector3 center = locomotive.Position;
            if (trainLockCam)
            {
                _target = center + defaultCameraOffsetPosition + new Vector3(0f, 0f, onLockHeightOffset);
            }

            _target.x = Mathf.Clamp(_target.x, center.x + minWidth, center.x + maxWidth);
            _target.z = Mathf.Clamp(_target.z, center.z + minHeight, center.z + maxHeight);
        }

        transform.position = SetDirectPosition
            ? _target
            : Vector3.Lerp(transform.position, _target, dt * PositionInterpolator);

        if (OrbitCamera != null)
        {
            OrbitCamera.UpdateCamera(dt, true);
        }
    }
}
