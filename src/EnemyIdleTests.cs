/*
 * Tests how enemy characters act on a train that SetupTest rebuilds before every test. One test
 * has an enemy at a carriage link detach that carriage. One has an ally and an enemy close to
 * melee range and end up targeting each other. The last has an enemy choose between attacking an
 * ally and detaching a joint, ending with the tail carriage out of the train. Each test advances
 * simulated time through Planner.instance.Update or TestHelper.Update. The tests read state shared
 * through Train.userTrain, the Planner singleton and the carriage and character managers.
 */
using Damage.ProjectileBlocks;
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture(Category = "EnemyIdleTests")]
public class EnemyIdleTests : BaseTest
{
	/// <summary>
	/// Only EnemyPrioritiesTest assigns this field. It installs the stub as the collision physics
	/// for block projectiles.
	/// </summary>
	StubUnitTestPhysics _physics;

    public EnemyIdleTests()
    {

    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
		
		// Every test therefore starts from a newly built Train.userTrain rather than one left over
		// from an earlier test.
		TestHelper.CreateTrain(200, 3, 3, 3, 1);
    }

    [Test]
    public void IdleDetachTest()
    {
        var train = Train.userTrain;
        // The speed is set and applied with a zero-length update before any character is spawned.
        train.SetInstantaneousSpeed(100);
        train.Update(0.0f);

        var character = TestHelper.CreateEnemyCharacter("enemy", 15, enemyAction: 10, enemyContact: 10, enemyDist: 10);
        train.SpawnCharacter(character);

        var carriage = train.GetCarriage(1);
        // The wait below is derived from the base detach duration of joint 0.
        var baseDetachTime = train.GetJoint(0).BaseDetachDuration;

        //run to a head slot
        var cell = carriage.CarriageLinkHead;
        TestHelper.MoveCharacterTo(character, cell, 50);

        // The enemy is turned to face the head link cell. If it already stands on that cell the
        // difference vector is close to zero, so the cell's own direction is used instead of a
        // zero-length facing.
        character.Direction = (cell.Position - character.Position).normalized;
        if (character.Direction.sqrMagnitude < .0001f)
            character.Direction = cell.Direction;

        // One second beyond the base detach duration, so a single planner step is long enough for
        // the detach to complete.
        float updateTime = baseDetachTime + 1.0f;

        GOAP.Planner.instance.Update(updateTime, true);

        // Only one carriage should remain in the train. The carriage the enemy stands on must have
        // ParentId -1.
        Assert.AreEqual(train.CarriagesCount, 1);
        var carriageById = CarriageManager.instance.GetById(character.ParentId);
        Assert.IsTrue(carriageById.ParentId == -1);
    }

	[Test]
	public void IdleMeleeAttackTest()
	{
		var ally = TestHelper.CreateAllyCharacter ("defender", 30, 15, 15, 10, false);
		var enemy = TestHelper.CreateEnemyCharacter ("enemy", 15, enemyAction: 10, enemyContact: 10, enemyDist: 10);

		// With both ranged weapons cleared, melee is left as the only attack for either side.
		ally.RangedWeapon = null;
		enemy.RangedWeapon = null;

		Train.userTrain.SpawnCharacter (ally, 0, 0, 0);
		Train.userTrain.SpawnCharacter (enemy, 2, 2, 1);

		TestHelper.Update (0.1f, true, skipDetachAndMove: false);

		// Spawned in different cells, neither character has picked a target after 0.1 seconds.
		Assert.AreEqual (enemy.TargetId, -1);
		Assert.AreEqual (ally.TargetId, -1);

		// MoveCharacterTo reports whether the enemy reached cell (0, 1). The test fails here if it
		// could not.
		Assert.IsTrue (TestHelper.MoveCharacterTo (enemy, 0, 1, 30));

		TestHelper.Update (1.0f, true, skipDetachAndMove: false);

		// Both characters are still alive, within the ally's melee range, running MeleeAttack and
		// targeting each other by Id.
		Assert.IsTrue (ally.MeleeAttackRange >= ally.DistanceTo (enemy));
		Assert.IsTrue (ally.Hp > 0.0f);
		Assert.IsTrue (enemy.Hp > 0.0f);
		Assert.IsTrue (GOAP.Planner.instance.UnitHasAction (enemy, typeof(MeleeAttack)));
		Assert.IsTrue (GOAP.Planner.instance.UnitHasAction (ally, typeof(MeleeAttack)));
		Assert.AreEqual (ally.Id, enemy.TargetId);
		Assert.AreEqual (enemy.Id, ally.TargetId);
	}

    [Test]
    public void EnemyPrioritiesTest()
    {
        var train = Train.userTrain;
        train.SetInstantaneousSpeed(100);
        train.Update(0.0f);

		// A stub replaces the collision physics of BlockProjectileManager for this test only.
		_physics = new StubUnitTestPhysics ();
		BlockProjectileManager.instance.BaseCollisionPhysics = _physics;

		var ally = TestHelper.CreateAllyCharacter("defender", 30, 15, 15, 10, false);
		var enemy = TestHelper.CreateEnemyCharacter("enemy", 15, enemyAction: 50, enemyContact: 20, enemyDist: 10);

		train.SpawnCharacter (ally, 1, 1, 2);
		train.SpawnCharacter (enemy, 0, 1, 2);
        enemy.RangedWeapon = null;

		TestHelper.Update(0.1f, true, skipDetachAndMove: false);

		Assert.IsTrue(ally.ResponseRange >= ally.DistanceTo(enemy));
		Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(enemy, typeof(MeleeAttack)));

		// The melee weapon is reloaded by its full base reload time before the checks that depend
		// on the enemy's next action.
		enemy.MeleeWeapon.Reload (enemy.MeleeWeapon.BaseReloadTime);
        Assert.IsTrue(train.CarriagesCount == 3);

		Assert.IsTrue (TestHelper.MoveCharacterTo (enemy, 0, 0, 20, 2));
		Assert.IsTrue (TestHelper.MoveCharacterTo (ally, 0, 1, 10, 1));

		// After the move and a three-second update, the planner must have switched the enemy to
		// Detach.
		TestHelper.Update (3.0f, true, skipDetachAndMove: false);
		Assert.IsTrue (GOAP.Planner.instance.UnitHasAction (enemy, typeof(Detach)));

        // Joint 1 is kept so its DetachDuration and tail slot can be checked later.
        var joint = train.GetJoint(1);
        
		// The ally is moved back into the enemy's carriage, which the ParentId comparison
		// confirms.
		Assert.IsTrue (TestHelper.MoveCharacterTo (ally, 2, 2, 20, 2));
		Assert.AreEqual (enemy.ParentId, ally.ParentId);

		TestHelper.Update (0.1f, true, skipDetachAndMove: false);
		// DetachDuration must still be above enemyDetachTimeToHalt after the ally arrives, and the
		// enemy must be back on MeleeAttack.
		Assert.IsTrue (joint.DetachDuration > SpecialModifiersCharacter.Context.enemyDetachTimeToHalt);

		Assert.IsTrue (GOAP.Planner.instance.UnitHasAction (enemy, typeof(MeleeAttack)));

        // Once the ally is killed and a second passes, the enemy is expected to go back to Detach.
        ally.Kill();
        TestHelper.Update(1.0f, true, skipDetachAndMove: false);

        enemy.MeleeWeapon.Reload(enemy.MeleeWeapon.BaseReloadTime);

        Assert.IsTrue(Planner.instance.UnitHasAction(enemy, typeof(Detach)));
		TestHelper.Update (5.0f, true, skipDetachAndMove: false);

        // A new ally is spawned within the enemy's shortened response range of 5.
        enemy.ResponseRange = 5.0f;
        ally = TestHelper.CreateAllyCharacter("ahalai mahalai", 15, 10, 20, 10, false);
		train.SpawnCharacter (ally, 1, 0, 1);

		Assert.IsTrue(enemy.ResponseRange >= enemy.DistanceTo(ally));
        // The enemy must be standing within one unit of the joint's tail slot.
        var tailDist = enemy.DistanceTo(joint.TailSlot.cell);
        Assert.IsTrue(tailDist <= 1.0f);

        enemy.MeleeWeapon.Reload(enemy.MeleeWeapon.BaseReloadTime);
        // DetachDuration is set to half the halt threshold. With the ally in response range, the
        // planner still has to keep the enemy on Detach.
        joint.DetachDuration = SpecialModifiersCharacter.Context.enemyDetachTimeToHalt / 2.0f;
        Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(enemy, typeof(Detach)));

        // The update runs half the halt threshold plus one second. By the end the enemy is dead,
        // the joint's DetachDuration has reached zero and the tail carriage is no longer in the
        // train.
        TestHelper.Update(SpecialModifiersCharacter.Context.enemyDetachTimeToHalt / 2.0f + 1.0f, true, skipDetachAndMove: false);
        Assert.IsTrue(enemy.Hp <= 0.0f);
        Assert.IsTrue(joint.DetachDuration <= 0.0f);
        Assert.IsTrue(!train.IsInTrain(joint.TailCarriage));
    }


}
