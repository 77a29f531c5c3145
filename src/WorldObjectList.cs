using UnityEngine;
using System.Linq;

/// <summary>
/// Has no members.
/// </summary>
public class LandscapeType
{
}

[System.Serializable]
public class WorldObjectList
{
  public int count;

  public GameObject landObject;

  /// <summary>
  /// How far from the line should land objects be placed.
  /// </summary>
  public float railroadMinOffset = 10f;

  /// <summary>
  /// How far from the line should land objects be placed.
  /// </summary>
  public float railroadMaxOffset = 40f;
}
