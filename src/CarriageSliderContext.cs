/*
 * Serializable data describing a carriage slider's collider box, gap and slider points.
 */
using System;
using UnityEngine;

[Serializable]
public class CarriageSliderContext : BaseContext
{
    public Vector3 colliderCenter;
    public Vector3 colliderSize;
    public float gap = 5f;
    public SliderPoint[] sliderPoints;
}
