/// <summary>
/// Supplies skills per weapon family and perk modifiers for melee and ranged weapons. It also gives
/// coefficients for melee strength damage, critical chance from intellect, reload time and throw
/// distance.
/// </summary>
public interface IWeaponSkillProvider : IExperienceReceiver
{
	RevolverSkill RevolverSkill { get; }
	RifleSkill RifleSkill { get; }
	TurretSkill TurretSkill { get; }
	TntSkill TntSkill { get; }
	MeleeSkill MeleeSkill { get; }
	BowSkill BowSkill { get; }

    CharacterWeaponPerkModifiers MeleeWeaponPerksModifiers { get; }
    CharacterWeaponPerkModifiers RangeWeaponPerksModifiers { get; }

    float MeleeWeaponStrengthDamageCoef { get; }

    float IntellectCriticalChanceAmplifier { get; }

    float WeaponReloadTimeCoefficient { get; }

    float ThrowDistanceAmplifier { get; }
}
