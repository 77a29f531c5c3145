/*
 * Serializable named attachment point: an object URI, a position, and a type fixed at construction
 * because the field is readonly.
 */
using System;
using UnityEngine;

[Serializable]
public class MountPoint
{
    public string pointName;
    public string objectURI;
    public Vector3 position;
    public readonly MountPointType pointType;

    public MountPoint(MountPointType pointType, String name, Vector3 position)
    {
        this.pointType = pointType;
        this.pointName = name;
        this.position = position;
    }
}
