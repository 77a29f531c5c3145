/*
 * Runs in edit mode to move a mesh's pivot by dragging a child sphere handle. OnEnable caches the
 * shared mesh's vertices plus a restore copy and creates the handle. UpdatePivot shifts every
 * vertex by the handle's movement, turned into local units, and moves the object to the handle.
 * Restore writes the cached vertices back. Because the shared mesh is edited, every object using
 * that mesh sees the changes.
 */
#region

using UnityEngine;

#endregion

[ExecuteInEditMode]
public class PivotEditor : MonoBehaviour, IMeshableEditor
{
	public Mesh Mesh
	{
		get { return _mesh; }
	}

	private Mesh _mesh;
	private Vector3[] _vertices;
	private GameObject _handle;

	public void OnEnable()
	{
		_mesh = GetComponent<MeshFilter>().sharedMesh;
		_vertices = _mesh.vertices;
		// Cloned so that shifting _vertices in place leaves the restore copy untouched.
		_verticesToRestore = (Vector3[])_vertices.Clone();
		_previousPivot = transform.position;

		// The handle is created once. A later OnEnable reuses it but resets the vertex caches and
		// the previous pivot.
		if (_handle == null)
		{
			_handle = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			_handle.transform.position = _previousPivot;
			_handle.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			_handle.transform.parent = transform;
		}
	}

	private void OnDestroy()
	{
		CleanUp();
	}

	public void CleanUp()
	{
		if (_handle != null)
		{
			// DestroyImmediate is used because in edit mode there is no frame loop to run a
			// deferred Destroy.
			DestroyImmediate(_handle);
			_handle = null;
		}
	}

	private Vector3[] _verticesToRestore;

	public void Restore()
	{
		_mesh.vertices = _verticesToRestore;
		_mesh.RecalculateBounds();
		_mesh.RecalculateNormals();
	}

	private Vector3 _previousPivot;

	public void UpdatePivot()
	{
		if (_handle != null)
		{
			// Old minus new: dragging the handle +1 on x gives a delta of (-1, 0, 0).
			Vector3 deltaPosition = _previousPivot - _handle.transform.position;
			_previousPivot = _handle.transform.position;
			Vector3 inverseScale = transform.lossyScale;
			inverseScale.x = 1 / inverseScale.x;
			inverseScale.y = 1 / inverseScale.y;
			inverseScale.z = 1 / inverseScale.z;

			// With lossy scale 2, that delta becomes (-0.5, 0, 0) in local units. It shifts the
			// vertices 1 world unit back, against the object's +1 move.
			var localPivotDelta = Vector3.Scale(inverseScale, deltaPosition); // that's a crucial code for moving the vertices.

			for (int i = 0, imax = _vertices.Length; i < imax; i++)
			{
				_vertices[i] += localPivotDelta;
			}
			_mesh.vertices = _vertices;
			// The object takes the handle's dragged position; the opposite vertex shift keeps the
			// geometry where it was.
			transform.position = _handle.transform.position = transform.position - deltaPosition;
			_mesh.RecalculateBounds();
			_mesh.RecalculateNormals();
		}
	}
}
