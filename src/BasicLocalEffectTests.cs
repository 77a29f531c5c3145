/*
 * Tests how local effects are created, applied and retired. Each test builds an EffectContext,
 * turns it into an EffectBlock through the factory, and registers it with the EffectsManager
 * singleton, either directly or through a projectile's hit block. TestHelper.Update then advances
 * the simulation, and the assertions read the manager's effect count, the effect's IsComplete flag
 * and the target's hp loss. SetupTest rebuilds a train and a projectile context before every test.
 */
using UnityEngine;
using NUnit.Framework;
using System.Collections.Generic;
using Damage.ProjectileBlocks;

[TestFixture]
public class BasicLocalEffectTests : BaseTest
{
  #region members
  
  /// <summary>
  /// Fixture state that SetupTest rebuilds before each test; only ProjectileEffectCreationTest
  /// reads _projectile and _context.
  /// </summary>
  private BlockProjectile _projectile;
  private BlockProjectileContext _context;
  private DamageBlockContext _damageBlockContext;
  private MoveBlockContext _moveBlockContext;
  
  #endregion

	public BasicLocalEffectTests()
  {
  }

	[SetUp]
  public override void SetupTest()
  {
		// The base setup runs first, so the train and contexts below are built on top of whatever
		// state BaseTest prepares.
		base.SetupTest();

    TestHelper.CreateTrain(100.0f, 5, 3, 3, 1);
    _damageBlockContext = new DamageBlockContext()
    {
      damage = 20.0f,
      objectDamageCoeff = 1.0f,
      characterDamageCoeff = 1.0f,
      penetration = 1.0f,
      penetrationDeviation = 0.0f,
      criticalDamageChance = 0.0f,
      criticalDamageMult = 2.0f,
      damageDispersion = 1.0f,
    };

    _moveBlockContext = new MoveBlockContext()
    {
      maxDistance = 1000.0f,
      speed = 50.0f,
      moveBlock = EMoveBlock.DirectMoveBlock,
    };

    // The main effect context carries only a type and the shared damage context; tests that need
    // child effects attach them to mainEffectContext afterwards.
    _context = new BlockProjectileContext(
      _moveBlockContext,
      new HitBlockContext(),
      new EffectContext()
      {
        effectType = EEffectType.LocalEffect,
        damageBlockContext = _damageBlockContext,
      },
      new DestructionBlockContext());

  }

  
  [Test]
  public void EffectCreationTest()
  {
    // A 5-damage local effect with zero radius, certain spawn (chance 1.0) and a 1.0 duration;
    // zero crit chance and zero dispersion keep the damage fixed.
    EffectContext effectContext = new EffectContext()
    {
      damageBlockContext = new DamageBlockContext()
      {
        damage = 5.0f,
        objectDamageCoeff = 1.0f,
        characterDamageCoeff = 1.0f,
        penetration = 1.0f,
        penetrationDeviation = 0.0f,
        criticalDamageChance = 0.0f,
        criticalDamageMult = 2.0f,
        damageDispersion = 0.0f,
      },
      effectDisctanceCoefficient = 0.5f,
      effectRadius = 0.0f,
      effectSpawnChance = 1.0f,
      effectTimeDuration = 1.0f,
      effectType = EEffectType.LocalEffect,
    };

    EffectBlock effect = EffectBlock.Factory.Instance.CreateModel(effectContext);
    // Prepared at the origin with an empty target array, so the effect has nothing to damage and
    // only its lifetime is observed.
    effect.PrepareEffect(Vector3.zero, new IDamageable[0]);
    EffectsManager.instance.InsertEffect(effect, effectContext);

    Assert.IsTrue(!effect.IsComplete);
    // effectDisctanceCoefficient is 0.5 here, so the damage block's per-distance coefficient is
    // expected not to exceed it.
    Assert.IsTrue(effect.DamageBlock.DamagePerDistCoefficient <= 0.5f);

    // After this first step the effect must still be registered; after the second identical step
    // it must be complete and removed.
    TestHelper.Update(0.1f, false, 1.0f, false);

    Assert.IsTrue(EffectsManager.instance.GetCount() == 1);

    TestHelper.Update(0.1f, false, 1.0f, false);

    Assert.IsTrue(effect.IsComplete);
    Assert.IsTrue(EffectsManager.instance.GetCount() == 0);
  }


  [Test]
  public void ProjectileEffectCreationTest()
  {
    EffectContext effectContext = new EffectContext()
    {
      damageBlockContext = new DamageBlockContext()
      {
        damage = 5.0f,
        objectDamageCoeff = 1.0f,
        characterDamageCoeff = 1.0f,
        penetration = 1.0f,
        penetrationDeviation = 0.0f,
        criticalDamageChance = 0.0f,
        criticalDamageMult = 2.0f,
        damageDispersion = 1.0f,
      },
      effectDisctanceCoefficient = 0.5f,
      effectRadius = 0.0f,
      effectSpawnChance = 1.0f,
      effectTimeDuration = 1.0f,
      effectType = EEffectType.LocalEffect,
    };

    // The child list goes on the fixture's main effect context before CreateModel, and the
    // assertion below expects the created main effect block to carry it.
    _context.mainEffectContext.ChildEffectsContexts = new List<EffectContext>()
    {
      effectContext
    };

    _projectile = BlockProjectile.Factory.Instance.CreateModel(_context);
    _projectile.MoveBlock.InitMovement(Vector3.zero, Vector3.forward);
    BlockProjectileManager.instance.InsertNewProjectile(_projectile);

    Assert.IsTrue(_projectile.MoveBlock.HitBlock.MainEffectBlock.ChildEffects.Count > 0);

    // The hit block is driven directly with Visit instead of through movement and collision.
    Character enemyCharacter = TestHelper.CreateAllyCharacter("hitable", 30, 15, 15, 10);
    _projectile.MoveBlock.HitBlock.Visit(enemyCharacter);

    TestHelper.Update(0.1f, false, 0.05f, false);

    // One update after the hit is expected to leave exactly one effect in the manager, spawned
    // from the single child context.
    Assert.IsTrue(EffectsManager.instance.GetCount() == 1);
  }

  [Test]
  public void BasicDamageEffectTest()
  {
    EffectContext effectContext = new EffectContext()
    {
      damageBlockContext = new DamageBlockContext()
      {
        damage = 5.0f,
        objectDamageCoeff = 1.0f,
        characterDamageCoeff = 1.0f,
        penetration = 1.0f,
        penetrationDeviation = 0.0f,
        criticalDamageChance = 0.0f,
        criticalDamageMult = 2.0f,
        damageDispersion = 0.0f,
      },
      effectDisctanceCoefficient = 0.5f,
      effectRadius = 0.0f,
      effectSpawnChance = 1.0f,
      effectTimeDuration = 1.0f,
      effectType = EEffectType.LocalEffect,
    };

    Character enemyCharacter = TestHelper.CreateAllyCharacter("Ivan", 30, 20, 0, 10);
    IDamageable[] damageables = new IDamageable[1] { enemyCharacter };
    EffectBlock effect = EffectBlock.Factory.Instance.CreateModel(effectContext);
    // Unlike EffectCreationTest, the effect receives one target, so its damage can be checked
    // against the target's hp.
    effect.PrepareEffect(Vector3.zero, damageables);
    EffectsManager.instance.InsertEffect(effect, effectContext);

    Assert.IsTrue(!effect.IsComplete);
    Assert.IsTrue(effect.DamageBlock.DamagePerDistCoefficient <= 0.5f);

    TestHelper.Update(0.1f, false, 1.0f, false);

    Assert.IsTrue(EffectsManager.instance.GetCount() == 1);
    // Ensures one 5-point application cannot kill the target, so the hp comparison below measures
    // a full hit.
    Assert.IsTrue(enemyCharacter.BaseHp > effectContext.damageBlockContext.damage);

    // Expected loss for one application is damage scaled by the target's AcceptDamageCoefficient;
    // zero dispersion and zero crit chance let a 0.0001 tolerance hold.
    float check = effectContext.damageBlockContext.damage * enemyCharacter.SurviveSkill.AcceptDamageCoefficient;
    Assert.IsTrue(Mathf.Abs(enemyCharacter.BaseHp - enemyCharacter.Hp - check) < 0.0001f);

    TestHelper.Update(0.1f, false, 1.0f, false);

    Assert.IsTrue(effect.IsComplete);
    Assert.IsTrue(EffectsManager.instance.GetCount() == 0);
  }


  [Test]
  public void EffectDurationTest()
  {
    // Same setup as BasicDamageEffectTest but with an 8.0 duration, to count how many damage
    // applications happen over time.
    EffectContext effectContext = new EffectContext()
    {
      damageBlockContext = new DamageBlockContext()
      {
        damage = 5.0f,
        objectDamageCoeff = 1.0f,
        characterDamageCoeff = 1.0f,
        penetration = 1.0f,
        penetrationDeviation = 0.0f,
        criticalDamageChance = 0.0f,
        criticalDamageMult = 2.0f,
        damageDispersion = 0.0f,
      },
      effectDisctanceCoefficient = 0.5f,
      effectRadius = 0.0f,
      effectSpawnChance = 1.0f,
      effectTimeDuration = 8.0f,
      effectType = EEffectType.LocalEffect,
    };

    Character enemyCharacter = TestHelper.CreateAllyCharacter("Ivan", 30, 20, 0, 10);
    IDamageable[] damageables = new IDamageable[1] { enemyCharacter };
    EffectBlock effect = EffectBlock.Factory.Instance.CreateModel(effectContext);
    effect.PrepareEffect(Vector3.zero, damageables);
    EffectsManager.instance.InsertEffect(effect, effectContext);

    // After 1.0 of simulated time the test expects exactly one application: 5 times
    // AcceptDamageCoefficient.
    TestHelper.Update(1.0f, false, 1.0f, false);

    Assert.IsTrue(EffectsManager.instance.GetCount() == 1);
    float check = effectContext.damageBlockContext.damage * enemyCharacter.SurviveSkill.AcceptDamageCoefficient;
    Assert.IsTrue(Mathf.Abs(enemyCharacter.BaseHp - enemyCharacter.Hp - check) < 0.0001f);

    TestHelper.Update(5.0f, false, 1.0f, false);

    // After a further 5.0, total time is 6.0, so six applications (30 times the coefficient) are
    // expected and the effect is still running.
    check = effectContext.damageBlockContext.damage * 6.0f * enemyCharacter.SurviveSkill.AcceptDamageCoefficient;
    Assert.IsTrue(Mathf.Abs(enemyCharacter.BaseHp - enemyCharacter.Hp - check) < 0.0001f);
    Assert.IsTrue(!effect.IsComplete);

    TestHelper.Update(3.0f, false, 1.0f, false);

    // Total time is now 9.0, yet only eight applications (40 times the coefficient) are expected:
    // damage stops at the 8.0 duration and the effect is complete and gone.
    check = effectContext.damageBlockContext.damage * 8.0f * enemyCharacter.SurviveSkill.AcceptDamageCoefficient;
    Assert.IsTrue(Mathf.Abs(enemyCharacter.BaseHp - enemyCharacter.Hp - check) < 0.0001f);
    Assert.IsTrue(effect.IsComplete);
    Assert.IsTrue(EffectsManager.instance.GetCount() == 0);
  }
}
