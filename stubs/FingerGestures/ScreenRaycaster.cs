// Stand-in for the FingerGestures ScreenRaycaster: casts a ray from the camera through a screen point against the scene's colliders.
using UnityEngine;

public class ScreenRaycaster : MonoBehaviour
{
    private Camera _camera;

    /// <summary>Layers the ray passes through, as set on the scene's raycaster: the characters' hit capsules.</summary>
    public LayerMask IgnoreLayerMask = (1 << LayerMask.NameToLayer("Damageable")) | (1 << LayerMask.NameToLayer("Enemy")) | (1 << LayerMask.NameToLayer("Ally"));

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
        return Raycast((Vector3)screenPos, ref hit);
    }

    public bool Raycast(Vector3 screenPos, ref RaycastHit hit)
    {
        if (_camera == null)
        {
            return false;
        }

        Ray ray = _camera.ScreenPointToRay(screenPos);
        return Physics.Raycast(ray.origin, ray.direction, out hit, float.PositiveInfinity, Physics.DefaultRaycastLayers & ~IgnoreLayerMask.value);
    }
}
