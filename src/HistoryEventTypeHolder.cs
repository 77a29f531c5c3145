using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// History event contexts container.
/// </summary>
public class HistoryEventTypeHolder : MonoBehaviour
{
  /// <summary>
  /// Return new empty descriptor. Used for creating new descriptors.
  /// </summary>
  public static TypeData GetEmptyDescriptor()
  {
    // Returns a fresh instance each call, so new descriptors share no state.
    return new TypeData();
  }

  /// <summary>
  /// Return new empty rnd descriptor. Used for creating new descriptors.
  /// </summary>
  public static RndTypeData GetEmptyRndDescriptor()
  {
    return new RndTypeData();
  }

  [Header("Mandatory events")]
  public List<TypeData> list;

  /// <summary>
  /// Mandatory history event type data.
  /// </summary>
  [Serializable]
  public class TypeData
  {
    public string name;

    public EHistoryEventType type;

    public Sprite icon;

    /// <summary>
    /// Stays -1 unless set in the inspector.
    /// </summary>
    public int gameLevel = -1;
  }

  [Header("Rnd events")]
  public List<RndTypeData> rndEventList;

  [Serializable]
  public class RndTypeData
  {
    public string name;

    public EHistoryEventRndType type;

    /// <summary>
    /// Stays -1 unless set in the inspector, as for mandatory events.
    /// </summary>
    public int gameLevel = -1;
  }
}
