/*
 * Serializable weapon perk bonuses tagged as melee or ranged, with operators to sum two sets and
 * to scale one. The type tag decides whether a sum happens at all.
 */
using System;


[Serializable]
public class CharacterWeaponPerkModifiers
{
    public EWeaponPerkModifierType modifierType;
    public float weaponDamageAmplifier;
    public float weaponAttackRangeAmplifier;
    public float weaponCriticalDamageChanceAmplifier;

    public CharacterWeaponPerkModifiers(bool isMeleeModifiers)
    {
        modifierType = isMeleeModifiers
            ? EWeaponPerkModifierType.MeleeWeaponPerkModifier
            : EWeaponPerkModifierType.RangeWeaponPerkModifier;
    }

    public CharacterWeaponPerkModifiers(EWeaponPerkModifierType type)
    {
        modifierType = type;
    }

    /// <summary>
    /// Sums field by field into a new instance only when both sides have the same type; for
    /// example, melee damage 0.1 plus melee damage 0.2 gives 0.3.
    /// </summary>
    public static CharacterWeaponPerkModifiers operator +(CharacterWeaponPerkModifiers lhs, CharacterWeaponPerkModifiers rhs)
    {
        if (lhs.modifierType == rhs.modifierType)
        {
            return new CharacterWeaponPerkModifiers(lhs.modifierType)
            {
                weaponDamageAmplifier = lhs.weaponDamageAmplifier + rhs.weaponDamageAmplifier,
                weaponAttackRangeAmplifier =
                    lhs.weaponAttackRangeAmplifier + rhs.weaponAttackRangeAmplifier,
                weaponCriticalDamageChanceAmplifier =
                    lhs.weaponCriticalDamageChanceAmplifier + rhs.weaponCriticalDamageChanceAmplifier
            };
        }

        // When the types differ, the left operand itself is returned rather than a copy, and the
        // right side is dropped.
        return lhs;
    }

    /// <summary>
    /// Multiplies each amplifier by the factor into a new instance of the same type; a factor of
    /// 0.5 turns damage 0.4 into 0.2.
    /// </summary>
    public static CharacterWeaponPerkModifiers operator *(CharacterWeaponPerkModifiers lhs, float factor)
    {
        return new CharacterWeaponPerkModifiers(lhs.modifierType)
        {
            weaponDamageAmplifier = lhs.weaponDamageAmplifier * factor,
            weaponAttackRangeAmplifier = lhs.weaponAttackRangeAmplifier * factor,
            weaponCriticalDamageChanceAmplifier = lhs.weaponCriticalDamageChanceAmplifier * factor
        };
    }
}
