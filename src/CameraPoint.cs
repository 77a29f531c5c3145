/*
 * Marked serializable so Unity can store it in serialized fields: a reference object, an
 * EStationMode, four limits, a zoom range and an angle.
 */
using UnityEngine;


[System.Serializable]
public struct CameraPoint
{
    public GameObject reference;
    public EStationMode type;
    public float leftLimit;
    public float rightLimit;
    public float nearLimit;
    public float farLimit;
    public float minZoom;
    public float maxZoom;
    public float angleNod;    //AngleX
}
