/*
 * NUnit tests for mission objectives on a test train. Each test creates a mission with Create and
 * sets it up with InitWithContext. It then changes the world by killing characters, detaching
 * carriages or running the engine, and checks IsComplete or IsFailed. TestHelper.Update or
 * UpdateTrain runs between a change and the next check so missions can see it. MainMission tests
 * combine child missions with AND or OR logic.
 */
using System;
using NUnit.Framework;

using UnityEngine;

using GameLogic;

/// <summary>
/// Each test gets a fresh shooter, train and scenario from
/// SetupTest and loses them in FinalizeTest.
/// </summary>
[TestFixture]
public class MissionLogicTests : BaseTest
{
    private RandomShooter _randomShooter;
    private GameObject _randomShooterGameObject;

    public MissionLogicTests(): base()
    { }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        // The RandomShooter is put in its static instance with an empty scenario, so mission code
        // can read it in every test.
        _randomShooterGameObject = new GameObject();
        _randomShooter = _randomShooterGameObject.AddComponent<RandomShooter>();
        RandomShooter.instance = _randomShooter;
        RandomShooter.instance.scenario = new RandomShooter.ScenarioItem[] { };

        // Every test starts with the user train created by TestHelper.
        TestHelper.CreateTrain(100f);
    }

    [Test]
    public void AllEnemyDeadTest()
    {
        // Completion is reset first so the mission begins incomplete.
        _randomShooter.Complete = false;

        Character enemy = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);
        Train.userTrain.SpawnCharacter(enemy, 0, 0, 0);
        TestHelper.Update(1f);

        AllEnemiesDeadMission mission = AllEnemiesDeadMission.Create();

        mission.InitWithContext(new MissionContext { missionType = EMissionType.AllEnemiesDead});

        Assert.IsTrue(!mission.IsComplete(false));

        // Killing the only enemy alone is expected not to complete the mission; the shooter's
        // Complete flag must also be set and an update run.
        enemy.Kill();

        Assert.IsTrue(!mission.IsComplete(false));

        RandomShooter.instance.Complete = true;
        TestHelper.Update(1f);

        Assert.IsTrue(mission.IsComplete(false));
    }

    [Test]
    public void SaveTrainMissionTest()
    {
        SaveTrainMission mission = SaveTrainMission.Create();
        mission.InitWithContext(new MissionContext { missionType = EMissionType.SaveTrain });

        Assert.IsTrue(mission.IsComplete(false));

        // Detaching the last carriage, at index CarriagesCount - 1, is expected to fail the train
        // mission after one update.
        Train.userTrain.DetachCarriage(Train.userTrain.GetCarriage(Train.userTrain.CarriagesCount - 1));
        TestHelper.Update(1f);

        Assert.IsTrue(mission.IsFailed(false));
    }

    [Test]
    public void SaveCrewMissionTest()
    {
        Character ally1 = TestHelper.CreateAllyCharacter("crew_1", 30, 15, 15, 10, false);
        Character ally2 = TestHelper.CreateAllyCharacter("crew_2", 30, 15, 15, 10, false);
        Character ally3 = TestHelper.CreateAllyCharacter("crew_3", 30, 15, 15, 10, false);

        Train.userTrain.SpawnCharacter(ally1, null, -1);
        Train.userTrain.SpawnCharacter(ally2, null, -1);
        Train.userTrain.SpawnCharacter(ally3, null, -1);

        SaveCrewMission mission = SaveCrewMission.Create();
        mission.InitWithContext(new MissionContext { missionType = EMissionType.SaveCrew});


        Assert.IsTrue(mission.IsComplete(false));

        // Losing any one crew member is expected to fail SaveCrew.
        ally2.Kill();
        TestHelper.Update(1f);

        Assert.IsTrue(mission.IsFailed(false));
    }

    [Test]
    public void SaveLocomotiveMissionTest()
    {
        SaveLocomotiveMission mission = SaveLocomotiveMission.Create();
        mission.InitWithContext(new MissionContext { missionType = EMissionType.SaveLocomotive});

        Assert.IsTrue(mission.IsComplete(false));

        // Detaching the carriage at index 0 is expected to fail this mission.
        Train.userTrain.DetachCarriage(Train.userTrain.GetCarriage(0));
        TestHelper.Update(1f);

        Assert.IsTrue(mission.IsFailed(false));
    }

    [Test]
    public void AtLeastOneSurviveMissionTest()
    {
        Character ally1 = TestHelper.CreateAllyCharacter("crew_1", 30, 15, 15, 10, false);
        Character ally2 = TestHelper.CreateAllyCharacter("crew_2", 30, 15, 15, 10, false);
        Character ally3 = TestHelper.CreateAllyCharacter("crew_3", 30, 15, 15, 10, false);

        Train.userTrain.SpawnCharacter(ally1, null, -1);
        Train.userTrain.SpawnCharacter(ally2, null, -1);
        Train.userTrain.SpawnCharacter(ally3, null, -1);

        AtLeastOneSurviveMission mission = AtLeastOneSurviveMission.Create();
        mission.InitWithContext(new MissionContext { missionType = EMissionType.AtLeastOneSurvive});


        Assert.IsTrue(mission.IsComplete(false));

        ally2.Kill();
        TestHelper.Update(1f);

        // The mission stays complete while at least one of the three allies is alive, and fails
        // only after the last one dies.
        Assert.IsTrue(mission.IsComplete(false));

        ally3.Kill();
        TestHelper.Update(1f);
        Assert.IsTrue(mission.IsComplete(false));

        ally1.Kill();
        TestHelper.Update(1f);
        Assert.IsTrue(mission.IsFailed(false));
    }

    [Test]
    public void CoverDistaneMissionTest()
    {
        CoverDistanceMission mission = CoverDistanceMission.Create();
        mission.InitWithContext(new MissionContext { missionType = EMissionType.CoverDistance, expectedMileDistance = 1.2427424f});

        Assert.IsTrue(!mission.IsComplete(false));

        TrainEngine engine = Train.userTrain.Locomotive.Engine;
        engine.CoalMassInFurnace = engine.CoalMassInFurnaceMax;
        engine.SetPower(0.8f);

        // After 10 simulated seconds at 0.8 power, the train must be moving before the long run
        // starts.
        UpdateTrain(10f);
        Assert.IsTrue(Train.userTrain.Speed > 0f);

        // 50 rounds of 50 seconds, with the furnace refilled before each round, give about 2500
        // more simulated seconds to cover the expected distance.
        for (int i = 0; i < 50; i++)
        {
            engine.CoalMassInFurnace = engine.CoalMassInFurnaceMax;
            UpdateTrain(50f);
        }

        Assert.IsTrue(mission.IsComplete(false));
    }

    [Test]
    public void SaveHeroMission()
    {
        Character ally1 = TestHelper.CreateAllyCharacter("crew_1", 30, 15, 15, 10, false);
        Character ally2 = TestHelper.CreateAllyCharacter("crew_2", 30, 15, 15, 10, false);
        Character ally3 = TestHelper.CreateAllyCharacter("crew_3", 30, 15, 15, 10, false);
        // The hero is the only character created with the final flag true. It is reused as the
        // target of the critical SaveCharacter mission.
        Character hero = TestHelper.CreateAllyCharacter("crew_2", 30, 15, 15, 15, true);

        Train.userTrain.SpawnCharacter(ally1, null, -1);
        Train.userTrain.SpawnCharacter(ally2, null, -1);
        Train.userTrain.SpawnCharacter(ally3, null, -1);
        Train.userTrain.SpawnCharacter(hero, null, -1);

        MainMission mainMission = MainMission.Create();

        AtLeastOneSurviveMission crewSurvive = AtLeastOneSurviveMission.Create();
        crewSurvive.InitWithContext(new MissionContext { missionType = EMissionType.AtLeastOneSurvive});

        SaveCharacterMission heroSave = SaveCharacterMission.Create();
        heroSave.InitWithContext(new MissionContext { isCritical = true, missionType = EMissionType.SaveCharacter});
        heroSave.Init(hero);

        mainMission.AddCompositeMission(crewSurvive, ECompositeMissionLogic.AND);
        mainMission.AddCompositeMission(heroSave, ECompositeMissionLogic.AND);
        
        // Both children are AND-ed, so the main mission stays complete through the ally deaths
        // while one ally survives. It fails once the critical hero dies.
        Assert.IsTrue(mainMission.IsComplete(false));

        ally3.Kill();
        TestHelper.Update(1f);
        
        Assert.IsTrue(mainMission.IsComplete(false));

        ally2.Kill();
        TestHelper.Update(1f);
        
        Assert.IsTrue(mainMission.IsComplete(false));

        ally3.Kill();
        TestHelper.Update(1f);

        Assert.IsTrue(mainMission.IsComplete(false));

        hero.Kill();
        TestHelper.Update(1f);

        Assert.IsTrue(mainMission.IsFailed(false));
    }

    /// <summary>
    /// Steps the engine and train in 0.2-second ticks and adds 5 coal to the engine each tick. The
    /// loop runs while i &lt; dt / 0.2, so a dt of 1 gives 5 ticks. A dt that is not a multiple of
    /// 0.2 rounds up: 0.3 gives 1.5 and therefore 2 ticks.
    /// </summary>
    private void UpdateTrain(float dt)
    {
        float updateDT = 0.2f;
        float time = dt / updateDT;

        for (int i = 0; i < time; i++)
        {
            Train.userTrain.Locomotive.Engine.Update(updateDT);
            Train.userTrain.Locomotive.Engine.AddCoal(5f);
            Train.userTrain.Update(updateDT);
        }
    }

    [Test]
    public void ComplexMission1Test()
    {
        Character ally1 = TestHelper.CreateAllyCharacter("crew_1", 30, 15, 15, 10, false);
        Character ally2 = TestHelper.CreateAllyCharacter("crew_2", 30, 15, 15, 10, false);
        Character ally3 = TestHelper.CreateAllyCharacter("crew_3", 30, 15, 15, 10, false);

        Train.userTrain.SpawnCharacter(ally1, null, -1);
        Train.userTrain.SpawnCharacter(ally2, null, -1);
        Train.userTrain.SpawnCharacter(ally3, null, -1);

        SaveCrewMission sm = SaveCrewMission.Create();
        sm.InitWithContext(new MissionContext { missionType = EMissionType.SaveCrew});

        SaveTrainMission steam = SaveTrainMission.Create();
        steam.InitWithContext(new MissionContext { missionType = EMissionType.SaveTrain});

        MainMission mainMission = MainMission.Create();

        mainMission.AddCompositeMission(sm, ECompositeMissionLogic.AND);
        mainMission.AddCompositeMission(steam, ECompositeMissionLogic.AND);

        Assert.IsTrue(mainMission.IsComplete(false));

        ally1.Kill();
        TestHelper.Update(1f);

        // With both children AND-ed, one crew death is enough to break completion.
        Assert.IsTrue(!mainMission.IsComplete(false));

        sm = SaveCrewMission.Create();
        steam = SaveTrainMission.Create();

        sm.InitWithContext(new MissionContext { missionType = EMissionType.SaveCrew});
        steam.InitWithContext(new MissionContext { missionType = EMissionType.SaveTrain});

        mainMission = MainMission.Create();
        // New missions are built with SaveCrew as OR. The main mission is expected to stay
        // complete after the remaining allies die (ally1 is already dead), because the train is
        // intact.
        mainMission.AddCompositeMission(sm, ECompositeMissionLogic.OR);
        mainMission.AddCompositeMission(steam, ECompositeMissionLogic.AND);

        Assert.IsTrue(mainMission.IsComplete(false));

        ally2.Kill();
        ally3.Kill();

        TestHelper.Update(1f);

        Assert.IsTrue(mainMission.IsComplete(false));
    }

    [Test]
    public void ReachPlaceDuringTimeMissionTest()
    {
        TrainEngine engine = Train.userTrain.Locomotive.Engine;

        engine.CoalMassInFurnace = engine.CoalMassInFurnaceMax;
        engine.SetInstantaneousPower(0.8f);
        
        // Eight seconds at instant power should reach a steady speed; one more second must leave
        // it unchanged and above zero.
        UpdateTrain(8f);

        float speed = Train.userTrain.Speed;
        UpdateTrain(1f);
        
        Assert.IsTrue(MathHelper.AreFloatsEqual(speed, Train.userTrain.Speed));
        Assert.IsTrue(Train.userTrain.Speed > 0f);

        float trainSpeed = Train.userTrain.Speed;
        // One second less than the time to travel 200 at the steady speed. For example, at speed
        // 10 this gives 200 / 10 - 1 = 19 seconds, and expectedTime is 20.
        float timeToRide200m = 200f / trainSpeed - 1f;

        float expectedTime = timeToRide200m + 1f;

        ReachPlaceDuringTimeMission mission = ReachPlaceDuringTimeMission.Create();
        mission.InitWithContext(new MissionContext
            {
                missionType = EMissionType.ReachPlaceDuringTime,
                expectedMileDistance = 0.12427424f,
                maxMissionTime = timeToRide200m
            });

        Assert.IsTrue(!mission.IsComplete(false)); 

        // Running exactly the time limit, which is one second short of arriving, is expected to
        // fail the first mission.
        UpdateTrain(timeToRide200m);

        Assert.IsTrue(mission.IsFailed(false));


        mission = ReachPlaceDuringTimeMission.Create();
        mission.InitWithContext(new MissionContext
        {
            missionType = EMissionType.ReachPlaceDuringTime,
            expectedMileDistance = 0.12427424f,
            maxMissionTime = expectedTime + 1
        });

        Assert.IsTrue(!mission.IsComplete(false));

        // The second mission allows expectedTime + 1 seconds. Running expectedTime seconds should
        // reach the target within that limit.
        UpdateTrain(expectedTime);

        Assert.IsTrue(mission.IsComplete(false));
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();

        // Destroys the shooter object created in SetupTest so the next test starts with a new one.
        UnityEngine.Object.DestroyImmediate(_randomShooterGameObject);
    }
}
