/*
 * Checks melee combat between an ally and an enemy on a test train. SetupTest builds the train,
 * one weapon context whose projectile context carries the move and damage settings, and one melee
 * weapon per character made from it. FinalizeTest destroys the train and clears the static
 * Train.userTrain. Each test installs its own StubUnitTestPhysics, spawns both characters, and
 * registers them with the stub as damageable at their current positions. It then advances time
 * with TestHelper.Update and reads the GOAP planner's actions and the characters' hit points.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class MeleeAttackTests : BaseTest
{
	private Character _character;
	private Character _enemy;
	private Train _train;

	/// <summary>
	/// The move and damage contexts are nested inside _context, which becomes the ProjectileContext
	/// of the weapon context that both melee weapons are created from.
	/// </summary>
	private Damage.ProjectileBlocks.BlockProjectileContext
		_context;

	private Damage.ProjectileBlocks.DamageBlockContext
		_damageBlockContext;

	private Damage.ProjectileBlocks.MoveBlockContext
		_moveBlockContext;

	public MeleeAttackTests() : base() {}
	
	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		// This stub is installed before the train and characters exist. Each test then replaces it
		// with a stub of its own, because the test needs that instance to register damageables.
		Damage.ProjectileBlocks.BlockProjectileManager.instance.BaseCollisionPhysics =
			new StubUnitTestPhysics();
		TestHelper.CreateTrain(100f, 5, 3, 3, Train.ECarriageAlignType.Fixed);

		_train = Train.userTrain;

		var weaponContext = new WeaponContext
		{
			dispersionSector = 0f,
			reloadTime = 4f,
			shotTime = 0.5f,
			magazineSize = 1
		};

		_damageBlockContext = new Damage.ProjectileBlocks
			.DamageBlockContext
		{
			// The tests only compare Hp against BaseHp or an earlier reading, so they do not
			// depend on the exact damage these settings produce.
			damage = 10f,
			objectDamageCoeff = 1f,
			characterDamageCoeff = 1f,
			penetration = 1f,
			penetrationDeviation = 0f,
			criticalDamageChance = 0.1f,
			criticalDamageMult = 2f,
			damageDispersion = 1f
		};

		// A maxDistance of 2 matches the distance of at most 2 that MeleeAttackNotInRangeTest
		// asserts once both characters are attacking.
		_moveBlockContext = new Damage.ProjectileBlocks.MoveBlockContext
		{
			maxDistance = 2f,
			speed = 10f
		};

		_context = new Damage
			.ProjectileBlocks
			.BlockProjectileContext(
			_moveBlockContext,
			new Damage.ProjectileBlocks.HitBlockContext(),
			new Damage.ProjectileBlocks.EffectContext
			{
				effectType = Damage
					.ProjectileBlocks
					.EEffectType.LocalEffect,
				damageBlockContext = _damageBlockContext
			},
			new Damage.ProjectileBlocks.DestructionBlockContext()
		);

		weaponContext.ProjectileContext = _context;

		var weapon = Weapon.Factory.Instance.CreateModel(weaponContext);
		var weapon2 = Weapon.Factory.Instance.CreateModel(weaponContext);

		_character = TestHelper
			.CreateAllyCharacter("Ally", 15, 80, 20, 10, false);

		_character.MeleeWeapon = weapon;
		weapon.SkillsProvider = _character;
		_enemy = TestHelper
			.CreateEnemyCharacter("Enemy", 14, 80, 15, 10);

		_enemy.MeleeWeapon = weapon2;
		weapon2.SkillsProvider = _enemy;

		_character.RangedWeapon = null;
		_enemy.RangedWeapon = null;
	}

	[TearDown]
	public override void FinalizeTest()
	{
		base.FinalizeTest();
		// Train.userTrain is static, so it is nulled after the train is destroyed, leaving the
		// next SetupTest to create a new one.
		_train.Destroy();
		Train.userTrain = null;
	}

	[Test]
	public void MeleeAttackInRangeTest()
	{
		var stubUnitTestPhysics = new StubUnitTestPhysics();
		Damage.ProjectileBlocks.BlockProjectileManager.instance.BaseCollisionPhysics =
			stubUnitTestPhysics;
		Train.userTrain.SpawnCharacter(_enemy, 0, 0, 0);
		_enemy.RangedWeapon = null;
		Train.userTrain.SpawnCharacter(_character, 0, 1, 0);
		_character.RangedWeapon = null;

		// ParentId holds the carriage id (MoveTests compares it with Carriage.Id), so both
		// characters must start in the same carriage.
		Assert.AreEqual(_enemy.ParentId, _character.ParentId);
		Assert.IsTrue(_character.ResponseRange >= _character.DistanceTo(_enemy));
		Assert.IsTrue(_enemy.ResponseRange >= _enemy.DistanceTo(_character));

		// Each character is registered at the position it has right after spawning, paired with
		// the other character's weapon offset.
		stubUnitTestPhysics.AddDamagealbeForPosition(
			_enemy, _enemy.Position, _character.WeaponOffsetPosition);
		stubUnitTestPhysics.AddDamagealbeForPosition(
			_character, _character.Position, _enemy.WeaponOffsetPosition);

		TestHelper.Update(0.1f);
		{
			Assert.IsTrue(_enemy.Hp > 0f);
			Assert.IsTrue(_character.Hp > 0f);
			Assert.IsTrue(_character.DistanceTo(_enemy) <= 1f);

			Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_enemy,
				typeof(GOAP.MeleeAttack), true));

			Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_character,
				typeof(GOAP.MeleeAttack), true));

		}
		TestHelper.Update(10f, true, .02f);
		{
			Assert.IsTrue(_enemy.Hp < _enemy.BaseHp);
			Assert.IsTrue(_character.Hp < _character.BaseHp);
		}
	}

	[Test]
	public void MeleeAttackNotInRangeTest()
	{
		var stubUnitTestPhysics = new StubUnitTestPhysics();
		Damage.ProjectileBlocks.BlockProjectileManager.instance.BaseCollisionPhysics =
			stubUnitTestPhysics;
		Train.userTrain.SpawnCharacter(_enemy, 0, 0, 0);
		Train.userTrain.SpawnCharacter(_character);

		Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_character,
			typeof(GOAP.Idle), true));

		_character.ResponseRange = .5f;
		// The distance is rounded up, so 1.3 becomes 2. The enemy's range must cover the rounded
		// distance, while the ally's 0.5 must not exceed it.
		var distanceBetweenCharacters = Mathf.Ceil(Vector3.Distance(_character.Position, _enemy.Position));

		Assert.IsTrue(_enemy.ResponseRange >= distanceBetweenCharacters);
		Assert.IsTrue(_character.ResponseRange <= distanceBetweenCharacters);
		Assert.AreEqual(_character.ParentId, _enemy.ParentId);
		
		stubUnitTestPhysics.AddDamagealbeForPosition(
			_enemy, _enemy.Position, _enemy.WeaponOffsetPosition);
		stubUnitTestPhysics.AddDamagealbeForPosition(
			_character, _character.Position, _character.WeaponOffsetPosition);

		TestHelper.Update(1f);
		{
			Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_character,
				typeof(GOAP.Idle), true));

			Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_enemy,
				typeof(GOAP.MeleeAttack), true));
		}

		// The enemy's Hp is recorded before the ally's range is widened to 10, so the later drop
		// is credited to the ally's attacks.
		var enemyHp = _enemy.Hp;
		_character.ResponseRange = 10f;
		TestHelper.Update(10f, true, .02f);
		{
			Assert.IsTrue(_character.Hp > 0f);
			Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_character, typeof(GOAP.MeleeAttack), true));
			Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_enemy, typeof(GOAP.MeleeAttack), true));

			distanceBetweenCharacters = Vector3.Distance(_character.Position, _enemy.Position);

			Assert.IsTrue(distanceBetweenCharacters <= 2f);
			Assert.IsTrue(_enemy.Hp < enemyHp);
		}

		// A response range of 0 must send the ally back to Idle within one second, even though the
		// enemy is still within 2 units.
		_character.ResponseRange = 0;
		TestHelper.Update(1f);
		Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_character,
			typeof(GOAP.Idle), true));
	}

	[Test]
	public void MeleeAttackTargetedEnemyTest()
	{
		Train.userTrain.SetInstantaneousSpeed(100f);
		Train.userTrain.Update(0f);

		var stubUnitTestPhysics = new StubUnitTestPhysics();
		Damage.ProjectileBlocks.BlockProjectileManager.instance.BaseCollisionPhysics =
			stubUnitTestPhysics;
		Train.userTrain.SpawnCharacter(_enemy, 0, 0, 3);
		_enemy.RangedWeapon = null;
		Train.userTrain.SpawnCharacter(_character);

		var vectorToTargetEnemy = (_enemy.Position - _character.Position).normalized;
		// An angle above 100 degrees puts the enemy behind the ally's facing, and the ParentId
		// check below places it in another carriage.
		Assert.IsTrue(Vector3.Angle(vectorToTargetEnemy, _character.Direction) > 100f);
		Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_character, typeof(GOAP.Idle), true));
		_character.RangedWeapon = null;
		TestHelper.Update(1f);
		Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_character, typeof(GOAP.Idle), true));
		Assert.AreNotEqual(_enemy.ParentId, _character.ParentId);

		GOAP.Planner
			.instance
			.MeleeAttack(_character, _enemy, null);

		stubUnitTestPhysics.AddDamagealbeForPosition(
			_enemy, _enemy.Position, _enemy.WeaponOffsetPosition);
		stubUnitTestPhysics.AddDamagealbeForPosition(
			_character, _character.Position, _character.WeaponOffsetPosition);

		TestHelper.Update(0.1f);
		{
			Assert.AreNotEqual(_enemy.ParentId, _character.ParentId);
			Assert.AreEqual(_enemy.Hp, _enemy.BaseHp);
			Assert.AreEqual(_character.Hp, _character.BaseHp);
			Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_character, typeof(GOAP.Move), true));
		}

		TestHelper.Update(10f, true, .02f);
		{
			Assert.AreEqual(_enemy.ParentId, _character.ParentId);
			Assert.IsTrue(_character.DistanceTo(_enemy) <= 1.5f);
		}

		// Vector3 is a value type, so the earlier registrations still hold the pre-move positions.
		// Both characters are registered again where they now stand.
		stubUnitTestPhysics.AddDamagealbeForPosition(
			_enemy, _enemy.Position, _enemy.WeaponOffsetPosition);
		stubUnitTestPhysics.AddDamagealbeForPosition(
			_character, _character.Position, _character.WeaponOffsetPosition);

		TestHelper.Update(5f);
		vectorToTargetEnemy = (_enemy.Position - _character.Position).normalized;
		// The z component is dropped and the direction renormalized before the angle check. The
		// enemy must then lie within half of ActionAngle, for example under 45 degrees for an
		// ActionAngle of 90.
		_character.Direction = new Vector3(_character.Direction.x, _character.Direction.y, 0f).normalized;
		var angle = Vector3.Angle(vectorToTargetEnemy, _character.Direction);
		Assert.IsTrue(angle < _character.ActionAngle * 0.5f);
		Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_character, typeof(GOAP.MeleeAttack), true));
		Assert.IsTrue(_enemy.Hp < _enemy.BaseHp);
	}
}
