/*
 * NUnit tests for area damage: the projectile's main local effect deals 0 damage, and its single
 * child effect of type AreaEffect deals 20 damage within radius 5. SetupTest rebuilds the shared
 * contexts before each test. Each test then replaces the manager's collision physics with a stub,
 * creates the projectile through the factory, and registers characters at fixed positions in the
 * stub. It inserts the projectile, makes it hit the ground at the origin, advances time, and
 * compares each character's HP with its distance from the origin.
 */
using System.Collections.Generic;
using Damage.ProjectileBlocks;
using NUnit.Framework;
using UnityEditor;
using UnityEngine;

[TestFixture]
public class AreaEffectTests : BaseTest
{
	private BlockProjectile _projectile;
	private BlockProjectileContext _context;
	private MoveBlockContext _moveBlockContext;
	private EffectContext _mainEffectContext;

	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		TestHelper.CreateTrain(100, 5, 3, 3, 1);

		// The speed of 20 is not used, because each test sets it to 0 before creating the
		// projectile.
		_moveBlockContext = new MoveBlockContext
		{
			maxDistance = 1000f,
			speed = 20,
			moveBlock = EMoveBlock.DirectMoveBlock
		};

		// The main effect deals 0 damage, so all HP loss in these tests comes from the one child
		// context below.
		_mainEffectContext = new EffectContext
		{
			damageBlockContext = new DamageBlockContext
			{
				damage = 0f,
				objectDamageCoeff = 1f,
				characterDamageCoeff = 1f,
				penetration = 1f,
				penetrationDeviation = 0f,
				criticalDamageChance = 0f,
				criticalDamageMult = 2f,
				damageDispersion = 0
			},
			effectDisctanceCoefficient = 0.5f,
			effectRadius = 1f,
			effectSpawnChance = 1f,
			effectTimeDuration = 1f,
			effectType = EEffectType.LocalEffect,
			ChildEffectsContexts = new List<EffectContext>
			{
				new EffectContext
				{
					// The damage of 20, the radius of 5 and the distance coefficient of 0.5 are
					// the inputs that CalculateExpectedDamage uses to derive the expected HP
					// values.
					damageBlockContext = new DamageBlockContext
					{
						damage = 20f,
						objectDamageCoeff = 1f,
						characterDamageCoeff = 1f,
						penetration = 1f,
						penetrationDeviation = 0f,
						criticalDamageChance = 0f,
						criticalDamageMult = 2f,
						damageDispersion = 0
					},
					effectDisctanceCoefficient = 0.5f,
					effectRadius = 5f,
					effectSpawnChance = 1f,
					effectTimeDuration = 1f,
					effectType = EEffectType.AreaEffect,
				}
			}
		};

		_context = new BlockProjectileContext(
									_moveBlockContext, 
									new HitBlockContext(), 
									_mainEffectContext, 
									new DestructionBlockContext()
									);
	}

    [Test]
    public void AreaDamageTest()
    {
		// The stub replaces the manager's collision physics, so only the characters registered
		// below, at the positions given, can be found by the effect.
		var arrangementListener = new StubUnitTestPhysics();
		Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics = arrangementListener;

		// A speed of 0 keeps the projectile at the origin set by InitMovement, and the hit block
		// centres the effect on that position.
		_context.moveBlockContext.speed = 0;

		_projectile = BaseFactory<BlockProjectile, BlockProjectileView, BlockProjectileController, BlockProjectileContext, BlockProjectileHolder, BlockProjectile.Factory>.Instance.CreateModel(_context);

		_projectile.MoveBlock.InitMovement(Vector3.zero, Vector3.forward);
		Character character1 = TestHelper.CreateAllyCharacter("bot1", 30, 30);
		Character character2 = TestHelper.CreateAllyCharacter("bot2", 30, 30);
		Character character3 = TestHelper.CreateAllyCharacter("bot3", 30, 30);
		Character character4 = TestHelper.CreateAllyCharacter("bot4", 30, 30);

		// The distances from the origin are about 1.41, 3.61, 5.0 and 6.0. GetDamageCoefficient
		// returns 0 only when the distance is greater than the radius, so character3 at exactly 5
		// still takes 20 × 0.5 = 10, while character4 takes nothing.
		character1.Position = new Vector3(1.0f, 0, 1.0f);
		character2.Position = new Vector3(3.0f, 0, -2.0f);
		character3.Position = new Vector3(5.0f, 0, -0.0f);
		character4.Position = new Vector3(6.0f, 0, 0);

		arrangementListener.AddDamagealbeForPosition(character1, character1.Position, Vector3.zero);
		arrangementListener.AddDamagealbeForPosition(character2, character2.Position, Vector3.zero);
		arrangementListener.AddDamagealbeForPosition(character3, character3.Position, Vector3.zero);
		arrangementListener.AddDamagealbeForPosition(character4, character4.Position, Vector3.zero);

		Singleton<BlockProjectileManager>.instance.InsertNewProjectile(_projectile);

		// Visiting Ground makes the hit block insert its main effect at the projectile position
		// and mark the hit complete, without any real collision.
		_projectile.MoveBlock.HitBlock.Visit(new Ground());

		// Advances the simulation by 0.2 so the inserted effect can apply its damage before the
		// asserts.
		TestHelper.Update(0.2f);

		Assert.IsTrue(character1.Hp < character1.BaseHp);
		Assert.IsTrue(character2.Hp < character2.BaseHp);
		Assert.IsTrue(character3.Hp < character3.BaseHp);
		Assert.IsTrue(character4.Hp == character4.BaseHp);
    }

	[Test]
	public void AreaDamageCoefficientTest()
	{
		var arrangementListener = new StubUnitTestPhysics();
		Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics = arrangementListener;

		_context.moveBlockContext.speed = 0;

		_projectile = BaseFactory<BlockProjectile, BlockProjectileView, BlockProjectileController, BlockProjectileContext, BlockProjectileHolder, BlockProjectile.Factory>.Instance.CreateModel(_context);

		_projectile.MoveBlock.InitMovement(Vector3.zero, Vector3.forward);
		Character character1 = TestHelper.CreateAllyCharacter("bot1", 30, 30);
		Character character2 = TestHelper.CreateAllyCharacter("bot2", 30, 30);
		Character character3 = TestHelper.CreateAllyCharacter("bot3", 30, 30);
		Character character4 = TestHelper.CreateAllyCharacter("bot4", 30, 30);

		// All four characters lie on the x axis at distances 0, 3, 5 and 6. The falloff factors
		// are 1.0, 0.7, 0.5 and 0, so the raw losses are 20, 14, 10 and 0, each scaled by the
		// character's AcceptDamageCoefficient.
		character1.Position = new Vector3(0f, 0, 0);
		character2.Position = new Vector3(3f, 0, 0);
		character3.Position = new Vector3(5f, 0, 0);
		character4.Position = new Vector3(6f, 0, 0);

		arrangementListener.AddDamagealbeForPosition(character1, character1.Position, Vector3.zero);
		arrangementListener.AddDamagealbeForPosition(character2, character2.Position, Vector3.zero);
		arrangementListener.AddDamagealbeForPosition(character3, character3.Position, Vector3.zero);
		arrangementListener.AddDamagealbeForPosition(character4, character4.Position, Vector3.zero);

		Singleton<BlockProjectileManager>.instance.InsertNewProjectile(_projectile);

		_projectile.MoveBlock.HitBlock.Visit(new Ground());

		TestHelper.Update(0.1f);

		// Zero dispersion makes the damage deterministic, which is what allows the exact float
		// equality checks below.
		Assert.IsTrue(((BaseDamageBlock)_projectile.DamageBlock).DamageDispersion == 0);

		// The expected values come from the child context, because the main context deals no
		// damage.
		var childEffectContext = _mainEffectContext.ChildEffectsContexts[0];
		float damage1 = CalculateExpectedDamage(character1, childEffectContext, _projectile);
		float damage2 = CalculateExpectedDamage(character2, childEffectContext, _projectile);
		float damage3 = CalculateExpectedDamage(character3, childEffectContext, _projectile);
		float damage4 = CalculateExpectedDamage(character4, childEffectContext, _projectile);

		Assert.IsTrue(damage1 == character1.Hp);
		Assert.IsTrue(damage2 == character2.Hp);
		Assert.IsTrue(damage3 == character3.Hp);
		Assert.IsTrue(character4.Hp == character4.BaseHp);
		Assert.IsTrue(damage4 == character4.Hp);
	}

	/// <summary>
	/// Returns the expected remaining HP, not the damage. The loss is damage × characterDamageCoeff
	/// × distance falloff from the projectile's current position × the character's
	/// AcceptDamageCoefficient, subtracted from BaseHp.
	/// </summary>
	private float CalculateExpectedDamage(Character character, EffectContext context, BlockProjectile projectile)
	{
		var expectedHpLoss = context.damageBlockContext.damage * context.damageBlockContext.characterDamageCoeff *
												ProjectileHelper.GetDamageCoefficient(character, context.effectRadius, projectile.MoveBlock.Position, context.effectDisctanceCoefficient) *
												character.SurviveSkill.AcceptDamageCoefficient;
		return character.BaseHp - expectedHpLoss;
	}
}
