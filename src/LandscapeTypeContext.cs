using UnityEngine;
using System;

/// <summary>
/// World map landscape context.
/// </summary>
[Serializable]
public class LandscapeTypeContext
{
  /// <summary>
  /// List of objects to add.
  /// </summary>
  public WorldObjectList[] worldObjectList;
}
