/*
 * Serializable pairing of a root GameObject with its mount point type.
 */
using UnityEngine;
using System;

[Serializable]
public class MountPointView
{
        public GameObject root;
	public MountPointType mountPointType;
}
