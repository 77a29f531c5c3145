using System;

/// <summary>
/// Represents connection between two carriages.
/// </summary>
[Serializable]
public class JointContext : BaseContext
{
  /// <summary>
  /// Detach duration after all fix points are off.
  /// </summary>
  public float detachDuration;
}
