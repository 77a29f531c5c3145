/*
 * Draws cell highlights for a grid as one mesh with a flat quad per cell, and places pallet models
 * on unlocked cargo cells. The constructor builds the vertex, normal, UV and triangle arrays once
 * and registers itself as the grid's listener and as a handler for OnUnlockCargoCells. After that
 * the grid drives it. OnGridVisibilityChange rewrites the UVs to pick an atlas column per cell and
 * rebuilds the mesh. The position and direction callbacks move the holder object. OnGridDestroy
 * unhooks everything and destroys the holder, together with the highlighter and pallets parented
 * under it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GridMarker : IGridListener
{
  /// <summary>
  /// One atlas column is 25/200 = 0.125 of the texture width in UV space. An icon index n starts at
  /// u = n × 0.125.
  /// </summary>
  private const float AtlasStep = 25f / 200f;
  private const string PalletPrefabPath = "Database/System/Carriages/CarriagePartsPrefabs/GoodsPalletView";
  private readonly GameObject _markerHolder;
  private readonly GameObject _highlighter;
  private readonly GameObject _parent;
  private Mesh _mesh;
  private readonly Vector3[] _vertices;
  private readonly Vector3[] _normals;
  private readonly Vector2[] _uv;
  private readonly int[] _triangles;
  private Material _material;
  private readonly List<GameObject> _gridObj;
  private readonly GameObject _palletPrefab;
  private MarkerType _markerType;

  public GridMarker(Grid grid, GameObject parentObject)
  {
    _parent = parentObject;
    // The prefab may come back null. UpdateCargoViews checks for this and then spawns no pallets.
    _palletPrefab = Preloader.LoadGameObject(PalletPrefabPath, false);
    _gridObj = new List<GameObject>();
    // The grid now holds a reference to this marker. That keeps it reachable after CreateMarker
    // drops its own local variable.
    grid.GridListener = this;
    grid.OnUnlockCargoCells += UpdateCargoViews;
    int columns = grid.ColumnCount;
    int rows = grid.RowCount;

    // Each cell takes four consecutive vertices starting at (j * columns + i) * 4. Example: with 3
    // columns, cell (1,2) is index 7 and uses vertices 28 to 31.
    _vertices = new Vector3[columns * rows * 4];
    _normals = new Vector3[columns * rows * 4];
    _uv = new Vector2[columns * rows * 4];

    for (int j = 0; j < rows; j++)
    {
      for (int i = 0; i < columns; i++)
      {
        
        Cell cell = grid[i, j];
        int index = j * columns + i;        
        int subIndex = index * 4;
        // Positions are taken relative to the grid origin because the holder itself is placed at
        // or under that origin.
        Vector3 position = cell.Position - grid.Position;
        // Quads sit 0.04 above the cell position; tender cells sit at 0.24.
        float halfSizeY = 0.04f;
        if (cell.IsTenderCell)
        {
          halfSizeY += 0.2f;
        }
        // Each quad is a unit square centred on the cell. Its corners run (-x,-z), (-x,+z),
        // (+x,+z), (+x,-z), which is the order the triangles and UVs rely on.
        _vertices[subIndex] = position + new Vector3(-0.5f, halfSizeY, -0.5f);
        _vertices[subIndex + 1] = position + new Vector3(-0.5f, halfSizeY, 0.5f);
        _vertices[subIndex + 2] = position + new Vector3(0.5f, halfSizeY, 0.5f);
        _vertices[subIndex + 3] = position + new Vector3(0.5f, halfSizeY, -0.5f);

        _normals[subIndex] = Vector3.up;
        _normals[subIndex + 1] = Vector3.up;
        _normals[subIndex + 2] = Vector3.up;
        _normals[subIndex + 3] = Vector3.up;

        _uv[subIndex] = Vector2.zero;
        _uv[subIndex + 1] = Vector2.zero;
        _uv[subIndex + 2] = Vector2.zero;
        _uv[subIndex + 3] = Vector2.zero;
      }
    }

    // Each cell gets two triangles from its four vertices, (0,1,2) and (2,3,0), so there are six
    // indices per cell.
    _triangles = new int[columns * rows * 2 * 3];
    int k = 0;
    for (int j = 0; j < rows; j++)
    {
      for (int i = 0; i < columns; i++)
      {
        int index = j * columns + i;
        int subIndex = index * 4;
        _triangles[k++] = subIndex;
        _triangles[k++] = subIndex + 1;
        _triangles[k++] = subIndex + 2;
        _triangles[k++] = subIndex + 2;
        _triangles[k++] = subIndex + 3;
        _triangles[k++] = subIndex;
      }
    }

    // With a parent, the holder sits at the parent's local origin and follows it. Without one,
    // OnGridPositionChange and OnGridDirectionChange place it in world space.
    _markerHolder = new GameObject("GridMarker_" + grid.Id);
    if (parentObject != null)
    {
      _markerHolder.transform.parent = parentObject.transform;
      _markerHolder.transform.localPosition = Vector3.zero;
    }

    // The MeshFilter must exist before CreateAndAssignMesh, because that method looks it up with
    // GetComponent.
    _highlighter = new GameObject("Grid Highlighter");
    _highlighter.AddComponent<MeshFilter>();
    _highlighter.transform.parent = _markerHolder.transform;
    _highlighter.transform.localPosition = Vector3.zero;
    _highlighter.transform.forward = _markerHolder.transform.forward;

    CreateAndAssignMesh();

    _material = Resources.Load("Materials/GridMarker", typeof(Material)) as Material;
    var meshRenderer= _highlighter.AddComponent<MeshRenderer>();
    meshRenderer.material = _material;
    meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    meshRenderer.receiveShadows = false;
    // The highlight stays hidden until OnGridVisibilityChange gets a kind other than None.
    _highlighter.SetActive(false);
    
    // The constructor calls the position and direction callbacks itself so the holder is placed
    // before the grid sends any change.
    UpdateCargoViews(grid);
    // update transform data
    OnGridPositionChange(grid, Vector3.zero);
    OnGridDirectionChange(grid, grid.Position, Quaternion.identity, Vector3.zero);
    // _markerType has not been assigned yet, so the UVs are built for its default enum value.
    SetUVs(grid, _markerType);
  }

  /// <summary>
  /// Nothing keeps the returned marker except the grid's listener reference and the event
  /// subscription set up in the constructor.
  /// </summary>
  public static void CreateMarker(Grid grid, GameObject parentObject)
  {
    GridMarker marker = new GridMarker(grid, parentObject);
    marker.Init();
  }

  private void Init()
  {
  }

  enum IconIndex
  {
    Empty = 0, Cargo = 1, Character = 2, Turret = 3, Device = 4
  }

  /// <summary>
  /// Every cell's quad gets either column 0 (empty) or the icon's column when the cell qualifies
  /// for the requested marker type. Example: Turret uses index 3, so a free turret cell gets u from
  /// 0.375 to 0.5. Cargo and Tender share the cargo icon.
  /// </summary>
  private void SetUVs(Grid grid, MarkerType markerType)
  {
    int columns = grid.ColumnCount;
    int rows = grid.RowCount;
    IconIndex icon = IconIndex.Empty;

    switch (markerType)
    {
      case MarkerType.Turret:
        icon = IconIndex.Turret;
        break;
      case MarkerType.Device:
        icon = IconIndex.Device;
        break;
      case MarkerType.Character:
        icon = IconIndex.Character;
        break;
      case MarkerType.Cargo:
      case MarkerType.Tender:
        icon = IconIndex.Cargo;
        break;
    }

    // The IconIndex value also serves as the atlas column number.
    int colorOffset = (int)icon;
    int emptyOffset = 0;

    for (int j = 0; j < rows; j++)
    {
      for (int i = 0; i < columns; i++)
      {
        Cell cell = grid[i, j];
        int index = j * columns + i;
        int subIndex = index * 4;
        float xOffset = emptyOffset * AtlasStep;
        switch (markerType)
        {
          // For characters, a cargo cell counts only when not at a station. Any counted cell must
          // also be enabled and unoccupied.
          case MarkerType.Character:
            if (!cell.IsCargoCell || !Game.IsStation)
            {
              if (!cell.IsDisabled && !cell.IsOccupiedByAny)
              {
                xOffset = colorOffset * AtlasStep;
              }
            }
            break;

          case MarkerType.Tender:
            if (cell.IsTenderCell && !cell.IsDisabled && !cell.IsOccupiedByAny)
            {
              xOffset = colorOffset * AtlasStep;
            }
            break;

          case MarkerType.Cargo:
            if (cell.IsCargoCell && !cell.IsDisabled && !cell.IsOccupiedByAny)
            {
              xOffset = colorOffset * AtlasStep;
            }
            break;

          // Turret and device cells qualify when no item is placed (ItemId == -1). The disabled
          // and occupancy flags are not checked for them.
          case MarkerType.Turret:
            if (cell.IsTurretCell && cell.ItemId == -1)
            {
              xOffset = colorOffset * AtlasStep;
            }
            break;

          case MarkerType.Device:
            if (cell.IsDeviceCell && cell.ItemId == -1)
            {
              xOffset = colorOffset * AtlasStep;
            }
            break;
        }

        // v spans the full texture height while u covers one column.
        float uvOffset = xOffset;
        _uv[subIndex] = new Vector2(uvOffset, 0);
        _uv[subIndex + 1] = new Vector2(uvOffset, 1);
        _uv[subIndex + 2] = new Vector2(uvOffset + AtlasStep, 1);
        _uv[subIndex + 3] = new Vector2(uvOffset + AtlasStep, 0);
      }
    }

    // The edited UV array has effect only once a new mesh is built from it.
    CreateAndAssignMesh();
  }

  /// <summary>
  /// All previously spawned pallets are destroyed and then rebuilt from scratch. This runs on
  /// construction and whenever the grid raises OnUnlockCargoCells.
  /// </summary>
  private void UpdateCargoViews(Grid grid)
  {
    if (_gridObj.Count > 0)
    {
      foreach (GameObject gridObject in _gridObj)
      {
        UnityEngine.Object.Destroy(gridObject);
      }
      _gridObj.Clear();
    }

    if (grid != null && _palletPrefab != null)
    {
      int count = grid.Cells.Length;
      for (int i = 0; i < count; ++i)
      {
        Cell cell = grid.Cells[i];
        // cellType is tested as a bit flag, so a cell carrying Cargo together with other type bits
        // still gets a pallet.
        if ((cell.cellType & ECellType.Cargo) != 0 
          && cell.isCargoCellUnlocked)
        {
          GameObject spawnedView = GameObject.Instantiate(_palletPrefab);
          spawnedView.transform.parent = _markerHolder.transform;
          // Pallets use the same grid-relative offset as the quads and face the grid's direction.
          spawnedView.transform.localPosition = cell.Position - grid.Position;
          spawnedView.transform.forward = grid.Direction;
          spawnedView.SetActive(true);
          _gridObj.Add(spawnedView);
        }
      }
    }
  }

  /// <summary>
  /// A new Mesh is built from the shared arrays on every call. Bounds are recalculated so the mesh
  /// is culled correctly after it changes.
  /// </summary>
  private void CreateAndAssignMesh()
  {
    _mesh = new Mesh { vertices = _vertices, triangles = _triangles, normals = _normals, uv = _uv };
    _mesh.RecalculateBounds();
    _mesh.RecalculateNormals();

    MeshFilter meshFilter = _highlighter.GetComponent<MeshFilter>();
    meshFilter.mesh = _mesh;
  }

  /// <summary>
  /// None hides the highlight and records None. Any other kind triggers a UV rebuild only when it
  /// differs from the current kind or when force is set. Otherwise the call does nothing, so force
  /// is what refreshes the view after cell states change.
  /// </summary>
  public void OnGridVisibilityChange(Grid grid, MarkerType kind, bool force = false)
  {
		if (kind == MarkerType.None)
		{
			_markerType = kind;
			_highlighter.SetActive(false);
			return;
		}
		if (_markerType != kind || force)
    {
      SetUVs(grid, kind);
      _markerType = kind;
      _highlighter.SetActive(true);
    }
  }

  /// <summary>
  /// The holder is moved only when there is no parent. With a parent it stays at local zero and
  /// inherits the parent's transform.
  /// </summary>
  public void OnGridPositionChange(Grid grid, Vector3 offset)
  {
    if (grid == null || _markerHolder == null)
    {
      return;
    }

    if (_parent == null)
    {
      _markerHolder.transform.localPosition = grid.Position;
    }
  }

  /// <summary>
  /// Without a parent, the holder's right axis is aligned to grid.Direction.
  /// </summary>
  public void OnGridDirectionChange(Grid grid, Vector3 parentPos, Quaternion rotation, Vector3 originValue)
  {
    if (_parent == null)
    {
      _markerHolder.transform.right = grid.Direction;
    }
  }

  /// <summary>
  /// The handler and the listener are detached before the holder is destroyed, so the grid stops
  /// calling into a marker whose objects are gone.
  /// </summary>
  public void OnGridDestroy(Grid grid)
  {
    if (grid != null)
    {
      grid.OnUnlockCargoCells -= UpdateCargoViews;
      grid.GridListener = null;
    }
    
    if (_markerHolder != null)
    {
      _markerHolder.SetActive(false);
      // DestroyImmediate is used whenever the code runs inside the editor; Destroy is used
      // otherwise. Pallets and the highlighter go with the holder because they are its children.
      if (Application.isEditor)
      {
        GameObject.DestroyImmediate(_markerHolder);
      }
      else
      {
        GameObject.Destroy(_markerHolder);
      }
    }
  }
}
