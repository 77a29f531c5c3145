/*
 * Tests the primary-state changes of the carriages on a train that is rebuilt before every test.
 * All carriages start in CarriageStop and switch to CarriageRoll once the engine drives the train
 * to a positive speed. Detaching the last carriage gives CarriageDetached, and calling SetBraking
 * puts the engine into braking. UpdateTrain advances the simulation in fixed half-second steps,
 * adding coal before each step.
 */
using NUnit.Framework;

[TestFixture]
public class CarriageStateTest : BaseTest
{
    private Train _train;
    private TrainEngine _engine;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        // CreateTrain returns nothing that is used; the built train is read back from the static
        // Train.userTrain.
        TestHelper.CreateTrain(500f, 4, 9, 3, 1);

        _train  = Train.userTrain;
        _engine = _train.Locomotive.Engine;
    }

    [Test]
    public void CarriageStateInitialTest()
    {
        for (int i = 0; i < _train.CarriagesCount; ++i)
        {
            Assert.IsTrue(_train.GetCarriage(i).PrimaryState == BaseState.Factory.CarriageStop);
        }
    }

    [Test]
    public void CarriageRollStateTest()
    {
        for (int i = 0; i < _train.CarriagesCount; ++i)
        {
            Assert.IsTrue(_train.GetCarriage(i).PrimaryState == BaseState.Factory.CarriageStop);
        }

        // The furnace is filled to its maximum before power is applied, so the engine has fuel
        // from the very first step.
        _engine.CoalMassInFurnace        = _engine.CoalMassInFurnaceMax;
        _engine.SetInstantaneousPower(0.8f);

        UpdateTrain(15.0f);

        Assert.IsTrue((_train.Speed > 0.0f));
        for (int i = 0; i < _train.CarriagesCount; ++i)
        {
            Assert.IsTrue(_train.GetCarriage(i).PrimaryState == BaseState.Factory.CarriageRoll);
        }
    }

    [Test]
    public void CarriageEmergencyStopStateTest()
    {
        for (int i = 0; i < _train.CarriagesCount; ++i)
        {
            Assert.IsTrue(_train.GetCarriage(i).PrimaryState == BaseState.Factory.CarriageStop);
        }

        // This test only sets power and relies on the coal that UpdateTrain adds: 30 seconds gives
        // 60 half-second steps.
        _engine.SetPower(0.3f);

        UpdateTrain(30.0f);

        Assert.IsTrue((_train.Speed > 0.0f));
        for (int i = 0; i < _train.CarriagesCount; ++i)
        {
            Assert.IsTrue(_train.GetCarriage(i).PrimaryState == BaseState.Factory.CarriageRoll);
        }

        // After one second of braking (2 steps) only the engine's IsBraking flag is checked, not
        // the carriage states.
        _train.SetBraking();

        UpdateTrain(1.0f);

        Assert.IsTrue(_engine.IsBraking);
    }

    [Test]
    public void CarriageDetachedStateTest()
    {
        for (int i = 0; i < _train.CarriagesCount; ++i)
        {
            Assert.IsTrue(_train.GetCarriage(i).PrimaryState == BaseState.Factory.CarriageStop);
        }

        // The last carriage is at index CarriagesCount - 1.
        var carriage = _train.GetCarriage(_train.CarriagesCount - 1);
        _train.DetachCarriage(carriage);

        Assert.IsTrue(carriage.PrimaryState == BaseState.Factory.CarriageDetached);
    }


    /// <summary>
    /// The step count is the float dTime / 0.5, and the loop runs while i is below it, so a
    /// remainder rounds up. For example, 15 gives 30 steps, and 1.2 gives 2.4, which runs steps 0,
    /// 1 and 2.
    /// </summary>
    private void UpdateTrain(float dTime)
    {
        const float singleCoalMass        = 30.0f;
        const float dtForCoalConsumption  = 0.5f;

        var updatesCount = dTime / dtForCoalConsumption;
        for (int i = 0; i < updatesCount; ++i)
        {
            _train.Locomotive.Engine.AddCoal(singleCoalMass);
            // In each step, coal is added first, then CarriageManager is advanced, then the train,
            // all with the same 0.5 second delta.
            CarriageManager.instance.Update(dtForCoalConsumption, true);
            _train.Update(dtForCoalConsumption);
        }
    }
}
