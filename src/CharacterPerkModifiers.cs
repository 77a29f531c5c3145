/*
 * Serializable set of character-wide perk modifiers that perks sum with the + operator; the
 * cooldown coefficient is exposed as a clamped multiplier.
 */
using System;
using UnityEngine;


[Serializable]
public class CharacterPerkModifiers
{
    [ObsoleteAttribute("Deprecated field", true)]
    public float characterRegenerationHpPerGmaHourValue;
    
    public float characterMoraleStandStillValue;
    public float characterEvasionChanceAmplifier;
    public float characterAbilityCooldownTimeCoefficient;

    /// <summary>
    /// Offset from 1 and kept within 0.1 to 20: a coefficient of -0.3 gives 0.7, while -1.5 would
    /// give -0.5 and is clamped to 0.1.
    /// </summary>
    public float AbilityCoolDownCoef
    {
        get { return Mathf.Clamp(1.0f + characterAbilityCooldownTimeCoefficient, 0.1f, 20.0f); }
    }

    /// <summary>
    /// Returns a new instance, and both operands must be non-null; the obsolete regeneration field
    /// is not carried over.
    /// </summary>
    public static CharacterPerkModifiers operator +(CharacterPerkModifiers lhs, CharacterPerkModifiers rhs)
    {
        return new CharacterPerkModifiers
        {
            characterEvasionChanceAmplifier = lhs.characterEvasionChanceAmplifier + rhs.characterEvasionChanceAmplifier,
            characterMoraleStandStillValue = lhs.characterMoraleStandStillValue + rhs.characterMoraleStandStillValue,
            characterAbilityCooldownTimeCoefficient = lhs.characterAbilityCooldownTimeCoefficient + rhs.characterAbilityCooldownTimeCoefficient
        };
    }
}
