/*
 * Serializable asset reference for any UnityEngine.Object, adding no own members.
 */
using System;
using UnityEngine;

[Serializable]
public class ObjectRef
    : AssetRef<UnityEngine.Object>
{
}
