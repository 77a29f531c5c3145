/*
 * Serializable grid cell reference: a column, a row, and a facing angle. The angle defaults to 180
 * unless the constructor sets it. Constructors build it from a character's position on a grid,
 * from a Cell or CellContext, from a cell plus a direction vector, or by copying another instance.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class CellPositionContext
{
    public int col;
    public int row;
    public float angle = 180f;

    /// <summary>
    /// -1 marks "no cell", so IsValid is false for a default instance.
    /// </summary>
    public CellPositionContext()
    {
        col = -1;
        row = -1;
    }

    /// <summary>
    /// Keeps the default 180 angle.
    /// </summary>
    public CellPositionContext(int col, int row)
    {
        this.col = col;
        this.row = row;
    }

    /// <summary>
    /// The cell comes from the character's world position on the grid, and the angle is the yaw of
    /// its facing direction.
    /// </summary>
    public CellPositionContext(Character character, Grid grid)
    {
        Cell cell = grid.GetCellForPos(character.Position);
        col = cell.column; ;
        row = cell.row;
        angle = MathHelper.DirectionToYaw(character.Direction);
    }

    public CellPositionContext(Cell cell)
    {
        this.col = cell.column;
        this.row = cell.row;
        this.angle = cell.ActionAngle;
    }

    public CellPositionContext(CellContext cell)
    {
        col = cell.column;
        row = cell.row;
        angle = cell.actionAngle;
    }

    public CellPositionContext(Cell cell, Vector3 direction)
    {
        col = cell.column;
        row = cell.row;
        angle = MathHelper.DirectionToYaw(direction);
    }

    public CellPositionContext(CellPositionContext reference)
    {
        col = reference.col;
        row = reference.row;
        angle = reference.angle;
    }

    /// <summary>
    /// True only when both indices are non-negative. For example, (0, 0) is valid and (-1, 3) is
    /// not.
    /// </summary>
    public bool IsValid 
    {
        get
        {
            return col >= 0 && row >= 0;
        }
    }
}
