/*
 * NUnit tests that world objects held by WorldObjectManager move as a train drives. Setup loads a
 * railroad model into the Landscape singleton and builds a test railroad from a straight segment
 * and an arc. Each test adds objects, creates a user train, sets engine power to 0.4 and runs
 * fixed 0.02 s steps with coal added every step. It then checks that the train moved and that the
 * first object's position changed. TearDown nulls Train.userTrain so the static train does not
 * carry into the next test.
 */
using NUnit.Framework;
using UnityEngine;

/// <summary>
/// Класс для тестирования горизонтальных объектов по пути
/// </summary>
[TestFixture]
public class WorldObjectsTest : BaseTest
{
    /// <summary>
    /// Lengths passed to InitiRailroad: 20 for the straight segment and 22 as the target length of
    /// the arc.
    /// </summary>
    private const float FirstSegmentLength = 20f;
    private const float SecondSegmentLength = 22f;
    private Railroad _railroad;

    #region Monobehaviours' methods

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        Singleton<Landscape>.instance.Railroad = BaseFactory<Railroad, RailroadView, RailroadController, RailroadContext, RailroadHolder, Railroad.Factory>.Instance.CreateModelFromUri(
            "Database/System/RailroadCurves/MainRailroadGraph_use");

        InitiRailroad(FirstSegmentLength, SecondSegmentLength);

    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
        Train.userTrain = null;
    }

    #endregion

    #region Helpers and tests

    [Test]
    public void LandscapeObjectsTest()
    {
        var context = new WorldObjectContext();
        context.probability = 1;
        context.railroadMinOffset = 2;
        context.randomPosition = true;
        context.randomRotation = true;

        // The manager must be empty here, so setup must leave no objects behind.
        var objectCount = Singleton<WorldObjectManager>.instance.Entities().Count;
        Assert.IsTrue(objectCount == 0);

        // Probability 1 is set on the context above; if creation still returns null, Add is
        // skipped and the count assertion below fails.
        var o = BaseFactory<WorldObject, WorldObjectView, WorldObjectController, WorldObjectContext, WorldObjectHolder, WorldObject.Factory>.Instance.CreateLandscapeObject(context, null);
        if (o != null)
        {
            Singleton<WorldObjectManager>.instance.Add(o);
        }

        objectCount = Singleton<WorldObjectManager>.instance.Entities().Count;
        Assert.IsTrue(objectCount == 1);

        var initPosition = Singleton<WorldObjectManager>.instance.Entities()[0].Position;

        //create train to update objects
        TestHelper.CreateTrain(500f, 2, 7, 3, 1);
        var e = Train.userTrain.Locomotive.Engine;
        Assert.IsTrue(MathHelper.IsFloatNull(Train.userTrain.Speed));
        e.SetPower(0.4f);

        Assert.IsTrue(MathHelper.AreFloatsEqual(Train.userTrain.MileageMeters, (0)));
        UpdateTrainWithCoal(15);
        
        Assert.IsTrue(MathHelper.IsFloatNotNull(Train.userTrain.Speed));
        Assert.IsTrue(MathHelper.AreFloatsNotEqual(Train.userTrain.MileageMeters, (0)));

        //objects are on railroad
        Assert.IsTrue(objectCount == Singleton<WorldObjectManager>.instance.Entities().Count);
        Assert.IsTrue(objectCount == 1);
        // The Vector3 is compared by Equals after about 15 s of driving.
        Assert.IsNotTrue(initPosition.Equals(Singleton<WorldObjectManager>.instance.Entities()[0].Position));
    }

    [Test]
    public void StationaryObjectsTest()
    {
        for (var i = 0; i < 5; i++)
        {
            var o = BaseFactory<WorldObject, WorldObjectView, WorldObjectController, WorldObjectContext, WorldObjectHolder, WorldObject.Factory>.Instance.CreateStationaryObject(null, null);
            // Each object is placed at a random point inside a 30-unit cube.
            o.Position = new Vector3(Random.value * 30, Random.value * 30, Random.value * 30);
            Assert.IsNotNull(o);
            Singleton<WorldObjectManager>.instance.Add(o);
        }

        Assert.IsTrue(Singleton<WorldObjectManager>.instance.Entities().Count == 5);

        //old position
        var initPosition = Singleton<WorldObjectManager>.instance.Entities()[0].Position;

        //create train to update objects
        TestHelper.CreateTrain(500f, 2, 7, 3, 1);
        var e = Train.userTrain.Locomotive.Engine;

        Assert.IsTrue(MathHelper.IsFloatNull(Train.userTrain.Speed));
        e.SetPower(0.4f);

        Assert.IsTrue(MathHelper.AreFloatsEqual(Train.userTrain.MileageMeters, (0)));
        UpdateTrainWithCoal(30);

        Assert.IsTrue(MathHelper.IsFloatNotNull(Train.userTrain.Speed));
        Assert.IsTrue(MathHelper.AreFloatsNotEqual(Train.userTrain.MileageMeters, (0)));

        Assert.IsTrue(Singleton<WorldObjectManager>.instance.Entities().Count == 5);
        // Only the x coordinate of the first object is compared.
        Assert.IsTrue(MathHelper.AreFloatsNotEqual(initPosition.x, Singleton<WorldObjectManager>.instance.Entities()[0].Position.x));
    }

    #endregion

    #region helpers

    private void InitiRailroad(float firstSegmentLength, float secondSegmentLength)
    {
        _railroad = TestHelper.CreateEmptyRailroad();

        var railroadCurveStraight = new RailroadSegmentLineCurve(firstSegmentLength);
        var currentRailroadSegment = new RailroadSegment(10, railroadCurveStraight, false, default(Color), ERailroadSegmentKind.Straight, 120);

        // The second segment is attached after the first via the previous-segment argument.
        _railroad.AddSegment(currentRailroadSegment, null, 0);

        // Treating 5 as the arc radius, this converts length 22 to degrees: 180 * 22 / (π * 5) ≈
        // 252.1, i.e. 4.4 radians.
        var arcLength = 180 * (secondSegmentLength / (Mathf.PI * 5));
        var railroadCurveArc = new RailroadSegmentArcCurve(5, arcLength);
        var nextRailroadSegment = new RailroadSegment(120, railroadCurveArc, true, default(Color), ERailroadSegmentKind.Straight, 120);

        _railroad.AddSegment(nextRailroadSegment, currentRailroadSegment, 0);
    }

    private void UpdateTrainWithCoal(float dt)
    {
        // The step count is dt / 0.02, about 750 for 15 s and 1500 for 30 s. A fractional count
        // rounds up because the loop runs while i < iterations.
        var iterations = dt / 0.02f;

        for (var i = 0; i < iterations; i++)
        {
            // Coal is added every step to keep the engine fueled. Train, carriages and world
            // objects are then updated with the same 0.02 step, in that order.
            Train.userTrain.Locomotive.Engine.AddCoal(5f);
            Train.userTrain.Update(0.02f);
            Singleton<CarriageManager>.instance.Update(0.02f, true);
            Singleton<WorldObjectManager>.instance.Update(0.02f, true);
        }
    }

    #endregion
}
