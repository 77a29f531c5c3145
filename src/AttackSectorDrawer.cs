/*
 * Batches attack-sector fans into one dynamic mesh and draws it. Reserve allocates the mesh and
 * fixed-size buffers, Clear resets the counters, AddSector appends vertices and triangles, and
 * Flush uploads the data. Flush draws only when Options.ShowAttacSector is set. AddSector writes
 * into the buffers without bounds checks, so Reserve must first be called with enough room.
 */
using System;
using UnityEngine;

public class AttackSectorDrawer
{
	private Mesh _mesh;

	private readonly Material _mat;

	private Vector3[] _verts;

	private int[] _indexes;

	private Color[] _colors;

	private int _numVerts = 0;
	private int _numInds = 0;

	public AttackSectorDrawer(Material m)
	{
		// Works on a copy, so later changes to _mat leave the passed material untouched.
		_mat = new Material(m);
		_mat.CopyPropertiesFromMaterial(m);
	}

	public void AddSector(Vector3 pos, Vector3 cellDir, float range, AttackSector sector)
	{
		var startAngleVec = sector.left;
		var endAngleVec = sector.right;
		endAngleVec.y = startAngleVec.y = 0;
		var angle = sector.endAngle - sector.startAngle;
		Color color = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.sectorTint;

		// Rotates the sector edges in the XZ plane so that local +X points along cellDir. Example:
		// cellDir (0,0,1) gives dirX 0 and dirZ -1, which turns (1,0,0) into (0,0,1).
		var dirX = cellDir.x;
		var dirZ = -cellDir.z;

		var startAngleX = startAngleVec.x * dirX + startAngleVec.z * dirZ;
		var startAngleZ = -startAngleVec.x * dirZ + startAngleVec.z * dirX;

		startAngleVec.x = startAngleX;
		startAngleVec.z = startAngleZ;

		var endAngleX = endAngleVec.x * dirX + endAngleVec.z * dirZ;
		var endAngleZ = -endAngleVec.x * dirZ + endAngleVec.z * dirX;

		endAngleVec.x = endAngleX;
		endAngleVec.z = endAngleZ;

		bool isFirst = true;
		Vector3 currentRay = startAngleVec.normalized;
		Quaternion oneDeg = Quaternion.AngleAxis(1, Vector3.up);
		// Takes one step per degree, so a 90-degree sector takes 91 steps and adds up to 182
		// vertices. At each step, the Slerp length sets the inner radius and range sets the outer
		// one. Steps whose inner radius reaches range are skipped.
		for (int i = 0; i <= (int)angle; i++)
		{
			var currentEdge = Vector3.Slerp(startAngleVec, endAngleVec, i / angle);
			var dist = currentEdge.magnitude;

			if (dist >= range)
				continue;

			_verts[_numVerts] = pos + currentRay * dist;
			_colors[_numVerts] = color;
			_numVerts++;

			_verts[_numVerts] = pos + currentRay * range;
			_colors[_numVerts] = color;
			_numVerts++;

			currentRay = oneDeg * currentRay;

			if (isFirst)
				isFirst = false;
			else
			{
				// From the second kept pair on, two triangles join the previous inner/outer pair
				// to the current pair.
				_indexes[_numInds++] = _numVerts - 4;
				_indexes[_numInds++] = _numVerts - 3;
				_indexes[_numInds++] = _numVerts - 1;

				_indexes[_numInds++] = _numVerts - 4;
				_indexes[_numInds++] = _numVerts - 2;
				_indexes[_numInds++] = _numVerts - 1;
			}
		}
	}

	public void Reserve(int numVertsToReserv)
	{
		if (numVertsToReserv <= 0)
			return;

		_numVerts = 0;
		_mesh = new Mesh();
		_verts = new Vector3[numVertsToReserv];
		// Sized at three indices per vertex, matching six indices per two new vertices.
		_indexes = new int[numVertsToReserv * 3];

		_colors = new Color[numVertsToReserv];
		for (int i = 0; i < _colors.Length; i++)
		{
			_colors[i] = Color.white;
		}
		_mesh.MarkDynamic();
		_mesh.Clear();
	}

	public void Clear()
	{
		_numVerts = 0;
		_numInds = 0;
	}

	public void Flush(Matrix4x4 matrix)
	{
		if (_numInds == 0)
			return;
		UpdateMesh();

		// Vertices are set in UpdateMesh before triangles, because Unity validates indices against
		// the current vertex array.
		_mesh.triangles = _indexes;
		_mesh.RecalculateBounds();

		if (Options.ShowAttacSector)
			Graphics.DrawMesh(_mesh, matrix, _mat, 0);
	}

	private void UpdateMesh()
	{
		_mesh.vertices = _verts;
		_mesh.colors = _colors;

		// Zeroes the unused tail left over from a larger earlier batch. Those entries become
		// degenerate triangles on vertex 0 instead of stale geometry.
		if (_numInds < _indexes.Length)
		{
			Array.Clear(_indexes, _numInds, _indexes.Length - _numInds);
		}
	}
}
