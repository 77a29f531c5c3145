using UnityEngine;

/// <summary>
/// Fix point context.
/// </summary>
[System.Serializable]
public class FixPointContext : BaseContext
{
  //[Common]
  /// <summary>
  /// Base destroy duration.
  /// </summary>
  public float baseHp;

  /// <summary>
  /// Maximum fix duration.
  /// </summary>
  public float hp;

  /// <summary>
  /// Step for activation main station.
  /// </summary>
  public float activateHp;

  /// <summary>
  /// Not described by the other fields' comments.
  /// </summary>
  public float damage;
}
