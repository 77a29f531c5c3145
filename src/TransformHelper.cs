using UnityEngine;

/// <summary>
/// Questions about where a transform stands in the hierarchy.
/// </summary>
public static class TransformHelper
{
    /// <summary>
    /// True when parent is one of the ancestors of transform (transform itself does not count).
    /// </summary>
    public static bool HasParent(Transform transform, Transform parent)
    {
        for (Transform t = transform.parent; t != null; t = t.parent)
        {
            if (t == parent)
            {
                return true;
            }
        }
        return false;
    }
}
