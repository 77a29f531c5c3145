using System;
using UnityEngine;

/// <summary>
/// A preset of the action-scene camera: field of view, the CameraLocomotion limits and offsets and
/// the OrbitCamera zoom and angles, as CameraManager reads and applies them.
/// </summary>
[Serializable]
public class CameraHolderContext
{
    public string name;
    public float fov;

    public float maxHeight;
    public float minHeight;
    public float maxWidth;
    public float minWidth;
    public Vector3 defaultOffset;
    public bool isTrainCam;
    public float heightOffset;

    public float maxZoom;
    public float minZoom;
    public float xRotationAngle;
    public float yRotationAngle;
    public float zoomAmount;
}
