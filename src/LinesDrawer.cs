/*
 * Batches flat line segments into a single mesh that is drawn in one call. AddLine appends a
 * four-vertex quad per segment to pending lists, Init moves those lists into the mesh and empties
 * them, and Draw submits that mesh with an identity transform on layer 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class LinesDrawer
{
    private readonly Mesh _linesMesh;
    private readonly Material _material;

    private readonly float _width;
    private readonly float _height;

    private readonly List<Vector3> _vertices = new List<Vector3>();
    private readonly List<int> _triangles = new List<int>();
    private readonly List<Vector2> _uvs = new List<Vector2>();

    public LinesDrawer(Material material, float width, float height, Color color)
    {
        _material = material;
        _linesMesh = new Mesh();

        _width = width;
        _height = height;
    }

    public void AddLine(Vector3 start, Vector3 end)
    {
        int startIndex = _vertices.Count;

        start.y = _height;
        end.y = _height;

        // Both ends are forced to the same height, so the direction has no Y part, and swapping X
        // and Z with one sign flip gives a horizontal perpendicular; a line along (1,0,0) gets an
        // offset along (0,0,1).
        Vector3 vector = (end - start).normalized;
        Vector3 norm = new Vector3(-vector.z, vector.y, vector.x);


        _vertices.Add(start);

        // The width is added on one side only, so each quad spans from the given line to one width
        // beside it rather than being centred on it.
        Vector3 s2 = start + norm * _width;
        _vertices.Add(s2);

        _vertices.Add(end);

        Vector3 s4 = end + norm * _width;
        _vertices.Add(s4);

        _triangles.Add(startIndex);
        _triangles.Add(startIndex + 1);
        _triangles.Add(startIndex + 3);

        _triangles.Add(startIndex + 3);
        _triangles.Add(startIndex + 2);
        _triangles.Add(startIndex);

        _uvs.Add(new Vector2(0, 0));
        _uvs.Add(new Vector2(1, 0));
        _uvs.Add(new Vector2(0, 1));
        _uvs.Add(new Vector2(1, 1));
    }

    public void Init()
    {
        // The whole mesh is replaced by the pending lines and the lists are then cleared, so lines
        // added afterwards only appear after the next Init.
        _linesMesh.Clear();
        _linesMesh.vertices = _vertices.ToArray();
        _linesMesh.triangles = _triangles.ToArray();
        _linesMesh.uv = _uvs.ToArray();
        _vertices.Clear();
        _triangles.Clear();
        _uvs.Clear();
        _linesMesh.RecalculateBounds();
        _linesMesh.RecalculateNormals();
    }

    public void Draw()
    {
        Graphics.DrawMesh(_linesMesh, Matrix4x4.identity, _material, 0);
    }
}
