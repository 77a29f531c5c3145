using UnityEngine;

/// <summary>
/// Describes abstraction of slot.
/// </summary>
public class CellSlot
{
  /// <summary>
  /// Corresponsed cell.
  /// </summary>
  public Cell cell;

  /// <summary>
  /// Current offset.
  /// </summary>
  public Vector3 offset;

  public Vector3 Position
  {
    get
    {
      // Turns the cell direction a quarter turn around Y, from (x, z) to (-z, x). The offset is
      // applied in a frame facing that normal.
      Vector3 cellNormal = new Vector3(-cell.Direction.z, cell.Direction.y, cell.Direction.x);
      return cell.Position + Quaternion.LookRotation(cellNormal) * offset;
    }
  }
}
