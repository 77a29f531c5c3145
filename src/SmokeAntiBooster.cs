/*
 * Booster reported as good for the player, with stats starting at the neutral multiplier 1;
 * UpdateBooster changes only attack range and lifetime.
 */
using System;

public class SmokeAntiBooster : IBooster, IComparable<IBooster>
{
    public SmokeAntiBooster(float ttl = 1f)
    {
        AttackRange   = 1f;
        Damage        = 1f;
        MovementSpeed = 1f;
        ReloadSpeed   = 1f;
        ShootingSpeed = 1f;
        MoraleBoost   = 1f;
        TTL           = ttl;
    }

    public void UpdateBooster(float attackRangeCoefficient, float ttl = 1f)
    {
        AttackRange = attackRangeCoefficient;
        TTL         = ttl;
    }

    public float AttackRange { get; private set; }

    public float Damage { get; private set; }

    public float MovementSpeed { get; private set; }

    public float ReloadSpeed { get; private set; }

    public float ShootingSpeed { get; private set; }

    public float MoraleBoost { get; private set; }

    public float TTL { get; set; }

    public bool IsGoodForPlayer
    {
        get { return true; }
    }

    /// <summary>
    /// Always returns 0, so no order among boosters is expressed.
    /// </summary>
    public int CompareTo(IBooster other)
    {
        return 0;
    }
}
