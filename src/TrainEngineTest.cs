/*
 * Drives a locomotive's TrainEngine in fixed 0.02 s ticks and compares its state, power, coal and
 * boiler hit points with values the tests recompute tick by tick. SetupTest loads the main
 * railroad graph from resources, and each test then builds its own user train with
 * TestHelper.CreateTrain. TearDown clears the static Train.userTrain. Several predictions read
 * tuning values from the shared SpecialModifiersTrain context, so they follow any change to that
 * data. Tests that measure coal, or expect the furnace to run dry, pass false to UpdateTrain so
 * that no coal is added.
 */
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class TrainEngineTest : BaseTest
{
    /// <summary>
    /// One tick length is used both to advance the train and to replay the expected values, so the
    /// predictions step the same way as the simulation.
    /// </summary>
    private const float _dTime = 0.02f;
    private Train _train;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        Landscape.instance.Railroad = Railroad.Factory.Instance.CreateModelFromUri("Database/System/RailroadCurves/MainRailroadGraph_use");
        _train = Train.userTrain;
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
        // Train.userTrain is static, so it is reset here rather than left for the next fixture.
        Train.userTrain = null;
        _train = null;
    }

    [Test]
    public void StateTest()
    {
        _train = TestHelper.CreateTrain(500, 2, 7, 3, 1);
        TrainEngine eng = _train.Locomotive.Engine;
        Assert.IsTrue(MathHelper.IsZero(_train.Speed));
        Assert.IsTrue(eng.State == TrainEngine.EEngineState.Regular);


        // Raising the target power switches the engine to PowerUp on the first tick. After 7 s it
        // has reached 0.2 and is back in Regular.
        eng.SetPower(0.2f);
        UpdateTrain(_dTime);
        Assert.IsTrue(eng.State == TrainEngine.EEngineState.PowerUp);

        UpdateTrain(7);
        Assert.IsTrue(eng.State == TrainEngine.EEngineState.Regular);


        // Lowering the target gives PowerDown, which is expected to settle back to Regular within
        // 5 s.
        eng.SetPower(0.1f);
        UpdateTrain(_dTime);
        Assert.IsTrue(eng.State == TrainEngine.EEngineState.PowerDown);

        UpdateTrain(5);
        Assert.IsTrue(eng.State == TrainEngine.EEngineState.Regular);

        eng.SetPower(0.85f);
        // At 0.85 power with no coal fed for 35 s, the test expects CoalFinished. Five seconds
        // with coal fed return the engine to Regular.
        UpdateTrain(35, false);
        Assert.IsTrue(eng.State == TrainEngine.EEngineState.CoalFinished);
        UpdateTrain(5);
        Assert.IsTrue(eng.State == TrainEngine.EEngineState.Regular);

        eng.IsBraking = true;
        UpdateTrain(_dTime);
        Assert.IsTrue(eng.State == TrainEngine.EEngineState.Braking);

        // Setting a new power while braking is expected to leave the Braking state within 7 s.
        eng.SetPower(0.7f);
        UpdateTrain(7);
        Assert.IsTrue(eng.State == TrainEngine.EEngineState.Regular);
    }

    [Test]
    public void PowerTest()
    {
        _train = TestHelper.CreateTrain(500, 2, 7, 3, 1);
        TrainEngine eng = _train.Locomotive.Engine;
        Assert.IsTrue(MathHelper.IsZero(_train.Speed));
        Assert.IsTrue(MathHelper.IsZero(eng.Power));


        float expected = eng.Power;
        eng.SetPower(0.4f);
        UpdateTrain(2);
        // Rising power gains PowerAcceleration × 0.02 per tick. The loop starts at 1, so the
        // expectation counts one tick fewer than the update ran. After 12 more seconds power
        // should have settled on ExpectedPower.
        int ticks = (int) (2 / _dTime);
        for (int i = 1; i < ticks; i++)
        {
            expected += eng.PowerAcceleration * _dTime;
        }

        Assert.IsTrue(MathHelper.AreFloatsEqual(expected, eng.Power));
        UpdateTrain(12);
        Assert.IsTrue(MathHelper.AreFloatsEqual(eng.ExpectedPower, eng.Power));


        eng.SetPower(0.35f);
        expected = eng.Power;
        UpdateTrain(0.5f);
        // Falling power loses the same acceleration scaled by PowerDownAccelerationRatio, again
        // over one tick fewer than ran. E.g. an acceleration of 0.1 and a ratio of 2 give 0.004
        // per tick.
        ticks = (int) (0.5f / _dTime);
        for (int i = 1; i < ticks; i++)
        {
            expected -= eng.PowerAcceleration *
                        BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context
                            .PowerDownAccelerationRatio * _dTime;
        }

        Assert.IsTrue(MathHelper.AreFloatsEqual(expected, eng.Power));
        UpdateTrain(5);
        Assert.IsTrue(MathHelper.AreFloatsEqual(eng.ExpectedPower, eng.Power));


        eng.IsBraking = true;
        expected = eng.Power;
        UpdateTrain(0.5f);
        // Under braking the loop starts at 0, so every tick of the half second subtracts PowerLoss
        // × 0.02.
        ticks = (int) (0.5f / _dTime);
        for (int i = 0; i < ticks; i++)
        {
            expected -= eng.PowerLoss * _dTime;
        }

        Assert.IsTrue(MathHelper.AreFloatsEqual(expected, eng.Power));
    }


    [Test]
    public void TrainEngineCoalConsumption()
    {
        _train = TestHelper.CreateTrain(500, 2, 7, 3, 1);
        TrainEngine eng = _train.Locomotive.Engine;
        Assert.IsTrue(MathHelper.IsZero(_train.Speed));
        // The furnace starts full, and UpdateTrain is later called with false, so no coal is added
        // during the measured 15 s.
        eng.CoalMassInFurnace = eng.CoalMassInFurnaceMax;
        eng.SetPower(0.4f);

        var expected = .0f;
        var coal = eng.CoalMassInFurnace;
        var context =
            BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context;
        // The coal-to-power factor is CoalToPower scaled by the curve at the current relative
        // power; the assert ties this formula to GetCoalToPower.
        float converter = eng.CoalToPower * context.coalToPowerCurve.Evaluate(eng.RelativePower01);
        Assert.IsTrue(MathHelper.AreFloatsEqual(converter, eng.GetCoalToPower()));
        // Replays 15 s of ticks before running them. Each tick burns ExpectedPower × converter per
        // second, raised to at least CoalTransferMax × minCoalBurnRatio, and takes half of that
        // times 0.02 from the furnace. Expected power meanwhile climbs by PowerAcceleration × 0.02
        // up to ExpectedPower. E.g. with CoalTransferMax 2 and a ratio of 0.1, the floor is 0.2
        // per second, or 0.002 per tick after halving. The engine is not updated inside this loop,
        // so RelativePower01 and converter keep their starting values.
        for (int i = 0; i < 15.0f / _dTime; i++)
        {
            converter = eng.CoalToPower * context.coalToPowerCurve.Evaluate(eng.RelativePower01);
            var addCoal = eng.ExpectedPower * converter;
            if (addCoal < eng.CoalTransferMax * context.minCoalBurnRatio)
                addCoal = eng.CoalTransferMax * context.minCoalBurnRatio; 
            coal -= addCoal * _dTime / 2f;
            expected += eng.PowerAcceleration * _dTime;
            if (expected > eng.ExpectedPower)
                expected = eng.ExpectedPower;
        }

        UpdateTrain(15f, false);
        Assert.IsTrue(MathHelper.AreFloatsEqual(expected, eng.Power));
        Assert.IsTrue(MathHelper.AreFloatsEqual(coal, eng.CoalMassInFurnace));
    }


    [Test]
    public void BoilerDamageByFAF()
    {
        _train = TestHelper.CreateTrain(500, 2, 7, 3, 1);
        var loko = _train.Locomotive;
        loko.Engine.SetPower(0.2f);
        UpdateTrain(20);


        // Builds a boiler from the FixPointBoiler prefab's context and sets it as the locomotive's
        // boiler. The carriage element list is replaced by a new list holding just this boiler.
        FixSlot boilerFixSlot = new FixSlot(EFixPointType.Boiler);
        var fixPointPrefab =
            Resources.Load("Database/System/CarriageComponents/FixPoints/FixPointBoiler") as GameObject;
        Assert.IsNotNull(fixPointPrefab);
        if (fixPointPrefab == null)
            return;
        boilerFixSlot.fixContext = fixPointPrefab.GetComponent<FixPointContextHolder>();
        loko.CarriageElementList = new List<CarriageElement>();
        var boiler = new Boiler(loko, boilerFixSlot, true);
        loko.SetBoiler(boiler);
        var fixContext = boilerFixSlot.fixContext.Context;
        // A new boiler takes its base hit points, hit points and damage from the fix point
        // context.
        Assert.IsTrue(MathHelper.AreFloatsEqual(boiler.BaseHp, fixContext.baseHp));
        Assert.IsTrue(MathHelper.AreFloatsEqual(boiler.Hp, fixContext.hp));
        Assert.IsTrue(MathHelper.AreFloatsEqual(boiler.Damage, fixContext.damage));
        loko.CarriageElementList.Add(boiler);


        var engine = loko.Engine;
        Assert.IsTrue(engine.IsEnabledFastAndFurious);
        Assert.IsNotTrue(engine.IsActiveFastAndFurious);
        var activeTimeInterval = engine.Faf.ActiveTimeInterval;
        var rechargeTimeInterval = engine.Faf.RechargeTimeInterval;
        // Without the boost, a short update leaves the boiler at its base hit points.
        UpdateTrain(0.1F);
        Assert.IsTrue(MathHelper.AreFloatsEqual(boiler.Hp, boiler.BaseHp));

        // IsEnabledFastAndFurious already reads true while IsActiveFastAndFurious is false;
        // assigning true here is what starts the boost. Over the active interval the boiler is
        // expected to lose BaseHp × fafBoilerDamage per second. E.g. 100 base hit points, a rate
        // of 0.01 and a 5 s interval give 5 hit points lost.
        engine.IsEnabledFastAndFurious = true;
        var expectedBoilerBaseHpAfterDamage = boiler.Hp -
                                              boiler.BaseHp *
                                              BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context
                                                  .fafBoilerDamage * activeTimeInterval;
        // One extra second lets the boost end. The recharge interval plus one second then brings
        // it back to enabled but inactive.
        UpdateTrain(activeTimeInterval + 1);

        Assert.IsTrue(Mathf.Abs(boiler.Hp - expectedBoilerBaseHpAfterDamage) < 0.001f);
        Assert.IsNotTrue(engine.IsActiveFastAndFurious);
        UpdateTrain(rechargeTimeInterval + 1, true);
        Assert.IsTrue(engine.IsEnabledFastAndFurious);
        Assert.IsNotTrue(engine.IsActiveFastAndFurious);
    }

    [Test]
    public void CoalConsumptionByFAF()
    {
        _train = TestHelper.CreateTrain(500, 2, 7, 3, 1);
        var loko = _train.Locomotive;
        loko.Engine.SetPower(0.2f);
        UpdateTrain(20);

        FixSlot boilerFixSlot = new FixSlot(EFixPointType.Boiler);
        var fixPointPrefab =
            Resources.Load("Database/System/CarriageComponents/FixPoints/FixPointBoiler") as GameObject;
        Assert.IsNotNull(fixPointPrefab);
        if (fixPointPrefab == null)
            return;
        boilerFixSlot.fixContext = fixPointPrefab.GetComponent<FixPointContextHolder>();
        loko.CarriageElementList = new List<CarriageElement>();
        var boiler = new Boiler(loko, boilerFixSlot, true);
        loko.SetBoiler(boiler);
        var fixContext = boilerFixSlot.fixContext.Context;
        Assert.IsTrue(MathHelper.AreFloatsEqual(boiler.BaseHp, fixContext.baseHp));
        Assert.IsTrue(MathHelper.AreFloatsEqual(boiler.Hp, fixContext.hp));
        Assert.IsTrue(MathHelper.AreFloatsEqual(boiler.Damage, fixContext.damage));
        loko.CarriageElementList.Add(boiler);


        Assert.IsNotTrue(loko.Engine.IsActiveFastAndFurious);
        Assert.IsTrue(loko.Engine.IsEnabledFastAndFurious);
        UpdateTrain(0.1F);
        Assert.IsTrue(MathHelper.AreFloatsEqual(boiler.Hp, boiler.BaseHp));

        // With the boost started and no coal fed, each of the 50 ticks in one second is expected
        // to take fafCoalConsumption × CoalTransfering × 0.02 / 2 from the furnace.
        // CoalTransfering is read after the update.
        loko.Engine.IsEnabledFastAndFurious = true;
        var coal = loko.Engine.CoalMassInFurnace;
        UpdateTrain(1, false);
        var coalConsumptionByFafPerSecond =
            BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context
                .fafCoalConsumption;
        for (int i = 0; i < 50; i++)
            coal -= coalConsumptionByFafPerSecond * _train.Locomotive.Engine.CoalTransfering * _dTime / 2;
        Assert.IsTrue(MathHelper.AreFloatsEqual(coal, loko.Engine.CoalMassInFurnace));
    }

    [Test]
    public void BoostReleasesBrakingState()
    {
        _train = TestHelper.CreateTrain(500, 2, 7, 3, 1);
        var eng = _train.Locomotive.Engine;
        eng.SetPower(0.4f);
        UpdateTrain(5);
        // Braking is set through the train, and one tick later the engine reports the Braking
        // state.
        _train.SetBraking();
        UpdateTrain(_dTime);
        Assert.AreEqual(TrainEngine.EEngineState.Braking, eng.State);

        // The boost releases the brake, so the engine leaves the Braking state too.
        eng.IsEnabledFastAndFurious = true;
        UpdateTrain(_dTime);
        Assert.IsFalse(eng.IsBraking);
        Assert.AreNotEqual(TrainEngine.EEngineState.Braking, eng.State);
    }

    [Test]
    public void WhistleTest()
    {
        _train = TestHelper.CreateTrain(500, 2, 7, 3, 1);
        var eng = _train.Locomotive.Engine;
        Assert.IsTrue(eng.PrimaryState == BaseState.Factory.TrainEngineRegular);
        Assert.IsTrue(MathHelper.IsFloatNull(_train.Speed));
        eng.SetPower(0.7f);
        UpdateTrain(20);
        Assert.IsTrue(eng.PrimaryState == BaseState.Factory.TrainEngineRegular);
        var powerBeforeWhistle = eng.Power;

        // Update(0) lets the engine switch to the whistle state without advancing time, so the
        // state can be checked before any time passes.
        eng.Whistle.Run();
        eng.Update(0);
        Assert.IsTrue(eng.PrimaryState == BaseState.Factory.TrainEngineWhistle);
        var context =
            BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context;
        var workTime = context.whistleWorkTime;
        UpdateTrain(workTime);
        // During the whistle each tick loses PowerWhistleLoss minus PowerAcceleration, times 0.02;
        // e.g. 0.05 and 0.02 give 0.0006 per tick.
        var steps = workTime / _dTime;
        for (int i = 0; i < steps; i++)
        {
            powerBeforeWhistle -= (eng.PowerWhistleLoss - eng.PowerAcceleration) * _dTime;
        }

        Assert.IsTrue(MathHelper.AreFloatsEqual(eng.Power, powerBeforeWhistle));
    }


    /// <summary>
    /// Steps the user train and then the CarriageManager in 0.02 s ticks, with AddCoal(5f) on every
    /// tick unless enableAddCoal is false. The counter is compared with the float quotient, so a
    /// fractional tick count rounds up.
    /// </summary>
    private static void UpdateTrain(float dt, bool enableAddCoal = true)
    {
        Train userTrain = Train.userTrain;
        float ticks = dt / _dTime;
        for (int i = 0; i < ticks; i++)
        {
            if (enableAddCoal)
            {
                userTrain.Locomotive.Engine.AddCoal(5f);
            }

            userTrain.Update(_dTime);
            CarriageManager.instance.Update(_dTime, true);
        }
    }
}
