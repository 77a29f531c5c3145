/*
 * Groups trigger colliders that share one parent transform and finds pairs of them that overlap
 * the colliders of another group. Add stores each collider's bounds relative to the parent's
 * position and grows one group box, so TransformedBounds follows the parent without recomputation.
 * CheckIntersection compares the two group boxes first and only then tests every collider pair,
 * yielding matches lazily. Optional cubes can show the collider bounds and the group bounds, and
 * CleanUp resets the group for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class RailroadTriggersCollisionGroup
{
    private readonly int _id;

    private Transform _parentTransform;
    private GameObject _boundsDebugObject;

    /// <summary>
    /// Group box in parent-relative coordinates; a zero size marks a group that has no colliders
    /// yet.
    /// </summary>
    private Bounds _bounds = new Bounds();
    private List<Collider> _triggerColliders = new List<Collider>();
    private List<GameObject> _debugObjects = new List<GameObject>();

    public RailroadTriggersCollisionGroup(int id)
    {
        _id = id;
    }

    public int Id
    {
       get { return _id; }
    }

    /// <summary>
    /// Reads the parent transform, so it is valid only after at least one Add.
    /// </summary>
    public Bounds TransformedBounds
    {
        get
        {
            var bounds = _bounds;
            bounds.center = _parentTransform.position + _bounds.center;
            return  bounds;
        }
    }

    public Bounds Bounds
    {
        get { return _bounds; }
    }

    public List<Collider> TriggerColliders
    {
        get { return _triggerColliders; }
    }

    public int Add(Collider triggerCollider)
    {
        // The first collider added fixes the parent used for every later collider.
        if (_parentTransform == null)
        {
            _parentTransform = triggerCollider.transform.parent;
        }
        var sphereBounds = triggerCollider.bounds;
        sphereBounds.center -= _parentTransform.position;
        // The first box replaces the default empty Bounds instead of being merged into it, so the
        // group box does not also stretch to the parent's origin.
        if (Mathf.Approximately(_bounds.size.sqrMagnitude, 0f))
        {
            _bounds = sphereBounds;
        }
        else
        {
            _bounds.Encapsulate(sphereBounds);
        }
        _triggerColliders.Add(triggerCollider);
        // Returns the collider's position in TriggerColliders.
        return  _triggerColliders.Count - 1;
    }

    /// <summary>
    /// Adds a cube that matches this collider's world bounds and, once per group, a cube scaled to
    /// the group box; both use the collider's material.
    /// </summary>
    private void InitDebugObjects(Collider triggerCollider)
    {
       var bounds = triggerCollider.bounds;
       if (_boundsDebugObject == null)
       {
            _boundsDebugObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
       }
       var debugObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
       var renderer = _boundsDebugObject.GetComponent<Renderer>();
       var material = triggerCollider.gameObject.GetComponent<Renderer>().sharedMaterial;
       debugObject.GetComponent<Renderer>().sharedMaterial = material;
       renderer.sharedMaterial = material;
       _boundsDebugObject.transform.localScale = _bounds.size;
       debugObject.transform.position = bounds.center;
       debugObject.transform.localScale = bounds.size;
       _debugObjects.Add(debugObject);       
    }

    public void UpdateDebugObjects()
    {
        // Debug object i follows collider i, so both lists must be filled in the same order.
        for (int i = 0, count = _debugObjects.Count; i < count; i++)
        {
            var debugObject = _debugObjects[i];
            var collider = _triggerColliders[i];
            var bounds = collider.bounds;
            debugObject.transform.position = bounds.center;
            debugObject.transform.localScale = bounds.size;
        }
        if (_boundsDebugObject != null)
        {
            // The group cube only moves with the parent; its scale stays as last set.
            _boundsDebugObject.transform.position = TransformedBounds.center;
        }
    }

    public IEnumerable<RailroadTriggerCollidersPair> CheckIntersection(RailroadTriggersCollisionGroup group)
    {
        // Box test first; individual colliders are compared only if the two group boxes touch.
        if (group.TransformedBounds.Intersects(this.TransformedBounds))
        {
            var toCheckColliders = group.TriggerColliders;
            for (int i = 0, count = toCheckColliders.Count; i < count; i++)
            {
                // Each collider must carry a SphereCollider; pairs are compared by world bounds,
                // with First taken from the other group and Second from this one.
                var toCheckCollider = toCheckColliders[i].GetComponent<SphereCollider>();
                var toCheckBounds = toCheckCollider.bounds;
                for (int j = 0, innerCount = _triggerColliders.Count; j < innerCount; j++)                   
                {
                    var innerCollider = _triggerColliders[j].GetComponent<SphereCollider>();
                    var innerBounds = innerCollider.bounds;
                    if (innerBounds.Intersects(toCheckBounds))
                    {
                        var result = new RailroadTriggerCollidersPair{ First = toCheckCollider, Second = innerCollider };
                        yield return result;
                    }
                }
            }
        }
    }

    private void CleanUpDebugObjects()
    {
        GameObject.DestroyImmediate(_boundsDebugObject);
        _boundsDebugObject = null;
        foreach (var debugObject in _debugObjects)
        {
            GameObject.DestroyImmediate(debugObject);
        }
        _debugObjects.Clear();
    }

    /// <summary>
    /// After CleanUp(true) the lists are null and the group must not be used again; debug objects
    /// are handled separately by CleanUpDebugObjects.
    /// </summary>
    public void CleanUp(bool forRemove = false)
    {
        _bounds = new Bounds();
        _parentTransform = null;
        _triggerColliders.Clear();
        if (forRemove)
        {
            _triggerColliders = null;
            _debugObjects = null;
        }
    }
}
