/*
 * Bundles an AttackSector array, position and direction vectors and a range.
 */
using UnityEngine;


public struct AttackSectorData
{
    public AttackSector[] attackSectors;
    public Vector3 position;
    public Vector3 direction;
    public float range;
}
