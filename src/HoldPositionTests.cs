/*
 * Checks that allied units, in most tests set to the HoldHosition behavior, react to a fire, a fix
 * or an enemy without leaving their spot. Each test spawns the unit on a fresh train, reads
 * NextAction from an OnHoldExtinguish, OnHoldFix or HoldPosition precondition, changes the world,
 * and reads it again. Some instances are read both before and after a change, so the tests rely on
 * NextAction reflecting the world at the moment it is read. Six of the seven tests advance time
 * with TestHelper.Update and then assert the unit's position is unchanged. The enemy tests also
 * ask the Planner whether the unit holds a RangeAttack, MeleeAttack or Idle action.
 */
using NUnit.Framework;
using UnityEngine;
using GOAP;

[TestFixture]
public class HoldPositionTests : BaseTest
{
	private Train _train;

	[SetUp]
	public override void SetupTest() {
		base.SetupTest();
		_train = TestHelper.CreateTrain(5000.0f, 3, 9, 3, 1);
	}

	/// <summary>
	/// The fire is first placed at twice the facing vector, asserted to be beyond
	/// minResponseDistance, and gives no action. It is then moved to one facing vector, asserted to
	/// be inside that distance, and an action appears.
	/// </summary>
	[Test]
	public void OnHoldCheckFireTest() {
		var fireman = TestHelper.CreateAllyCharacter("fireman", 30, 15, 15, 10, false);
		fireman.Behavior = ECharacterBehavior.HoldHosition;
		var carriage = _train.GetCarriage(0);
		Train.userTrain.SpawnCharacter(fireman, 1, 1, 0);
		var fireEnginePosition = fireman.Position;

		var onHoldPrecondition = OnHoldExtinguishPrecondition.Instantiate(fireman);
		Assert.IsNull(onHoldPrecondition.NextAction);

		carriage.SpawnFire(fireman.Position + fireman.Direction * 2, FireType.Big);
		Assert.IsTrue(Singleton<FireManager>.instance.GetCountForParent(carriage.Id) > 0);
		// FirstEntity is taken to be the fire just spawned. Its position is set explicitly, so the
		// distance checks below do not depend on where SpawnFire placed it.
		var fire = Singleton<FireManager>.instance.FirstEntity();
		fire.Position = fireman.Position + fireman.Direction * 2;
		Assert.IsTrue(Vector3.Distance(fireman.Position, fire.Position) > BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.minResponseDistance);
		onHoldPrecondition = OnHoldExtinguishPrecondition.Instantiate(fireman);
		Assert.IsNull(onHoldPrecondition.NextAction);
		fire.Position = fireman.Position + fireman.Direction;
		Assert.IsTrue(Vector3.Distance(fireman.Position, fire.Position) < BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.minResponseDistance);
		onHoldPrecondition = OnHoldExtinguishPrecondition.Instantiate(fireman);
		Assert.IsNotNull(onHoldPrecondition.NextAction);

		// After three seconds of simulation, the fireman must still stand exactly where it
		// spawned.
		TestHelper.Update(3f);
		Assert.IsTrue(fireEnginePosition == fireman.Position);
	}

	/// <summary>
	/// Uses the same distance bracket as the fire test, but the target is a fix entity created by
	/// damaging the carriage. The test also disables the fix at the end.
	/// </summary>
	[Test]
	public void OnHoldCheckFixTest() {
		var fixman = TestHelper.CreateHiLevelFixAllyCharacter("fixman", 15, 15, 15, 15);
		fixman.Behavior = ECharacterBehavior.HoldHosition;
		var carriage = _train.GetCarriage(0);
		Train.userTrain.SpawnCharacter(fixman, 1, 1, 0);
		var fireEnginePosition = fixman.Position;

		var onHoldPrecondition = OnHoldFixPrecondition.Instantiate(fixman);
		Assert.IsNull(onHoldPrecondition.NextAction);

		// Damage of 35% of BaseHp, applied two facing vectors ahead, must create at least one fix
		// entity for this carriage.
		carriage.AcceptDamage(carriage.BaseHp * 0.35f, false, fixman.Position + fixman.Direction * 2, null);
		Assert.IsTrue(Singleton<FixManager>.instance.GetCountForParent(carriage.Id) > 0);
		var fix = Singleton<FixManager>.instance.FirstEntity();
		fix.Position = fixman.Position + fixman.Direction * 2;
		Assert.IsTrue(fixman.DistanceTo(fix) > BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.minResponseDistance);
		onHoldPrecondition = OnHoldFixPrecondition.Instantiate(fixman);
		Assert.IsNull(onHoldPrecondition.NextAction);
		fix.Position = fixman.Position + fixman.Direction;
		// Asserts that carriage Hp is no higher than the fixman's MaxFixHpCoefficient times BaseHp
		// before the in-range check.
		Assert.IsTrue(carriage.Hp <= fixman.FixSkill.MaxFixHpCoefficient * carriage.BaseHp);
		Assert.IsTrue(fixman.DistanceTo(fix) < BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.minResponseDistance);
		onHoldPrecondition = OnHoldFixPrecondition.Instantiate(fixman);
		Assert.IsNotNull(onHoldPrecondition.NextAction);

		TestHelper.Update(3f);
		Assert.IsTrue(fireEnginePosition == fixman.Position);

		// The same instance is read again after the fix is disabled, and it must now yield no
		// action.
		fix.PrimaryState = BaseState.Factory.Disabled;
		Assert.IsNull(onHoldPrecondition.NextAction);
	}
	
	/// <summary>
	/// The hitman is at cell (0,0) and the enemy is in the same carriage at the last column and
	/// row. At that range, luck gives an action and the planner picks RangeAttack while luckcrit
	/// gives none. Once the enemy is within melee block distance, both give an action and
	/// MeleeAttack is chosen.
	/// </summary>
	[Test]
	public void OnHoldCheckEnemiesInCarriageTest() {
		var hitman = TestHelper.CreateAllyCharacter("hitman", 30, 15, 15, 10, false);
		hitman.Behavior = ECharacterBehavior.HoldHosition;
		var carriage = _train.GetCarriage(0);
		Train.userTrain.SpawnCharacter(hitman, 0, 0, 0);
		var hitmanPosition = hitman.Position;

		// luck and luckcrit differ only by the true argument. luckcrit is never re-created, so its
		// later read reflects the moved enemy.
		var luck = HoldPositionPrecondition.Instantiate(hitman);
		var luckcrit = HoldPositionPrecondition.Instantiate(hitman, true);
		Assert.IsNull(luck.NextAction);
		
		var enemy = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);
		Train.userTrain.SpawnCharacter(enemy, carriage.Grid.ColumnCount - 1, carriage.Grid.RowCount - 1, 0);
		Assert.IsNotNull(luck.NextAction);
		Assert.IsNull(luckcrit.NextAction);
		TestHelper.Update(3f);
		Assert.IsTrue(hitman.Position == hitmanPosition);
		Assert.IsTrue(Planner.instance.UnitHasAction(hitman, typeof(RangeAttack)));
		
		// The enemy's cell is released before the move and claimed after it, so occupancy follows
		// its new position one facing vector ahead of the hitman.
		Train.userTrain.ReleaseOccupiedCell(enemy);
		enemy.Position = hitman.Position + hitman.Direction;
		Train.userTrain.TryToOccupyCell(enemy);
		Assert.IsTrue(hitman.DistanceTo(enemy) < hitman.MeleeWeapon.ProjectileContext.moveBlockContext.maxDistance);
		
		luck = HoldPositionPrecondition.Instantiate(hitman);
		TestHelper.Update(1f);
		Assert.IsNotNull(luck.NextAction);
		Assert.IsNotNull(luckcrit.NextAction);
		Assert.IsTrue(hitman.Position == hitmanPosition);
		Assert.IsTrue(Planner.instance.UnitHasAction(hitman, typeof(MeleeAttack)));
	}
	
	/// <summary>
	/// The enemy is added to CharacterManager but never spawned into the train, so it is not
	/// connected to a carriage. Even at melee distance the planner keeps RangeAttack, and luckcrit
	/// stays null throughout.
	/// </summary>
	[Test]
	public void OnHoldCheckEnemiesOutCarriageTest() {
		var hitman = TestHelper.CreateAllyCharacter("hitman", 30, 15, 15, 10, false);
		hitman.Behavior = ECharacterBehavior.HoldHosition;
		var carriage = _train.GetCarriage(1);
		var cell = carriage.Grid[4, 0];
		Train.userTrain.SpawnCharacter(hitman, cell, 1);
		var hitmanPosition = hitman.Position;

		var luck = HoldPositionPrecondition.Instantiate(hitman);
		var luckcrit = HoldPositionPrecondition.Instantiate(hitman, true);
		Assert.IsNull(luck.NextAction);
		
		var enemy = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);
		Singleton<CharacterManager>.instance.Add(enemy);
		// Replaces the cell's first attack sector. The test later asserts that the enemy in front
		// of the hitman lies inside it.
		cell.attackSectors[0] = new AttackSector(180.0f, 180.0f, 1.0f, 1.0f);
		// At AttackRange + 1 facing vectors ahead no action is expected. The later AttackRange - 3
		// placement is asserted to be both in weapon range and in the sector.
		enemy.Position = hitman.Position + hitman.Direction * (hitman.AttackRange + 1);
		luck = HoldPositionPrecondition.Instantiate(hitman);
		Assert.IsNull(luck.NextAction);
		enemy.Position = hitman.Position + hitman.Direction * (hitman.AttackRange - 3);
		Assert.IsTrue(hitman.InWeaponRange(enemy, hitman.RangedWeapon));
		Assert.IsTrue(cell.IsInSector(enemy.Position));
		luck = HoldPositionPrecondition.Instantiate(hitman);
		Assert.IsNotNull(luck.NextAction);
		Assert.IsNull(luckcrit.NextAction);
		Assert.IsTrue(Planner.instance.UnitHasAction(hitman, typeof(RangeAttack)));
		Assert.IsTrue(hitman.Position == hitmanPosition);
		
		// Half a facing vector ahead is within melee block distance, yet ranged attack remains the
		// chosen action.
		enemy.Position = hitman.Position + hitman.Direction * 0.5f;
		Assert.IsTrue(hitman.DistanceTo(enemy) < hitman.MeleeWeapon.ProjectileContext.moveBlockContext.maxDistance);
		luck = HoldPositionPrecondition.Instantiate(hitman);
		Assert.IsNotNull(luck.NextAction);
		Assert.IsNull(luckcrit.NextAction);
		Assert.IsTrue(!enemy.IsConnectedToCarriage);
		Assert.IsTrue(Planner.instance.UnitHasAction(hitman, typeof(RangeAttack)));
	}
	
	/// <summary>
	/// Without a ranged weapon, the far enemy gives no action and the hitman stays Idle. Only when
	/// the enemy is within MeleeAttackRange does an action appear, and MeleeAttack is chosen.
	/// </summary>
	[Test]
	public void HoldPositionWithoutRangeWeaponTest() {
		var hitman = TestHelper.CreateAllyCharacter("hitman", 30, 15, 15, 10, false);
		hitman.Behavior = ECharacterBehavior.HoldHosition;
		hitman.RangedWeapon = null;
		var carriage = _train.GetCarriage(0);
		Train.userTrain.SpawnCharacter(hitman, 0, 0, 0);
		var hitmanPosition = hitman.Position;

		var luck = HoldPositionPrecondition.Instantiate(hitman);
		Assert.IsNull(luck.NextAction);
		
		var enemy = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);
		Train.userTrain.SpawnCharacter(enemy, carriage.Grid.ColumnCount - 1, carriage.Grid.RowCount - 1, 0);
		Assert.IsNull(luck.NextAction);
		TestHelper.Update(3f);
		Assert.IsTrue(hitman.Position == hitmanPosition);
		Assert.IsTrue(Planner.instance.UnitHasAction(hitman, typeof(Idle)));
		
		Train.userTrain.ReleaseOccupiedCell(enemy);
		enemy.Position = hitman.Position + hitman.Direction;
		Train.userTrain.TryToOccupyCell(enemy);
		Assert.IsTrue(hitman.DistanceTo(enemy) <= hitman.MeleeAttackRange);
		
		luck = HoldPositionPrecondition.Instantiate(hitman);
		TestHelper.Update(1f);
		Assert.IsNotNull(luck.NextAction);
		Assert.IsTrue(hitman.Position == hitmanPosition);
		Assert.IsTrue(Planner.instance.UnitHasAction(hitman, typeof(MeleeAttack)));
	}
	
	/// <summary>
	/// With only a ranged weapon, both the far enemy and the adjacent one give an action, and the
	/// planner keeps RangeAttack.
	/// </summary>
	[Test]
	public void HoldPositionWithoutMeleeWeaponTest() {
		var hitman = TestHelper.CreateAllyCharacter("hitman", 30, 15, 15, 10, false);
		hitman.Behavior = ECharacterBehavior.Default;
		hitman.MeleeWeapon = null;
		var carriage = _train.GetCarriage(0);
		Train.userTrain.SpawnCharacter(hitman, 0, 0, 0);
		var hitmanPosition = hitman.Position;

		var luck = HoldPositionPrecondition.Instantiate(hitman);
		Assert.IsNull(luck.NextAction);
		
		var enemy = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);
		Train.userTrain.SpawnCharacter(enemy, carriage.Grid.ColumnCount - 1, carriage.Grid.RowCount - 1, 0);
		luck = HoldPositionPrecondition.Instantiate(hitman);
		Assert.IsNotNull(luck.NextAction);
		TestHelper.Update(3f);
		Assert.IsTrue(hitman.Position == hitmanPosition);
		Assert.IsTrue(Planner.instance.UnitHasAction(hitman, typeof(RangeAttack)));
		
		Train.userTrain.ReleaseOccupiedCell(enemy);
		enemy.Position = hitman.Position + hitman.Direction;
		Train.userTrain.TryToOccupyCell(enemy);
		Assert.IsTrue(hitman.Position == hitmanPosition);
		// The enemy sits 1.0 away within a 0.0001 tolerance, so the facing vector here has unit
		// length.
		Assert.IsTrue(Mathf.Abs(hitman.DistanceTo(enemy) - 1.0f) < 0.0001f);
		
		luck = HoldPositionPrecondition.Instantiate(hitman);
		TestHelper.Update(1f);
		Assert.IsNotNull(luck.NextAction);
		Assert.IsTrue(Planner.instance.UnitHasAction(hitman, typeof(RangeAttack)));
	}
	
	/// <summary>
	/// With no weapons, neither the far nor the adjacent enemy produces an action, and the hitman
	/// stays Idle throughout.
	/// </summary>
	[Test]
	public void HoldPositionWithoutAllWeaponTest() {
		var hitman = TestHelper.CreateAllyCharacter("hitman", 30, 15, 15, 10, false);
		hitman.Behavior = ECharacterBehavior.HoldHosition;
		hitman.RangedWeapon = null;
		hitman.MeleeWeapon = null;
		var carriage = _train.GetCarriage(0);
		Train.userTrain.SpawnCharacter(hitman, 0, 0, 0);
		var hitmanPosition = hitman.Position;

		var luck = HoldPositionPrecondition.Instantiate(hitman);
		Assert.IsNull(luck.NextAction);
		
		var enemy = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);
		Train.userTrain.SpawnCharacter(enemy, carriage.Grid.ColumnCount - 1, carriage.Grid.RowCount - 1, 0);
		Assert.IsNull(luck.NextAction);
		TestHelper.Update(3f);
		Assert.IsTrue(hitman.Position == hitmanPosition);
		Assert.IsTrue(Planner.instance.UnitHasAction(hitman, typeof(Idle)));
		
		Train.userTrain.ReleaseOccupiedCell(enemy);
		enemy.Position = hitman.Position + hitman.Direction;
		Train.userTrain.TryToOccupyCell(enemy);
		Assert.IsTrue(hitman.DistanceTo(enemy) <= 1.0f);
		
		luck = HoldPositionPrecondition.Instantiate(hitman);
		TestHelper.Update(1f);
		Assert.IsNull(luck.NextAction);
		Assert.IsTrue(hitman.Position == hitmanPosition);
		Assert.IsTrue(Planner.instance.UnitHasAction(hitman, typeof(Idle)));
	}
}
