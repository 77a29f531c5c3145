/*
 * Empty marker component that runs in edit mode and holds no data.
 */
using UnityEditor;
using UnityEngine;

[ExecuteInEditMode]
[System.Serializable]
public class WayPointMarker : MonoBehaviour
{
}
