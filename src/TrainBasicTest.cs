/*
 * Checks Train's carriage bookkeeping and the locomotive damage caused by running above a
 * segment's speed limit. Before each test, SetupTest builds a standalone Train model from a named
 * TrainContext. The damage test instead builds a user train with TestHelper.CreateTrain on a
 * one-segment railroad. A ParentId of -1 marks a carriage outside any train, and adding or
 * detaching a carriage is expected to set or reset it.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class TrainBasicTest : BaseTest
{
    private Train _train;
    private TrainContext _context;

    public TrainBasicTest()
    {
    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        _context = new TrainContext
        {
            viewUri = null,
            name = "Joe"
        };
        _train = Train.Factory.Instance.CreateModel(_context);
    }

    [Test]
    public void TrainCreationTest()
    {
        Assert.IsTrue(IsTrainFromContext(_train, _context));

        var carriage1 = TestHelper.CreateCarriage("carriag1");
        Assert.AreEqual(carriage1.ParentId, -1);
        _train.AddCarriage(carriage1);
        Assert.AreEqual(carriage1.ParentId, _train.Id);

        var carriage2 = TestHelper.CreateCarriage("carriag2");
        Assert.AreEqual(carriage2.ParentId, -1);
        _train.AddCarriage(carriage2);
        Assert.AreEqual(carriage2.ParentId, _train.Id);

        Assert.AreEqual(carriage1, _train.GetCarriage(0));
        Assert.AreEqual(carriage2, _train.GetCarriage(1));
        Assert.IsTrue(_train.CarriagesCount == 2);

        // Detaching index 1 removes the last carriage and clears its ParentId, while the first
        // carriage stays at index 0.
        _train.DetachCarriage(1);
        Assert.AreEqual(carriage1, _train.GetCarriage(0));
        Assert.IsTrue(_train.CarriagesCount == 1);
        Assert.AreEqual(carriage2.ParentId, -1);
    }

    /// <summary>
    /// Only the name is compared; it is the one context field the setup sets besides the view URI.
    /// </summary>
    private bool IsTrainFromContext(Train train, TrainContext creationContext)
    {
        return train.Name == creationContext.name;
    }

    [Test]
    public void CarriagesTest()
    {
        var carriages = new Carriage[5];
        for (int i = 0; i < 5; i++)
        {
            var carriage = carriages[i] = TestHelper.CreateCarriage("Carriage" + i);
            Assert.AreEqual(carriage.ParentId, -1);
            _train.AddCarriage(carriage);
            Assert.AreEqual(carriage.ParentId, _train.Id);
        }

        Assert.AreEqual(carriages[0], _train.GetCarriage(0));
        Assert.AreEqual(carriages[2], _train.GetCarriage(2));
        Assert.IsTrue(_train.CarriagesCount == 5);
        // Five carriages are joined by four joints, one between each neighbouring pair.
        Assert.IsTrue(_train.JointsCount == 4);
        // The asserts show that detaching the tail carriage of joint 2 also removes every carriage
        // behind it. Five carriages drop to three and four joints to two, and both carriages[3]
        // and carriages[4] get ParentId -1.
        _train.DetachCarriage(_train.GetJoint(2).TailCarriage);
        Assert.IsTrue(_train.CarriagesCount == 3);
        Assert.IsTrue(_train.JointsCount == 2);
        Assert.AreEqual(carriages[3].ParentId, -1);
        Assert.AreEqual(carriages[4].ParentId, -1);
    }

    [Test]
    public void DamageByExcessMaxSpeedTest()
    {
        TestHelper.CreateTrain(500, 2, 7, 3, 1);
        var train = Train.userTrain;
        var loc = train.Locomotive;
        var eng = loc.Engine;

        // A single straight line segment with id 0 and length 100 replaces the railroad, and the
        // locomotive is placed on it, so its SpeedLimit is the limit compared below.
        Landscape.instance.Railroad = TestHelper.CreateEmptyRailroad();
        RailroadSegmentBaseCurve curve = new RailroadSegmentLineCurve(100);
        var segment = new RailroadSegment(0, curve, false, new Color(), ERailroadSegmentKind.Straight, 1);
        Landscape.instance.Railroad.AddSegment(segment);

        eng.SetPower(0.15f);
        train.Locomotive.Data.SegmentId = 0;
        // Speed is read after 10 s and again after one more second. The prediction below assumes a
        // constant speed, which is why the two readings must match first.
        UpdateTrain(10, true);
        var speedAfterPowerUp = train.Speed;
        UpdateTrain(1, true);
        var speedAfterStableState = train.Speed;
        Assert.IsTrue(MathHelper.AreFloatsEqual(speedAfterPowerUp, speedAfterStableState));
        var hpBonusAfterDamage = train.Locomotive.Hp;

        float speedLimit = segment.SpeedLimit;
        Assert.IsTrue(speedLimit > 0);
        // Predicts one second of damage as 50 ticks of 0.02 s. Each tick costs
        // DamageByExcessMaxSpeed × clamp((speed − limit) / limit, 0, 1) × 0.02. E.g. a 36 km/h
        // limit is 10 m/s; at 12 m/s the ratio is 0.2, so the second costs 0.2 ×
        // DamageByExcessMaxSpeed. At or below the limit the clamp gives 0, and Hp must stay the
        // same.
        for (int i = 0; i < 50; i++)
        {
            float speedLimitToMs = speedLimit * MathHelper.CnvKmPerHourToMeterPerSec;
            float speedDiff = train.Speed - speedLimitToMs;
            if (MathHelper.AreFloatsEqual(speedLimitToMs, 0))
            {
                return;
            }

            float calculatedPowerOverSpeed = speedDiff / speedLimitToMs;
            calculatedPowerOverSpeed = Mathf.Clamp(calculatedPowerOverSpeed, 0, 1) * 0.02f;
            var damage = loc.DamageByExcessMaxSpeed * calculatedPowerOverSpeed; 
            hpBonusAfterDamage -= damage;
        }

        UpdateTrain(1, true);
        Assert.IsTrue(MathHelper.AreFloatsEqual(hpBonusAfterDamage, train.Locomotive.Hp));
    }

    /// <summary>
    /// Steps the user train and then the CarriageManager in 0.02 s ticks, calling AddCoal(5f) on
    /// each tick when enableAddCoal is true. The tick counter is compared with the float quotient,
    /// so a fractional count rounds up.
    /// </summary>
    private static void UpdateTrain(float dt, bool enableAddCoal = true)
    {
        Train train = Train.userTrain;
        float ticks = dt / 0.02f;
        for (int i = 0; i < ticks; i++)
        {
            if (enableAddCoal)
            {
                train.Locomotive.Engine.AddCoal(5f);
            }

            train.Update(0.02f);
            CarriageManager.instance.Update(0.02f, true);
        }
    }
}
