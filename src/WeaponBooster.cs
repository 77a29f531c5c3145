/// <summary>
/// Multipliers for weapon damage, range, critical damage and firing speed; a value of 1 leaves each
/// unchanged.
/// </summary>
public class WeaponBooster {
    public float damageBooster = 1f;
    public float distanceBooster = 1f;
    public float criticalDamageBooster = 1f;
    public float shootingSpeedBooster = 1f;
}
