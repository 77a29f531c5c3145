// Stands in for the Unity engine: colliders, Rigidbody, RaycastHit and Physics queries, computed geometrically
// against the enabled colliders of the active GameObjects that exist.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // World-space axis-aligned box around the collider.
        public Bounds bounds { get { return WorldBounds(); } }

        /// <summary>
        /// Here bounds is always computed from the transform, even when the collider is disabled or
        /// its GameObject is inactive. Unity returns an empty box in those cases.
        /// </summary>
        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        // Entry distance and normal of a ray (unit direction) starting outside the collider.
        internal virtual bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        internal virtual bool Overlaps(Vector3 center, float radius) { return false; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float distance;
            Vector3 normal;
            if (!enabled || !Intersect(ray.origin, ray.direction, out distance, out normal) || distance > maxDistance) return false;
            hitInfo = new RaycastHit(this, ray.GetPoint(distance), normal, distance);
            return true;
        }

        internal static float MaxAbs(float a, float b) { return Math.Max(Math.Abs(a), Math.Abs(b)); }

        // Entry of a ray into a sphere; false when the origin is inside or the sphere is behind.
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 n)
        {
            t = 0f;
            n = Vector3.zero;
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d);
            float cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            n = (o + d * t - c).normalized;
            return true;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1E-12f) return a;
            float s = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * s;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        private Vector3 m_Size = Vector3.one;
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        private Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        private Vector3 HalfExtents
        {
            get
            {
                Vector3 s = Vector3.Scale(m_Size, transform.lossyScale) * 0.5f;
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            }
        }

        internal override Bounds WorldBounds()
        {
            Quaternion r = transform.rotation;
            Vector3 e = HalfExtents;
            Vector3 ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward;
            Vector3 ext = new Vector3(
                Math.Abs(ax.x) * e.x + Math.Abs(ay.x) * e.y + Math.Abs(az.x) * e.z,
                Math.Abs(ax.y) * e.x + Math.Abs(ay.y) * e.y + Math.Abs(az.y) * e.z,
                Math.Abs(ax.z) * e.x + Math.Abs(ay.z) * e.y + Math.Abs(az.z) * e.z);
            return new Bounds(WorldCenter, ext * 2f);
        }

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Quaternion rot = transform.rotation;
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 o = inv * (origin - WorldCenter);
            Vector3 d = inv * direction;
            Vector3 e = HalfExtents;
            distance = 0f;
            normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1E-9f)
                {
                    if (o[i] < -e[i] || o[i] > e[i]) return false;
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i];
                float t2 = (e[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f) return false;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            distance = tmin;
            normal = rot * n;
            return true;
        }

        internal override bool Overlaps(Vector3 point, float radius)
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 p = inv * (point - WorldCenter);
            Vector3 e = HalfExtents;
            Vector3 q = new Vector3(Mathf.Clamp(p.x, -e.x, e.x), Mathf.Clamp(p.y, -e.y, e.y), Mathf.Clamp(p.z, -e.z, e.z));
            return (p - q).sqrMagnitude <= radius * radius;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        private float m_Radius = 0.5f;
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        private Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Math.Abs(m_Radius) * MaxAbs(s.x, MaxAbs(s.y, s.z));
            }
        }

        internal override Bounds WorldBounds() { return new Bounds(WorldCenter, Vector3.one * (WorldRadius * 2f)); }

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            return RaySphere(origin, direction, WorldCenter, WorldRadius, out distance, out normal);
        }

        internal override bool Overlaps(Vector3 point, float radius)
        {
            float r = WorldRadius + radius;
            return (point - WorldCenter).sqrMagnitude <= r * r;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        private float m_Radius = 0.5f;
        private float m_Height = 2f;
        private int m_Direction = 1;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        // 0, 1, 2: along the local x, y or z axis.
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        private void WorldShape(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            float axisScale = Math.Abs(s[m_Direction]);
            float sideScale = m_Direction == 0 ? MaxAbs(s.y, s.z) : m_Direction == 1 ? MaxAbs(s.x, s.z) : MaxAbs(s.x, s.y);
            r = Math.Abs(m_Radius) * sideScale;
            float half = Math.Max(0f, Math.Abs(m_Height) * axisScale * 0.5f - r);
            Vector3 axis = Vector3.zero;
            axis[m_Direction] = 1f;
            Vector3 c = transform.TransformPoint(center);
            Vector3 worldAxis = transform.rotation * axis;
            a = c - worldAxis * half;
            b = c + worldAxis * half;
        }

        internal override Bounds WorldBounds()
        {
            Vector3 a, b;
            float r;
            WorldShape(out a, out b, out r);
            Bounds bounds = new Bounds(a, Vector3.one * (r * 2f));
            bounds.Encapsulate(new Bounds(b, Vector3.one * (r * 2f)));
            return bounds;
        }

        internal override bool Intersect(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            Vector3 a, b;
            float r;
            WorldShape(out a, out b, out r);
            distance = 0f;
            normal = Vector3.zero;
            if ((origin - ClosestOnSegment(origin, a, b)).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            Vector3 ab = b - a;
            float abLen2 = Vector3.Dot(ab, ab);
            if (abLen2 > 1E-12f)
            {
                // The side: points whose distance to the axis line is r, between the two ends.
                Vector3 ao = origin - a;
                float abd = Vector3.Dot(ab, dir), abao = Vector3.Dot(ab, ao);
                float qa = abLen2 - abd * abd;
                float qb = abLen2 * Vector3.Dot(ao, dir) - abao * abd;
                float qc = abLen2 * Vector3.Dot(ao, ao) - abao * abao - r * r * abLen2;
                if (qa > 1E-12f)
                {
                    float disc = qb * qb - qa * qc;
                    if (disc >= 0f)
                    {
                        float t = (-qb - (float)Math.Sqrt(disc)) / qa;
                        float s = abao + t * abd;
                        if (t >= 0f && s >= 0f && s <= abLen2)
                        {
                            best = t;
                            Vector3 p = origin + dir * t;
                            normal = (p - (a + ab * (s / abLen2))).normalized;
                        }
                    }
                }
            }
            float ts;
            Vector3 ns;
            if (RaySphere(origin, dir, a, r, out ts, out ns) && ts < best) { best = ts; normal = ns; }
            if (RaySphere(origin, dir, b, r, out ts, out ns) && ts < best) { best = ts; normal = ns; }
            if (float.IsPositiveInfinity(best)) return false;
            distance = best;
            return true;
        }

        internal override bool Overlaps(Vector3 point, float radius)
        {
            Vector3 a, b;
            float r;
            WorldShape(out a, out b, out r);
            float sum = r + radius;
            return (point - ClosestOnSegment(point, a, b)).sqrMagnitude <= sum * sum;
        }
    }

    /// <summary>
    /// Only stores the two flags, and nothing in the stub ever moves a body. Unity simulates a
    /// Rigidbody each fixed step, applying gravity when useGravity is true and isKinematic is
    /// false, and it also reports collisions.
    /// </summary>
    public class Rigidbody : Component
    {
        private bool m_UseGravity = true;

        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get; set; }
    }

    public struct RaycastHit
    {
        private Collider m_Collider;
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        /// <summary>
        /// Always the collider's own transform here. Unity returns the transform of the collider's
        /// attached Rigidbody when there is one, and the collider's transform only otherwise.
        /// </summary>
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        private static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0) yield return c;
            }
        }

        /// <summary>
        /// Queries read each Transform as it is at the moment of the call. With
        /// Physics.autoSyncTransforms off, Unity's queries see Transform changes only after the
        /// next simulation step or a call to Physics.SyncTransforms.
        /// </summary>
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1E-12f) return hits;
            Vector3 d = direction.normalized;
            foreach (Collider c in Colliders(layerMask))
            {
                float distance;
                Vector3 normal;
                if (c.Intersect(origin, d, out distance, out normal) && distance <= maxDistance)
                    hits.Add(new RaycastHit(c, origin + d * distance, normal, distance));
            }
            // Sorting nearest first is a stub behaviour. Raycast relies on it by taking hits[0],
            // and RaycastAll returns this order too. Unity leaves the order of RaycastAll results
            // undefined.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            return Cast(origin, direction, maxDistance, DefaultRaycastLayers).Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return Cast(ray.origin, ray.direction, float.PositiveInfinity, DefaultRaycastLayers).ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, maxDistance, layerMask).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Colliders(layerMask))
            {
                if (c.Overlaps(position, radius)) found.Add(c);
            }
            return found.ToArray();
        }
    }
}
