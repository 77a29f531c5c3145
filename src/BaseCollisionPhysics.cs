/*
 * Abstract collision queries that return the damageables hit by a ray or found inside a sphere,
 * filtered by layer mask, with the raw hits as an out value.
 */
using UnityEngine;

public abstract class BaseCollisionPhysics
{
    public abstract IDamageable[] CheckForCollision(float checkDistance, Vector3 direction, Vector3 position, Vector3 projectileOrigin,
        int inMask, out RaycastHit[] hits);

    public abstract IDamageable[] CheckAreaOverlap(float damageArea, Vector3 position, Vector3 projectileOrigin,
        int inMask, out RaycastHit[] hits);
}
