using System;
using System.Collections.Generic;
using UnityEngine;

public class Grid
{
    /// <summary>
    /// Builds an empty grid with no cells, CellSize 1, and RowCount left at 0.
    /// </summary>
    public Grid()
    {
        this.Direction = DefaultConstants.RailroadDirection;
        this._cells = new Cell[0];
        ColumnCount = 0;
        this.CellSize = 1f;
    }

    /// <summary>
    /// Places each CellContext at the index row * colCount + column. Each cell gets its centered
    /// local position, a +x direction, and UpdateVisibility as its state-change callback. After
    /// that it marks the window-facing attack sectors of every cell.
    /// </summary>
    public Grid(CellContext[] cells,int colCount,int rowCount,int parentId,float altitude,float cellSize = 1)
    {
        this.Direction = DefaultConstants.RailroadDirection;
        // The array is sized to the number of contexts, so the contexts must cover exactly
        // colCount * rowCount distinct positions for every computed index to land inside it.
        this._cells = new Cell[cells.Length];
        this._altitude = altitude;
        this.ColumnCount = colCount;
        this.RowCount = rowCount;
        this.CellSize = cellSize;
        this.Id = parentId;

        for (int i = 0; i < cells.Length; i++)
        {
            Cell cell = new Cell(cells[i],parentId);
            cell.Direction = new Vector3(1, 0, 0);
            cell.Position = LocalCellPosition(cells[i].column, cells[i].row);
            cell.OnStateChanged = UpdateVisibility;
            this[cells[i].column,cells[i].row] = cell;
        }

        // Half-cell offsets to a cell's four edges: index 0 points toward -z (row 0), 1 toward +z
        // (last row), 2 toward -x (column 0), and 3 toward +x (last column).
        Vector3[] rimPoints = new Vector3[]
        {
            new Vector3(0f, 0f, -CellSize * 0.5f),
            new Vector3(0f, 0f, +CellSize * 0.5f),
            new Vector3(-CellSize * 0.5f, 0, 0f),
            new Vector3(CellSize * 0.5f, 0, 0f)
        };

        // Window Cells Define
        for (int i = 0; i < _cells.Length; i++)
        {
            // For each cell, every window cell on the border adds the point just past its outer
            // edge. GetSectorForPos on the current cell gives the index of the attack sector
            // holding that point, and that sector is flagged as a window. A corner window cell can
            // flag two sectors. Every cell is compared with every other cell, so the loop grows
            // with the square of the cell count.
            Cell currCell = _cells[i];

            for (int j = 0; j < _cells.Length; j++)
            {
                Cell windowCell = _cells[j];
                if (windowCell.IsWindowPoint)
                {
                    // A window cell in column 0 faces -x, so the point past its left edge is used;
                    // the other three checks follow the same pattern.
                    if (windowCell.column == 0)
                    {
                        int ind = currCell.GetSectorForPos(windowCell.Position + rimPoints[2]);
                        if (ind != -1)
                        {
                            currCell.attackSectors[ind].isWindow = true;
                        }
                    }

                    if (windowCell.column == ColumnCount - 1)
                    {
                        int ind = currCell.GetSectorForPos(windowCell.Position + rimPoints[3]);
                        if (ind != -1)
                        {
                            currCell.attackSectors[ind].isWindow = true;
                        }
                    }

                    if (windowCell.row == 0)
                    {
                        int ind = currCell.GetSectorForPos(windowCell.Position + rimPoints[0]);
                        if (ind != -1)
                        {
                            currCell.attackSectors[ind].isWindow = true;
                        }
                    }

                    if (windowCell.row == RowCount - 1)
                    {
                        int ind = currCell.GetSectorForPos(windowCell.Position + rimPoints[1]);
                        if (ind != -1)
                        {
                            currCell.attackSectors[ind].isWindow = true;
                        }
                    }
                }
            }
        }
    }

    public float CellSize { get; private set; }

    public Vector3 Position { get; private set; }
    public Vector3 Direction { get; private set; }

    public Action<Grid> OnUnlockCargoCells { get; set; }

    /// <summary>
    /// The listener hears about a change only when the value actually differs, and the last
    /// argument is false; UpdateVisibility re-sends the same value with true.
    /// </summary>
    public MarkerType GridVisibility
    {
        get { return _gridVisibility; }
        set
        {
            if (value != _gridVisibility)
            {
                _gridVisibility = value;
                if (GridListener != null)
                {
                    GridListener.OnGridVisibilityChange(this, value, false);
                }
            }
        }
    }

    public IGridListener GridListener { get; set; }

    public int ColumnCount { get; private set; }

    public int RowCount { get; private set; }

    /// <summary>
    /// Adds the offset to Position, moves every cell by the same amount, then tells the listener.
    /// </summary>
    public void AdjustPosition(Vector3 offset)
    {
        Position += offset;
        for (int i = 0; i < _cells.Length; ++i)
        {
            _cells[i].AdjustPosition(offset);
        }

        if (GridListener != null)
        {
            GridListener.OnGridPositionChange(this, offset);
        }
    }

    public int Id { get; private set; }

    /// <summary>
    /// Direction is taken directly from originValue rather than derived from the rotation; the
    /// cells are re-oriented from parentPos and the rotation.
    /// </summary>
    public void SetDirection(Vector3 parentPos, Quaternion rotation, Vector3 originValue)
    {        
        this.Direction = originValue;

        for (int i = 0; i < _cells.Length; ++i)
        {
            _cells[i].AdjustDirection(parentPos, rotation);
        }
        if (GridListener != null)
        {
            GridListener.OnGridDirectionChange(this, parentPos, rotation, originValue);
        }
    }

    /// <summary>
    /// Runs whenever any cell's state changes. It re-announces the current visibility, except when
    /// that visibility is None.
    /// </summary>
    void UpdateVisibility()
    {
        if (GridListener != null && GridVisibility != MarkerType.None)
        {
            GridListener.OnGridVisibilityChange(this, this.GridVisibility, true);
        }
    }

    /// <summary>
    /// Centers the grid on the local origin. For example, with 4 columns and CellSize 1 the width
    /// is 4: column 0 gives 0 - 2 + 0.5 = -1.5 and column 3 gives 1.5. The y value is the altitude.
    /// </summary>
    public Vector3 LocalCellPosition(int column, int row)
    {
        float width = ColumnCount * CellSize;
        float height = RowCount * CellSize;
        Vector3 position;
        position.x = column * CellSize - 0.5f * width + CellSize * 0.5f;
        position.y = _altitude;
        position.z = row * CellSize - 0.5f * height + CellSize * 0.5f;
        return position;
    }

    public Vector3 LocalCellPosition(Cell cell)
    {
        return LocalCellPosition(cell.column, cell.row);
    }

    public Cell[] Cells
    {
        get { return _cells; }
    }

    /// <summary>
    /// Checks only the flat index. With 4 columns, (col 5, row 0) gives index 5, which counts as
    /// valid and points at cell (1, 1).
    /// </summary>
    public bool PosIsValid(int col, int row)
    {
        var ind = row * ColumnCount + col;

        return ind >= 0 && ind < _cells.Length;
    }

    public bool PosIsValid(CellPositionContext cellPos)
    {
        var ind = cellPos.row * ColumnCount + cellPos.col;

        return ind >= 0 && ind < _cells.Length;
    }

    /// <summary>
    /// The getter throws ArgumentOutOfRangeException when the flat index falls outside the array;
    /// only the constructor uses the setter.
    /// </summary>
    public Cell this[int col, int row]
    {
        get
        {
            int pos = row * ColumnCount + col;
            if (pos < 0 || pos >= _cells.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            return _cells[pos];
        }
        private set
        {
            if (row < 0 || row > RowCount)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (col < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            _cells[row * ColumnCount + col] = value;
        }
    }

    /// <summary>
    /// Drops all cells and resets ColumnCount; RowCount keeps its value.
    /// </summary>
    public void Clean()
    {
        Array.Resize(ref _cells, 0);
        ColumnCount = 0;
    }

    /// <summary>
    /// Returns the first unoccupied ally or enemy spawn cell in array order, starting from row 0,
    /// or null if there is none.
    /// </summary>
    public Cell GetSpawnCell(bool isEnemy = false)
    {
        foreach (var c in _cells)
        {
            if (c.IsAllySpawnPoint && isEnemy == false && !c.IsOccupiedByCharacter())
            {
                return c;
            }

            if (c.IsEnemySpawnPoint && isEnemy == true && !c.IsOccupiedByCharacter())
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// Scans rows from last to first and columns left to right, so results run from the top row
    /// down. It skips cells that are occupied, disabled, or outside the columns [minCol, maxCol).
    /// When flags are given, a cell must have at least one of them. If Cargo is among the flags,
    /// the cell must also be unlocked cargo, even when it matched on a different flag. The result
    /// is the shared _tmpCells list, which the next call overwrites.
    /// </summary>
    private List<Cell> EmptyCells(ECellType alsoCheckTheseFlags = 0, int minCol = 0, int maxCol = int.MaxValue)
    {
        _tmpCells.Clear();
        for (int i = RowCount - 1; i >= 0; --i)
        {
            for (int j = 0; j < ColumnCount; ++j)
            {
                Cell c = (_cells[i * ColumnCount + j]);

                if (c.IsOccupiedByCharacter() ||
                    c.IsOccupiedByItem() ||
                    c.IsOccupiedByFixPoint() ||
                    c.IsDisabled ||
                    c.column < minCol ||
                    c.column >= maxCol)
                {
                    continue;
                }

                if (alsoCheckTheseFlags != 0)
                {
                    if ((c.cellType & alsoCheckTheseFlags) == 0)
                    {
                        continue;
                    }

                    if ((alsoCheckTheseFlags & ECellType.Cargo) != 0)
                    {
                        if (!c.isCargoCellUnlocked)
                        {
                            continue;
                        }
                    }
                }

                _tmpCells.Add(c);
            }
        }
        return _tmpCells;
    }

    /// <summary>
    /// Picks an index from the empty-cell list using Game.random; returns null when the list is
    /// empty.
    /// </summary>
    public Cell GetRandomEmtpyCell(ECellType alsoCheckTheseFlags = 0, int minCol = 0, int maxCol = int.MaxValue)
    {
        List<Cell> emptyCells = EmptyCells(alsoCheckTheseFlags, minCol, maxCol);

        if (emptyCells.Count == 0)
        {
            return null;
        }

        int random = Game.random.Range(0, emptyCells.Count);
        return emptyCells[random];
    }

    /// <summary>
    /// Walks from the last cell back to the first. Cargo cells that are already unlocked are
    /// counted, and locked ones are unlocked until the count reaches maxCargoVolume; the first
    /// locked cargo cell past the limit ends the walk. For example, with 5 locked cargo cells and a
    /// maximum of 3, the three with the highest indices are unlocked. Cells are never locked again,
    /// and the callback fires every time.
    /// </summary>
    public void UpdateCargoCellState(int maxCargoVolume)
    {
        int unlockedCount = 0;

        for (int i = _cells.Length - 1; i >= 0; --i)
        {
            Cell c = _cells[i];

            if ((c.cellType & ECellType.Cargo) != 0)
            {
                if (c.isCargoCellUnlocked)
                {
                    ++unlockedCount;

                    continue;
                }

                if (unlockedCount < maxCargoVolume)
                {
                    c.isCargoCellUnlocked = true;
                    ++unlockedCount;
                    continue;
                }

                break;
            }
        }

        if (OnUnlockCargoCells != null)
        {
            OnUnlockCargoCells(this);
        }
    }

    /// <summary>
    /// In EmptyCells order this is the lowest-column empty cell of the highest row.
    /// </summary>
    public Cell GetFirstEmtpyCell(ECellType alsoCheckTheseFlags = 0)
    {
        List<Cell> emptyCells = EmptyCells(alsoCheckTheseFlags, 0, int.MaxValue);

        if (emptyCells.Count == 0)
        {
            return null;
        }

        return emptyCells[0];
    }

    /// <summary>
    /// In EmptyCells order this is the highest-column empty cell of row 0.
    /// </summary>
    public Cell GetLastEmtpyCell(ECellType alsoCheckTheseFlags = 0)
    {
        List<Cell> emptyCells = EmptyCells(alsoCheckTheseFlags, 0, int.MaxValue);

        if (emptyCells.Count == 0)
        {
            return null;
        }

        return emptyCells[emptyCells.Count - 1];
    }

    public Cell GetNearestEmptyCell(Vector3 position, ECellType cellType)
    {
        List<Cell> emptyCells = EmptyCells(cellType, 0, int.MaxValue);

        if (emptyCells.Count == 0)
        {
            Debug.LogError("Grid " + Id + ": Could not find empty cell of type " + cellType);

            return null;
        }

        return OwnershipHelper.FindNearestCell(position, emptyCells);
    }

    /// <summary>
    /// Uses index ceil(count / 2), clamped to the list. A count of 4 gives index 2; a count of 1
    /// gives ceil(0.5) = 1, which clamps to 0.
    /// </summary>
    public Cell GetMidEmtpyCell(ECellType alsoCheckTheseFlags = 0)
    {
        List<Cell> emptyCells = EmptyCells(alsoCheckTheseFlags, 0, int.MaxValue);

        if (emptyCells.Count == 0)
        {
            Debug.LogError("Grid " + Id + ": Could not find empty cell");

            return null;
        }
       
        int midIndex = Mathf.CeilToInt(emptyCells.Count / 2f);
        midIndex = Mathf.Clamp(midIndex, 0, emptyCells.Count - 1);

        return emptyCells[midIndex];
    }

    public int EmtpyCellsCount(ECellType alsoCheckTheseFlags = 0)
    {
        List<Cell> emptyCells = EmptyCells(alsoCheckTheseFlags, 0, int.MaxValue);
        return emptyCells.Count;
    }

    /// <summary>
    /// Returns the first cell flagged as the head link or the back link, depending on head.
    /// </summary>
    public Cell GetLinkCell(bool head)
    {
        ECellType cellType = head ? ECellType.LinkHead : ECellType.LinkBack;
        return GetCell(cellType);
    }

    /// <summary>
    /// Returns null only when col or row is not less than its count. Negative values still reach
    /// the indexer, which throws when the flat index leaves the array.
    /// </summary>
    public Cell GetCell(CellPositionContext cellPosition)
    {
        if (ColumnCount > cellPosition.col && RowCount > cellPosition.row )
        {
            return this[cellPosition.col, cellPosition.row];
        }
        return null;
    }

    /// <summary>
    /// A cell must carry every bit of type, not just one; the first match in array order wins,
    /// skipping ignoreCell.
    /// </summary>
    public Cell GetCell(ECellType type, Cell ignoreCell = null)
    {
        foreach (var item in _cells)
        {
            if ((item.cellType & type) == type && ignoreCell != item)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null rather than an empty list when no cargo cell qualifies; the same holds for
    /// GetCells below.
    /// </summary>
    public List<Cell> GetCargoCells(Cell ignoreCell = null)
    {
        List<Cell> cargoCells = new List<Cell>();
        for (int i = 0; i < _cells.Length; ++i)
        {
            Cell cell = _cells[i];
            if (cell.IsCargoCell && ignoreCell != cell)
            {
                cargoCells.Add(cell);
            }

        }
        return cargoCells.Count > 0 ? cargoCells : null;
    }

    public List<Cell> GetCells(ECellType type, Cell ignoreCell = null)
    {
        List<Cell> cell = new List<Cell>();
        foreach (var item in _cells)
        {
            if ((item.cellType & type) == type && ignoreCell != item)
            {
                cell.Add(item);
            }
        }
        return cell.Count > 0 ? cell : null;
    }

    /// <summary>
    /// Converts a world position into grid coordinates. It subtracts Position on x and z, projects
    /// onto Direction (u runs along it, v across it), shifts by half the grid size and divides by
    /// CellSize. For example, with 4 columns, size 1, direction +x and an x offset of 0.3: u = 0.3
    /// and x = (0.3 + 2) / 1, which truncates to 2. Truncation toward zero maps values between -1
    /// and 0 to 0. Strict mode returns null outside the grid; otherwise the coordinates are clamped
    /// to the nearest edge cell.
    /// </summary>
    public Cell GetCellForPos(Vector3 pos, bool strict = false)
    {
        Vector3 dir = Direction;
        float dx = dir.x;
        float dz = dir.z;

        Vector3 pos_slot = Position;
        pos.x -= pos_slot.x;
        pos.z -= pos_slot.z;

        float u = pos.x * dx + pos.z * dz;
        float v = -pos.x * dz + pos.z * dx;

        float width = ColumnCount * CellSize;
        float height = RowCount * CellSize;

        int y = (int)((v + 0.5f * height) / CellSize);
        int x = (int)((u + 0.5f * width) / CellSize);
        
        if (strict)
        {
            if (y < 0 || y >= RowCount || x < 0 || x >= ColumnCount)
            {
                return null;
            }
        }

        y = Mathf.Clamp(y, 0, RowCount - 1);
        x = Mathf.Clamp(x, 0, ColumnCount - 1);
        
        return this[x, y];
    }

    /// <summary>
    /// Returns the first TenderPoint cell whose CharacterId is -1, meaning no character holds it.
    /// </summary>
    public Cell GetFreeTenderCell()
    {
        for (int i = 0; i < _cells.Length; ++i)
        {
            if ((_cells[i].cellType & ECellType.TenderPoint) == ECellType.TenderPoint)
            {
                var cell = _cells[i];

                if (cell.CharacterId == -1)
                {
                    return _cells[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// minDist is both the cutoff and the output. Only empty cells closer than the incoming value
    /// qualify, and on success it holds the found plain (not squared) distance. Returns null when
    /// no cell is closer than the cutoff.
    /// </summary>
    public Cell FindNearestEmptyCell(Vector3 pos, ref float minDist)
    {
        Cell minCell = null;
        List<Cell> emptyCells = EmptyCells();
        for (int i = 0; i < emptyCells.Count; ++i)
        {
            Cell c = emptyCells[i];
            float d = Vector3.Magnitude(pos - c.Position);
            if (d < minDist)
            {
                minCell = c;
                minDist = d;
            }
        }
        return minCell;
    }

    public Cell FindNearestEmptyCell(Vector3 pos)
    {
        float dist = float.MaxValue;
        return FindNearestEmptyCell(pos, ref dist);
    }

    public Cell GetNearestSpawnCell(Vector3 pos)
    {
        float minDist = float.MaxValue;
        Cell minCell = null;
        List<Cell> emptyCells = EmptyCells();
        for (int i = 0; i < emptyCells.Count; ++i)
        {
            Cell c = emptyCells[i];
            if (!c.AllowForCharacterSpawn()) { continue; }
            float d = Vector3.Magnitude(pos - c.Position);
            if (d < minDist)
            {
                minCell = c;
                minDist = d;
            }
        }
        return minCell;
    }

    /// <summary>
    /// Compares squared distances, so the caller passes a squared threshold and gets a squared
    /// value back. Occupancy is not checked.
    /// </summary>
    public Cell FindNearestSpawnPointForEnemy(Vector3 pos, ref float minDist)
    {
        Cell minSpawnCell = null;
        for (int i = 0; i < _cells.Length; ++i)
        {
            Cell spawnCell = _cells[i];
            if (!spawnCell.IsEnemySpawnPoint) { continue; }

            float dist = Vector3.SqrMagnitude(pos - spawnCell.Position);
            if (dist < minDist)
            {
                minSpawnCell = spawnCell;
                minDist = dist;
            }
        }
        return minSpawnCell;
    }

    /// <summary>
    /// Returns null when more than three cells are on fire. Otherwise it scans only row 0 or the
    /// last row, whichever end is nearer to pos, for enemy spawn cells that are unoccupied (when
    /// occupationCheck is set) and hold no item. With forceAhead, it picks the cell whose
    /// horizontal direction from pos best matches direction, among positive dot products only, and
    /// ignores minDist. Otherwise it picks the nearest cell by squared distance below minDist.
    /// </summary>
    public Cell FindSpawnPointForRider(Vector3 pos, Vector3 direction, ref float minDist, bool occupationCheck = true, bool forceAhead = false)
    {
        int count = 0;
        for (int i = 0; i < _cells.Length; ++i)
        {
            Cell c = _cells[i];
            if (c.IsOccupiedByFire())
            {
                ++count;
            }
        }

        if (count > 3) return null;

        float dot = 0;

        // For example, with 3 columns and 12 cells, pos is compared with cells 0 and 9; the scan
        // then covers indices 0 to 2 or 9 to 11.
        bool isFromBegin = (pos - _cells[0].Position).sqrMagnitude < (pos - _cells[_cells.Length - ColumnCount].Position).sqrMagnitude;

        int firstIndex = isFromBegin ? 0 : _cells.Length - ColumnCount;
        int lastIndex = isFromBegin ? ColumnCount : _cells.Length;

        Cell minSpawnCell = null;
        for (int i = firstIndex; i < lastIndex; ++i)
        {
            Cell spawnCell = _cells[i];
            if (!spawnCell.IsEnemySpawnPoint) { continue; }
            if (occupationCheck && spawnCell.IsOccupiedByAny) { continue; }
            if (spawnCell.IsOccupiedByItem()) { continue; }

            if (forceAhead)
            {
                Vector3 posToPos = (spawnCell.Position - new Vector3(pos.x, spawnCell.Position.y, pos.z)).normalized;
                float d = Vector3.Dot(direction, posToPos);
                if (d <= 0) { continue; }

                if (d > dot)
                {
                    dot = d;
                    minSpawnCell = spawnCell;
                }
            }
            else
            {
                float dist = Vector3.SqrMagnitude(pos - spawnCell.Position);
                if (dist < minDist)
                {
                    minSpawnCell = spawnCell;
                    minDist = dist;
                }
            }
        }
        return minSpawnCell;
    }

    /// <summary>
    /// Uses the same fire limit, end-row choice and filters as FindSpawnPointForRider, but always
    /// keeps the nearest cell by squared distance. With forceAhead, a nearer candidate is skipped
    /// when pos lies behind it along the cell's own Direction (negative dot), and the scan goes on.
    /// </summary>
    public Cell FindNearestFreeSameSideSpawnPointForEnemy(Vector3 pos, ref float minDist, bool occupationCheck = true, bool forceAhead = false)
    {
        int count = 0;
        for (int i = 0; i < _cells.Length; ++i)
        {
            Cell c = _cells[i];
            if (c.IsOccupiedByFire())
            {
                ++count;
            }
        }

        if (count > 3) return null;
        bool isFromBegin = (pos - _cells[0].Position).sqrMagnitude < (pos - _cells[_cells.Length - ColumnCount].Position).sqrMagnitude;

        int firstIndex = isFromBegin ? 0 : _cells.Length - ColumnCount;
        int lastIndex = isFromBegin ? ColumnCount : _cells.Length;

        Cell minSpawnCell = null;
        for (int i = firstIndex; i < lastIndex; ++i)
        {
            Cell spawnCell = _cells[i];
            if (!spawnCell.IsEnemySpawnPoint) { continue; }
            if (occupationCheck && spawnCell.IsOccupiedByAny) { continue; }
            if (spawnCell.IsOccupiedByItem()) { continue; }

            float dist = Vector3.SqrMagnitude(pos - spawnCell.Position);
            if (dist < minDist)
            {
                if (forceAhead)
                {
                    Vector3 posToPos = (new Vector3(pos.x, spawnCell.Position.y, pos.z) - spawnCell.Position).normalized;
                    float d = Vector3.Dot(spawnCell.Direction, posToPos);

                    if (d < 0) { continue; }
                }

                minSpawnCell = spawnCell;
                minDist = dist;
            }
        }
        return minSpawnCell;
    }

    /// <summary>
    /// Notifies the listener first, then destroys every cell; the array itself is kept.
    /// </summary>
    public void Destroy()
    {
        if (GridListener != null)
        {
            GridListener.OnGridDestroy(this);
        }
        for (int i = 0; i < _cells.Length; ++i)
        {
            Cell cell = _cells[i];
            cell.Destroy();
        }
    }

    private Cell[] _cells;

    private float _altitude;

    private MarkerType _gridVisibility;

    /// <summary>
    /// Shared scratch list that EmptyCells reuses on each call to avoid new allocations.
    /// </summary>
    private readonly List<Cell> _tmpCells = new List<Cell>();
}
