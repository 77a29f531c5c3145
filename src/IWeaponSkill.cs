/// <summary>
/// Weapon skill with amplifiers for range, critical chance and accuracy, damage and shoot time
/// coefficients, and a maximum shooting range.
/// </summary>
public interface IWeaponSkill : ICommonSkill
{
    float RangeDistanceAmplifier { get; }
    float CriticalDamageChanceAmplifier { get; }
    float ShootingAccuracyAmplifier { get; }
    float DamageCoefficient { get; }
    float ShootTimeModifier { get; }
    float MaxAllowedShootingRange { get; }
}
