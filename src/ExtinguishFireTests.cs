/*
 * Checks the planner's ExtinguishFire action on a train rebuilt before each test. A firefighter
 * first puts out a small fire and then a big one in carriage 0, with a long planner update after
 * each order. A callback records that the second order completed. The test then checks the
 * firefighter's facing and that the carriage's Hp equals its BaseHp.
 */
using GOAP;
using NUnit.Framework;
using System;
using UnityEngine;
using UnityEngine.TestTools;

[TestFixture(Category = "ExtinguishFireTests")]
public class ExtinguishFireTests : BaseTest
{
    public ExtinguishFireTests()
    {

    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        TestHelper.CreateTrain(100f, 5, 3, 3, 1);
    }

    [Test]
    public void ExtinguishFire()
    {
        Character firefighter = TestHelper.CreateAllyCharacter("firefighter", 30, 15, 15, 10, false);
        Train.userTrain.SpawnCharacter(firefighter);

        // The completion callbacks passed to ExtinguishFire set this flag.
        bool isComplete = false;

        var tc = Train.userTrain.GetCarriage(0);

        Fire smallFire = tc.SpawnFire(Vector3.zero, FireType.Small);
        Vector3 direction = (smallFire.Position - firefighter.Position).normalized;
        float angle = Vector3.Angle(direction, firefighter.Direction);
        // When the fire lies at an angle of at most 0.001 degrees from the firefighter's facing, a
        // second small fire is spawned and only that one is extinguished.
        if (angle <= 0.001f)
            smallFire = tc.SpawnFire(Vector3.zero, FireType.Small);

        Singleton<Planner>.instance.ExtinguishFire(firefighter, tc, smallFire, u => { isComplete = true; }, false);
        Singleton<Planner>.instance.Update(1000.0f);

        // The flag is cleared so the asserts below reflect only the big-fire order.
        isComplete = false;
        var bigFire = tc.SpawnFire(Vector3.zero, FireType.Big);
		Singleton<Planner>.instance.ExtinguishFire(firefighter, tc, bigFire, u => { isComplete = true; }, false);
        Singleton<Planner>.instance.Update(1000.0f);

        direction = (bigFire.Position - firefighter.Position).normalized;
        // The firefighter must face the big fire within half its ActionAngle, the order must have
        // completed and the carriage Hp must be within 0.001 of BaseHp.
        Assert.IsTrue(Vector3.Angle(direction, firefighter.Direction) <= firefighter.ActionAngle * 0.5f);
        Assert.IsTrue(isComplete);
        Assert.IsTrue(Math.Abs(tc.BaseHp - tc.Hp) < 0.001f);
    }
}
