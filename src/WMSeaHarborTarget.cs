/*
 * Unity component with no fields and no per-frame work, usable as a marker on a scene object.
 */
using UnityEngine;

public class WMSeaHarborTarget : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
