// Stand-in for the FingerGestures ScreenRaycaster: casts a ray from the camera through a screen point against the scene's colliders.
using UnityEngine;

public class ScreenRaycaster : MonoBehaviour
{
    private Camera _camera;

    // The layers a tap passes through, as the scene sets them: the characters' hit boxes (Damageable, Ally, Enemy),
    // so that a tap on a character reaches its Clickable box.
    public int ignoreLayers = (1 << LayerMask.NameToLayer("Damageable")) | (1 << LayerMask.NameToLayer("Ally")) | (1 << LayerMask.NameToLayer("Enemy"));

    /// <summary>Uses the camera on this object, else the main camera.</summary>
    public void Init()
    {
        _camera = GetComponent<Camera>();
        if (_camera == null)
        {
            _camera = Camera.main;
        }
    }

    public bool Raycast(Vector2 screenPos, out RaycastHit hit)
    {
        hit = new RaycastHit();
        return Raycast(screenPos, ref hit);
    }

    public bool Raycast(Vector3 screenPos, ref RaycastHit hit)
    {
        if (_camera == null)
        {
            return false;
        }

        Ray ray = _camera.ScreenPointToRay(screenPos);
        return Physics.Raycast(ray.origin, ray.direction, out hit, float.PositiveInfinity, ~ignoreLayers);
    }
}
