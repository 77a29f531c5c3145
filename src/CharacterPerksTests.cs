/*
 * NUnit tests check how perks change a character: attribute bonuses, skill levels, weapon damage,
 * critical chance and range, skill growth speed, evasion, morale, ability cooldown and experience.
 * Each test builds a fresh character, records the relevant values, applies or adds a perk, and
 * asserts the new values against the recorded ones. Most groups also check that a perk with
 * isActive set to false changes nothing, and some check limits such as maximum skill level,
 * maximum shooting range and an evasion cap of 1. Expected values are built from the character's
 * and weapon's own properties rather than fixed numbers, so the tests follow changes to base
 * stats.
 */
using NUnit.Framework;
using UnityEngine;
using Damage.ProjectileBlocks;

/// <summary>
/// No test uses fields of the fixture; each creates its own character, so results do not depend on
/// test order.
/// </summary>
[TestFixture]
public class CharacterPerksTests : BaseTest
{
    #region Методы

    #region Тесты

    #region Тесты свойств

    /// <summary>
    /// Checks a positive strength perk, an inactive strength perk, and a negative strength perk, in
    /// that order, on one character.
    /// </summary>
    [Test]
    public void CharacterPerkIncreaseStrengthTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Petr", 10, 10, 10, 15);
        // Base and perk strength are read before any perk touches the character, so each later
        // assertion compares against a known starting point.
        var characterBaseStrength = character.Strength;
        var characterPerkStrength = character.PerkStrength;
        var perk = new AttributeIncreasePerk {strength = 4};
        // The expected perk strength after the first perk is the perk's own amount, so the value
        // read just above is replaced here.
        characterPerkStrength = perk.strength;
        // ApplyPerk is called directly, not through AddPerk, so only the perk's own effect on
        // attributes is checked.
        perk.ApplyPerk(character);
        Assert.IsTrue(perk.isActive);
        // For example, a starting strength of 10 plus the perk's 4 must give 14.
        Assert.IsTrue(character.Strength == characterBaseStrength + perk.strength);
        Assert.IsTrue(character.PerkStrength == characterPerkStrength);
        var failedPerk = new AttributeIncreasePerk
        {
             isActive = false,
             strength = 2,
        };
        // The values are re-read after the first perk, so the inactive perk is measured against
        // the already boosted character.
        characterBaseStrength = character.Strength;
        characterPerkStrength = character.PerkStrength;
        failedPerk.ApplyPerk(character);
        // The perk must stay inactive after ApplyPerk, and neither the total nor the perk strength
        // may move.
        Assert.IsTrue(!failedPerk.isActive);
        Assert.IsTrue(character.Strength == characterBaseStrength);
        Assert.IsTrue(character.PerkStrength == characterPerkStrength);
        // The test expects a negative amount to leave the perk active but to change neither
        // strength value.
        perk = new AttributeIncreasePerk {strength = -5};
        characterBaseStrength = character.Strength;
        characterPerkStrength = character.PerkStrength;
        perk.ApplyPerk(character);
        Assert.IsTrue(perk.isActive);
        Assert.IsTrue(character.Strength == characterBaseStrength);
        Assert.IsTrue(character.PerkStrength == characterPerkStrength);
    }

    /// <summary>
    /// Same three-step pattern as the strength test, applied to willpower, with zero as the last
    /// amount instead of a negative one.
    /// </summary>
    [Test]
    public void CharacterPerkIncreaseWillpowerTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Ivan", 10, 10, 10, 15);
        var characterBaseWillPower = character.WillPower;
        var characterPerkWillPower = character.PerkWillPower;
        // A willpower bonus of 2; the expected perk willpower is set to that amount before the
        // perk is applied.
        var perk = new AttributeIncreasePerk {willPower = 2};
        characterPerkWillPower = perk.willPower;
        perk.ApplyPerk(character);
        Assert.IsTrue(perk.isActive);
        Assert.IsTrue(character.WillPower == characterBaseWillPower + perk.willPower);
        Assert.IsTrue(character.PerkWillPower == characterPerkWillPower);
        // An inactive perk with willpower 1 must keep isActive false and leave both willpower
        // values unchanged.
        var failedPerk = new AttributeIncreasePerk
        {
             isActive = false,
             willPower = 1,
        };
        characterBaseWillPower = character.WillPower;
        characterPerkWillPower = character.PerkWillPower;
        failedPerk.ApplyPerk(character);
        Assert.IsTrue(!failedPerk.isActive);
        Assert.IsTrue(character.WillPower == characterBaseWillPower);
        Assert.IsTrue(character.PerkWillPower == characterPerkWillPower);
        // A zero amount is expected to keep the perk active while leaving both willpower values
        // where they were.
        perk = new AttributeIncreasePerk {willPower = 0};
        characterBaseWillPower = character.WillPower;
        characterPerkWillPower = character.PerkWillPower;
        perk.ApplyPerk(character);
        Assert.IsTrue(perk.isActive);
        Assert.IsTrue(character.WillPower == characterBaseWillPower);
        Assert.IsTrue(character.PerkWillPower == characterPerkWillPower);
    }

    /// <summary>
    /// Same pattern for agility: a bonus of 1, an inactive perk, then a negative amount of -2.
    /// </summary>
    [Test]
    public void CharacterPerkIncreaseAgilityTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Mykola", 10, 10, 15, 15);
        var characterBaseAgility = character.Agility;
        var characterPerkAgility = character.PerkAgility;
        var perk = new AttributeIncreasePerk {agility = 1};
        characterPerkAgility = perk.agility;
        perk.ApplyPerk(character);
        Assert.IsTrue(perk.isActive);
        // With a bonus of 1, the agility total must be exactly one above the value read before the
        // perk.
        Assert.IsTrue(character.Agility == characterBaseAgility + perk.agility);
        Assert.IsTrue(character.PerkAgility == characterPerkAgility);
        var failedPerk = new AttributeIncreasePerk
        {
             isActive = false,
             agility = 1,
        };
        characterBaseAgility = character.Agility;
        characterPerkAgility = character.PerkAgility;
        failedPerk.ApplyPerk(character);
        Assert.IsTrue(!failedPerk.isActive);
        Assert.IsTrue(character.Agility == characterBaseAgility);
        Assert.IsTrue(character.PerkAgility == characterPerkAgility);
        // The test expects the negative agility perk to stay active but to change neither agility
        // value.
        perk = new AttributeIncreasePerk {agility = -2};
        characterBaseAgility = character.Agility;
        characterPerkAgility = character.PerkAgility;
        perk.ApplyPerk(character);
        Assert.IsTrue(perk.isActive);
        Assert.IsTrue(character.Agility == characterBaseAgility);
        Assert.IsTrue(character.PerkAgility == characterPerkAgility);
    }

    /// <summary>
    /// Same pattern for intellect, with a bonus of 2 and an inactive perk of 4.
    /// </summary>
    [Test]
    public void CharacterPerkIncreaseIntellectTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Svyryd", 10, 10, 15, 15);
        var characterBaseIntellect = character.Intellect;
        var characterPerkIntellect = character.PerkIntellect;
        var perk = new AttributeIncreasePerk {intellect = 2};
        characterPerkIntellect = perk.intellect;
        perk.ApplyPerk(character);
        Assert.IsTrue(perk.isActive);
        // The intellect total must rise by exactly the perk's 2 points.
        Assert.IsTrue(character.Intellect == characterBaseIntellect + perk.intellect);
        Assert.IsTrue(character.PerkIntellect == characterPerkIntellect);
        var failedPerk = new AttributeIncreasePerk
        {
             isActive = false,
             intellect = 4,
        };
        characterBaseIntellect = character.Intellect;
        characterPerkIntellect = character.PerkIntellect;
        failedPerk.ApplyPerk(character);
        Assert.IsTrue(!failedPerk.isActive);
        Assert.IsTrue(character.Intellect == characterBaseIntellect);
        Assert.IsTrue(character.PerkIntellect == characterPerkIntellect);
        perk = new AttributeIncreasePerk {agility = -1};
        characterBaseIntellect = character.Intellect;
        characterPerkIntellect = character.PerkIntellect;
        perk.ApplyPerk(character);
        Assert.IsTrue(perk.isActive);
        Assert.IsTrue(character.Intellect == characterBaseIntellect);
        Assert.IsTrue(character.PerkIntellect == characterPerkIntellect);
    }

    #endregion

    #region Тесты перков роста одного скилла

    /// <summary>
    /// Adding a skill-grow perk raises the chosen skill by one level, except at the upper edge or
    /// when the perk is inactive.
    /// </summary>
    [Test]
    public void CharacterPerkSkillGrow()
    {
        Character character = TestHelper.CreateAllyCharacter("Pavlo", 10, 10, 15, 15);
        // The level is set directly so the expected result after the perk is known: 3 becomes 4.
        character.FixSkill.SkillLevel = 3;
        var perk = new SkillGrowPerk {growSkill = ESkillKind.Fix};
        character.AddPerk(perk);
        Assert.IsTrue(character.FixSkill.SkillLevel == 4);
        // With the level one below the maximum, adding the same perk instance a second time is
        // expected to leave the level unchanged.
        character.FixSkill.SkillLevel = SpecialModifiersSkills.Context.maxSkillLevel - 1;
        character.AddPerk(perk);
        Assert.IsTrue(character.FixSkill.SkillLevel == SpecialModifiersSkills.Context.maxSkillLevel - 1);
        // An inactive perk for a different skill must leave that skill at its preset level of 1.
        perk = new SkillGrowPerk
        {
             growSkill = ESkillKind.Extinguish,
             isActive = false
        };
        character.ExtinguishSkill.SkillLevel = 1;
        character.AddPerk(perk);
        Assert.IsTrue(character.ExtinguishSkill.SkillLevel == 1);
    }

    public void CharacterPrimaryWeaponPerkSkillGrow()
    {
        Character character = TestHelper.CreateAllyCharacter("Pavlo", 10, 10, 15, 15);
        var characterFistsSkillLevel = character.RangedWeapon.WeaponSkill.SkillLevel;
        var perk = new SkillGrowPerk();
        character.AddPerk(perk);
        Assert.IsTrue(character.RangedWeapon.WeaponSkill.SkillLevel == characterFistsSkillLevel + 1);
    }

    #endregion

    #region Тесты пересоздания перков

    /// <summary>
    /// An inactive skill-grow perk added through AddPerk must not raise the extinguish skill above
    /// the preset level of 1.
    /// </summary>
    [Test]
    public void CharacterPerkAddNonActiveSkillGrowPerkTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Pavlo", 10, 10, 15, 15);
        var perk = new SkillGrowPerk
        {
             growSkill = ESkillKind.Extinguish,
             isActive = false
        };
        character.ExtinguishSkill.SkillLevel = 1;
        character.AddPerk(perk);
        Assert.IsTrue(character.ExtinguishSkill.SkillLevel == 1);
    }

    /// <summary>
    /// An inactive melee weapon perk with a damage amplifier of 10 must not change the damage of a
    /// melee shot.
    /// </summary>
    [Test]
    public void CharacterPerkAddNonActiveWeaponPerkTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Pavlo", 10, 10, 15, 15);
        var perk = new SpecialAbilityWeaponPerk
        {
             modifiers = new CharacterWeaponPerkModifiers(true),
             isActive = false,
        };
        perk.modifiers.weaponDamageAmplifier = 10f;
        var weaponSkill = character.MeleeWeapon.WeaponSkill;
        // The expected damage is base damage times the skill's damage coefficient, or times 1 when
        // the weapon has no skill; for example, base 10 with coefficient 1.2 gives 12.
        var weaponBaseDamage = character.MeleeWeapon.BaseDamage * (weaponSkill == null ? 1f : weaponSkill.DamageCoefficient);
        BlockProjectile projectile;
        // InternalShot fires from the origin along the forward axis and hands back the created
        // projectile, whose damage block holds the damage that was dealt.
        character.MeleeWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        Assert.IsTrue(projectile.DamageBlock.Damage == weaponBaseDamage);
        // Damage is compared before and after adding the perk, so any change would come from the
        // perk alone.
        character.AddPerk(perk);
        character.MeleeWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        Assert.IsTrue(projectile.DamageBlock.Damage == weaponBaseDamage);
    }

    #endregion

    #region Тесты оружейных способностей

    #region Ближний бой

    /// <summary>
    /// An active melee damage perk adds its amplifier as a flat amount on top of the skill-scaled
    /// base damage.
    /// </summary>
    [Test]
    public void CharacterPerkMeleeWeaponDamageTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Dmytro", 10, 10, 15, 15);
        var perk = new SpecialAbilityWeaponPerk
        {
             modifiers = new CharacterWeaponPerkModifiers(true),
        };
        // The flag passed to the modifiers is true in the melee tests and false in the ranged
        // ones.
        perk.modifiers.weaponDamageAmplifier = 5f;
        var weaponSkill = character.MeleeWeapon.WeaponSkill;
        var weaponBaseDamage = character.MeleeWeapon.BaseDamage * (weaponSkill == null ? 1f : weaponSkill.DamageCoefficient);
        BlockProjectile projectile;
        character.MeleeWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        Assert.IsTrue(projectile.DamageBlock.Damage == weaponBaseDamage);
        character.AddPerk(perk);
        character.MeleeWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        // With the example base of 12, the amplifier of 5 must give exactly 17, compared with ==
        // rather than a tolerance.
        Assert.IsTrue(projectile.DamageBlock.Damage == weaponBaseDamage + 5f);
    }

    /// <summary>
    /// A melee critical-chance perk adds its amplifier to the projectile's critical damage chance.
    /// </summary>
    [Test]
    public void CharacterPerkMeleeWeaponCriticalChanceTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Dmytro", 10, 10, 15, 15);
        var perk = new SpecialAbilityWeaponPerk
        {
             modifiers = new CharacterWeaponPerkModifiers(true),
        };
        perk.modifiers.weaponCriticalDamageChanceAmplifier = 0.2f;
        var weaponSkill = character.MeleeWeapon.WeaponSkill;
        // Unlike the damage test, the skill is used without a null check, so this test needs a
        // melee weapon that has a skill.
        var weaponCriticalDamageChance = character.MeleeWeapon.BaseProjectileCriticalChance + weaponSkill.CriticalDamageChanceAmplifier;
        BlockProjectile projectile;
        character.MeleeWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        // Float comparison goes through MathHelper.AreFloatsEqual, since the sum of the weapon's
        // chance and the skill amplifier is a float.
        Assert.IsTrue(MathHelper.AreFloatsEqual(projectile.DamageBlock.ProjectileCriticalDamageChance, weaponCriticalDamageChance));
        character.AddPerk(perk);
        character.MeleeWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        // The new chance must equal the earlier value plus 0.2, for example 0.1 becoming 0.3.
        Assert.IsTrue(MathHelper.AreFloatsEqual(projectile.DamageBlock.ProjectileCriticalDamageChance, weaponCriticalDamageChance + 0.2f));
    }

    #endregion

    #region Дальний бой

    /// <summary>
    /// The ranged version of the damage test: a flat 15 is added to the skill-scaled base damage of
    /// the ranged weapon.
    /// </summary>
    [Test]
    public void CharacterPerkRangeWeaponDamageTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Dmytro", 10, 10, 15, 15);
        var perk = new SpecialAbilityWeaponPerk
        {
             modifiers = new CharacterWeaponPerkModifiers(false),
        };
        perk.modifiers.weaponDamageAmplifier = 15f;
        var weaponSkill = character.RangedWeapon.WeaponSkill;
        var weaponBaseDamage = character.RangedWeapon.BaseDamage * (weaponSkill == null ? 1f : weaponSkill.DamageCoefficient);
        BlockProjectile projectile;
        character.RangedWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        Assert.IsTrue(projectile.DamageBlock.Damage == weaponBaseDamage);
        character.AddPerk(perk);
        character.RangedWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        // For example, a scaled base of 20 must become 35 after the perk.
        Assert.IsTrue(projectile.DamageBlock.Damage == weaponBaseDamage + 15f);
    }

    /// <summary>
    /// The ranged version of the critical-chance test, adding 0.2 to the projectile's critical
    /// damage chance.
    /// </summary>
    [Test]
    public void CharacterPerkRangeWeaponCriticalChanceTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Dmytro", 10, 10, 15, 15);
        var perk = new SpecialAbilityWeaponPerk
        {
             modifiers = new CharacterWeaponPerkModifiers(false),
        };
        perk.modifiers.weaponCriticalDamageChanceAmplifier = 0.2f;
        var weaponSkill = character.RangedWeapon.WeaponSkill;
        // As in the melee case, this needs the ranged weapon to have a skill, because its
        // amplifier is read without a null check.
        var weaponCriticalDamageChance = character.RangedWeapon.BaseProjectileCriticalChance + weaponSkill.CriticalDamageChanceAmplifier;
        BlockProjectile projectile;
        character.RangedWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        Assert.IsTrue(MathHelper.AreFloatsEqual(projectile.DamageBlock.ProjectileCriticalDamageChance, weaponCriticalDamageChance));
        character.AddPerk(perk);
        character.RangedWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        Assert.IsTrue(MathHelper.AreFloatsEqual(projectile.DamageBlock.ProjectileCriticalDamageChance, weaponCriticalDamageChance + 0.2f));
    }

    /// <summary>
    /// A range amplifier of 8 must lengthen both the character's attack range and the projectile's
    /// travel distance.
    /// </summary>
    [Test]
    public void CharacterPerkRangeWeaponAttackRangeTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Dmytro", 10, 10, 15, 15);
        var perk = new SpecialAbilityWeaponPerk
        {
             modifiers = new CharacterWeaponPerkModifiers(false),
        };
        var amplifier = 8f;
        perk.modifiers.weaponAttackRangeAmplifier = amplifier;
        var weaponMaxRange = character.RangedWeapon.MaxDistance;
        BlockProjectile projectile;
        character.RangedWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        // Before the perk, the projectile's maximum distance must equal the weapon's own maximum
        // distance.
        Assert.IsTrue(projectile.MoveBlock.MaxDistance == weaponMaxRange);
        character.AddPerk(perk);
        character.RangedWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        // Both the character and the new projectile are checked, so the perk has to reach both the
        // attack range and the projectile; for example, a range of 20 becomes 28.
        Assert.IsTrue(character.AttackRange == weaponMaxRange + amplifier);
        Assert.IsTrue(projectile.MoveBlock.MaxDistance == weaponMaxRange + amplifier);
    }

    /// <summary>
    /// A very large range amplifier of 800 must be limited to the skill's maximum allowed shooting
    /// range.
    /// </summary>
    [Test]
    public void CharacterPerkRangeWeaponMaxAttackRangeTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Dmytro", 10, 10, 15, 15);
        var perk = new SpecialAbilityWeaponPerk
        {
             modifiers = new CharacterWeaponPerkModifiers(false),
        };
        var amplifier = 800f;
        perk.modifiers.weaponAttackRangeAmplifier = amplifier;
        var weaponMaxRange = character.RangedWeapon.MaxDistance;
        BlockProjectile projectile;
        character.RangedWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        Assert.IsTrue(projectile.MoveBlock.MaxDistance == weaponMaxRange);
        character.AddPerk(perk);
        character.RangedWeapon.InternalShot(Vector3.zero, Vector3.forward, out projectile);
        Assert.IsTrue(projectile != null);
        // Attack range and projectile distance must both stop at MaxAllowedShootingRange instead
        // of the weapon's distance plus 800.
        Assert.IsTrue(character.AttackRange == character.RangedWeapon.WeaponSkill.MaxAllowedShootingRange);
        Assert.IsTrue(projectile.MoveBlock.MaxDistance == character.RangedWeapon.WeaponSkill.MaxAllowedShootingRange);
    }

    #endregion

    #endregion

    #region Тесты перков на перенакопление скиллов

    /// <summary>
    /// A skill-grow-speed perk for melee raises the melee skill's growth coefficient from 1 by its
    /// amplifier.
    /// </summary>
    [Test]
    public void CharacterPerkSkillGrowSpeedTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Innokentii", 10, 10, 15, 15);
        var modifiers = new CharacterSkillGrowSpeedModifier(ESkillKind.Melee);
        var perk = new SpecialAbilitySkillGrowSpeedPerk
        {
             skillGrowSpeedModifier = modifiers,
        };
        var amplifier = 0.2f;
        perk.skillGrowSpeedModifier.speedGrowAmplifier = amplifier;
        // The coefficient must start at exactly 1, so after the perk it must be 1 + 0.2 = 1.2.
        Assert.IsTrue(character.MeleeSkill.GrowSpeedCoefficient == 1);
        character.AddPerk(perk);
        Assert.IsTrue(Mathf.Approximately(character.MeleeSkill.GrowSpeedCoefficient, 1 + amplifier));
    }

    /// <summary>
    /// A growth-speed perk on the character's main skill multiplies the main-skill coefficient from
    /// the context, and experience gained is scaled by the result.
    /// </summary>
    [Test]
    public void CharacterPerkPrimarySkillGrowSpeedTest()
    {
        // Building the context directly lets the test set mainSkill to Bow and a grow coefficient
        // of 1.5, which the assertions below depend on.
        CharacterContext context = new CharacterContext
        {
             viewUri = new[] {"Database/System/Characters/JoeModel"},
             name = "ally_Innokentii",
             strength = 15,
             will = 15,
             agility = 15,
             intellect = 15,
             responseRange = 10f,
             isProtagonist = false,
             actionAngle = 5f,
             isAIControlled = false,
             meleeWeaponUri = "Database/System/Weapons/MeleeWeapon/UnitTestContexts/Fists",
             rangeWeaponUri = "Database/System/Weapons/RangeWeapon/UnitTestContexts/Revolver",
             defaultBehavior = ECharacterBehavior.Default,
             mainSkill = ESkillKind.Bow,
             mainSkillGrowCoefficient = 1.5f
        };
        var characterBaseGrowCoefficient = context.mainSkillGrowCoefficient;
        // The character is made through the factory from the context above, so its primary skill
        // is the bow.
        var character = Character.Factory.Instance.CreateModel(context);
        character.IsOwnedByPlayer = true;
        var perk = new SpecialAbilitySkillGrowSpeedPerk();
        var modifiers = new CharacterSkillGrowSpeedModifier(ESkillKind.Bow);
        perk.skillGrowSpeedModifier = modifiers;
        var amplifier = 0.2f;
        perk.skillGrowSpeedModifier.speedGrowAmplifier = amplifier;
        // The primary skill must be the bow and must start with the context's coefficient of 1.5.
        Assert.IsTrue(character.PrimarySkill.SkillKind == ESkillKind.Bow);
        Assert.IsTrue(Mathf.Approximately(character.PrimarySkill.GrowSpeedCoefficient, characterBaseGrowCoefficient));
        // The perk is expected to multiply, not add: 1.5 × (1 + 0.2) = 1.8.
        var characterCurrentGrowCoefficient = characterBaseGrowCoefficient * (1 + amplifier);
        character.AddPerk(perk);
        Assert.IsTrue(Mathf.Approximately(character.PrimarySkill.GrowSpeedCoefficient, characterCurrentGrowCoefficient));
        var gainExp = 50f;
        // Gaining 50 bow experience must store 50 × 1.8 = 90 as the bow skill's accumulated
        // experience.
        character.GainExperience(gainExp, ESkillKind.Bow, true);
        Assert.IsTrue(Mathf.Approximately(character.BowSkill.AccumulatedExperience, gainExp * characterCurrentGrowCoefficient));
    }

    #endregion

    #region Тесты перков характеристик

    /// <summary>
    /// An evasion perk adds its amplifier to the character's evasion, and the total is capped at 1.
    /// </summary>
    [Test]
    public void CharacterPerkEvasionTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Innokentii", 10, 10, 15, 15);
        var perk = new SpecialAbilityCharacterPerk();
        var amplifier = 0.15f;
        perk.modifiers = new CharacterPerkModifiers();
        perk.modifiers.characterEvasionChanceAmplifier = amplifier;
        var baseEvasion = character.Evasion;
        character.AddPerk(perk);
        // This guards the first check: base evasion plus 0.15 must not reach past 1, or the cap
        // would hide the addition.
        Assert.IsTrue(baseEvasion + amplifier <= 1f);
        Assert.IsTrue(Mathf.Approximately(character.Evasion, baseEvasion + amplifier));
        // The same perk instance is changed to 1.15 and added again; evasion is then expected to
        // be exactly 1.
        perk.modifiers.characterEvasionChanceAmplifier = 1f + amplifier;
        character.AddPerk(perk);
        Assert.IsTrue(Mathf.Approximately(character.Evasion, 1f));
    }

    #endregion

    #region Тесты перков морали

    /// <summary>
    /// A morale standstill perk sets a floor on morale after damage equal to the full base morale.
    /// </summary>
    [Test]
    public void CharacterPerkMoraleStandstillTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Innokentii", 10, 10, 15, 15);
        var perk = new SpecialAbilityCharacterPerk();
        var amplifier = 0.3f;
        perk.modifiers = new CharacterPerkModifiers();
        perk.modifiers.characterMoraleStandStillValue = amplifier;
        // Without the perk, damage equal to the base morale must drive morale to 0.
        character.AcceptMoraleDamage(character.BaseMorale);
        Assert.IsTrue(Mathf.Approximately(character.Morale, 0));
        // Morale is restored to the base before the perk is added, so the second hit starts from
        // the same point as the first.
        character.SetMorale(character.BaseMorale);
        character.AddPerk(perk);
        character.AcceptMoraleDamage(character.BaseMorale);
        // With the perk, the same hit must leave relative morale at 0.3 instead of 0.
        Assert.IsTrue(Mathf.Approximately(character.RelativeMorale, amplifier));
    }

    #endregion

    #region Тесты перков способностей

    /// <summary>
    /// A cooldown perk shortens the heal ability's reload time by dividing it by 1 plus the perk's
    /// coefficient.
    /// </summary>
    [Test]
    public void CharacterPerkAbilityGrowSpeedTest()
    {
        Character character = TestHelper.CreateAllyCharacter("Innokentii", 10, 10, 15, 15);
        // The modifiers context makes heal the main ability at skill level 3 before the ability is
        // enabled and used.
        var modifiersContext = new CharacterModifiersContext(character);
        modifiersContext.mainAbilityKind = ESkillKind.Heal;
        modifiersContext.skillContext.healSkillContext.level = 3;
        character.ApplyModifiers(modifiersContext);
        character.HealSkill.Ability.IsAbilityEnabled = true;
        character.HealSkill.Ability.UseAbility();
        Assert.IsTrue(!character.HealSkill.Ability.CanUseAbility);
        var characterAbilityCooldownTime = character.HealSkill.Ability.AbilityReloadTime;
        // Advancing time to 0.2 before the reload ends must keep the ability unavailable; the next
        // 0.3 carries it 0.1 past the end.
        character.Update(characterAbilityCooldownTime - 0.2f);
        Assert.IsTrue(!character.HealSkill.Ability.CanUseAbility);
        character.Update(0.3f);
        Assert.IsTrue(character.HealSkill.Ability.CanUseAbility);
        // The ability is used again before the perk is added, and the test expects the perk to
        // shorten this running cooldown.
        character.HealSkill.Ability.UseAbility();
        var perk = new SpecialAbilityCharacterPerk();
        var amplifier = 0.3f;
        perk.modifiers = new CharacterPerkModifiers();
        perk.modifiers.characterAbilityCooldownTimeCoefficient = amplifier;
        character.AddPerk(perk);
        // For example, a reload of 13 divided by 1.3 gives 10, so 9.8 seconds must keep the
        // ability blocked and 10.1 seconds must free it.
        characterAbilityCooldownTime /= 1 + amplifier;
        character.Update(characterAbilityCooldownTime - 0.2f);
        Assert.IsTrue(!character.HealSkill.Ability.CanUseAbility);
        character.Update(0.3f);
        Assert.IsTrue(character.HealSkill.Ability.CanUseAbility);
    }

    #endregion

    #region Тесты перков характеристик

    /// <summary>
    /// Adding an experience perk grants a fraction of the experience value for the character's
    /// level on top of experience already gained.
    /// </summary>
    [Test]
    public void CharacterPerkExperienceGrowTest()
    {
        Character character = TestHelper.CreateAllyCharacter("George", 10, 10, 15, 15);
        var gainExp = 400f;
        // Free experience of 400 must appear unchanged as the character's experience.
        character.GainFreeExperience(gainExp);
        Assert.IsTrue(character.Exp == gainExp);
        var perk = new ExperiencePerk();
        var amplifier = 0.2f;
        perk.experienceValuePercent = amplifier;
        character.AddPerk(perk);
        // The expected value reads the level after the perk is added; for example, a level value
        // of 1000 times 0.2 plus 400 gives 600.
        var currentExp = SpecialModifiersSkills.Context.GetExperienceByCharacterLevel(character.Level) * amplifier + gainExp;
        Assert.IsTrue(character.Exp == currentExp);
    }

    /// <summary>
    /// An inactive experience perk must leave the character's experience at the 400 gained before.
    /// </summary>
    [Test]
    public void CharacterPerkAddNonActiveExperiencePerkTest()
    {
        Character character = TestHelper.CreateAllyCharacter("George", 10, 10, 15, 15);
        var gainExp = 400f;
        character.GainFreeExperience(gainExp);
        Assert.IsTrue(character.Exp == gainExp);
        var perk = new ExperiencePerk();
        var amplifier = 0.2f;
        perk.experienceValuePercent = amplifier;
        perk.isActive = false;
        character.AddPerk(perk);
        Assert.IsTrue(character.Exp == gainExp);
    }

    #endregion

    #endregion
    #endregion
}
