using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns its object, such as the arrow of an expandable item, to rotatedAngles while the toggle
/// above it is on and back while it is off, easing over a few frames of real time.
/// </summary>
public class RotateEffect : MonoBehaviour
{
    public Vector3 rotatedAngles = new Vector3(0f, 0f, -90f);
    public float speed = 10f;

    private Toggle _toggle;
    private Quaternion _normalRotation;
    private Quaternion _rotatedRotation;

    private void Awake()
    {
        _toggle = GetComponentInParent<Toggle>();
        _normalRotation = transform.localRotation;
        _rotatedRotation = _normalRotation * Quaternion.Euler(rotatedAngles);
    }

    private void Update()
    {
        if (_toggle != null)
        {
            Quaternion goal = _toggle.isOn ? _rotatedRotation : _normalRotation;
            transform.localRotation = Quaternion.Slerp(transform.localRotation, goal, Game.RealDeltaTime * speed);
        }
    }

    public void SetRotatedImmediately(bool rotated)
    {
        transform.localRotation = rotated ? _rotatedRotation : _normalRotation;
    }
}
