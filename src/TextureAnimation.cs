/*
 * Draws many short sprite-sheet animations as quads in one shared dynamic mesh. TextureAnimation
 * holds the material, quad size and default clip; a SpriteSheetEffect built from it owns the mesh
 * and a fixed-size pool of entries. Play adds either a fixed quad at a point or a strip that grows
 * from a start point to an end point at a given speed. The owner must call Update every frame to
 * advance frames, drop finished entries and rewrite vertices and UVs, and OnDestroy to remove the
 * created GameObject.
 */
using System;
using UnityEngine;

public class SpriteSheetEffect
{
    /// <summary>
    /// Arrays are sized for the full pool up front; all-zero triangle indices mean nothing is drawn
    /// until entries are added.
    /// </summary>
    public SpriteSheetEffect(TextureAnimation effect)
    {
        _effect = effect;
        _mesh = new Mesh();
        _mesh.MarkDynamic();
        _mesh.Clear();
        _verts = new Vector3[MaxVertsCount];
        _uv = new Vector2[MaxVertsCount];
        _triangles = new int[MaxTrianglesCount];
        Array.Clear(_triangles, 0, MaxTrianglesCount);
        _mesh.vertices = _verts;
        _mesh.uv = _uv;
        _mesh.triangles = _triangles;
        _renderer = new GameObject("BakedEffect_" + effect.name);
        MeshRenderer mr = _renderer.AddComponent<MeshRenderer>();
        mr.sharedMaterial = effect.mat;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.receiveShadows = false;
        _renderer.AddComponent<MeshFilter>().mesh = _mesh;
    }

    public void OnDestroy()
    {
        UnityEngine.Object.Destroy(_renderer);
    }

    public void Update(float dt)
    {
        float t = Time.time;
        // Walking backwards means the last entry, swapped into a removed slot, was already updated
        // this frame.
        for (int i = _count - 1; i >= 0; --i)
        {
            Data data = _pool[i];
            data.nextTime += dt;
            if (data.nextTime >= data.time)
            {
                _isDirty = true;
                // Late frames are skipped in bulk: at 25 fps (0.04 s) with 0.09 s accumulated, it
                // advances round(2.25) = 2 frames and keeps 0.01 s.
                int skipFrame = Mathf.RoundToInt(data.nextTime / data.time);
                data.frameInd += skipFrame;
                // An entry ends when a non-looped clip runs past its last frame or its end time
                // passes.
                if (data.frameInd >= data.clip.frames.Length && !data.clip.looped
                    || data.endTime <= t)
                {
                    // Removal swaps the last entry, with its four vertices and UVs, into this
                    // slot; UpdateMesh then clears the surplus triangles.
                    if (i != --_count)
                    {
                        _pool[i] = _pool[_count];
                        for (int k = 0; k < 4; ++k)
                        {
                            _uv[i * 4 + k] = _uv[_count * 4 + k];
                            _verts[i * 4 + k] = _verts[_count * 4 + k];
                        }
                    }
                    continue;
                }
                // Looped clips wrap: frame 27 of a 25-frame clip becomes 2.
                if (data.frameInd >= data.clip.frames.Length)
                    data.frameInd %= data.clip.frames.Length;
                data.nextTime -= data.time * skipFrame;
            }
            // A moving strip's head (vertices 1 and 2) travels along forward up to maxDist, while
            // its tail (0 and 3) stays at the start until the strip is size.x long; with size.x 2
            // and 5 travelled, the tail sits 3 further on.
            if (data.speed > 0)
            {
                int vind = i * 4;
                float dist = (t - data.startTime) * data.speed;
                if (dist <= _effect.size.x)
                {
                    _verts[vind] = data.top;
                    _verts[vind + 3] = data.bottom;
                }
                else
                {
                    Vector3 offset = (dist - _effect.size.x) * data.forward;
                    _verts[vind] = data.top + offset;
                    _verts[vind + 3] = data.bottom + offset;
                }
                if (dist > data.maxDist)
                    dist = data.maxDist;
                _verts[vind + 1] = data.top + data.forward * dist;
                _verts[vind + 2] = data.bottom + data.forward * dist;
            }
            // Data is a struct, so the updated copy must be written back.
            _pool[i] = data;
            int ind = i * 4;
            TextureAnimation.Frame f = data.clip.frames[data.frameInd];
            // A moving entry keeps its strip; the frame's extents place the others' quads.
            if (data.speed <= 0)
            {
                // Fixed quads put each corner at pos plus frame extents times the half-size axes,
                // so extents of 1 span the full size.
                _verts[ind] = data.pos + data.right * f.top - data.forward * f.left;
                _verts[ind + 1] = data.pos + data.right * f.top + data.forward * f.right;
                _verts[ind + 2] = data.pos - data.right * f.bottom + data.forward * f.right;
                _verts[ind + 3] = data.pos - data.right * f.bottom - data.forward * f.left;
            }
            _uv[ind] = f.uv[0];
            _uv[ind + 1] = f.uv[1];
            _uv[ind + 2] = f.uv[2];
            _uv[ind + 3] = f.uv[3];
        }
        // Skips the mesh upload when nothing changed; an emptied pool clears its last drawn
        // triangles.
        if (_isDirty)
            UpdateMesh();
    }

    void UpdateMesh()
    {
        _mesh.vertices = _verts;
        _mesh.uv = _uv;
        if (_count != _oldCount)
        {
            if (_oldCount <= _count)
            {
                // New entries get two triangles, (0,1,3) and (1,2,3), over their four vertices.
                for (int i = _oldCount; i < _count; ++i)
                {
                    int vind = i * 4;
                    int tind = i * 6;
                    _triangles[tind] = vind;
                    _triangles[tind + 1] = vind + 1;
                    _triangles[tind + 2] = vind + 3;
                    _triangles[tind + 3] = vind + 1;
                    _triangles[tind + 4] = vind + 2;
                    _triangles[tind + 5] = vind + 3;
                }
            }
            else
            {
                // Removed entries' indices are zeroed, collapsing their triangles onto vertex 0.
                Array.Clear(_triangles, _count * 6, (_oldCount - _count) * 6);
            }
            _oldCount = _count;
            _mesh.triangles = _triangles;
        }
        _mesh.RecalculateBounds();
        _isDirty = false;
    }

    public void Play(Vector3 pos)
    {
        Play(pos, Vector3.right, Camera.main.transform.up);
    }

    public void Play(TextureAnimation.Clip clip, Vector3 startPos, Vector3 endPos, float speed)
    {
        Data data = new Data();
        data.forward = (endPos - startPos).normalized;
        // The direction turned a quarter about the Y axis, scaled to half of size.y, sets the
        // strip's width.
        Vector3 forward = new Vector3(-data.forward.z, data.forward.y, data.forward.x) * _effect.size.y * 0.5f;
        data.top = startPos + forward;
        data.bottom = startPos - forward;
        data.speed = speed;
        data.clip = clip;
        data.time = 1.0f / clip.frameRate;
        data.maxDist = (endPos - startPos).magnitude;
        data.startTime = Time.time;
        // The strip ends when its tail reaches the end point: maxDist 10, size.x 2 and speed 4
        // give 3 s after start.
        data.endTime = (data.maxDist + _effect.size.x) / speed + data.startTime;
        _pool[_count++] = data;
        _isDirty = true;
    }

    public void Play(Vector3 pos, Vector3 forward, Vector3 right, bool isCenterAligned = true)
    {
        Data data = new Data();
        data.frameInd = 0;
        data.nextTime = 0;
        // No end time: the clip's last frame ends it, or nothing when looped.
        data.endTime = float.MaxValue;
        data.clip = _effect.clip;
        data.time = 1.0f / data.clip.frameRate;
        data.pos = pos;
        data.forward = forward * _effect.size.x * 0.5f;
        data.right = right * _effect.size.y * 0.5f;
        // Non-centred quads shift half a length forward, so pos becomes the back edge for a frame
        // with left 1.
        if (!isCenterAligned)
        {
            data.pos += data.forward;
        }
        _pool[_count++] = data;
        _isDirty = true;
    }

    private struct Data
    {
        public Vector3 pos;
        public Vector3 forward;
        public Vector3 right;
        public int frameInd;
        public float time;
        public float nextTime;
        public Vector3 top;
        public Vector3 bottom;
        public float startTime;
        public float endTime;
        public float speed;
        public float maxDist;
        public TextureAnimation.Clip clip;
    }

    const int PoolSize = 1000;
    const int MaxVertsCount = PoolSize * 4;
    const int MaxTrianglesCount = PoolSize * 6;
    private int _count;
    private int _oldCount;
    private readonly Mesh _mesh;
    private readonly Vector3[] _verts;
    private readonly Vector2[] _uv;
    private readonly int[] _triangles;
    private bool _isDirty;
    private readonly GameObject _renderer;
    private readonly TextureAnimation _effect;
    private readonly Data[] _pool = new Data[PoolSize];
}

public class TextureAnimation : MonoBehaviour
{
    /// <summary>
    /// Frame UVs are listed in the corner order the vertices use; extents are multiples of the half
    /// size.
    /// </summary>
    [Serializable]
    public class Frame
    {
        public Vector2[] uv = new Vector2[4];
        public float left = 1.0f;
        public float right = 1.0f;
        public float top = 1.0f;
        public float bottom = 1.0f;
    }

    [Serializable]
    public class Clip
    {
        public Frame[] frames = null;
        public float frameRate = 25;
        public bool looped = true;
    }

    public Material mat;
    public Vector2 size;
    public Clip clip;
}
