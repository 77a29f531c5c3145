/*
 * Extension helpers for Unity transforms: depth-first searches of a hierarchy by exact name, by
 * name prefix, by tag or with no filter, and resizing or reparenting of transforms. The searches
 * that return several results all go through one recursive walker. That walker tests the starting
 * transform first and then each child in sibling order, so results come out in pre-order. Those
 * searches return null, not an empty collection, when nothing matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
    /// <summary>
    /// Depth-first and pre-order: the target itself is checked before its children, and the first
    /// match on the earliest branch wins. Returns null when no transform in the subtree has exactly
    /// that name.
    /// </summary>
    public static Transform GetTransformInChildren(this Transform target, string name)
    {
        if (target.name == name)
        {
            return target;
        }

        for (var i = 0; i < target.childCount; i++)
        {
            var result = target.GetChild(i).GetTransformInChildren(name);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    public static Transform[] GetTransformsInChildren(this Transform inTarget, string inName)
    {
        var resultList = new List<Transform>();
        // Matching is a case-sensitive prefix test, so "Wheel" also collects "Wheel_01" and
        // "WheelArch". The root itself is included if its name matches.
        GetChildsWithFuncRecursive(inTarget, ref resultList, comparable => { return comparable.name.StartsWith(inName); });
        return resultList.Count > 0 ? resultList.ToArray() : null;
    }


    public static void SetWidth(this RectTransform inTarget, float width)
    {
        // Keeps the anchors: only the part of the width that the anchors don't span changes.
        inTarget.sizeDelta = new Vector2(width - (inTarget.rect.width - inTarget.sizeDelta.x), inTarget.sizeDelta.y);
    }

    public static float GetWidth(this RectTransform inTarget)
    {
        return inTarget.rect.width;
    }

    /// <summary>
    /// Sets the parent, then resets local position, rotation and scale to identity, so the child
    /// sits exactly at the parent's origin with no rotation or scaling of its own.
    /// </summary>
    public static void SetParent(this Transform inTarget, Transform inParent)
    {
        inTarget.parent = inParent;
        inTarget.localPosition = Vector3.zero;
        inTarget.localRotation = Quaternion.identity;
        inTarget.localScale = Vector3.one;
    }

    /// <summary>
    /// Adds the difference between the wanted height and the current rect height to sizeDelta.y,
    /// leaving the anchors alone. For example, rect height 100, sizeDelta.y 20 and height 150 give
    /// sizeDelta.y 70.
    /// </summary>
    public static void SetHeight(this RectTransform inTarget, float height)
    {
        inTarget.sizeDelta = new Vector2(inTarget.sizeDelta.x, inTarget.sizeDelta.y + height - inTarget.rect.height);
    }


    public static Transform[] GetChildsWithTag(this Transform transform, string tag)
    {
        var resultList = new List<Transform>();
        // Ordinal comparison gives an exact, case-sensitive tag match.
        GetChildsWithFuncRecursive(transform, ref resultList, comparable => { return string.CompareOrdinal(comparable.tag, tag) == 0; });
        return resultList.Count > 0 ? resultList.ToArray() : null;
    }

    public static List<Transform> GetAllChilds(this Transform transform)
    {
        var resultList = new List<Transform>();
        GetChildsWithFuncRecursive(transform, ref resultList, comparable => { return true; });
        // The predicate accepts everything, so the root is always added, the list is never empty
        // and the null branch cannot be taken here.
        return resultList.Count > 0 ? resultList : null;
    }

    /// <summary>
    /// result is only appended to, never reassigned. The predicate runs once on every node, and the
    /// recursion goes as deep as the hierarchy.
    /// </summary>
    private static void GetChildsWithFuncRecursive(Transform transform, ref List<Transform> result, Func<Transform, bool> func)
    {
        if (func(transform))
        {
            result.Add(transform);
        }

        for (var i = 0; i < transform.childCount; i++)
        {
            GetChildsWithFuncRecursive(transform.GetChild(i), ref result, func);
        }
    }
}
