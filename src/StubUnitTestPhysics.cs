/*
 * Answers collision queries without the physics engine, using damageables registered with a
 * position and a weapon offset. Both queries treat their distance or area as a radius around the
 * given point and return every registered damageable inside it whose mask matches. They report no
 * raycast hits.
 */
using System.Collections.Generic;
using UnityEngine;

public class StubUnitTestPhysics : BaseCollisionPhysics
{
    /// <summary>
    /// Three parallel lists: entry i of each list describes the same damageable.
    /// </summary>
    private readonly List<IDamageable> _damageables = new List<IDamageable>();
    private readonly List<Vector3> _damageablePositions = new List<Vector3>();
    private readonly List<Vector3> _weaponOffset = new List<Vector3>();

    public void AddDamagealbeForPosition(IDamageable damagealbe, Vector3 position, Vector3 weaponOffset)
    {
        _damageables.Add(damagealbe);
        _damageablePositions.Add(position);
        _weaponOffset.Add(weaponOffset);
    }

    public void CleanUp()
    {
        _damageables.Clear();
        _damageablePositions.Clear();
        _weaponOffset.Clear();
    }

    private IDamageable[] DamageableForPosition(Vector3 projectilePosition, float radius, int mask)
    {
        var damageables = new List<IDamageable>();
        for (int i = 0, count = _damageablePositions.Count; i < count; i++)
        {
            // Distance is measured to position plus weapon offset, and the radius is inclusive: a
            // body at (0,0,0) with offset (0,1,0) and a projectile at the origin with radius 1
            // counts as a hit. An empty array, not null, is returned when nothing matches.
            var damageableWeaponPosition = _damageablePositions[i] + _weaponOffset[i];
            if (Vector3.Distance(projectilePosition, damageableWeaponPosition) <= radius
                && (ProjectileMaskProvider.MaskForDamagable(_damageables[i]) & mask) != 0)
            {
                damageables.Add(_damageables[i]);
            }
        }
        return damageables.ToArray();
    }

    public override IDamageable[] CheckForCollision(float checkDistance, Vector3 direction, Vector3 position, Vector3 projectileOrigin
        , int inMask, out RaycastHit[] hits)
    {
        // Direction is ignored, so the ray check becomes a sphere of radius checkDistance.
        hits = null;
        return DamageableForPosition(position, checkDistance, inMask);
    }

    public override IDamageable[] CheckAreaOverlap(float damageArea, Vector3 position, Vector3 projectileOrigin, int inMask, out RaycastHit[] hits)
    {
        hits = null;
        return DamageableForPosition(position, damageArea, inMask);
    }
}
