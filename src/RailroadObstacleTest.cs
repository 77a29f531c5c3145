/*
 * Simulates a train ramming a railroad obstacle. The test checks the obstacle's states and the HP
 * both sides lose against values derived from momentum and force. The train is first brought to
 * half power, then the obstacle is placed just ahead of it. The expected HP loss is worked out in
 * the test and compared after truncation to int.
 */
using UnityEngine;
using NUnit.Framework;

[TestFixture]
public class RailroadObstacleTest : BaseTest
{
    const float dTime = 0.02f;

    /// <summary>
    /// Public static flag raised in setup and lowered in teardown for the duration of each test.
    /// </summary>
    public static bool isTesting = false;
    // Обстановочка координат
    [SetUp]
    public override void SetupTest()
    {
        isTesting = true;
        base.SetupTest();
    }

    [TearDown]
    public override void FinalizeTest()
    {
        isTesting = false;
        base.FinalizeTest();
        Train.userTrain = null;
    }

    [Test]
    public void ObstacleCollision()
    {
        // Создание направления поезда.
        Landscape.instance.Railroad = BaseFactory<Railroad, RailroadView, RailroadController, RailroadContext, RailroadHolder, Railroad.Factory>.Instance.CreateModelFromUri("Database/System/RailroadCurves/MainRailroadGraph_use");

        TestHelper.CreateTrain(500, 2, 7, 3, 1);
        Train train = Train.userTrain;
        TrainEngine engine = Train.userTrain.Locomotive.Engine;

        // Places the train on the loaded railroad before any movement.
        Landscape.instance.Railroad.InitMovableObjects(train, true, 0);
        Assert.IsTrue(MathHelper.IsFloatNull(Train.userTrain.Speed));

        // Зажигание
        engine.CoalMassInFurnace = engine.CoalMassInFurnaceMax;

        engine.SetPower(0.5f);
        
        UpdateTrainWithCoal(20);
        
        // After 20 s at power 0.5, the engine's power must equal half its maximum.
        Assert.IsTrue(MathHelper.AreFloatsEqual(engine.Power, engine.MaxPower / 2));

        // Создание препятствия.
        RailroadObstacleContext obstableContext = new RailroadObstacleContext();
        obstableContext.HP = 1E3f;
        obstableContext.Mass = 1E4f;
        obstableContext.ResistantForce = 0.45E4f;
        obstableContext.MinHpForExist = 0.1f;
        obstableContext.HpToSeconds = 0.3f;

        RailroadObstacle obstacle = BaseFactory<RailroadObstacle, RailroadObstacleView, RailroadObstacleController, RailroadObstacleContext, RailroadObstacleHolder, RailroadObstacle.Factory>.Instance.CreateModel(obstableContext);

        // Puts the obstacle at the locomotive's front plus one second of the train's velocity, so
        // contact happens within the first ticks.
        obstacle.Position = train.Locomotive.Data.RailroadFrontPosition + Landscape.instance.Railroad.Position;
        obstacle.Position += train.Velocity;

        // Считаем входные данные
        Carriage carriage = train.Locomotive;
        float m1 = train.Speed;
        float m1M = train.Mass;
        float mAll = train.Mass + obstacle.Mass;
        float hp1 = carriage.Hp;
        float hpObstacle = obstacle.Hp;

        // Expected common speed after an inelastic collision: speed × train mass / (train mass +
        // obstacle mass). `m1` here holds the speed and `m1M` the mass.
        float v1G = (m1 * m1M) / mAll;

        float f = train.Movement.MovementForce(m1M);
        float f2 = f - obstacle.ResistantForce;
        // Deceleration from the train's movement force minus the obstacle's resistance, scaled by
        // 100 and shared over both masses. `tG` is the time needed to lose the common speed.
        float a1 = (f2 * 100) / mAll;

        float tG = v1G / a1;
        tG = Mathf.Abs(tG);
        // Momentum values converted to HP loss through `MomentumToHpRatio`. The train is damaged
        // by the obstacle's momentum, and the obstacle by the train's momentum × `RamRatio`.
        float pre1G = m1 * m1M * carriage.RamRatio;
        float pre2G = obstacle.Mass * m1;

        float hpToDamage1G = pre2G / BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.MomentumToHpRatio;
        float hpToDamage2G = pre1G / BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.MomentumToHpRatio;

        // HP lost per second, spread evenly over the stopping time `tG`.
        float dhp1G = hpToDamage1G / tG;
        float dhpObstacleG = hpToDamage2G / tG;

        // Начальная установка колизий
        Assert.IsTrue(obstacle.State == RailroadObstacle.EState.CheckCollision);
       
        UpdateTrainWithObstacle(dTime, obstacle);
        
        // One tick is enough to detect contact and switch the obstacle to `Dragging`.
        Assert.IsTrue(obstacle.State == RailroadObstacle.EState.Dragging);
        UpdateTrainWithObstacle(tG, obstacle);
        float count = tG / dTime;
        // Subtracts the loss rate once per 0.02 s tick over `tG`, matching the tick count used by
        // `UpdateTrainWithObstacle`.
        for (int i = 0; i < count; ++i )
        {
            hp1 -= dhp1G * dTime;
            hpObstacle -= dhpObstacleG * dTime;
        }

        // Compared after truncation to int, so small float drift between the model and the
        // simulation is tolerated.
        Assert.IsTrue((int)carriage.Hp == (int)hp1);
        Assert.IsTrue((int)obstacle.Hp == (int)hpObstacle);

        Assert.IsTrue(obstacle.State == RailroadObstacle.EState.Destruction);

        // 5 more seconds take a destroyed obstacle into `Disappearing`.
        UpdateTrainWithObstacle(5,obstacle);

        Assert.IsTrue(obstacle.State == RailroadObstacle.EState.Disappearing);
    }

    void UpdateTrainWithCoal(float dt)
    {
        Train train = Train.userTrain;
        TrainEngine engine = Train.userTrain.Locomotive.Engine;

        float step = dt / dTime;
        // Like the loop below, this runs ceil(dt / 0.02) ticks, feeding coal and stepping the
        // engine and the train.
        for (int i = 0; i < step; ++i)
        {
            engine.AddCoal(5);
            engine.Update(dTime);
            train.Update(dTime);
        }
    }

    void UpdateTrainWithObstacle(float workTime, RailroadObstacle obstacle)
    {
        Train train = Train.userTrain;
        TrainEngine engine = Train.userTrain.Locomotive.Engine;

        float step = workTime / dTime;
        for (int i = 0; i < step; ++i)
        {
            // апдейт препятсвия
            if (MathHelper.IsFloatNotNull(obstacle.Hp))
            {
                obstacle.Update(dTime);
            }
            engine.AddCoal(5);
            engine.Update(dTime);
            train.Update(dTime);
        }
    }
}
