/*
 * Checks with NUnit how a block projectile's damage block splits its damage when it visits a wall,
 * a floor or a character. SetupTest runs before every test and builds a fresh user train with a
 * plain carriage and an evading carriage, two tactical points, an ally character and a projectile
 * with penetration 1. Each check first works out the expected damage from the target's Absorbtion
 * and ArmorCoeff and records the expected Hp. It then calls Visit and compares the projectile's
 * remaining Damage and the target's Hp. The non-penetration checks build weaker projectiles, and
 * evasion is driven by replacing GameRandom.random with scripted values.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

using NUnit.Framework;


using Damage;
using Damage.ProjectileBlocks;


using GOAP;
using Tests;


#region BlockProjectile Tests

/// <summary>
/// SetupTest rebuilds all fixture state before each test, so every test starts with full-health
/// structures and a projectile holding its initial 100 damage.
/// </summary>
[TestFixture]
public class ProjectileDamageTest : BaseTest
{
    private Carriage _carriage;
    /// <summary>
    /// Built from an explicit context with wallEvasion 0.5 so that hits on its wall can be evaded,
    /// unlike _carriage.
    /// </summary>
    private Carriage  _carriageWithEvasion;
    private TacticalPoint _tacticalPoint;
    /// <summary>
    /// Differs from _tacticalPoint only in the fourth numeric argument, 0.5 instead of 0.0, and is
    /// used wherever the tests expect evasion.
    /// </summary>
    private TacticalPoint _tacticalPointWithEvasion;
    private BlockProjectile _projectile;
    private Character _character;
    private Train _train;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        // Both carriages are added to this train before it is made the global userTrain.
        _train = Train.Factory.Instance.CreateModel(new TrainContext {name = "FireTestTrain"});
        _carriage = TestHelper.CreateCarriage("carriage", 200, 7, 3);
        var carriageContext = new CarriageContext()
        {
            viewUri = null,
            name = "carriageWithEvasion",
            hp = 200,
            width = 7,
            
            length = 3,
            
            armorDensity = 0.4f,
            armorThickness = 100,
            wallEvasion = 0.5f,
            
            acceptDamageCoeff = 1,
            durability = 0,
            
            floorCoeff = 1
        };
        _carriageWithEvasion = TestHelper.CreateCarriage("carriageWithEvasion", 200, 7, 3, false, false, carriageContext);

        _train.AddCarriage(_carriage);
        _train.AddCarriage(_carriageWithEvasion);
        Train.userTrain = _train;

        // Penetration 1 with zero deviation and zero critical chance makes the outcome
        // deterministic, so tests can compute the expected damage exactly.
        var damageBlockContext = new DamageBlockContext
        {
            damage = 100,
            objectDamageCoeff = 1,
            characterDamageCoeff = 1,
            penetration = 1,
            penetrationDeviation = 0,
            criticalDamageChance = 0,
            criticalDamageMult = 2
        };

        var moveBlockContext = new MoveBlockContext
        {
            maxDistance = 10,
            speed = 5
        };

        
        var projectileContext = new BlockProjectileContext(moveBlockContext
               , new HitBlockContext()
               , new EffectContext {effectType = EEffectType.LocalEffect, damageBlockContext = damageBlockContext}
               , new DestructionBlockContext()
        );
        _projectile = BlockProjectile.Factory.Instance.CreateModel(projectileContext);
        // Movement starts at the origin along +z before any Visit call.
        _projectile.MoveBlock.InitMovement(Vector3.zero, Vector3.forward);
        _character = TestHelper.CreateAllyCharacter("Ally",15,50,0,10,false);
        _tacticalPoint = TestHelper.CreateDefaultTacticalPoint(out TacticalPointContext pointContext,
            100, 50, 0.5f, 0.0f, 1, 1, 0f);
        _tacticalPointWithEvasion = TestHelper.CreateDefaultTacticalPoint(out TacticalPointContext pointContext2,
            100, 50, 0.5f, 0.5f, 1, 1, 0f);
    }

    [Test]
    public void PenetrateTest()
    {
        CheckPenetration(_projectile, _carriage);
        CheckPenetration(_projectile, _tacticalPoint);
    }

    /// <summary>
    /// Base damage is the part the wall does not absorb, the share carried past the wall scales
    /// with penetration minus armor, and the rest goes to the structure. For example, Absorbtion
    /// 0.2, ArmorCoeff 0.4 and 100 damage give base 80, carried 80 * 0.6 = 48, and a structure loss
    /// of 32. Damage is read at call time, so a second call with the same projectile starts from
    /// what the first left.
    /// </summary>
    static void CheckPenetration(BlockProjectile projectile, IDamageableStructure structure)
    {
        float baseDamage = (1 - structure.Wall.Absorbtion) * projectile.DamageBlock.Damage;
        float wallPenetration = projectile.DamageBlock.Penetration - structure.Wall.ArmorCoeff;
        float wallDamage = baseDamage * wallPenetration;
        float structureDamage = baseDamage - wallDamage;
        // Precondition of this formula: the projectile must out-penetrate the wall's armor
        // coefficient.
        Assert.IsTrue(projectile.DamageBlock.Penetration > structure.Wall.ArmorCoeff);
        // Expected Hp is taken before Visit, because Visit changes both the projectile's Damage
        // and the structure's Hp.
        float checkHp = structure.Hp - structureDamage;
        projectile.DamageBlock.Visit(structure.Wall);
        Assert.AreEqual(wallDamage, projectile.DamageBlock.Damage);
        Assert.AreEqual(structure.Hp, checkHp);

    }
    /// <summary>
    /// Uses the same split as CheckPenetration but on the carriage floor; comparing against BaseHp
    /// relies on the carriage being fresh from SetupTest.
    /// </summary>
    [Test]
    public void PenetrateFloorTest()
    {
        float baseDamage = (1 - _carriage.Floor.Absorbtion) * _projectile.DamageBlock.Damage;
        float wallPenetration = _projectile.DamageBlock.Penetration - _carriage.Floor.ArmorCoeff;
        float wallDamage = baseDamage * wallPenetration;
        float structureDamage = baseDamage - wallDamage;
        _projectile.DamageBlock.Visit(_carriage.Floor);
        Assert.AreEqual(wallDamage, _projectile.DamageBlock.Damage);
        Assert.AreEqual(_carriage.Hp, _carriage.BaseHp - structureDamage);

    }

    [Test]
    public void DoesnotPenetrateTest()
    {
        CheckNonPenetration(_carriage);
        CheckNonPenetration(_tacticalPoint);
    }

    [Test]
    public void DoesnotPenetrateEvasionTest()
    {
        // Replaces the global random source with scripted rolls; the original is restored at the
        // end so later tests use it again.
        BaseRandom oldRandom = GameRandom.random;
        // Against a wallEvasion of 0.5, the test expects rolls of 0.3 to evade and a roll of 0.6
        // not to.
        DummyRandom dummyRandom = new DummyRandom(new float[2] {0.3f, 0.3f});
        GameRandom.random = dummyRandom;
        CheckNonPenetration(_carriageWithEvasion, true);
        CheckNonPenetration(_tacticalPointWithEvasion, true);
        dummyRandom.Values = new float[1] { 0.6f };
        CheckNonPenetration(_carriageWithEvasion);
        CheckNonPenetration(_tacticalPointWithEvasion);
        GameRandom.random = oldRandom;

    }

    /// <summary>
    /// Builds its own projectile with penetration 0.25, leaving the shared one untouched. Without
    /// evasion, the projectile should end with about zero damage and the structure should lose base
    /// damage times (1 - ArmorCoeff). With evasion, the structure's Hp must stay unchanged and the
    /// projectile's damage is not checked.
    /// </summary>
    static void CheckNonPenetration(IDamageableStructure structure, bool isEvading = false)
    {
        var damageBlockContext = new DamageBlockContext
        {
            damage = 100,
            objectDamageCoeff = 1,
            characterDamageCoeff = 1,
            penetration = 0.25f,
            penetrationDeviation = 0,
            criticalDamageChance = 0,
            criticalDamageMult = 2
        };

        var moveBlockContext = new MoveBlockContext
        {
            maxDistance = 10,
            speed = 5
        };

        var projectileContext = new BlockProjectileContext(moveBlockContext
               , new HitBlockContext()
               , new EffectContext { effectType = EEffectType.LocalEffect, damageBlockContext = damageBlockContext }
               , new DestructionBlockContext()
        );
        var projectile = BlockProjectile.Factory.Instance.CreateModel(projectileContext);
        projectile.MoveBlock.InitMovement(Vector3.zero, Vector3.forward);

        float baseDamage = (1 - structure.Wall.Absorbtion) * projectile.DamageBlock.Damage;
        float wallDamage = isEvading? 0 :baseDamage * (1 - structure.Wall.ArmorCoeff);
        float checkHp = structure.Hp - wallDamage;
        projectile.DamageBlock.Visit(structure.Wall);
        Assert.IsTrue(isEvading ||Mathf.Approximately(projectile.DamageBlock.Damage, 0));
        // Compared with a small tolerance, because the float products need not match Hp exactly.
        Assert.IsTrue(Mathf.Abs(structure.Hp - checkHp) < 0.000001f);

    }

    [Test]
    public void PenetrateWithCharacterTest()
    {
        // The carriage case uses a character spawned on the train; the tactical point case uses a
        // fresh character that is never spawned.
        _train.SpawnCharacter(_character, 0, 0, 0);
        CheckPenetrationWithCharacter(_projectile, _carriage, _character);
        CheckPenetrationWithCharacter(_projectile, _tacticalPoint, TestHelper.CreateAllyCharacter("Ally2", 15, 50, 0, 10, false));

    }

    /// <summary>
    /// Visits the wall first so the wall takes its share, then hits the character with the
    /// remainder scaled by AcceptDamageCoefficient. The expected Hp is clamped at 0 because the
    /// test expects a character's Hp never to go below zero.
    /// </summary>
    static void CheckPenetrationWithCharacter(BlockProjectile projectile, IDamageableStructure structure, Character character)
    {
        float baseDamage = (1 - structure.Wall.Absorbtion) * projectile.DamageBlock.Damage;
        float wallPenetration = projectile.DamageBlock.Penetration - structure.Wall.ArmorCoeff;
        float wallDamage = baseDamage * wallPenetration;
        float checkHp = character.Hp - wallDamage * character.SurviveSkill.AcceptDamageCoefficient;
        if (checkHp < 0)
        {
            checkHp = 0;
        }
        projectile.DamageBlock.Visit(structure.Wall);
        projectile.DamageBlock.Visit(character);
        Assert.AreEqual(character.Hp, checkHp);
    }

    /// <summary>
    /// Penetration 0.3 against a lightly armored carriage (density 0.1, thickness 30) is expected
    /// to register at least one fix point under the carriage Id in FixManager after a single wall
    /// hit.
    /// </summary>
    [Test]
    public void FixPointAppearTest()
    {
        var damageBlockContext = new DamageBlockContext
        {
            damage = 100,
            objectDamageCoeff = 1,
            characterDamageCoeff = 1,
            penetration = 0.3f,
            penetrationDeviation = 0,
            criticalDamageChance = 0,
            criticalDamageMult = 2
        };

        var moveBlockContext = new MoveBlockContext
        {
            maxDistance = 10,
            speed = 5
        };

        var projectileContext = new BlockProjectileContext(moveBlockContext
               , new HitBlockContext()
               , new EffectContext { effectType = EEffectType.LocalEffect, damageBlockContext = damageBlockContext }
               , new DestructionBlockContext()
        );
        var projectile = BlockProjectile.Factory.Instance.CreateModel(projectileContext);
        var carriageContext = new CarriageContext()
        {
            viewUri = null,
            name = "carriageforFix",
            hp = 200,
            width = 7,

            length = 3,

            armorDensity = 0.1f,
            armorThickness = 30,
            wallEvasion = 0.0f,

            acceptDamageCoeff = 1,
            durability = 0,

            floorCoeff = 1
        };
        var carriage = TestHelper.CreateCarriage("carriageforFix", 200, 7, 3, false, false, carriageContext);
        projectile.DamageBlock.Visit(carriage.Wall);
        var fixPoints = FixManager.instance.Entities(carriage.Id);
        Assert.IsTrue(fixPoints.Count >= 1);
        // The carriage is removed from CarriageManager and destroyed so it does not stay in the
        // shared managers for later tests.
        CarriageManager.instance.Remove(carriage);
        carriage.Destroy();

    }
}
#endregion
