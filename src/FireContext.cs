using UnityEngine;

/// <summary>
/// Property holder for fire.
/// </summary>
[System.Serializable]
public class FireContext : BaseContext
{
  /// <summary>
  /// Fire damage after with it's remove;
  /// </summary>
  public float startHp;

  /// <summary>
  /// Fire max damage.
  /// </summary>
  public float fullHp;

  //Coefficient between full and big state.
  public float bigFireHpCoeff;

  /// <summary>
  /// Grow speed for fire.
  /// </summary>
  public float growSpeed;

  /// <summary>
  /// One fire bullet reproduce time.
  /// </summary>
  public float reproduceTime;
  
  /// <summary>
  /// Fire damage.
  /// </summary>
  public float baseDamage;

  //Damage for safezone.
  public float fireZoneCoeff;
}
