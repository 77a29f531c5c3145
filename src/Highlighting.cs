/*
 * Prepares a highlight marker for its object. On Start it sets a layer mask and makes sure a
 * BoxCollider exists. It then derives a marker position just above the collider centre and a size
 * from the collider's horizontal extent.
 */
using UnityEngine;

public class Highlighting : MonoBehaviour
{
    public bool highlighted;
    public float size;
    public Vector3 place;
    public LayerMask ignoreMask;

    void Start()
    {
        // Replaces whatever mask was serialized with the union of the four named layers.
        ignoreMask.value = (1 << LayerMask.NameToLayer("Water")) |
                           (1 << LayerMask.NameToLayer("Ground")) |
                           (1 << LayerMask.NameToLayer("Damageable")) |
                           (1 << LayerMask.NameToLayer("Clouds"));

        var obj = gameObject;
        var target = obj.GetComponent<BoxCollider>();
        if (target == null)
        {
            // A collider is added only when none exists, and it is sized from a BoundBox of the
            // object. An existing collider is kept as it is.
            target = obj.AddComponent<BoxCollider>();

            var boundBox = new BoundBox(gameObject.transform.gameObject, true);
            target.center = boundBox.bounds.center;
            target.size = boundBox.bounds.size;
        }

        place = target.center;
        place.y += 0.25f;
        // Takes the larger of the X and Z world-space half-extents; for example, extents of 2 by 3
        // give a size of 3.
        size = 1.0f * Mathf.Max(target.bounds.extents.x, target.bounds.extents.z);
    }
}
