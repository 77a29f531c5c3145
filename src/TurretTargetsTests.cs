/*
 * Tests turret targeting: which target-info and target classes TurretTargetFactory picks, whether
 * fixed and updatable targets follow a moving provider, and how a manned gatling's aim, shoot and
 * rotate flags change as its target moves or turns invalid. Tests either build their own train
 * through CreateTrainWithGatlingAndCharacter or use the parent, target and DummyTargetInfo that
 * SetupTest creates fresh. Moving the _target provider drives every check: DummyTargetInfo reads
 * its position live, and turrets given it through SetTarget see each move.
 */
using System;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
class TurretTargetsTests : BaseTest
{
    /// <summary>
    /// Number of moves CheckTarget makes; each adds one to x and z, so the target starting at
    /// (3,0,10) ends at (6,0,13).
    /// </summary>
    private const int ExperimentsCount = 3;

    private IPositionProvider _parent;
    private TurretTests.DummyPositionProvider _target;

    private ITurretTargetInfo _targetInfo;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        _parent = new TurretTests.DummyPositionProvider(new Vector3(5, 0, 1));
        _target = new TurretTests.DummyPositionProvider(new Vector3(3, 0, 10));
        // Built on the same _target object, so each later move of _target shows up in
        // _targetInfo.Position.
        _targetInfo = new DummyTargetInfo(_target);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
    }

    public TurretTargetsTests()
    {
    }

    [Test]
    public void TurretTargetFactoryTest()
    {
        Train train;
        Carriage carriageWithTurret;
        Turret turret;
        Character character;
        CreateTrainWithGatlingAndCharacter(out train, out carriageWithTurret, out turret, out character);

        // For the gatling, a follow target outside the train is expected to give
        // DynamicGatlingTargetInfo with a fixed target, and one inside the train
        // DynamicTrainGatlingTargetInfo with an updatable one.
        CheckTargets(true, turret, _target, typeof(DynamicGatlingTargetInfo), typeof(TurretFixedTarget));
        CheckTargets(true, turret, _target, typeof(DynamicTrainGatlingTargetInfo), typeof(TurretUpdatableTarget), false);
        // CreateStaticTarget takes no isOutside, so the false passed here has no effect.
        CheckTargets(false, turret, _target, typeof(GatlingTargetInfo), typeof(TurretFixedTarget), false);

        // Swaps in a turret carriage built with other arguments; for it both follow cases are
        // expected to give CellTargetInfo and the static case plain TargetInfo, each with
        // TurretFixedTarget.
        train.DetachCarriage(carriageWithTurret);
        carriageWithTurret = TestHelper.CreateCarriageWithTurret(
            2,
            1,
            -180f, 180f
        );

        train.AddCarriage(carriageWithTurret);
        turret = carriageWithTurret.Turret;
        CheckTargets(true, turret, _target, typeof(CellTargetInfo), typeof(TurretFixedTarget));
        CheckTargets(true, turret, _target, typeof(CellTargetInfo), typeof(TurretFixedTarget), false);
        CheckTargets(false, turret, _target, typeof(TargetInfo), typeof(TurretFixedTarget));
    }

    private static void CheckTargets(
        bool isFollowTarget,
        Turret turret,
        ITargeted targetPosition,
        Type infoType,
        Type targetType,
        bool isOutside = true
    )
    {
        // Picks the factory method by isFollowTarget, then checks both the info type and the type
        // of target that info creates.
        var targetInfo = isFollowTarget ? TurretTargetFactory.CreateFollowTarget(turret, targetPosition, isOutside) : TurretTargetFactory.CreateStaticTarget(turret, targetPosition.Position);
        Assert.AreEqual(targetInfo.GetType(), infoType);
        Assert.AreEqual(targetInfo.CreateTarget(targetPosition).GetType(), targetType);
    }

    [Test]
    public void FixedTargetTest()
    {
        var target = TurretFixedTarget.Instantiate(_parent, _targetInfo);
        CheckTarget(target, _target, _parent, _targetInfo, _target);
    }

    [Test]
    public void UpdatableTargetTest()
    {
        var target = TurretUpdatableTarget.Instantiate(_parent, _targetInfo);
        CheckTarget(target, _target, _parent, _targetInfo, _target, true);
    }

    [Test]
    public void SetTargetTest()
    {
        Train train;
        Carriage carriageWithTurret;
        Turret turret;
        Character character;
        CreateTrainWithGatlingAndCharacter(out train, out carriageWithTurret, out turret, out character);
        Assert.IsTrue(turret.IsAbleToAim() && turret.IsAbleToShoot() && turret.Enabled);
        Assert.IsNotTrue(turret.IsAimed());

        // Slerp parameter from backward (0) to forward (1); the passes use 0.7, 0.75, 0.8, 0.85
        // and 0.9, each placing the target at a new bearing half the response range away.
        var angle = 0.7f;
        var start = -Vector3.forward;
        var end = Vector3.forward;
        for (int i = 0; i < 5; i++)
        {
            var offsetDir = Vector3.Slerp(start, end, angle);
            var positon = turret.Position + (turret.ResponseRange * 0.5f) * offsetDir;
            // Only the first pass calls SetTarget; later passes move the same provider, so the
            // turret must follow a target whose position changes under it.
            if (i == 0)
            {
                _target = new TurretTests.DummyPositionProvider(positon);
                turret.SetTarget(_target, Vector3.zero);
            }
            else
            {
                _target.Position = positon;
            }

            var expectedDir = (turret.PositionTarget.Position - turret.Position).normalized;
            // Being outside ActionAngle before the update proves each step needed a rotation; one
            // second of updates must then bring the turret within ActionAngle.
            Assert.IsTrue(Vector3.Angle(expectedDir, turret.Direction) > turret.ActionAngle);

            TestHelper.Update(1f, isStayCharacters: true);
            Assert.IsTrue(Vector3.Angle(expectedDir, turret.Direction) <= turret.ActionAngle);

            angle += 0.05f;
        }
    }


    [Test]
    public void IsValidTest()
    {
        Train train;
        Carriage carriageWithTurret;
        Turret turret;
        Character character;
        CreateTrainWithGatlingAndCharacter(out train, out carriageWithTurret, out turret, out character);
        Assert.IsTrue(turret.IsAbleToAim() && turret.IsAbleToShoot() && turret.Enabled);
        Assert.IsNotTrue(turret.IsAimed() || turret.DoesNeedToShoot() || turret.DoesNeedToRotate());

        var offsetDir = Vector3.Slerp(-Vector3.forward, Vector3.forward, 0.7f);
        var positon = turret.Position + (turret.ResponseRange * 0.5f) * offsetDir;
        _target = new TurretTests.DummyPositionProvider(positon);
        turret.SetTarget(_target, Vector3.zero);
        // A fresh target off the current heading: the turret needs to rotate, and IsAbleToAim
        // reads false meanwhile.
        Assert.IsTrue(turret.IsAbleToShoot() && turret.Enabled && turret.DoesNeedToRotate());
        Assert.IsNotTrue(turret.IsAbleToAim() || turret.DoesNeedToShoot() || turret.IsAimed());

        // Invalidating the provider is expected to restore the idle flags at once, without an
        // update.
        _target.SetValid(false);

        Assert.IsTrue(turret.IsAbleToAim() && turret.IsAbleToShoot() && turret.Enabled);
        Assert.IsNotTrue(turret.IsAimed() || turret.DoesNeedToShoot() || turret.DoesNeedToRotate());

        // Valid again, one second of updates should leave the turret aimed and needing to shoot.
        _target.SetValid(true);
        TestHelper.Update(1, isStayCharacters: true);

        Assert.IsTrue(turret.IsAimed() && turret.DoesNeedToShoot() && turret.Enabled && turret.IsAbleToShoot());
        Assert.IsNotTrue(turret.IsAbleToAim() || turret.DoesNeedToRotate());
        // Invalid after aiming: IsAimed and IsAbleToAim stay true, but shooting and rotating are
        // no longer needed.
        _target.SetValid(false);

        Assert.IsTrue(turret.IsAbleToShoot() && turret.Enabled && turret.IsAbleToAim() && turret.IsAimed());
        Assert.IsNotTrue(turret.DoesNeedToShoot() || turret.DoesNeedToRotate());
    }

    /// <summary>
    /// Stub with constant distance, aiming angle and direction and no-op setters; only Position
    /// varies, read from the provider on each access.
    /// </summary>
    private class DummyTargetInfo : ITurretTargetInfo
    {
        private IPositionProvider _provider;

        public DummyTargetInfo(IPositionProvider provider)
        {
            _provider = provider;
        }
        public void SetPosition(Vector3 position)
        {
        }

        public float TargetDistance => 1f;

        public float AimingAngle => 1f;

        public Vector3 Direction => Vector3.forward;

        public void SetDirection(Vector3 direction)
        {
        }

        public Vector3 Position => _provider.Position;
    }


    private static void CreateTrainWithGatlingAndCharacter(out Train train, out Carriage carriageWithTurret, out Turret gatling, out Character character)
    {
        // Spawns one ally into the turret's empty slot and runs a 0.1 s turret update; the asserts
        // check the ally sits on that carriage at the slot and the turret kept its initial
        // direction.
        train = TestHelper.CreateTrain(100, 5, 3, 3, 1);
        carriageWithTurret = TestHelper.CreateCarriageWithTurret(
            1,
            100,
            0f, 180f
        );

        train.AddCarriage(carriageWithTurret);
        gatling = carriageWithTurret.Turret;
        Assert.IsNotNull(gatling);
        character = TestHelper.CreateAllyCharacter("Ukelr", 30, 15, 15, 10);

        var slot = gatling.EmptySlotCell;
        train.SpawnCharacter(character, slot, carriageWithTurret.Id);

        gatling.Update(0.1f);

        Assert.AreEqual(character.ParentId, carriageWithTurret.Id);
        Assert.AreEqual(slot.Position, character.Position);
        Assert.AreEqual(gatling.InitialDirection, gatling.Direction);
    }

    private static void CheckTarget(IPositionProvider target, IPositionProvider source, IPositionProvider parent,
        ITurretTargetInfo targetInfo, TurretTests.DummyPositionProvider positionPovider, bool isUpdatable = false)
    {
        // Captured before any move so the fixed case can prove the target never moved.
        var startPosition = target.Position;
        for (int i = 0; i < ExperimentsCount; i++)
        {
            var position = positionPovider.Position;
            position.x++;
            position.z++;
            positionPovider.Position = position;
            Assert.AreEqual(source.Position, positionPovider.Position);

            // realDir is the target's current position; targetDir is recalculated from the parent
            // and info for the moved source.
            var realDir = target.Position;
            var targetDir = TurretHelper.CalculateTargetPosition(parent, targetInfo, source.Position);
            
            if (isUpdatable)
            {
                Assert.AreEqual(realDir, targetDir);
                Assert.AreNotEqual(realDir, startPosition);
            }
            else
            {
                Assert.AreNotEqual(realDir, targetDir);
                Assert.AreEqual(realDir, startPosition);
            }
        }
    }
}
