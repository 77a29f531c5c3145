/*
 * Integration tests of which attack the planner gives a character holding a melee weapon (range
 * 1.5) and a revolver (range 16), depending on where one enemy stands. Setup installs stub
 * collision physics, builds a train and spawns the tester at slot 8, row 1. It then equips both
 * weapons and makes the tester their skills provider. Each test spawns an enemy, orders an attack
 * and advances the simulation with TestHelper.Update. It then asserts the distance and whether the
 * planner holds MeleeAttack or RangeAttack.
 */
using Damage.ProjectileBlocks;
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture(Category = "WeaponTests")]
class WeaponSelectionTest : BaseTest
{
    #region fields
    private Weapon _meleeWeapon;
    private Weapon _rangedWeapon;
    
    private WeaponContext _meleeWeaponContext;
    private WeaponContext _rangedWeaponContext;
    private BlockProjectileContext _meleeProjectileContext;
    private BlockProjectileContext _rangedProjectileContext;
    private StubUnitTestPhysics _physics;
    private Character _tester;
    #endregion

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        _physics = new StubUnitTestPhysics();

        // The stub physics is installed before any weapon fires, so projectiles collide through
        // it.
        BlockProjectileManager.instance.BaseCollisionPhysics = _physics;

        // The train must exist before SpawnCharacter places units on Train.userTrain.
        TestHelper.CreateTrain(500.0f, 1, 9, 3, 1);

        _meleeWeaponContext = new WeaponContext();
        _meleeWeaponContext.dispersionSector = 30.0f;
        _meleeWeaponContext.reloadTime = 1.0f;
        _meleeWeaponContext.shotTime = 2.0f;
        _meleeWeaponContext.magazineSize = 1;
        _meleeWeaponContext.weaponType = EWeaponType.Fists;

        _meleeProjectileContext = new BlockProjectileContext(
            new MoveBlockContext {maxDistance = 1.5f, speed = 20}, new HitBlockContext(),
            new EffectContext {
                effectType = EEffectType.LocalEffect,
                damageBlockContext = new DamageBlockContext
                {
                    damage = 10f,
                    objectDamageCoeff = 0f,
                    characterDamageCoeff = 1.0f,
                    penetration = 0f,
                    penetrationDeviation = 0f,
                    criticalDamageChance = 0.1f,
                    criticalDamageMult = 2f
                }
            }, new DestructionBlockContext());

        _meleeWeaponContext.ProjectileContext = _meleeProjectileContext;

        _rangedWeaponContext = new WeaponContext();
        _rangedWeaponContext.dispersionSector = 20.0f;
        _rangedWeaponContext.reloadTime = 12.0f;
        _rangedWeaponContext.shotTime = 1;
        _rangedWeaponContext.magazineSize = 6;
        _rangedWeaponContext.weaponType = EWeaponType.Revolver;

        _rangedProjectileContext = new BlockProjectileContext(
            new MoveBlockContext { maxDistance = 16f, speed = 30f }, new HitBlockContext(),
            new EffectContext
            {
                effectType = EEffectType.LocalEffect,
                damageBlockContext = new DamageBlockContext
                {
                    damage = 5f,
                    objectDamageCoeff = 1.0f,
                    characterDamageCoeff = 1.0f,
                    penetration = 0.05f,
                    penetrationDeviation = 0f,
                    damageDispersion = 0.1f,
                    criticalDamageChance = 0.05f,
                    criticalDamageMult = 2f
                }
            }, new DestructionBlockContext());

        _rangedWeaponContext.ProjectileContext = _rangedProjectileContext;


        _rangedWeapon = Weapon.Factory.Instance.CreateModel(_rangedWeaponContext);
        _meleeWeapon = Weapon.Factory.Instance.CreateModel(_meleeWeaponContext);

        _tester = TestHelper.CreateAllyCharacter("Jamie Hyneman", 10, 10, 8, 10, false);
        Train.userTrain.SpawnCharacter(_tester, 8, 1);

        _tester.MeleeWeapon = _meleeWeapon;
        _tester.RangedWeapon = _rangedWeapon;

        // Both weapons read the tester's skills for damage, range and accuracy.
        _meleeWeapon.SkillsProvider = _tester;
        _rangedWeapon.SkillsProvider = _tester;
    }

    #region tests

    [Test]
    public void WeaponSelectionDistance_1m()
    {
        //hero in the middle of train

        //enemy positions

        Character enemy1 = TestHelper.CreateEnemyCharacter();
    
        Train.userTrain.SpawnCharacter(enemy1, 7, 1);

        // The enemy starts at slot 7, next to the tester; after 5 seconds the pair should be
        // within melee range, with a melee action queued.
        Planner.AttackAction(_tester, enemy1);

        TestHelper.Update(5f, true, 1f, false);

        Assert.IsTrue(_tester.DistanceTo(enemy1) <= 1.5f);
        Assert.IsTrue(Planner.instance.UnitHasAction(_tester, typeof (MeleeAttack)));
    }

    [Test]
    public void WeaponSelectionDistance_2m()
    {
        //hero in the middle of train

        //enemy positions

        Character enemy1 = TestHelper.CreateEnemyCharacter();

        Train.userTrain.SpawnCharacter(enemy1, 6, 1);

        Planner.instance.Attack(_tester, enemy1);

        // After only 0.1 seconds in 0.02 steps, the enemy two slots away is still at least 1.9
        // apart, yet melee is already chosen.
        TestHelper.Update(0.1f, true, 0.02f, false);

        Assert.IsTrue(_tester.DistanceTo(enemy1) >= 1.9f);
        Assert.IsTrue(Planner.instance.UnitHasAction(_tester, typeof(MeleeAttack)));
    }

    [Test]
    public void WeaponSelectionDistance_4m()
    {
        //hero in the middle of train

        //enemy positions

        Character enemy1 = TestHelper.CreateEnemyCharacter(hp:30.0f);

        Train.userTrain.SpawnCharacter(enemy1, 4, 1);

        Planner.instance.Attack(_tester, enemy1);

        // The enemy gets 30 HP so that it survives 10 seconds of shots; it must still be alive, at
        // least 4 away, and the planner must hold a ranged attack.
        TestHelper.Update(10f, true, 0.2f, false);

        Assert.IsTrue(enemy1.Hp > 0);
        Assert.IsTrue(_tester.DistanceTo(enemy1) >= 4f);
        Assert.IsTrue(Planner.instance.UnitHasAction(_tester, typeof(RangeAttack)));
    }

    [Test]
    public void WeaponSelectionDistance_8m()
    {
        //hero in the middle of train

        //enemy positions

        Character enemy1 = TestHelper.CreateEnemyCharacter();

        Train.userTrain.SpawnCharacter(enemy1, 0, 0);

        Planner.instance.Attack(_tester, enemy1);

        TestHelper.Update(0.01f, true, 1f, false);

        Assert.IsTrue(_tester.DistanceTo(enemy1) >= 8f);
        Assert.IsTrue(Planner.instance.UnitHasAction(_tester, typeof(RangeAttack)));
    }

    [Test]
    public void WeaponSelectionNoRangeWeaponTest()
    {
        // Without a ranged weapon, the planner must choose melee even for a distant enemy.
        _tester.RangedWeapon = null;

        //hero in the middle of train

        //enemy positions

        Character enemy1 = TestHelper.CreateEnemyCharacter();

        Train.userTrain.SpawnCharacter(enemy1, 0, 0);

        Planner.instance.Attack(_tester, enemy1);

        TestHelper.Update(0.01f, true, 1f, false);

        Assert.IsTrue(_tester.DistanceTo(enemy1) >= 8f);
        Assert.IsTrue(Planner.instance.UnitHasAction(_tester, typeof(MeleeAttack)));
    }
    #endregion
}
