/*
 * Answers collision queries with Unity physics, either by a masked ray cast that returns every hit
 * nearest first or by a masked sphere overlap that casts one ray per collider found. Colliders are
 * mapped to damageables through their DamageableHolder components. Both methods return null rather
 * than an empty array when nothing damageable is found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Unity3dCollisionPhysics : BaseCollisionPhysics
{

    public override IDamageable[] CheckForCollision(float checkDistance, Vector3 direction, Vector3 position, Vector3 origin,
        int inMask, out RaycastHit[] hits)
    {
        hits = Physics.RaycastAll(position, direction, checkDistance, inMask);
        // RaycastAll returns hits in no set order, so they are sorted by distance from the ray
        // start, nearest first.
        Array.Sort(hits, (hit1, hit2)=>
        {
            return Vector3.Distance(position, hit1.point).CompareTo(Vector3.Distance(position, hit2.point));
        });

        // An empty result is reported as null hits.
        if (hits.Length <= 0)
        {
            hits = null;
        }
        // Draws the cast in the Scene view for five seconds.
        Debug.DrawRay(position, direction * checkDistance, Color.green, 5f);
        return GetDamageableFromHits(hits);
    }

    public override IDamageable[] CheckAreaOverlap(float damageArea, Vector3 position, Vector3 origin,
        int inMask, out RaycastHit[] hits)
    {
        var colliders = Physics.OverlapSphere(position, damageArea, inMask);
        hits = null;
        if (colliders != null)
        {
            hits = new RaycastHit[colliders.Length];
            for (int i = 0; i < colliders.Length; i++)
            {
                var direction = colliders[i].transform.position - position;
                // Each ray points at the collider's transform position and is unmasked and
                // unbounded, so hits[i] may be a different collider, or a default hit when nothing
                // is struck.
                Physics.Raycast(position, direction, out hits[i]);
            }
        }
        return GetDamageableFromColliders(colliders);
    }

    private IDamageable[] GetDamageableFromHits(RaycastHit[] hits)
    {
        if (hits != null && hits.Length > 0)
        {
            var damageables = new List<IDamageable>();

            for (int i = 0; i < hits.Length; i++)
            {
                // The result keeps the hit order; hits without a DamageableHolder are skipped.
                var damageableHolder = hits[i].collider.GetComponent<DamageableHolder>();
                if (damageableHolder != null)
                {
                    damageables.Add(damageableHolder.damageableItem);
                }
            }
            return damageables.Count > 0 ? damageables.ToArray() : null;
        }
        return null;
    }

    private IDamageable[] GetDamageableFromColliders(Collider[] colliders)
    {
        if (colliders.Length > 0)
        {
            var damageables = new List<IDamageable>();

            for (int i = 0; i < colliders.Length; i++)
            {
                var damageableHolder = colliders[i].GetComponent<DamageableHolder>();
                if (damageableHolder != null)
                {
                    damageables.Add(damageableHolder.damageableItem);
                }
            }
            return damageables.Count > 0 ? damageables.ToArray() : null;
        }
        return null;
    }
}
