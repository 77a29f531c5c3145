/*
 * Checks that a cannoneer on a turret tactical point empties the turret's weapon into the user
 * train's last carriage once the GOAP planner captures the train. Projectile hits go through a
 * stub physics object that knows only that carriage's wall.
 */
using Damage.ProjectileBlocks;
using NUnit.Framework;

[TestFixture]
public class AimTurretTests : BaseTest
{
    private Character _cannoneer;
    private TacticalPoint _turretTacticalPoint;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        Character _;
        // The second character produced by the helper is discarded; only the cannoneer is kept.
        _turretTacticalPoint = TacticalPointTurretTest.CreateTurretTacticalPointWithTrainAndCharacters(out _cannoneer, out _);
    }

    [Test]
    public void AimTurretTest()
    {
        StubUnitTestPhysics physics = new StubUnitTestPhysics();
        BlockProjectileManager.instance.BaseCollisionPhysics = physics;
        Turret turret = ((TurretExtensionLogic) _turretTacticalPoint.LogicExtension).Turret;
        Assert.IsTrue(turret.Weapon.HasBullets);
        GOAP.Planner.instance.CaptureTrain(_cannoneer);
        Train train = Train.userTrain;

        Carriage lastCarriage = train.GetCarriage(train.Count - 1);

        float prevHp = lastCarriage.Hp;
        physics.AddDamagealbeForPosition(lastCarriage.Wall, turret.Position, turret.CannonOffsetPosition);
        TestHelper.Update(10, false);
        Assert.IsNotTrue(turret.Weapon.HasBullets);
        Assert.IsTrue(prevHp > lastCarriage.Hp);
    }
}
