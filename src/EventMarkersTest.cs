/*
 * Tests event markers on a two-segment railroad built in setup. `SetupTest` starts
 * `EventMarkerManager` and loads a railroad graph into the landscape, then builds a straight
 * segment followed by an arc. `FinalizeTest` shuts the manager down and clears `Train.userTrain`.
 * One test drives a coal-fed train past a marker and counts callback runs in `_controlValue`. The
 * other checks that a marker with bounds creates a world object scaled to them.
 */
using UnityEngine;
using NUnit.Framework;
using System;

[TestFixture]
public class EventMarkersTest : BaseTest
{
    const float FirstSegmentLength = 20;
    const float SecondSegmentLength = 22;

    readonly Transform _bundingBoxRoot = null;

    Railroad _railroad;
    /// <summary>
    /// Incremented by `ChangeReferenceValue`, the callback given to the marker, so it counts how
    /// many times the marker fired.
    /// </summary>
    int _controlValue;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        EventMarkerManager.Init();

        Landscape.instance.Railroad = BaseFactory<Railroad, RailroadView, RailroadController, RailroadContext, RailroadHolder, Railroad.Factory>.Instance.CreateModelFromUri("Database/System/RailroadCurves/MainRailroadGraph_use");
        InitiRailroad(FirstSegmentLength, SecondSegmentLength);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();

        EventMarkerManager.Fini();

        if (_bundingBoxRoot != null)
        {
            UnityEngine.Object.DestroyImmediate(_bundingBoxRoot.gameObject);
        }
        Train.userTrain = null;
    }

    [Test]
    public void EventMarkerCreationTest()
    {
        EventMarkerContext eventMarkerContext = new EventMarkerContext();
        EventMarker eventMarker = BaseFactory<EventMarker, EventMarkerView, EventMarkerController, EventMarkerContext, EventMarkerHolder, EventMarker.Factory>.Instance.CreateEventMarkerForTest(new DelegateRun(ChangeReferenceValue), eventMarkerContext);
        Assert.IsNotNull(eventMarker);
        // The marker sits at x = 50.
        eventMarker.Position = new Vector3(50f, 0f, 0f);
        EventMarkerManager.instance.Add(eventMarker);
        Assert.IsTrue(EventMarkerManager.instance.Entities().Count == 1);

        _controlValue = 0;
        TestHelper.CreateTrain(500f, 2, 7, 3, 1);
        var train = Train.userTrain;
        var engine = train.Locomotive.Engine;

        Assert.IsTrue(MathHelper.IsFloatNull(Train.userTrain.Speed));
        engine.SetInstantaneousPower(0.4f);
        Assert.IsTrue(MathHelper.AreFloatsEqual(Train.userTrain.MileageMeters, 0));
        // 100 s of simulated driving with coal added each tick must move the train forward and
        // trigger the marker exactly once.
        UpdateTrainWithCoal(100f);
        Assert.IsTrue(Train.userTrain.Speed > 0);
        Assert.IsTrue(Train.userTrain.MileageMeters > 0);
        Assert.IsTrue(_controlValue == 1);
    }

    [Test]
    public void EventMarkerCollisionLandscapeObjectTest()
    {
        EventMarkerContext eventMarkerContext = new EventMarkerContext();
        // Bounds whose size must appear as the scale of the world object made for the marker:
        // length on x, width on z.
        eventMarkerContext.boundWidth = 30 ;
        eventMarkerContext.boundLength = 40;
        EventMarker eventMarker = BaseFactory<EventMarker, EventMarkerView, EventMarkerController, EventMarkerContext, EventMarkerHolder, EventMarker.Factory>.Instance.CreateEventMarkerForTest(new DelegateRun(ChangeReferenceValue), eventMarkerContext);
        Assert.IsNotNull(eventMarker);
        eventMarker.Position = new Vector3(100f, 0f, 0f);
        EventMarkerManager.instance.Add(eventMarker);
        Assert.IsTrue(EventMarkerManager.instance.Entities().Count == 1);
        // Adding the marker must also register exactly one world object.
        Assert.IsTrue(WorldObjectManager.instance.Entities().Count == 1);
        var wo = WorldObjectManager.instance.Entities()[0];
        Assert.IsNotNull(wo);
        Assert.IsTrue(MathHelper.AreFloatsEqual(wo.localScale.x, eventMarker.BoundLength));
        Assert.IsTrue(MathHelper.AreFloatsEqual(wo.localScale.z, eventMarker.BoundWidth));
    }

    private void ChangeReferenceValue()
    {
        _controlValue++;
    }

    private void InitiRailroad(float firstSegmentLength, float secondSegmentLength)
    {
        _railroad = TestHelper.CreateEmptyRailroad();

        // Первый сегмент
        RailroadSegmentBaseCurve firstSegmentCurve = new RailroadSegmentLineCurve(firstSegmentLength);
        RailroadSegment firstSegment = new RailroadSegment(10f, firstSegmentCurve, false, default(Color), ERailroadSegmentKind.Straight, 120);
        _railroad.AddSegment(firstSegment, null, 0);

        // Второй сегмент
        const float radius = 5f;
        // Degrees whose arc length equals the segment length: π·r·angle/180 = length. With r = 5
        // and 22 m this gives about 252.1°.
        float angle = 180f * (secondSegmentLength / (Mathf.PI * radius));
        RailroadSegmentBaseCurve secondSegmentCurve = new RailroadSegmentArcCurve(radius, angle);
        RailroadSegment secondSegment = new RailroadSegment(120f, secondSegmentCurve, true, default(Color), ERailroadSegmentKind.Straight, 120);
        // The arc is attached after the first segment.
        _railroad.AddSegment(secondSegment, firstSegment, 0);
    }

    private void UpdateTrainWithCoal(float dt)
    {
        const float funcWorkTime = 0.02f;
        // The loop runs while `i < step`, giving about 5000 ticks of 0.02 s for 100 s.
        float step = dt / funcWorkTime;

        for (int i = 0; i < step; ++i)
        {
            // Coal is added every tick so the engine keeps running. The train, carriages and
            // markers are then updated with the same step.
            Train.userTrain.Locomotive.Engine.AddCoal(5);
            Train.userTrain.Update(funcWorkTime);
            CarriageManager.instance.Update(0.02f);
            EventMarkerManager.instance.Update(0.02f);
        }
    }
}
