/*
 * Edits a mesh's vertices in the editor or at runtime through one cube handle per vertex. OnEnable
 * builds the handles and keeps a copy of the original vertices. Update copies handle positions
 * back into the mesh every frame, and Restore resets both the mesh and the handles to the copy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VerticesEditor : MonoBehaviour, IMeshableEditor
{
	public float handlesScale = 0.5f;

	public bool immutableZ = true;

	private Mesh _mesh;
	private Vector3[] _vertices;
	private GameObject[] _handles;
	private Vector3[] _verticesToRestore;

	public Mesh Mesh
	{
		get
		{ 
			return _mesh; 
		}
		private set
		{
		}
	}

	public void OnEnable()
	{
		this.CleanUp();

		// Works on sharedMesh, so changes reach the mesh asset itself rather than a per-object
		// copy.
		_mesh = GetComponent< MeshFilter >().sharedMesh;
		_vertices = _mesh.vertices;
		_verticesToRestore = (Vector3[])_vertices.Clone();
		_handles = new GameObject[_vertices.Length];

		Vector3 meshScale = new Vector3( handlesScale, handlesScale, handlesScale );
		for ( int i = 0, count = _vertices.Length; i < count; i++ )
		{
			Vector3 point = transform.TransformPoint( _vertices[ i ] );
			GameObject handle = GameObject.CreatePrimitive( PrimitiveType.Cube );			
			handle.transform.position = point;
			// Reparenting keeps the world position, so each handle's localPosition equals its
			// vertex.
			handle.transform.parent = transform;
			handle.transform.localScale = meshScale;
			_handles[ i ] = handle;
		}
	}
	
	private void OnDestroy()
	{
		CleanUp();
	}
	
	public void CleanUp()
	{
		if ( _handles != null ) 
		{
			foreach ( GameObject go in _handles ) 
			{
				DestroyImmediate(go);
			}
			_handles = null;
		}
	}

	public void Restore()
	{
		_vertices = (Vector3[])_verticesToRestore.Clone();
		if ( _handles != null )
		{
			for ( int i = 0, count = _vertices.Length; i < count; i++ )
			{
				_handles[ i ].transform.localPosition = _vertices[ i ];
			}
		}
		_mesh.vertices = _verticesToRestore;
		_mesh.RecalculateBounds();
		_mesh.RecalculateNormals();
	}
	
	public void Update()
	{
		if ( _handles != null )
		{
			for (int i = 0, count = _vertices.Length; i < count; i++)
			{
				Vector3 point = _handles[i].transform.localPosition;
				Vector3 oldPoint = _vertices[i];
				if( immutableZ )
				{
					// With immutableZ the previous z is kept and written back to the handle, so
					// dragging along z is undone.
					point.z = oldPoint.z;
				}
				
				_vertices[i] = point;
				_handles[i].transform.localPosition = point;
			}

			_mesh.vertices = _vertices;
			_mesh.RecalculateBounds();
			_mesh.RecalculateNormals();
		}
	}
}
