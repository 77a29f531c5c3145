/*
 * Player-friendly booster whose stats all start at the neutral multiplier 1. Afterwards only
 * MoraleBoost and the lifetime change, through UpdateBooster, and boosters are ranked against each
 * other by MoraleBoost alone.
 */
using System;

public class MoraleBooster : IBooster, IComparable<IBooster>
{
    public MoraleBooster(float ttl = 1f)
    {
        AttackRange   = 1f;
        Damage        = 1f;
        MovementSpeed = 1f;
        ReloadSpeed   = 1f;
        ShootingSpeed = 1f;
        MoraleBoost   = 1f;
        TTL           = ttl;
    }

    public void UpdateBooster(float coeff, float ttl = 1f)
    {
        MoraleBoost = coeff;
        TTL         = ttl;
    }

    public float AttackRange { get; private set; }

    public float Damage { get; private set; }

    public float MovementSpeed { get; private set; }

    public float ReloadSpeed { get; private set; }

    public float ShootingSpeed { get; private set; }

    public float MoraleBoost { get; private set; }

    /// <summary>
    /// Unlike the stat multipliers, the lifetime has a public setter.
    /// </summary>
    public float TTL { get; set; }

    public bool IsGoodForPlayer
    {
        get { return true; }
    }

    /// <summary>
    /// Returns 1 when this boost is strictly greater, -1 when strictly smaller, otherwise 0.
    /// </summary>
    public int CompareTo(IBooster other)
    {
        // For example, 1.2 against 1.1 gives 1, and two boosts of 1.1 give 0.
        return MoraleBoost > other.MoraleBoost ? 1 : (MoraleBoost < other.MoraleBoost ? -1 : 0);
    }
}
