using UnityEngine;

/// <summary>
/// The world-map camera. It slides so that the point it looks at comes onto the target, keeping
/// its height and angle: the offset from the looked-at point is measured on first use.
/// </summary>
public class WorldMapCamera : MonoBehaviour
{
    /// <summary>
    /// Weight per second of the approach to the destination.
    /// </summary>
    private const float PositionInterpolator = 5f;
    private const float ArriveSqrDistance = 0.0001f;

    private Vector3 _offset;
    private bool _hasOffset;
    private Vector3 _destination;
    private bool _isMoving;

    /// <summary>
    /// With immediate the camera is put there at once, otherwise it moves there over the next
    /// frames. With resetOffset the offset is measured again from the current pose.
    /// </summary>
    public void SetTargetPosition(Vector3 position, bool immediate, bool resetOffset = false)
    {
        if (!_hasOffset || resetOffset)
        {
            _offset = GetOffset(position.y);
            _hasOffset = true;
        }

        _destination = position + _offset;
        _isMoving = !immediate;
        if (immediate)
        {
            transform.position = _destination;
        }
    }

    /// <summary>
    /// The offset from the point where the view ray meets the plane at the given height; a camera
    /// that does not look down keeps only its height above that plane.
    /// </summary>
    private Vector3 GetOffset(float groundY)
    {
        Vector3 position = transform.position;
        Vector3 forward = transform.forward;
        if (forward.y >= 0f)
        {
            return new Vector3(0f, position.y - groundY, 0f);
        }

        float distance = (groundY - position.y) / forward.y;
        return -forward * distance;
    }

    private void Update()
    {
        if (!_isMoving)
        {
            return;
        }

        transform.position = Vector3.Lerp(transform.position, _destination, Game.RealDeltaTime * PositionInterpolator);
        if ((transform.position - _destination).sqrMagnitude < ArriveSqrDistance)
        {
            transform.position = _destination;
            _isMoving = false;
        }
    }
}
