/*
 * Checks that an idle character's response range decides whether it reacts to a fix point.
 * SetupTest rebuilds a large train with the default fire context cleared and Unity's collision
 * physics for block projectiles. A character with zero range stays on Idle beside a fresh fix
 * point. Once the range is set to the rounded-up distance to the point, a planner update sends it
 * to repair.
 */
using Damage.ProjectileBlocks;
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture(Category = "IdleTests")]
public class IdleTests : BaseTest
{
    public IdleTests()
    {

    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        Fire.Factory.defaultContext = null;
        BlockProjectileManager.instance.BaseCollisionPhysics = new Unity3dCollisionPhysics ();
        TestHelper.CreateTrain(5000, 5, 7, 3, 1);
    }

    [Test]
    public void IdleResponseRange()
    {
        var responser = TestHelper.CreateHiLevelFixAllyCharacter("Responser", 15, 15, 15, 15);
        // With a response range of zero, the character stays on Idle although the damage below
        // creates a fix point.
        responser.ResponseRange = 0;
        var carriage = Train.userTrain.GetCarriage(0);
        var cell = carriage.Grid[0, 0];
        Train.userTrain.SpawnCharacter(responser, 0, 1, carriage);

        carriage.AcceptDamage(carriage.BaseHp * 0.51f, false, cell.Position);

        var fixPoints = Singleton<FixManager>.instance.Entities(carriage.Id);
        var fixPoint = fixPoints[0];
        fixPoint.Position = cell.Position;

        Assert.IsTrue(Planner.instance.UnitHasAction(responser, typeof(Idle)));
        // The distance is rounded up, for example 2.3 becomes 3, so the point falls just inside
        // the new range.
        var distance = Mathf.Ceil(Vector3.Magnitude(cell.Position - responser.Position));
        responser.ResponseRange = distance;
        Planner.instance.Update(1.0f);

        // After one second the character is within one unit of the point and runs Fix.
        Assert.IsTrue(Vector3.Distance(responser.Position, fixPoint.Position) <= 1.0f);
        Assert.IsTrue(Planner.instance.UnitHasAction(responser, typeof(Fix)));
    }
}
