/*
 * Tests projectile movement and hitting. SetupTest builds a train and a default projectile moving
 * forward from the origin. Tests that need other settings build their own contexts, register the
 * projectile with the BlockProjectileManager singleton and advance time with TestHelper.Update.
 * Hit tests swap in StubUnitTestPhysics as the manager's collision physics and register the
 * enemy's position with it, so a hit comes from the stub and not from a scene. The assertions then
 * compare the final position or the hit targets with values worked out from speed and geometry.
 */
using UnityEngine;
using NUnit.Framework;
using Damage.ProjectileBlocks;

[TestFixture]
public class BlockProjectileTests : BaseTest
{
  #region members
  
  /// <summary>
  /// Fixture state rebuilt by SetupTest; several tests overwrite _context, _moveBlockContext and
  /// _projectile with their own versions.
  /// </summary>
  private BlockProjectile _projectile;
  private BlockProjectileContext _context;
  private DamageBlockContext _damageBlockContext;
  private MoveBlockContext _moveBlockContext;
  
  #endregion

	[SetUp]
  public override void SetupTest()
  {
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

    // No moveBlock type is set here, so this context uses the enum's default value.
    _moveBlockContext = new MoveBlockContext()
    {
      maxDistance = 10000.0f,
      speed = 50.0f,
    };

    _context = new BlockProjectileContext(
      _moveBlockContext,
      new HitBlockContext(),
      new EffectContext()
      {
        effectType = EEffectType.LocalEffect,
        damageBlockContext = _damageBlockContext,
      },
      new DestructionBlockContext());

    _projectile = BlockProjectile.Factory.Instance.CreateModel(_context);
    _projectile.MoveBlock.InitMovement(Vector3.zero, Vector3.forward);
  }

	[Test]
  public void DirectMoveBlockTest()
  {
		// Normalized so the predicted displacement below is exactly speed times time along the
		// direction.
		Vector3 direction = new Vector3(0.0f, 5.0f, 2.0f).normalized;

    _projectile.MoveBlock.InitMovement(Vector3.zero, direction);
    BlockProjectileManager.instance.InsertNewProjectile(_projectile);

    TestHelper.Update(30.0f, false, 1.0f, false);

    // 50 units per second for 30 seconds gives a 1500-unit displacement, well inside the 10000
    // maxDistance, so the projectile is still flying when checked.
    Vector3 predictMove
      = direction * _context.moveBlockContext.speed * 30.0f;

    float distance = Vector3.Distance(predictMove, _projectile.MoveBlock.Position);

    Assert.IsTrue(distance < 0.001f);
  }

  [Test]
  public void BallisticMoveBlockTest()
  {
    // A ballistic context at speed 30 replaces the fixture's one; the shared damage context is
    // reused.
    _moveBlockContext = new MoveBlockContext()
    {
      moveBlock = EMoveBlock.BallisticMoveBlock,
      maxDistance = 10000.0f,
      speed = 30.0f,
    };

    _context = new BlockProjectileContext(
      _moveBlockContext,
      new HitBlockContext(),
      new EffectContext()
      {
        effectType = EEffectType.LocalEffect,
        damageBlockContext = _damageBlockContext,
      },
      new DestructionBlockContext());

    _projectile = BlockProjectile.Factory.Instance.CreateModel(_context);
		Vector3 direction = new Vector3(3.0f, 7.0f, -6.0f).normalized;

    _projectile.MoveBlock.InitMovement(Vector3.zero, direction);
    BlockProjectileManager.instance.InsertNewProjectile(_projectile);

		// The angle between the direction and its horizontal projection is the launch elevation,
		// about 46 degrees for (3, 7, -6).
		float angle = Vector3.Angle(new Vector3(direction.x, 0.0f, direction.z), direction);
    float predictDistance = MathHelper.GetDistance(angle, _context.moveBlockContext.speed, 0.0f);
    float predictTime = MathHelper.GetFlowTime(angle, _context.moveBlockContext.speed);

    // Time advances by the predicted flight time in small steps, and the distance from the origin
    // is compared with the predicted range within 0.001.
    TestHelper.Update(predictTime, false, 0.001f, false);

    float currentDistance = _projectile.MoveBlock.Position.magnitude;
    float precission = Mathf.Abs(currentDistance - predictDistance);

    Assert.IsTrue(precission < 0.001f);
  }

  [Test]
  public void DirectHitBlockTest()
  {
    // The stub replaces the manager's collision physics, so hits come only from positions
    // registered with it below.
    StubUnitTestPhysics stubCollisionPhysics = new StubUnitTestPhysics();
    BlockProjectileManager.instance.BaseCollisionPhysics = stubCollisionPhysics;

		Character enemyCharacter = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);
		Character allyCharacter = TestHelper.CreateAllyCharacter("ally", 30, 15, 15, 10);
    Vector3 enemyPosition = new Vector3(15.0f, 0.0f, 10.0f);

    enemyCharacter.Position = enemyPosition;
    allyCharacter.Position = new Vector3(-4.0f, 0.0f, 5.0f);

    ProjectileInitContext initContext = new ProjectileInitContext(_context);
    // The attack mask is taken from the shooting character and applied through ApplyModifiers
    // before the projectile flies.
    initContext.AttackMask = allyCharacter.AttackMask;

    _projectile = BlockProjectile.Factory.Instance.CreateModel(_context);
    _projectile.ApplyModifiers(initContext);

    Vector3 direction = (enemyCharacter.Position - allyCharacter.Position).normalized;
    // From (-4, 0, 5) to (15, 0, 10) the distance is √386, about 19.65, so at speed 50 the
    // projectile should arrive after about 0.393.
    float distanceToTarget = Vector3.Distance(allyCharacter.Position, enemyCharacter.Position);
    stubCollisionPhysics.AddDamagealbeForPosition(enemyCharacter, enemyCharacter.Position, Vector3.zero);

    _projectile.MoveBlock.InitMovement(allyCharacter.Position, direction);
    BlockProjectileManager.instance.InsertNewProjectile(_projectile);
    float tryHitTime = distanceToTarget / _context.moveBlockContext.speed;

    TestHelper.Update(tryHitTime, false, 0.001f, false);

    // The hit must land inside maxDistance, record the enemy as its first damageable, leave the
    // enemy in place and stop within 0.05 of it.
    Assert.IsTrue(distanceToTarget < _projectile.MoveBlock.MaxDistance);
    Assert.IsTrue(_projectile.MoveBlock.Damageables.Length > 0);
    Assert.IsTrue(_projectile.MoveBlock.Damageables[0] == enemyCharacter);
    Assert.IsTrue(enemyCharacter.Position == enemyPosition);

    float precission = Vector3.Distance(enemyCharacter.Position, _projectile.MoveBlock.Position);

    Assert.IsTrue(precission < 0.05f);
  }
  
  [Test]
  public void DirectBallisticHitBlock()
  {
      // A ballistic projectile at speed 40 aimed at the same pair of positions as
      // DirectHitBlockTest.
      _moveBlockContext = new MoveBlockContext()
      {
          moveBlock = EMoveBlock.BallisticMoveBlock,
          maxDistance = 10000.0f,
          speed = 40.0f,
      };

      _context = new BlockProjectileContext(
          _moveBlockContext,
          new HitBlockContext(),
          new EffectContext()
          {
              effectType = EEffectType.LocalEffect,
              damageBlockContext = _damageBlockContext,
          },
          new DestructionBlockContext());

      StubUnitTestPhysics stubCollisionPhysics = new StubUnitTestPhysics();
      BlockProjectileManager.instance.BaseCollisionPhysics = stubCollisionPhysics;

      Character enemyCharacter = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);
      Character allyCharacter = TestHelper.CreateAllyCharacter("ally", 30, 15, 15, 10);

      enemyCharacter.Position = new Vector3(15.0f, 0.0f, 10.0f);
      allyCharacter.Position = new Vector3(-4.0f, 0.0f, 5.0f);

      _projectile = BlockProjectile.Factory.Instance.CreateModel(_context);

      bool isImpossible = false;
      // The aim comes from MathHelper; the out flag for an unreachable target is not checked.
      Vector3 direction = MathHelper.GetThrowDirection(allyCharacter.Position, enemyCharacter.Position, _context.moveBlockContext.speed, out isImpossible, true);
      // Both characters are at height 0, so the angle to the straight line to the target is the
      // launch elevation passed to GetFlowTime.
      float angle = Vector3.Angle(direction, (enemyCharacter.Position - allyCharacter.Position));
      float predictTime = MathHelper.GetFlowTime(angle, _context.moveBlockContext.speed);
      _projectile.MoveBlock.InitMovement(allyCharacter.Position, direction);
      BlockProjectileManager.instance.InsertNewProjectile(_projectile);

      TestHelper.Update(predictTime, false, 0.002f, false);

      float precission = Vector3.Distance(enemyCharacter.Position, _projectile.MoveBlock.Position);

      // After the predicted flight time the projectile must end within 0.05 of the enemy's
      // position.
      Assert.IsTrue(precission < 0.05f);
  }

  [Test]
  public void MoveBlockFlyTimeTest()
  {
    StubUnitTestPhysics stubCollisionPhysics = new StubUnitTestPhysics();
    BlockProjectileManager.instance.BaseCollisionPhysics = stubCollisionPhysics;

		Character enemyCharacter = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);
		Character allyCharacter = TestHelper.CreateAllyCharacter("ally", 30, 15, 15, 10);
    Vector3 enemyPosition = new Vector3(15.0f, 0.0f, 10.0f);

    enemyCharacter.Position = enemyPosition;
    allyCharacter.Position = new Vector3(-4.0f, 0.0f, 5.0f);

    ProjectileInitContext initContext = new ProjectileInitContext(_context);
    initContext.AttackMask = allyCharacter.AttackMask;

    _projectile = BlockProjectile.Factory.Instance.CreateModel(_context);
    _projectile.ApplyModifiers(initContext);

    Vector3 direction = (enemyCharacter.Position - allyCharacter.Position).normalized;
    float distanceToTarget = Vector3.Distance(allyCharacter.Position, enemyCharacter.Position);
    stubCollisionPhysics.AddDamagealbeForPosition(enemyCharacter, enemyCharacter.Position, Vector3.zero);

    _projectile.MoveBlock.InitMovement(allyCharacter.Position, direction);
    BlockProjectileManager.instance.InsertNewProjectile(_projectile);
    // One unit short of the target: (19.65 - 1) / 50 is about 0.373, so the projectile should not
    // have reached the enemy yet.
    float tryHitTime = (distanceToTarget - 1.0f) / _context.moveBlockContext.speed;

    TestHelper.Update(tryHitTime, false, 0.002f, false);

    Assert.IsTrue(distanceToTarget < _projectile.MoveBlock.MaxDistance);

    //hasn't hit yet
    Assert.IsTrue(_projectile.MoveBlock.Damageables.Length == 0); 

    // The enemy has not been moved, so a missing hit comes from the flight time and not from a
    // displaced target.
    Assert.IsTrue(enemyCharacter.Position == enemyPosition);

    // The flight continues for another 1.0, but no assertion follows this step.
    TestHelper.Update(1.0f, false, 0.002f, false);
  }

  [TearDown]
  public override void FinalizeTest()
  {
		// Teardown only delegates to BaseTest.
		base.FinalizeTest();
  }
}
