using UnityEngine;

/// <summary>
/// Abstract slot.
/// </summary>
public abstract class BaseSlot : IBehaviorProvider, IPositionProvider
{
  /// <summary>
  /// Position offset.
  /// </summary>
  public Vector3 InitialOffset { get; set; }

  /// <summary>
  /// Current worldUnits position.
  /// </summary>
  public Vector3 Position { get; set; }

  /// <summary>
  /// Row, Column and ParentId are the keys SlotManager uses to look up a slot.
  /// </summary>
  public int Row { get; set; }

  public int Column { get; set; }

  public int ParentId { get; set; }

  public virtual ESkillKind SkillKind { get; set; }

  /// <summary>
  /// For navigation only. Can't be serialized.
  /// </summary>
  public abstract ECharacterBehavior Behavior { get; }
}
