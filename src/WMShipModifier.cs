/*
 * Serializable snapshot of one ship, written by WMShip.GetModifier; isMoveInHarbor holds the
 * ship's IsMoveFromHarbor flag.
 */
using UnityEngine;

[System.Serializable]
public class WMShipModifier
{
    public EWMShipType type;
    public bool isMoveInHarbor;
    public Vector3 position;
    public float speed;
}
