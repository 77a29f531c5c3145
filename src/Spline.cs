/*
 * Cubic Bézier curve from P0 to P3, with P1 and P2 as handles. The two-point constructors place
 * the handles on the straight line, a fifth of the distance in from each end. Update later moves
 * only the ends. Evaluate and Direction read the curve forward or, when isDirect is false, from P3
 * back to P0. Length sums chords and caches the result against the four points.
 */
using System;
using UnityEngine;

[Serializable]
public class Spline {
    public int targetId;
    public int parentId;

    public Vector3 P0 = Vector3.zero;
    public Vector3 P1 = Vector3.zero;
    public Vector3 P2 = Vector3.zero;
    public Vector3 P3 = Vector3.zero;

    public bool isDirect;

    public float cacheT;

    private Vector3 _cacheP0 = Vector3.zero;
    private Vector3 _cacheP1 = Vector3.zero;
    private Vector3 _cacheP2 = Vector3.zero;
    private Vector3 _cacheP3 = Vector3.zero;
    private float _length;

    public Spline() {}

    public Spline(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, bool isDirect = true) {
        P0 = p0;
        P1 = p1;
        P2 = p2;
        P3 = p3;
        this.isDirect = isDirect;
    }

    public Spline(Vector3 parentPos, Vector3 targetPos) {
        Init(parentPos, targetPos);
    }

    public Spline(Vector3 parentPos, Vector3 targetPos, int parentId, int targetId) {
        this.targetId = targetId;
        this.parentId = parentId;

        Init(parentPos, targetPos);
    }

    public void Update(Vector3 parentPos, Vector3 targetPos) {
        P0 = parentPos;
        P3 = targetPos;
    }

    private void Init(Vector3 parentPos, Vector3 targetPos) {
        var p0 = parentPos;
        var p3 = targetPos;
        var dir = (p3 - p0).normalized;
        var tagMag = (p3 - p0).magnitude;
        if (tagMag.IsFloatNull()) {
            tagMag = 0.1f;
        }
        P0 = p0;
        // E.g. from (0,0,0) to (10,0,0) this gives P1 = (2,0,0) and P2 = (8,0,0).
        P1 = p0 + dir * tagMag * 0.2f;
        P2 = p3 - dir * tagMag * 0.2f;
        P3 = p3;
    }

    public Vector3 Evaluate(float t) {
        t = Mathf.Clamp(t, 0f, 1f);
        cacheT = t;

        if (!isDirect) {
            t = 1f - t;
        }

        var u = 1f - t;
        // Bernstein weights; at t = 0.5 they are 1/8, 3/8, 3/8 and 1/8.
        return u*u*u*P0 + t*u*u*P1*3f + t*t*u*P2*3f + t*t*t*P3;
    }

    public Vector3 Direction(float t) {
        if (!isDirect) {
            t = 1f - t;
        }

        // De Casteljau steps reduce the curve to the segment p1–p2, which lies along the tangent.
        // On reversed curves the result is negated, so it points in the travel direction.
        var s1 = (P1 - P0)*t + P0;
        var s2 = (P2 - P1)*t + P1;
        var s3 = (P3 - P2)*t + P2;
        var p1 = (s2 - s1)*t + s1;
        var p2 = (s3 - s2)*t + s2;

        return isDirect
            ? (p2 - p1).normalized
            : (p2 - p1).normalized*(-1f);
    }

    public float Length() {
        if (P0 == _cacheP0 && P1 == _cacheP1 && P2 == _cacheP2 && P3 == _cacheP3)
            return _length;

        _cacheP0 = P0;
        _cacheP1 = P1;
        _cacheP2 = P2;
        _cacheP3 = P3;

        _length = 0;
        // Uses 49 chords between 50 evenly spaced samples. Each Evaluate call also overwrites
        // cacheT, which is left at 1 after a recompute.
        for (var i = 1; i < 50; i++) {
            var t1 = (i - 1f)/49f;
            var t2 = (i - 0f)/49f;

            _length += (Evaluate(t1) - Evaluate(t2)).magnitude;
        }

        return _length;
    }
}
