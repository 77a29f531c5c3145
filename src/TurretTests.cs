/*
 * Exercises Turret on a train: behavior changes when allies take its slots, the target kind
 * SetTarget produces for cannon and gatling turrets, rotation onto a static target, how
 * hard-worker and cannoneer roles split rotating, shooting and reloading, and the effects of skill
 * requirements, locked cells and reload positioning. SetupTest gives every test a fresh train with
 * one turret carriage whose two slots two allies fill; tests needing another turret detach or add
 * carriages. Time moves only through TestHelper.Update or turret.Update, and most waits are an
 * angle divided by RotationSpeed. DummyPositionProvider is public and also used by
 * TurretTargetsTests.
 */
using System;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
class TurretTests : BaseTest
{
    /// <summary>
    /// Bit flags combined with | and read back with &amp; in CheckTurretSetTarget; 3 passes both a
    /// position and a provider.
    /// </summary>
    private const int PositionTarget = 1;
    private const int PositionProviderTarget = 2;

    private Carriage _carriageWithTurret;
    private Train _train;
    
    /// <summary>
    /// Settable ITargeted whose validity starts true and changes only through SetValid, so tests
    /// can move or invalidate a target between updates.
    /// </summary>
    public class DummyPositionProvider : ITargeted
    {
        public DummyPositionProvider()
        {
            Position = Vector3.zero;
        }
        public DummyPositionProvider(Vector3 position)
        {
            Position = position;
        }

        private bool _valid = true;

        public Vector3 Position { get; set; }

        public void SetValid(bool valid)
        {
           _valid = valid;
        }

        public bool IsValid()
        {
            return _valid;
        }
    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        _train = TestHelper.CreateTrain(100, 5, 3, 3, 1);
        _carriageWithTurret = TestHelper.CreateCarriageWithTurret(
            2,
            1,
            -180f, 180f
        );

        _train.AddCarriage(_carriageWithTurret);

    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
    }

    [Test]
    public void InitTest()
    {
        // Default and HoldHosition allies are expected to switch to TurretSupport after manning
        // the turret; ExtinguishFire keeps its behavior.
        CheckCharacterBehaviorForTurret(ECharacterBehavior.Default, true);
        CheckCharacterBehaviorForTurret(ECharacterBehavior.HoldHosition, true);
        CheckCharacterBehaviorForTurret(ECharacterBehavior.ExtinguishFire, false);
    }

    [Test]
    public void CannonTragetTest()
    {
        // For the cannon, every combination of position and provider is expected to give a
        // non-null target of kind Default.
        var turret = _carriageWithTurret.Turret;
        CheckTurretSetTarget(turret, EWeaponType.CannonTurret, ETurretTragetKind.Default, PositionProviderTarget, false);
        CheckTurretSetTarget(turret, EWeaponType.CannonTurret, ETurretTragetKind.Default, PositionTarget, false);
        CheckTurretSetTarget(turret, EWeaponType.CannonTurret, ETurretTragetKind.Default, PositionTarget | PositionProviderTarget, false);
    }

    [Test]
    public void TurretTragetTest()
    {
        // Replaces the setup carriage with a gatling one; there a position alone is expected to
        // give no target, and any call with a provider gives DynamicGatling.
        _train.DetachCarriage(_carriageWithTurret);
        _carriageWithTurret = TestHelper.CreateCarriageWithTurret(
            1,
            1,
            -180f, 180f
        );
        _train.AddCarriage(_carriageWithTurret);
        var turret = _carriageWithTurret.Turret;
        CheckTurretSetTarget(turret, EWeaponType.GatlingTurret, ETurretTragetKind.DynamicGatling, PositionTarget, true);
        CheckTurretSetTarget(turret, EWeaponType.GatlingTurret, ETurretTragetKind.DynamicGatling, PositionProviderTarget, false);
        CheckTurretSetTarget(turret, EWeaponType.GatlingTurret, ETurretTragetKind.DynamicGatling, PositionTarget | PositionProviderTarget, false);
    }

    private static void CheckTurretSetTarget(Turret turret, EWeaponType weponKind, ETurretTragetKind targetKind, int passedTargetType, bool isResultTargetNull = false)
    {
        Assert.AreEqual(turret.Weapon.WeaponType, weponKind);

        // Turns the current heading 90 degrees about the vertical axis and goes 10% of
        // ResponseRange that way, giving a point in range but off the heading.
        var offsetDir = Quaternion.Euler(0f, 90f, 0f) * turret.Direction;
        var zeroPosition = turret.Position + (turret.ResponseRange * 0.1f) * offsetDir;
        var dummyPositionProvider = new DummyPositionProvider(zeroPosition);
        var isTargetPositionPassed = (passedTargetType & PositionTarget) != 0;
        var isTargetProviderPassed = (passedTargetType & PositionProviderTarget) != 0;
        // An unset flag passes null for the provider or Vector3.zero for the position.
        turret.SetTarget(isTargetProviderPassed ? dummyPositionProvider : null, isTargetPositionPassed ? zeroPosition : Vector3.zero, false);
        
        if (isResultTargetNull)
            Assert.IsTrue(turret.ActualTarget == null);
        else
            Assert.AreEqual(turret.ActualTarget.TargetKind, targetKind);
    }


    private void CheckCharacterBehaviorForTurret(ECharacterBehavior defaultBehavior, bool changedToTurret)
    {
        var character = TestHelper.CreateAllyCharacter("patient0", 30);
        var character2 = TestHelper.CreateAllyCharacter("patient1", 30);

        var turret = _carriageWithTurret.Turret;
        Assert.IsNotNull(turret.EmptySlotCell);
        var cell = _carriageWithTurret.Turret.EmptySlotCell;
        _train.SpawnCharacter(character, cell, _carriageWithTurret);
        // Behavior is set after spawning, so any change seen later comes from turret.Update, not
        // from spawning.
        character.Behavior = defaultBehavior;
        Assert.IsNotNull(turret.EmptySlotCell);
        var cell2 = _carriageWithTurret.Turret.EmptySlotCell;
        _train.SpawnCharacter(character2, cell2, _carriageWithTurret);
        character2.Behavior = defaultBehavior;
        Assert.IsNull(turret.EmptySlotCell);
        turret.Update(0.1f);

        Assert.AreEqual(character.Behavior, changedToTurret ? ECharacterBehavior.TurretSupport : defaultBehavior);
        Assert.AreEqual(character2.Behavior, changedToTurret ? ECharacterBehavior.TurretSupport : defaultBehavior);

        // InitTest calls this three times on one carriage and each call expects empty slots again,
        // so the kills and two seconds of updates must free both slots.
        character.Kill();
        character2.Kill();
        TestHelper.Update(2, isStayCharacters: true);
    }

    [Test]
    public void DirectionTest()
    {
        var character = TestHelper.CreateAllyCharacter("patient0", 30);
        var character2 =  TestHelper.CreateAllyCharacter("patient1", 30);

        var turret = _carriageWithTurret.Turret;
        Assert.IsNotNull(turret.EmptySlotCell);
        var cell = _carriageWithTurret.Turret.EmptySlotCell;
        _train.SpawnCharacter(character, cell, _carriageWithTurret);
        Assert.IsNotNull(turret.EmptySlotCell);
        var cell2 = _carriageWithTurret.Turret.EmptySlotCell;
        _train.SpawnCharacter(character2, cell2, _carriageWithTurret);
        Assert.IsNull(turret.EmptySlotCell);
        character.Behavior = ECharacterBehavior.TurretSupport;

        // UpdateCharacters links both allies to the turret; character2's behavior was never set
        // here, yet it is expected to be TurretSupport afterwards.
        turret.UpdateCharacters();

        Assert.AreEqual(character.Turret, turret);
        Assert.AreEqual(character.Behavior, ECharacterBehavior.TurretSupport);
        Assert.AreEqual(character2.Turret, turret);
        Assert.AreEqual(character2.Behavior, ECharacterBehavior.TurretSupport);

        var offsetDir = Quaternion.Euler(0f, 90f, 0f) * turret.Direction;
        var expectedExpectedPosition = turret.Position + (turret.ResponseRange * 0.1f) * offsetDir;
        
        turret.SetStaticTarget(expectedExpectedPosition);
        
        var expectedDir = expectedExpectedPosition - turret.Position;
        var isDirectToHight = false;
        // Expected pitch: MathHelper.GetAngle from the muzzle point (turret position plus
        // CannonOffsetPosition plus the railroad Y offset) to the target at the projectile's
        // speed, negated, and replaced by -45 when isDirectToHight comes back false.
        var angle = -MathHelper.GetAngle(
                                    turret.Position + turret.CannonOffsetPosition + new Vector3(0f, Railroad.RailroadYOffset, 0f),
                                    expectedExpectedPosition,
                                    turret.Weapon.ProjectileContext.moveBlockContext.speed,
                                    out isDirectToHight);
        if (!isDirectToHight)
            angle = -45;
        // Passing these numbers through TargetInfo and TurretFixedTarget gives the point the test
        // expects the turret to face, whose unit direction is the target heading.
        var expectedTarget = new TargetInfo(_carriageWithTurret, expectedDir.normalized, expectedDir.magnitude, angle, ETurretTragetKind.Default);
        var expectedTragetPoint = TurretFixedTarget.Instantiate(turret, expectedTarget);
        var expectedPosition = (expectedTragetPoint.Position - turret.Position).normalized;

        // An angle divided by RotationSpeed gives seconds: 90 degrees at 30 per second is 3 s, so
        // the first update runs 1.5 s and must leave the turret short of the target.
        var rotationTime = Vector3.Angle(turret.Direction, expectedPosition) / turret.RotationSpeed;
        TestHelper.Update(rotationTime * 0.5f, isStayCharacters: true);
        Assert.IsTrue(MathHelper.IsFloatNotNull(Vector3.Angle(turret.Direction, expectedPosition))); // turret not aimed

        var dir = turret.Direction;
        dir.y = 0;
        var expected = expectedPosition;
        expected.y = 0;
        var expectedTurretDir = new Vector3(expectedPosition.x, turret.Direction.y, expectedPosition.z);

        // Yaw is timed from the headings flattened to Y = 0 and pitch from the gap between the
        // target direction and that direction with the turret's current Y; both are added on top
        // of the half already run.
        var timeForRotateY = Vector3.Angle(dir, expected) / turret.RotationSpeed;
        var timeForRotateDirY = Vector3.Angle(expectedTurretDir, expectedPosition) / turret.RotationSpeed;
        TestHelper.Update(timeForRotateY + timeForRotateDirY, isStayCharacters: true);

        var actualPositionAngle = Vector3.Angle(turret.Direction, expectedPosition);
        Assert.IsTrue(actualPositionAngle < turret.ActionAngle * 0.5f);

    }

    [Test]
    public void TurretWithCharactersTest()
    {
        // First pass uses the two-slot setup carriage; the second adds a carriage built with other
        // arguments and passes slotsNumber 1.
        CheckTurretWithCharacters(_carriageWithTurret, _train);

        var newCarriage = TestHelper.CreateCarriageWithTurret(
            1,
            1,
            -180f, 180f
        );

        _train.AddCarriage(newCarriage);

        CheckTurretWithCharacters(newCarriage, _train, 1);
    }

    private static void CheckTurretWithCharacters(Carriage carriageWithTurret, Train train, int slotsNumber = 2)
    {
        // Assign characters on turret
        // Aim turret and check turret and characters rotate
        // Shoot and check that only minority role character shoot, others reload
        var character = TestHelper.CreateAllyCharacter("Worker", 30);
        // With one slot, character2 stays the same object as character, so one ally gets both
        // raised skills and must hold both the HardWorker and Cannoneer roles.
        var character2 = character;
        character.SurviveSkill.SkillLevel = 5;
        if (slotsNumber >= 2)
        {
            character2 = TestHelper.CreateAllyCharacter("Cannoneer", 30);
        }

        character2.TurretSkill.SkillLevel = 5;

        var turret = carriageWithTurret.Turret;
        character.Behavior = ECharacterBehavior.TurretSupport;
        var bestSlot = turret.GetBestEmptyCellForCharacter(character);
        Assert.IsNotNull(bestSlot);
        train.SpawnCharacter(character, bestSlot, carriageWithTurret);
        if (slotsNumber >= 2)
        {
            var bestSlot2 = turret.GetBestEmptyCellForCharacter(character2);
            Assert.IsNotNull(bestSlot2);
            train.SpawnCharacter(character2, bestSlot2, carriageWithTurret);
            Assert.AreNotEqual(bestSlot, bestSlot2);
        }

        // Spawning alone does not link characters to the turret; UpdateCharacters does.
        Assert.IsNull(character.Turret);
        Assert.IsNull(character2.Turret);

        turret.UpdateCharacters();

        Assert.AreEqual(character.Turret, turret);
        Assert.AreEqual(character.Behavior, ECharacterBehavior.TurretSupport);
        Assert.AreEqual(character2.Turret, turret);
        Assert.AreEqual(character2.Behavior, ECharacterBehavior.TurretSupport);

        Assert.IsTrue((turret.GetCharacterRole(character2) & ETurretCharacterRole.Cannoneer) == ETurretCharacterRole.Cannoneer);

        //hard work
        Assert.IsTrue((turret.GetCharacterRole(character) & ETurretCharacterRole.HardWorker) == ETurretCharacterRole.HardWorker);

        var offsetDir = Quaternion.Euler(0f, 90f, 0f) * turret.Direction;
        var expectedPosition = turret.Position + (turret.ResponseRange * 0.1f) * offsetDir;
        turret.SetStaticTarget(expectedPosition);
        // MagazineSize is used as the rounds loaded: sampled before firing, expected one lower
        // after the shot, and above that after ten seconds of reloading.
        var bulletsNumber = turret.Weapon.MagazineSize;
        TestHelper.Update(0.01f, true, 0.01f);

        // While the turret turns, only the hard worker is expected to plan RotateTurret.
        Assert.IsTrue(turret.DoesNeedToRotate());
        //await rotation
        while (!turret.IsAimed())
        {
            Assert.IsTrue(Singleton<GOAP.Planner>.instance.UnitHasAction(
                character, typeof(GOAP.RotateTurret)));
            if (slotsNumber >= 2)
            {
                Assert.IsNotTrue(Singleton<GOAP.Planner>.instance.UnitHasAction(
                    character2, typeof(GOAP.RotateTurret)));
            }
            TestHelper.Update(0.1f, true, 0.1f);
        }

        // Once aimed, the cannoneer plans ShootTurret and, when a second ally exists, the hard
        // worker does not.
        Assert.IsTrue(turret.DoesNeedToShoot());
        TestHelper.Update(0.01f, true, 0.1f);
        if (slotsNumber >= 2)
        {
            Assert.IsNotTrue(Singleton<GOAP.Planner>.instance.UnitHasAction(
                character, typeof(GOAP.ShootTurret)));
        }
        Assert.IsTrue(Singleton<GOAP.Planner>.instance.UnitHasAction(
            character2, typeof(GOAP.ShootTurret)));
        
        TestHelper.Update(1f, isStayCharacters: true);

        // reloading
        Assert.AreEqual(turret.Weapon.MagazineSize, bulletsNumber - 1); // -1 because of shooting
        TestHelper.Update(0.1f, isStayCharacters: true);


        // Reloading falls to the hard worker, not the cannoneer.
        Assert.IsTrue(Singleton<GOAP.Planner>.instance.UnitHasAction(
            character, typeof(GOAP.ReloadTurret)));
        if (slotsNumber >= 2)
        {
            Assert.IsNotTrue(Singleton<GOAP.Planner>.instance.UnitHasAction(
                character2, typeof(GOAP.ReloadTurret)));
        }

        TestHelper.Update(10, isStayCharacters: true);
        Assert.IsTrue(turret.Weapon.MagazineSize > bulletsNumber - 1); // -1 because of shooting
    }

    [Test]
    public void IsAbleToShootTest()
    {
        Character worker;
        Character operatorOne;
        var tacticalPoint = TacticalPointTurretTest.CreateTurretTacticalPointWithTrainAndCharacters(out worker, out operatorOne);
        // The turret comes from the tactical point's TurretExtensionLogic; the helper also
        // supplies a worker and an operator.
        var turret = ((TurretExtensionLogic)tacticalPoint.LogicExtension).Turret;

        Assert.IsTrue(turret.IsAbleToAim());

        // forbidden directions
        var carriage = Train.userTrain.GetCarriage(2);
        // A follow target on a cell of carriage 2 is expected to make IsAbleToAim false.
        turret.SetFollowTarget(carriage.GetCellForPos(carriage.Position));
        Assert.IsNotTrue(turret.IsAbleToAim());

        // is not a target
        turret.ActualTarget.Enabled = false;
        Assert.IsTrue(turret.IsAbleToAim());

        // can't hit target
        turret.ActualTarget.Enabled = true;
        Assert.IsNotTrue(turret.IsAbleToAim());
        var positon = tacticalPoint.Position;
        // Moving the tactical point to (100,100,100) is expected to make IsAbleToAim true; the old
        // position is then restored by direct assignment.
        TacticalPointTurretTest.SetTacticalPointPosition(tacticalPoint, new Vector3(100, 100, 100));
        Assert.IsTrue(turret.IsAbleToAim());
        tacticalPoint.Position = positon;

        // broken cannon
        turret.Weapon.SkillsProvider = worker;
        // Firing with the worker as skills provider is expected to leave the cannon unable to aim.
        turret.Weapon.Shoot(10, Vector3.zero, Vector3.forward);
        Assert.IsNotTrue(turret.IsAbleToAim());
    }

    [Test]
    public void OperatorSkillEnoughtTest()
    {
        Character worker;
        Character operatorOne;
        var tacticalPoint = TacticalPointTurretTest.CreateTurretTacticalPointWithTrainAndCharacters(out worker, out operatorOne);
        var turret = ((TurretExtensionLogic)tacticalPoint.LogicExtension).Turret;
        // Base requirements are met: hardwork level by operatorOne's skills, turret level by the
        // worker's turret skill.
        Assert.IsTrue(turret.RequiredHardworkSkillLevel <= operatorOne.SurviveSkill.SkillLevel);
        Assert.IsTrue(turret.RequiredHardworkSkillLevel <= operatorOne.TurretSkill.SkillLevel);
        Assert.IsTrue(turret.RequiredTurretSkillLevel <= worker.TurretSkill.SkillLevel);
        Assert.IsTrue(turret.OperatorsAllowed);
        Assert.IsTrue(turret.Enabled);


        //change parameters
        var baseHardWorkSkillLevel = turret.RequiredHardworkSkillLevel;
        var baseTurretSkillLevel = turret.RequiredTurretSkillLevel;
        // Each requirement is set one above the compared skill, the smallest step that fails it;
        // the change applies only on turret.Update.
        turret.RequiredHardworkSkillLevel = operatorOne.SurviveSkill.SkillLevel + 1;
        turret.RequiredTurretSkillLevel = operatorOne.TurretSkill.SkillLevel + 1;

        //emulate change
        turret.Update(0.1f);
        Assert.IsTrue(!turret.Enabled);
        Assert.IsTrue(!turret.OperatorsAllowed);

        //change parameters
        turret.RequiredHardworkSkillLevel = baseHardWorkSkillLevel;
        // One failing requirement is enough to keep the turret and its operators disabled.
        turret.RequiredTurretSkillLevel = worker.TurretSkill.SkillLevel + 1;

        //emulate change
        turret.Update(0.1f);
        Assert.IsTrue(!turret.Enabled);
        Assert.IsTrue(!turret.OperatorsAllowed);

        //change parameters
        turret.RequiredTurretSkillLevel = baseTurretSkillLevel;
        // With both requirements restored, one update re-enables the turret and its operators.
        turret.Update(0.1f);
        Assert.IsTrue(turret.OperatorsAllowed);
        Assert.IsTrue(turret.Enabled);

    }

    [Test]
    public void LockedCellRefusesCharacterTest()
    {
        var character = TestHelper.CreateAllyCharacter("patient0", 30);
        // The cell starts as one a character can stay on, so the later refusal comes from the
        // added flag alone.
        var cell = _carriageWithTurret.Grid[2, 1];
        Assert.IsTrue(cell.CharacterCanStay(character));
        // A turret locks each cell it covers by adding Disabled to the cell's own type.
        cell.cellType |= ECellType.Disabled;
        Assert.IsFalse(cell.CharacterCanStay(character));
    }

    [Test]
    public void TurretReturnToReloadDirectionTest()
    {
        var character = TestHelper.CreateAllyCharacter("patient0", 30);
        var character2 = TestHelper.CreateAllyCharacter("patient1", 30);

        var turret = _carriageWithTurret.Turret;
        // Enables turning to a reload direction, checked only after the weapon is empty.
        turret.RotateToReloadingPosition = true;
        Assert.IsNotNull(turret.EmptySlotCell);
        var cell = _carriageWithTurret.Turret.EmptySlotCell;
        _train.SpawnCharacter(character, cell, _carriageWithTurret);
        Assert.IsNotNull(turret.EmptySlotCell);
        var cell2 = _carriageWithTurret.Turret.EmptySlotCell;
        _train.SpawnCharacter(character2, cell2, _carriageWithTurret);
        Assert.IsNull(turret.EmptySlotCell);

        Assert.IsTrue(turret.OperatorsAllowed);

        var offsetDir = Quaternion.Euler(0f, 90f, 0f) * turret.Direction;
        var expectedExpectedPosition = turret.Position + (turret.ResponseRange * 0.1f) * offsetDir;
        // Precondition: the point 10% of ResponseRange out is inside the turret's range.
        Assert.IsTrue(turret.IsInRange(expectedExpectedPosition));

        turret.SetStaticTarget(expectedExpectedPosition);

        var expectedPosition = (expectedExpectedPosition - turret.Position).normalized;

        var actualAngle = Vector3.Angle(turret.Direction, expectedPosition);
        var rotationTime = actualAngle / turret.RotationSpeed;
        TestHelper.Update(rotationTime * 0.5f, isStayCharacters: true);

        var dir = turret.Direction;
        dir.y = 0;
        var expected = expectedPosition;
        expected.y = 0;
        var expectedTurretDir = new Vector3(expectedPosition.x, turret.Direction.y, expectedPosition.z);

        var timeForRotateY = Vector3.Angle(dir, expected) / turret.RotationSpeed;
        var timeForRotateDirY = Vector3.Angle(expectedTurretDir, expectedPosition) / turret.RotationSpeed;
        // Rotation estimate plus 2 s at 0.1 s steps, after which the weapon must be empty.
        TestHelper.Update(timeForRotateY + timeForRotateDirY + 2, true, 0.1f);

        Assert.IsTrue(!turret.Weapon.HasBullets);


        dir = turret.Direction;
        dir.y = 0;
        var expectedTragetPoint = new DummyPositionTarget(turret.Slots[0].Position);
        // Reload direction is derived from the first slot's position through GOAP.DirectionTarget
        // with ActionAngle.
        var expectedDirectionProvider = new GOAP.DirectionTarget(turret, expectedTragetPoint, turret.ActionAngle);
        var reloadPosition = (expectedDirectionProvider.Position - turret.Position).normalized;
        expected = reloadPosition;
        expected.y = 0;
        timeForRotateY = Vector3.Angle(dir, expected) / turret.RotationSpeed;
        timeForRotateDirY = Vector3.Angle(expectedTurretDir, expectedPosition) / turret.RotationSpeed;
        // Waits baseAfterShootTime, the rotation estimate and a 2 s margin.
        TestHelper.Update(turret.baseAfterShootTime + timeForRotateY + timeForRotateDirY + 2, isStayCharacters: true);

        // Both are unit vectors, so a distance of 0.01 allows about 0.57 degrees.
        var length = Vector3.Distance(turret.Direction, reloadPosition); 
        Assert.IsTrue(length <= 0.01f); // turret returned to direction
    }

    public static Train CreateTrainWithTurretAndCharacters(out Carriage carriage, out Turret turret, out Character worker, out Character cannoneer)
    {
        // Builds a train with a two-slot turret carriage, a worker with SurviveSkill 3 and a
        // cannoneer with TurretSkill 3 spawned into their best slots through Train.userTrain, then
        // runs UpdateCharacters so both are linked to the turret.
        var train = TestHelper.CreateTrain(100, 5, 3, 3, 1);
        carriage = TestHelper.CreateCarriageWithTurret(
            2,
            1,
            -180f, 180f
        );

        train.AddCarriage(carriage);
        worker = TestHelper.CreateAllyCharacter("Worker", 30);
        worker.SurviveSkill.SkillLevel = 3;
        cannoneer = TestHelper.CreateAllyCharacter("Cannoneer", 30);
        cannoneer.TurretSkill.SkillLevel = 3;

        turret = carriage.Turret;
        var bestSlot = turret.GetBestEmptyCellForCharacter(worker);
        Assert.IsNotNull(bestSlot);
        Train.userTrain.SpawnCharacter(worker, bestSlot, carriage);
        var bestSlot2 = turret.GetBestEmptyCellForCharacter(cannoneer);
        Assert.IsNotNull(bestSlot2);
        Train.userTrain.SpawnCharacter(cannoneer, bestSlot2, carriage);
        turret.UpdateCharacters();
        return train;
    }

}
