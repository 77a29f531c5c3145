/*
 * Serializable asset reference for GameObject prefabs, with a copy constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class PrefabRef
    : AssetRef<UnityEngine.GameObject>
{
    public PrefabRef() : base() { }
    /// <summary>
    /// Copies both the object and the path from the given reference.
    /// </summary>
    public PrefabRef(PrefabRef reference) : base()
    {
        obj = reference.obj;
        path = reference.path;
    }
}
