/*
 * Each test starts from a fresh train that has one turret carriage appended. It places allies and
 * enemies, damages carriages or starts fires, advances the simulation with TestHelper.Update, and
 * then asserts which GOAP action the Planner reports for a character. Fires, fix points,
 * characters and plans are all read back through manager singletons, so every assertion depends on
 * the world state left by the earlier steps of the same test. For that reason, the order of
 * spawns, kills and updates inside a test matters.
 */
using GOAP;
using NUnit.Framework;
using UnityEngine;
using Damage.ProjectileBlocks;

[TestFixture]
public class CharacterBehaviorTests : BaseTest
{
	/// <summary>
	/// Rebuilt by SetupTest before every test. Carriage index 0 is the first carriage CreateTrain
	/// provides.
	/// </summary>
	private Train _train;
	/// <summary>
	/// Appended after the carriages CreateTrain makes, so it is the last carriage. The slot test
	/// reaches it with _train.Count - 1.
	/// </summary>
	private Carriage _carriageWithTurret;

	public CharacterBehaviorTests()
	{

	}

	[SetUp]
	public override void SetupTest()
	{
		// The base setup runs before the train is built, so anything it prepares already exists
		// when the helpers create the train and carriage.
		base.SetupTest();
		_train = TestHelper.CreateTrain();
		_carriageWithTurret = TestHelper.CreateCarriageWithTurret(min: -180, max: 180);
		_train.AddCarriage(_carriageWithTurret);
	}

	[Test]
	public void ChracterDefaultBehavior()
	{
		// The stub physics is installed on the projectile manager before anyone shoots. Both
		// characters are registered with it further down, so hits resolve against the stub.
		var physics = new StubUnitTestPhysics();
		Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics = physics;

		var enemy = TestHelper.CreateEnemyCharacter();
		_train.SpawnCharacter(enemy);

		var soldier = TestHelper.CreateAllyCharacter();
		// With no ranged weapon, the soldier is expected to stay beyond its AttackRange and remain
		// Idle while the enemy lives.
		soldier.RangedWeapon = null;
		_train.SpawnCharacter(soldier, 2, 2);
		var carriage = _train.GetCarriage(0);
		var targetCell = carriage.Grid[2, 0];
		// Starts a small fire on cell [2,0]. A zero-damage hit is then applied at the same spot,
		// and the first fire of the carriage is pinned to that cell so its distance from the
		// soldier is known.
		carriage.SpawnFire(targetCell.Position, FireType.Small);
		carriage.AcceptDamage(0f, false, targetCell.Position);
		var fireOne = Singleton<FireManager>.instance.Entities(carriage.Id)[0];
		fireOne.Position = targetCell.Position;

		var damagedCell = carriage.Grid[6, 2];
		// A hit of 55% of BaseHp on cell [6,2] must produce at least one fix point. Indexing [0]
		// throws before the count assertion if it does not.
		var damage = carriage.BaseHp * 0.55f;
		carriage.AcceptDamage(damage, false, damagedCell.Position);
		var fix = Singleton<FixManager>.instance.Entities(carriage.Id)[0];
		Assert.IsTrue(Singleton<FixManager>.instance.GetCountForParent(carriage.Id) > 0);
		fix.Position = damagedCell.Position;

		// Both characters were spawned without a carriage argument, and they must share the same
		// parent carriage.
		Assert.IsTrue(soldier.ParentId == enemy.ParentId);
		Assert.IsTrue(enemy.Hp > 0f);

		physics.AddDamagealbeForPosition(enemy, enemy.Position, enemy.WeaponOffsetPosition);
		physics.AddDamagealbeForPosition(soldier, soldier.Position, soldier.WeaponOffsetPosition);

		// After 10 time units, the soldier must still be more than 1 unit away and outside its
		// attack range, and it must be idle rather than approaching the enemy.
		TestHelper.Update(10);
		var distanceBetween = soldier.DistanceTo(enemy);
		Assert.IsTrue(distanceBetween > 1);
		Assert.IsTrue(distanceBetween > soldier.AttackRange);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(soldier, typeof(Idle), true));

		enemy.Kill();
		Assert.IsTrue(enemy.Hp <= 0);

		TestHelper.Update(10);

		// One character left on the carriage shows the killed enemy was removed. A TargetId of -1
		// shows the soldier holds no target.
		Assert.AreEqual(Singleton<CharacterManager>.instance.GetCountForParent(soldier.ParentId), 1);
		Assert.AreEqual(soldier.TargetId, -1);
		Assert.IsTrue(soldier.DistanceTo(fireOne) > 1);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(soldier, typeof(Idle), true));
		// Zeroing every fire's Hp and updating for a short 0.1 is expected to clear all fires from
		// the carriage.
		foreach (var fire in Singleton<FireManager>.instance.Entities(carriage.Id))
		{
			fire.Hp = 0f;
		}
		TestHelper.Update(0.1f);

		Assert.AreEqual(0, Singleton<FireManager>.instance.GetCountForParent(carriage.Id));
		Assert.IsTrue(carriage.Hp > 0f);
		Assert.IsTrue(soldier.Hp > 0);
		Assert.IsTrue(Singleton<FireManager>.instance.GetCountForParent(carriage.Id) == 0);
		Assert.IsTrue(Singleton<FixManager>.instance.GetCountForParent(carriage.Id) > 0);

		// With the fires gone but fix points left, the soldier must still stay farther than 1 from
		// the fix and stay Idle.
		TestHelper.Update(10);

		Assert.IsTrue(soldier.DistanceTo(fix) > 1);
		Assert.IsTrue(Singleton<FixManager>.instance.GetCountForParent(carriage.Id) > 0);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(soldier, typeof(Idle), true));

		// Moving the fix point to 1 unit along z from the soldier puts it within reach. One update
		// later, the planner must report Fix.
		fix.Position = soldier.Position + new Vector3(0, 0, 1);
		TestHelper.Update(1);
		Assert.IsTrue(soldier.DistanceTo(fix) <= 1);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(soldier, typeof(Fix), true));
	}

	[Test]
	public void CharacterHoldPositionBehaviorTest()
	{
		var soldier = TestHelper.CreateAllyCharacter();
		// HoldHosition keeps the soldier on its spawn cell, which later assertions check by
		// comparing positions.
		soldier.Behavior = ECharacterBehavior.HoldHosition;
		_train.SpawnCharacter(soldier, 2, 2);
		var initialPosition = soldier.Position;
		var carriage = _train.GetCarriage(0);
		// A hit of 27% of BaseHp on cell [6,1] leaves fix work that is checked at the end of the
		// test.
		carriage.AcceptDamage(carriage.BaseHp * 0.27f, false, carriage.Grid[6, 1].Position);
		// The fire sits on the soldier's own position, so extinguishing needs no movement.
		carriage.SpawnFire(soldier.Position, FireType.Small);
		TestHelper.Update(1f, true, 0.02f);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(soldier, typeof(ExtinguishFire)));

		var enemy = TestHelper.CreateEnemyCharacter();
		_train.SpawnCharacter(enemy, 6, 1);

		// With an enemy on [6,1], the soldier must switch to RangeAttack while fires still burn
		// and it has not moved.
		TestHelper.Update(10f, true, 0.02f);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(soldier, typeof(RangeAttack)));
		Assert.IsTrue(Singleton<FireManager>.instance.Entities(carriage.Id).Count > 0);
		Assert.IsTrue(soldier.Position == initialPosition);
		enemy.Kill();
		TestHelper.Update(1f, true, 0.02f);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(soldier, typeof(ExtinguishFire)));

		// The fires are removed from the manager and destroyed. Remaining fix points at 1 or more
		// units away must then leave the soldier Idle.
		var fireList = Singleton<FireManager>.instance.RemoveForParent(carriage.Id);
		fireList.ForEach(fire => fire.Destroy());
		TestHelper.Update(1f, true, 0.02f);
		var fixList = Singleton<FixManager>.instance.Entities(carriage.Id);
		Assert.IsTrue(fixList.Count > 0);
		var fixPoint = fixList[0];
		Assert.IsTrue(Vector3.Distance(soldier.Position, fixPoint.Position) >= 1);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(soldier, typeof(Idle)));
	}

	[Test]
	public void CharacterTurretSupportBehaviorTest()
	{
		var turret = _carriageWithTurret.Turret;

		var ally = TestHelper.CreateAllyCharacter("hw_ally");
		// This ally has SurviveSkill 5 and is expected to receive the HardWorker role. The second
		// ally has TurretSkill 5 and FixSkill 0, and provides skills to the turret weapon.
		ally.SurviveSkill.SkillLevel = 5;
		ally.Behavior = ECharacterBehavior.TurretSupport;
		var emptyCell = turret.GetBestEmptyCellForCharacter(ally);
		Assert.IsNotNull(emptyCell);
		_train.SpawnCharacter(ally, emptyCell, _carriageWithTurret);

		var ally1 = TestHelper.CreateAllyCharacter("cn_ally1");
		ally1.TurretSkill.SkillLevel = 5;
		ally1.FixSkill.SkillLevel = 0;
		ally1.Behavior = ECharacterBehavior.TurretSupport;
		var emptyCell1 = turret.GetBestEmptyCellForCharacter(ally1);
		Assert.IsNotNull(emptyCell1);
		_train.SpawnCharacter(ally1, emptyCell1, _carriageWithTurret);
		turret.Weapon.SkillsProvider = ally1;
		turret.UpdateCharacters();
		// The role is checked with a bitwise mask because a character can hold several
		// ETurretCharacterRole flags at once.
		Assert.IsTrue((turret.GetCharacterRole(ally) & ETurretCharacterRole.HardWorker) == ETurretCharacterRole.HardWorker);
		var carriage = _carriageWithTurret;
		var weapon = turret.Weapon;
		weapon.Shoot(1f, Vector3.forward * 10, Vector3.forward);
		var ally0Position = ally.Position;
		// Enemies are later spawned one row before the ally's cell in the same column, which puts
		// them within the ally's melee range.
		var warriorRow = emptyCell.row - 1;
		var warriorColumn = emptyCell.column;
		// Two 27% hits produce the two fix points asserted later. The fire is placed diagonally
		// next to the enemy spawn cell.
		carriage.AcceptDamage(carriage.BaseHp * 0.27f, false, carriage.Grid[warriorColumn, warriorRow].Position);
		carriage.AcceptDamage(carriage.BaseHp * 0.27f, false, carriage.Grid[0, 0].Position);
		carriage.SpawnFire(carriage.Grid[warriorColumn + 1, warriorRow + 1].Position, FireType.Small);
		TestHelper.Update(1f, true, 0.02f);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(ExtinguishFire), false));

		// An enemy on cell [0,0] is not adjacent, so the ally must keep extinguishing rather than
		// fight.
		var enemy = TestHelper.CreateEnemyCharacter("enemy", 1, 1, 1, 10);
		_train.SpawnCharacter(enemy, 0, 0, carriage.Id);
		TestHelper.Update(0.1f, true, 0.02f);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(ExtinguishFire), false));

		TestHelper.KillCharacter(enemy);
		var enemy1 = TestHelper.CreateEnemyCharacter("enemy01td", 1, 1, 1, 10);
		_train.SpawnCharacter(enemy1, warriorColumn, warriorRow, carriage.Id);
		TestHelper.Update(0.1f, true, 0.02f);
		Assert.IsTrue(ally.DistanceTo(enemy1) <= ally.MeleeAttackRange);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(MeleeAttack), false));

		TestHelper.KillCharacter(enemy1);
		TestHelper.Update(1f, true, 0.02f);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(ExtinguishFire), false));
		Assert.IsTrue(Singleton<FireManager>.instance.Entities(carriage.Id).Count > 0);
		// After the melee fight, the ally must be back on its original position and extinguishing.
		Assert.IsTrue(ally.Position == ally0Position);

		enemy1 = TestHelper.CreateEnemyCharacter("enemy02", 1, 1, 1, 10);
		_train.SpawnCharacter(enemy1, warriorColumn, warriorRow, carriage.Id);
		TestHelper.Update(0.1f, true, 0.02f);
		weapon.Reload(10);
		// The static target is 10% of the turret's ResponseRange away, along the turret direction
		// rotated 90 degrees about y. This should make the ally rotate the turret.
		var directionTarget = turret.Position + turret.ResponseRange * 0.1f * (Quaternion.Euler(0, 90, 0) * turret.Direction);
		turret.SetStaticTarget(directionTarget);
		turret.Update(0.01f);
		TestHelper.Update(0.1f, true, 0.02f);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(RotateTurret), false));
		TestHelper.KillCharacter(enemy1);
		TestHelper.Update(0.1f, true, 0.02f);
		// A fire on the ally's own position must take priority over turret work.
		carriage.SpawnFire(ally.Position, FireType.Small);
		TestHelper.Update(0.1f, true, 0.02f);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(ExtinguishFire), false));
		turret.ApplyDirection(1);
		var fireList = Singleton<FireManager>.instance.RemoveForParent(carriage.Id);
		fireList.ForEach(fire => fire.Destroy());
		enemy1 = TestHelper.CreateEnemyCharacter("enemy02", 1, 1, 1, 10);
		_train.SpawnCharacter(enemy1, warriorColumn, warriorRow, carriage.Id);
		TestHelper.Update(0.1f, true, 0.02f);
		TestHelper.Update(0.1f, true, 0.02f);
		// Once fires are cleared and an enemy reappears, the skill-provider ally shoots the turret
		// while the other ally melees.
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally1, typeof(ShootTurret), false));
		TestHelper.Update(1f, true, 0.02f);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(MeleeAttack), false));

		TestHelper.KillCharacter(enemy1);
		enemy = TestHelper.CreateEnemyCharacter("enemy", 1, 1, 1, 10);
		_train.SpawnCharacter(enemy, 0, 0, carriage.Id);
		// This is asserted before any update, so it reflects the plan left from the previous step,
		// not the newly spawned enemy.
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(ReloadTurret), false));
		TestHelper.Update(10);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(MeleeAttack), false));
		TestHelper.KillCharacter(enemy);
		TestHelper.Update(2f, true, 0.02f);
		Assert.IsTrue(turret.Weapon.ReloadTime > 0f);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(ReloadTurret), false));

		ally.FixSkill.SkillLevel = 12;
		var fixList = Singleton<FixManager>.instance.Entities(carriage.Id);
		Assert.IsTrue(fixList.Count == 2);
		// The reload wait is BaseReloadTime divided by the ally's WeaponReloadTimeCoefficient. For
		// example, a base of 4 and a coefficient of 2 gives an update of 2.
		var reloadTime = turret.Weapon.BaseReloadTime / ally.TurretSkill.WeaponReloadTimeCoefficient;
		TestHelper.Update(reloadTime, true, 1f);
		Assert.IsTrue(turret.Weapon.ReloadTime == 0f);
		Assert.IsTrue(fixList.Count == 2);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(Fix), false));

		// After reloading and a long update, both fix points still exist and lie 1 or more units
		// from the ally, which must be Idle.
		TestHelper.Update(5f, true, 30f);
		fixList = Singleton<FixManager>.instance.Entities(carriage.Id);
		Assert.IsTrue(fixList.Count == 2);
		var fixPoint = fixList[0];
		Assert.IsTrue(Vector3.Distance(ally.Position, fixPoint.Position) >= 1);
		Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(ally, typeof(Idle), false));
	}

	[Test]
	public void CharacterDefaultBehaviourBySlotTest()
	{
		var soldier = TestHelper.CreateAllyCharacter();
		var carriage = _train.GetCarriage(0);
		var fireBoxCells = carriage.Grid.GetCells(ECellType.FireBoxPoint);

		// Spawning on a FireBoxPoint cell must set the behavior to TenderSupport without it being
		// assigned.
		_train.SpawnCharacter(soldier, fireBoxCells[0], 0);

		Assert.AreEqual(soldier.Behavior, ECharacterBehavior.TenderSupport);
		var tenderCells = carriage.Grid.GetCells(ECellType.TenderPoint);
		var soldier1 = TestHelper.CreateAllyCharacter("ally01");
		_train.SpawnCharacter(soldier1, tenderCells[0], 0);
		Assert.AreEqual(soldier.Behavior, ECharacterBehavior.TenderSupport);
		var soldier2 = TestHelper.CreateAllyCharacter("ally02");
		// Cell [0,0] of carriage index 2 has no special type, so the behavior stays Default.
		_train.SpawnCharacter(soldier2, 0, 0, 2);
		Assert.AreEqual(soldier2.Behavior, ECharacterBehavior.Default);

		var turretCarriage = _carriageWithTurret.Turret;
		var slot = turretCarriage.Slots[0];
		var soldier3 = TestHelper.CreateAllyCharacter("ally03");
		// A turret slot on the last carriage must yield TurretSupport.
		_train.SpawnCharacter(soldier3, slot.Column, slot.Row, _train.Count - 1);
		Assert.AreEqual(soldier3.Behavior, ECharacterBehavior.TurretSupport);
	}
}
