/*
 * Builds an oriented bounding box for a GameObject from its mesh bounds and tests two such boxes
 * for overlap. The constructor measures the local box once through Calculate, then UpdateTransform
 * turns it into world data (centre, unit axes and scaled size), recomputing only the parts whose
 * input changed. TestIntersection reads only that world data: a horizontal sphere check rejects
 * first, then a separating-axis test runs over fifteen axes. When the static isShowing flag is
 * set, Draw rebuilds the eight world corners from the same position, rotation and scale.
 */
using UnityEngine;

public class BoundBox {
    /// <summary>
    /// Local-space box in the object's own frame. Calculate resets and refills it, then copies its
    /// size, centre and extents into the _bounds* fields that the rest of the class reads.
    /// </summary>
    public Bounds bounds;
    /// <summary>
    /// Shared by every instance; Draw returns at once while it is false.
    /// </summary>
    public static bool isShowing = false;

    /// <summary>
    /// World position of the local box centre. It is set at the end of UpdateTransform and used as
    /// the box centre in TestIntersection.
    /// </summary>
    private Vector3 _centerPos;
    /// <summary>
    /// World axes of the box. They carry the rotation only, with no scale, so TestIntersection can
    /// pair them with _size.
    /// </summary>
    private Vector3 _forward;
    private Vector3 _right;
    private Vector3 _up;
    /// <summary>
    /// Local box size multiplied per axis by the last scale. These are full edge lengths, halved
    /// where projected radii are taken.
    /// </summary>
    private Vector3 _size;

    /// <summary>
    /// Last values passed to UpdateTransform. They start at zero, so the first call with a non-zero
    /// scale always marks scale dirty and fills _size.
    /// </summary>
    private Vector3 _position;
    private Vector3 _scale;
    private Vector3 _eulerAngles;
    private Quaternion _rotation;
    /// <summary>
    /// Cached world matrix. A position change patches its translation column directly, while a
    /// rotation or scale change rebuilds it.
    /// </summary>
    private Matrix4x4 _trsMatrix;

    private Vector3 _boundsSize;
    private Vector3 _boundsCenter;
    private Vector3 _boundsExtents;

    /// <summary>
    /// Eight world-space corners, written only by CalcPositons.
    /// </summary>
    private Vector3 _frontTopLeft;
    private Vector3 _frontTopRight;
    private Vector3 _frontBottomLeft;
    private Vector3 _frontBottomRight;
    private Vector3 _backTopLeft;
    private Vector3 _backTopRight;
    private Vector3 _backBottomLeft;
    private Vector3 _backBottomRight;
    /// <summary>
    /// Read by Calculate to choose between merging child meshes and using the object's own mesh.
    /// </summary>
    private bool ConsiderChildObjects { get; set; }

    /// <summary>
    /// Shared empty box built with no object, so it keeps the starting orientation and zero size.
    /// TestIntersection compares against it by reference and reports no hit.
    /// </summary>
    public static readonly BoundBox Zero = new BoundBox(null, true);

    /// <summary>
    /// Sets up the orientation and matrix first, so even an instance made with a null object has
    /// axes to read. With an object, it measures the local box and then applies the transform's
    /// position, Euler angles and local scale.
    /// </summary>
    public BoundBox(GameObject go, bool considerChildObjects = true) {
        _rotation = Quaternion.Euler(
                _eulerAngles.x, 
                _eulerAngles.y, 
                _eulerAngles.z);

        _trsMatrix = Matrix4x4.TRS(
                _position,
                _rotation,
                MathHelper.Vec3One);

        _forward = MathHelper.Vec3Forward;
        _right = MathHelper.Vec3Right;
        _up = MathHelper.Vec3Up;

        if (go == null) {
            return;
        }

        // Must be set before Calculate, which reads it.
        ConsiderChildObjects = considerChildObjects;

        Calculate(go);

        Transform tr = go.transform;
        UpdateTransform(tr.position, tr.eulerAngles, tr.localScale);
    }

    /// <summary>
    /// Rebuilds the local box. With child objects considered, every MeshFilter under the object,
    /// inactive ones included, is carried up into the object's own frame and merged; the object's
    /// own MeshFilter is skipped in that mode. Otherwise the object's own mesh bounds are used as
    /// they are.
    /// </summary>
    private void Calculate(GameObject go) {
        if (go == null) {
            return;
        }

        // The box starts as zero size at the origin, so each Encapsulate below also keeps the
        // local origin inside the result.
        bounds.extents = bounds.center = bounds.max = bounds.min = Vector3.zero;

        if (ConsiderChildObjects) {
            MeshFilter[] mfs = go.GetComponentsInChildren<MeshFilter>(true);
            // With no meshes, this early return leaves the _bounds* fields as they were, which is
            // zero on a fresh instance.
            if (mfs == null || mfs.Length == 0) {
                return;
            }

            for (int i = 0; i < mfs.Length; i++) {
                if (mfs[i] == null) {
                    continue;
                }

                GameObject childGo = mfs[i].gameObject;
                if (childGo.Equals(go)) {
                    continue;
                }

                if (mfs[i].sharedMesh == null) {
                    continue;
                }

                Bounds bds = mfs[i].sharedMesh.bounds;
                Vector3 min = bds.min;
                Vector3 max = bds.max;

                // Between them, min, max, p1 and p2 hold all four XZ corners of the mesh box,
                // (min.x,min.z), (max.x,max.z), (min.x,max.z) and (max.x,min.z), plus both Y
                // extremes. So the Y rotations below can't move an XZ extreme outside the merged
                // points.
                Vector3 p1 = new Vector3(min.x, max.y, max.z);
                Vector3 p2 = new Vector3(max.x, min.y, min.z);

                // Each transform from the mesh up to the object is applied in turn; only its local
                // Y rotation is applied, X and Z tilts are ignored.
                Transform t = childGo.transform;
                // Applies scale, then Y rotation, then local position at each level, the order in
                // which a transform applies them. GetComponentsInChildren returns only objects
                // under go, so walking parents always reaches go.transform.
                while (t != go.transform) {
                    min = FixScale(min, t.localScale);
                    max = FixScale(max, t.localScale);
                    p1 = FixScale(p1, t.localScale);
                    p2 = FixScale(p2, t.localScale);

                    float angle = t.localEulerAngles.y;

                    min = RotateVectorByAxis(Vector3.zero, min, angle);
                    max = RotateVectorByAxis(Vector3.zero, max, angle);
                    p1 = RotateVectorByAxis(Vector3.zero, p1, angle);
                    p2 = RotateVectorByAxis(Vector3.zero, p2, angle);

                    min += t.localPosition;
                    max += t.localPosition;
                    p1 += t.localPosition;
                    p2 += t.localPosition;

                    t = t.parent;
                }

                bounds.Encapsulate(min);
                bounds.Encapsulate(max);
                bounds.Encapsulate(p1);
                bounds.Encapsulate(p2);
            }
        } else {
            MeshFilter mf = go.GetComponent<MeshFilter>();
            if (mf == null) {
                // Without a MeshFilter the box becomes a unit cube centred on the origin: size
                // (1,1,1), extents (0.5,0.5,0.5).
                bounds.Encapsulate(Vector3.one * -0.5f);
                bounds.Encapsulate(Vector3.one * 0.5f);
                _boundsSize = bounds.size;
                _boundsCenter = bounds.center;
                _boundsExtents = bounds.extents;
                return;
            }

            // Mesh bounds are already in the object's local frame, so no transform walk is needed
            // here.
            Bounds bds = mf.sharedMesh.bounds;
            Vector3 min = bds.min;
            Vector3 max = bds.max;

            bounds.Encapsulate(min);
            bounds.Encapsulate(max);
        }

        // Cached copies that UpdateTransform and CalcPositons read instead of bounds.
        _boundsSize = bounds.size;
        _boundsCenter = bounds.center;
        _boundsExtents = bounds.extents;
    }

    /// <summary>
    /// Component-wise multiply, the same result as Vector3.Scale.
    /// </summary>
    private Vector3 FixScale(Vector3 v, Vector3 scale) {
        v.x *= scale.x;
        v.y *= scale.y;
        v.z *= scale.z;
        return v;
    }

    /// <summary>
    /// Rotates v about the vertical line through center by angle degrees in the XZ plane, leaving Y
    /// as it is. Example: v = (1,0,0) with center zero and angle 90 gives x = 1·0 + 0·1 = 0 and z =
    /// 0·0 − 1·1 = −1, so (0,0,−1), matching a 90° Unity rotation about Y.
    /// </summary>
    private Vector3 RotateVectorByAxis(Vector3 center, Vector3 v, float angle) {
        Vector3 result = Vector3.zero;

        angle *= Mathf.Deg2Rad;

        result.x = center.x + (v.x - center.x) * Mathf.Cos(angle) + (v.z - center.z) * Mathf.Sin(angle);
        result.z = center.z + (v.z - center.z) * Mathf.Cos(angle) - (v.x - center.x) * Mathf.Sin(angle);
        result.y = v.y;

        return result;
    }

    /// <summary>
    /// Applies a new pose. An input counts as changed whenever it differs at all, since its squared
    /// difference only has to exceed zero. With nothing changed it returns at once and all world
    /// data stays as it was.
    /// </summary>
    public void UpdateTransform(Vector3 position, Vector3 eulerAngles, Vector3 scale) {
        bool positionIsDirty = (_position.x - position.x) * (_position.x - position.x) +
                               (_position.y - position.y) * (_position.y - position.y) +
                               (_position.z - position.z) * (_position.z - position.z) > 0f;

        bool rotationIsDirty = (_eulerAngles.x - eulerAngles.x) * (_eulerAngles.x - eulerAngles.x) +
                               (_eulerAngles.y - eulerAngles.y) * (_eulerAngles.y - eulerAngles.y) +
                               (_eulerAngles.z - eulerAngles.z) * (_eulerAngles.z - eulerAngles.z) > 0f;

        bool scaleIsDirty = (_scale.x - scale.x) * (_scale.x - scale.x) +
                            (_scale.y - scale.y) * (_scale.y - scale.y) +
                            (_scale.z - scale.z) * (_scale.z - scale.z) > 0f;

        if (!positionIsDirty && !rotationIsDirty && !scaleIsDirty) {
            return;
        }

        // Translation sits in the fourth column of a TRS matrix, apart from rotation and scale, so
        // patching three entries is enough.
        if (positionIsDirty) {
            _position = position;
            _trsMatrix.m03 = position.x;
            _trsMatrix.m13 = position.y;
            _trsMatrix.m23 = position.z;
        }

        if (rotationIsDirty) {
            _eulerAngles = eulerAngles;

            _rotation = Quaternion.Euler(
                    _eulerAngles.x, 
                    _eulerAngles.y, 
                    _eulerAngles.z);

            // Built apart from _trsMatrix, so the axes carry the rotation only and the scale stays
            // in _size.
            Matrix4x4 m = Matrix4x4.TRS(
                    MathHelper.Vec3Zero,
                    _rotation,
                    MathHelper.Vec3One);

            _forward = m.MultiplyVector(MathHelper.Vec3Forward);
            _right = m.MultiplyVector(MathHelper.Vec3Right);
            _up = m.MultiplyVector(MathHelper.Vec3Up);
        }

        if (scaleIsDirty) {
            _scale = scale;
            _size.x = _boundsSize.x * _scale.x;
            _size.y = _boundsSize.y * _scale.y;
            _size.z = _boundsSize.z * _scale.z;
        }

        if (scaleIsDirty || rotationIsDirty) {
            // Rebuilt from all three cached parts, so it also keeps any position set above.
            _trsMatrix = Matrix4x4.TRS(
                    _position,
                    _rotation,
                    _scale);
        }

        // Reached whenever anything changed, since any of the three moves the centre. A non-zero
        // local centre is rotated and scaled as well as moved.
        _centerPos = _trsMatrix.MultiplyPoint3x4(_boundsCenter);
    }

    /// <summary>
    /// Debug entry point. With isShowing set, it recomputes the eight corners from the current pose
    /// and passes the colour choice (cyan or green) on.
    /// </summary>
    public void Draw(bool isColorCyan) {
        if (!BoundBox.isShowing) {
            return;
        }

        CalcPositons();

        DrawDebugBoundingBox(isColorCyan);
    }

    #region BOX deprecated

    /// <summary>
    /// Builds a full TRS from the cached position, Euler angles and scale, and maps a local point
    /// into world space with it.
    /// </summary>
    private Vector3 MyTransformPoint(Vector3 tempPos) {
        Quaternion rot = Quaternion.Euler(
                    _eulerAngles.x,
                    _eulerAngles.y,
                    _eulerAngles.z);
        
        Matrix4x4 trsMatrix = Matrix4x4.TRS(
                _position,
                rot,
                _scale);

        return trsMatrix.MultiplyPoint3x4(tempPos);
    }

    /// <summary>
    /// Forms the local box corners from centre ± extents, where front means −Z and top means +Y,
    /// then maps each corner to world space.
    /// </summary>
    private void CalcPositons() {
        _frontTopLeft = new Vector3(_boundsCenter.x - _boundsExtents.x, _boundsCenter.y + _boundsExtents.y, _boundsCenter.z - _boundsExtents.z); // Front top left corner
        _frontTopRight = new Vector3(_boundsCenter.x + _boundsExtents.x, _boundsCenter.y + _boundsExtents.y, _boundsCenter.z - _boundsExtents.z); // Front top right corner
        _frontBottomLeft = new Vector3(_boundsCenter.x - _boundsExtents.x, _boundsCenter.y - _boundsExtents.y, _boundsCenter.z - _boundsExtents.z); // Front bottom left corner
        _frontBottomRight = new Vector3(_boundsCenter.x + _boundsExtents.x, _boundsCenter.y - _boundsExtents.y, _boundsCenter.z - _boundsExtents.z); // Front bottom right corner
        _backTopLeft = new Vector3(_boundsCenter.x - _boundsExtents.x, _boundsCenter.y + _boundsExtents.y, _boundsCenter.z + _boundsExtents.z); // Back top left corner
        _backTopRight = new Vector3(_boundsCenter.x + _boundsExtents.x, _boundsCenter.y + _boundsExtents.y, _boundsCenter.z + _boundsExtents.z); // Back top right corner
        _backBottomLeft = new Vector3(_boundsCenter.x - _boundsExtents.x, _boundsCenter.y - _boundsExtents.y, _boundsCenter.z + _boundsExtents.z); // Back bottom left corner
        _backBottomRight = new Vector3(_boundsCenter.x + _boundsExtents.x, _boundsCenter.y - _boundsExtents.y, _boundsCenter.z + _boundsExtents.z); // Back bottom right corner

        _frontTopLeft = MyTransformPoint(_frontTopLeft); // Front top left corner
        _frontTopRight = MyTransformPoint(_frontTopRight); // Front top right corner
        _frontBottomLeft = MyTransformPoint(_frontBottomLeft); // Front bottom left corner
        _frontBottomRight = MyTransformPoint(_frontBottomRight); // Front bottom right corner
        _backTopLeft = MyTransformPoint(_backTopLeft); // Back top left corner
        _backTopRight = MyTransformPoint(_backTopRight); // Back top right corner
        _backBottomLeft = MyTransformPoint(_backBottomLeft); // Back bottom left corner
        _backBottomRight = MyTransformPoint(_backBottomRight); // Back bottom right corner
    }

    private void DrawDebugBoundingBox(bool isColorCyan = true) {
        Color color = isColorCyan ? Color.cyan : Color.green;
    }

    #endregion

    /// <summary>
    /// Scratch buffer shared by every TestIntersection call and overwritten each time.
    /// </summary>
    private static readonly Vector3[] SeparateAxis = new Vector3[15];

    /// <summary>
    /// Separating-axis test for two oriented boxes: they overlap unless some axis keeps their
    /// projections apart. The candidates are the three axes of each box plus the nine cross
    /// products pairing one axis from each. If either argument is Zero the result is false.
    /// </summary>
    public static bool TestIntersection(BoundBox obb1, BoundBox obb2) {
        if (obb1 == BoundBox.Zero || obb2 == BoundBox.Zero) {
            return false;
        }

        // Quick XZ-plane reject before the axis tests. E.g. two boxes each 2 wide, 2 tall and 2 deep
        // give rA = rB = sqrt(3) ≈ 1.73, so horizontal centres more than ≈ 3.46 apart return false at once.
        float xC = obb1._centerPos.x - obb2._centerPos.x;
        float zC = obb1._centerPos.z - obb2._centerPos.z;
        float rA = obb1._size.magnitude * 0.5f;
        float rB = obb2._size.magnitude * 0.5f;

        if (xC * xC + zC * zC > (rA + rB) * (rA + rB)) {
            return false;
        }

        SeparateAxis[0] = obb1._forward;
        SeparateAxis[1] = obb1._right;
        SeparateAxis[2] = obb1._up;
        SeparateAxis[3] = obb2._forward;
        SeparateAxis[4] = obb2._right;
        SeparateAxis[5] = obb2._up;
        // Crossing parallel axes gives a zero-length vector, which normalises to the zero vector;
        // the loop below skips such axes.
        SeparateAxis[6] = Vector3.Cross(obb1._forward, obb2._forward).normalized;
        SeparateAxis[7] = Vector3.Cross(obb1._forward, obb2._right).normalized;
        SeparateAxis[8] = Vector3.Cross(obb1._forward, obb2._up).normalized;
        SeparateAxis[9] = Vector3.Cross(obb1._right, obb2._forward).normalized;
        SeparateAxis[10] = Vector3.Cross(obb1._right, obb2._right).normalized;
        SeparateAxis[11] = Vector3.Cross(obb1._right, obb2._up).normalized;
        SeparateAxis[12] = Vector3.Cross(obb1._up, obb2._forward).normalized;
        SeparateAxis[13] = Vector3.Cross(obb1._up, obb2._right).normalized;
        SeparateAxis[14] = Vector3.Cross(obb1._up, obb2._up).normalized;

        Vector3 T = obb1._centerPos - obb2._centerPos;

        for (int i = 0; i < 15; i++) {
            if (SeparateAxis[i] == MathHelper.Vec3Zero) {
                continue;
            }
            
            // The dot product of T with the axis: the distance between the centres measured along
            // it.
            float a = T.x * SeparateAxis[i].x + T.y * SeparateAxis[i].y + T.z * SeparateAxis[i].z;
            // Each box's projected radius is every half edge times how far its axis leans onto the
            // test axis. Example: an axis equal to obb1._right gives r1 = 0.5·_size.x, since the
            // other two axes are perpendicular to it.
            float r1 = 0.5f * (Mathf.Abs(Vector3.Dot(obb1._right, SeparateAxis[i]) * obb1._size.x) +
                    Mathf.Abs(Vector3.Dot(obb1._up, SeparateAxis[i]) * obb1._size.y) +
                    Mathf.Abs(Vector3.Dot(obb1._forward, SeparateAxis[i]) * obb1._size.z));
            float r2 = 0.5f * (Mathf.Abs(Vector3.Dot(obb2._right, SeparateAxis[i]) * obb2._size.x) +
                    Mathf.Abs(Vector3.Dot(obb2._up, SeparateAxis[i]) * obb2._size.y) +
                    Mathf.Abs(Vector3.Dot(obb2._forward, SeparateAxis[i]) * obb2._size.z));

            // An axis separates only if the centre distance along it exceeds the summed
            // projected radii of both boxes.
            if (Mathf.Abs(a) > r1 + r2) {
                return false;
            }
        }

        // No axis separated the boxes, so they overlap.
        return true;
    }
}
