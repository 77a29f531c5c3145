/*
 * Checks, under NUnit in Unity, which primary state a character reaches after it is spawned, given
 * a planner goal, or given simulated time. Because of [SetUp], SetupTest runs before every test
 * and makes a new character and a train, so each test starts from the same setup. Most tests
 * attach a handler to OnPrimaryStateChanged, give Planner.instance a goal, advance time, and then
 * assert that the handler saw at least one switch into the expected state. The handler has to be
 * attached before the update that causes the switch, or its counter stays at zero.
 */
using System;
using GOAP;
using UnityEngine;
using UnityEngine.TestTools;
using NUnit.Framework;
using Object = UnityEngine.Object;

/// <summary>
/// Тест, проверяющая возможность установки и применения состояний персонажа.
/// </summary>
[TestFixture(Description = "Тесты установки и применения состояний персонажа")]
public class CharacterStateTest : BaseTest
{
    /// <summary>
    /// Created again in SetupTest before each test, so state changes and event handlers from one
    /// test are not carried over to the next test's character.
    /// </summary>
    private Character _character;

    /// <summary>
    /// Обработчик обработки обработки состояния
    /// </summary>
    private class TestStateVisitor : BaseStateVisitor
    {
        public EState visitedState;
        /// <summary>
        /// Each override copies the visited state's StateID. After visiting, the field holds the ID
        /// of the last of these four state types that was visited.
        /// </summary>
        public override void Visit(NoneState state) { visitedState = state.StateID; }
        public override void Visit(IdleState state) { visitedState = state.StateID; }
        public override void Visit(PistolShotState state) { visitedState = state.StateID; }
        public override void Visit(ReloadState state) { visitedState = state.StateID; }
    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        // The character is made before the train exists and is not placed on it; each test spawns
        // it onto the train itself.
        _character = TestHelper.CreateHiLevelFixAllyCharacter("Tempo", 15, 15, 15, 15);

        // Создаем поезд для тестов
        TestHelper.CreateTrain(200f, 3, 9, 3, 1);
    }

    /// <summary>
    /// Тестирует установку начального состояния
    /// </summary>
    [Test(Description = "Тесты установки начального состояния персонажа")]
    public void CharacterCreationStateTest()
    {
        // A character that has been created but not spawned or updated is expected to start in
        // Stand.
        Assert.AreEqual(_character.PrimaryState, BaseState.Factory.Stand);
    }

    /// <summary>
    /// Тестирует установку начального состояния
    /// </summary>
    [Test(Description = "Тестирует установку начального состояния персонажа")]
    public void CharacterSetStateTest()
    {
        Assert.AreEqual(_character.PrimaryState, BaseState.Factory.Stand);
        // Assigning the property directly changes the state with no planner update, and the getter
        // then reports Idle.
        _character.PrimaryState = BaseState.Factory.Idle;
        Assert.AreEqual(_character.PrimaryState, BaseState.Factory.Idle);
    }

    /// <summary>
    /// Тестирование состояния отдыха
    /// </summary>
    [Test(Description = "Тестирование состояния отдыха")]
    public void CharacterIdleStateTest()
    {
        Train train = Train.userTrain;

        Carriage middleCarriage = train.GetCarriage(2);
        Cell spawnPoint = middleCarriage.Grid[0, 0];
        // The character is placed on cell [0,0] of the carriage at index 2.
        Train.userTrain.SpawnCharacter(_character, spawnPoint, 2);

        // One planner tick of 1 second with no goal assigned is expected to take the character
        // from Stand to Idle.
        Planner.instance.Update(1f, true);

        Assert.AreEqual(_character.PrimaryState, BaseState.Factory.Idle);
    }

    /// <summary>
    /// Тестирование состояния ходьбы
    /// </summary>
    [Test(Description = "Тестирование состояния ходьбы")]
    public void CharacterMoveStateTest()
    {
        // Расположить на свободном месте
        Train.userTrain.SpawnCharacter(_character);

        Cell cell = Train.userTrain.GetCarriage(0).Grid[2, 1];
        // The character is turned to face cell (2,1) of carriage 0 first, so the move should begin
        // by walking. CharacterTurnStateTest skips this step and expects Turn.
        Vector3 newDirection = (cell.Position - _character.Position).normalized;
        _character.Direction = newDirection;

        TestHelper.MoveCharacterTo(_character, 2, 1, speedTime: 0.1f);
        Assert.AreEqual(_character.PrimaryState, BaseState.Factory.Walk);
    }

    /// <summary>
    /// Тестирование состояния поворота на месте
    /// </summary>
    [Test(Description = "Тестирование состояния поворота на месте")]
    public void CharacterTurnStateTest()
    {
        Train.userTrain.SpawnCharacter(_character);

        // No facing is set here, and speedTime is 0.01 (one tenth of the walk test's value), so
        // the assertion expects to catch the character while it is still in Turn.
        TestHelper.MoveCharacterTo(_character, 0, 0, speedTime: 0.01f);
        Assert.AreEqual(_character.PrimaryState, BaseState.Factory.Turn);
    }

    /// <summary>
    /// Тестирование состояния ремонтирования(починка состояния вагона)
    /// </summary>
    [Test(Description = "Тестирование состояния ремонтирования(починка состояния вагона)")]
    public void CharacterFixStateTest()
    {
        Train.userTrain.SpawnCharacter(_character);

        Carriage carriage = Train.userTrain.GetCarriage(0);
        // A hit of 10% of BaseHp should leave 90% of it; for example, BaseHp 200 gives Hp 180.
        // Mathf.Approximately allows for float rounding in the product.
        carriage.AcceptDamage(0.1f * carriage.BaseHp);
        Assert.IsTrue(Mathf.Approximately(carriage.Hp, 0.9f * carriage.BaseHp));
        FixPoint fixTarget = carriage.SpawnFixPoint(Vector3.zero);

        // Задаем цель для GOAP планировщика

        var fixCalled = 0;
        // The counter goes up each time the character enters Fix. It is attached before the goal
        // is set and the planner is updated, so it sees every switch made during the update.
        _character.OnPrimaryStateChanged += (newState, previousState) =>
        {
            if (newState == BaseState.Factory.Fix)
            {
                fixCalled++;
            }
        };

        Planner.instance.Fix(_character, carriage, fixTarget);

        // Обновить достаточно долго
        Planner.instance.Update(25f, false);

        // This only checks that Fix was entered at least once. It does not check that the carriage
        // Hp was restored, and it does not depend on how long the fix takes.
        Assert.IsTrue(fixCalled > 0);
    }

    /// <summary>
    /// Тестирование состояния тушения(пожара)
    /// </summary>
    [Test(Description = "Тестирование состояния тушения(пожара)")]
    public void CharacterExtinguishStateTest()
    {
        Train.userTrain.SpawnCharacter(_character);

        Carriage carriage = Train.userTrain.GetCarriage(0);
        // A small fire is placed at Vector3.zero of carriage 0 and is passed to the planner as the
        // goal target.
        Fire fire = carriage.SpawnFire(Vector3.zero, FireType.Small);

        // Задаем цель для GOAP планировщика
        var extinguishCalled = 0;
        _character.OnPrimaryStateChanged += (newState, previousState) =>
        {
            if (newState == BaseState.Factory.Extinguish)
            {
                extinguishCalled++;
            }
        };

        Planner.instance.ExtinguishFire(_character, carriage, fire);

        // Обновить достаточно долго
        Planner.instance.Update(25f, false);

        Assert.IsTrue(extinguishCalled > 0);
    }

    /// <summary>
    /// Тестирование состояния удара с кулака
    /// </summary>
    [Test(Description = "Тестирование состояния удара в кулак")]
    public void CharacterPunchStateTest()
    {
        // Размещаем оба персонажа бок о бок.
        Train.userTrain.SpawnCharacter(_character, 0, 1, 0);

        Character enemyCharacter = TestHelper.CreateEnemyCharacter("Villain", 15, 10, 10, 10);
        Train.userTrain.SpawnCharacter(enemyCharacter, 0, 0, 0);

        // Отключаем огнестрельное оружие
        _character.RangedWeapon = null;
        enemyCharacter.RangedWeapon = null;

        Assert.IsTrue(_character.MeleeWeapon != null);

        // Задаем цель для GOAP планировщика
        var punchCalled = 0;
        _character.OnPrimaryStateChanged += (newState, previousState) =>
        {
            if (newState == BaseState.Factory.FistsAttack)
            {
                punchCalled++;
            }
        };

        Planner.instance.Attack(_character, enemyCharacter);

        // Обновить достаточно долго
        Planner.instance.Update(10f, false);

        // Ten seconds of planner time are enough here because the two characters start on
        // neighbouring cells.
        Assert.IsTrue(punchCalled > 0);
    }

    /// <summary>
    /// Тестирование состояний отсоединении и соединения вагонов
    /// </summary>
    [Test(Description = "Тестирование состояний отсоединении и соединения вагонов")]
    public void CharacterDetachAndJointFixStateTest()
    {
        Train.userTrain.SpawnCharacter(_character);

        // Задаем цель для GOAP планировщика
        int detachCalled = 0, jointFixCalled = 0;
        _character.OnPrimaryStateChanged += (newState, previousState) =>
        {
            if (newState == BaseState.Factory.Detach)
            {
                detachCalled++;
            }
            else if (newState == BaseState.Factory.JointFix)
            {
                jointFixCalled++;
            }
        };

        CarriageJoint joint = Train.userTrain.GetJoint(0);
        // The same joint object is used again for JointRepair below, so the repair targets the
        // joint that was just detached.
        Planner.instance.Detach(_character, joint);

        // Обновить достаточно долго
        Planner.instance.Update(30f, false);

        Assert.IsTrue(detachCalled > 0);

        Planner.instance.JointRepair(_character, joint);

        // Only 0.1 seconds pass after JointRepair, so JointFix has to be entered almost at once,
        // with no long walk to the joint.
        Planner.instance.Update(0.1f, false);

        Assert.IsTrue(jointFixCalled > 0);
    }

    /// <summary>
    /// Тестирует состояние вхождения персонажа в поезд
    /// </summary>
    [Test]
    public void CharacterEnterTrainStateTest()
    {
        var characterInsideTrain = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);
        // This character is not spawned onto a train. It only gets a world position, has train
        // entering turned on, and is registered with CharacterManager.
        characterInsideTrain.Position = new Vector3(5, 0, 5);
        characterInsideTrain.EnableTrainEntering = true;
        Singleton<CharacterManager>.instance.Add(characterInsideTrain);
        var enterTrainCalled = 0;
        characterInsideTrain.OnPrimaryStateChanged += (newState, previousState) =>
        {
            if (newState == BaseState.Factory.EnterTrain)
            {
                enterTrainCalled++;
            }
        };

        // Обновляем, чтобы нашкодил до конца
        TestHelper.Update(10f, false, 1f, false);

        // Unlike the other tests, this one requires exactly one switch into EnterTrain; entering
        // the state twice fails the test.
        Assert.AreEqual(enterTrainCalled, 1);
    }

    /// <summary>
    /// Тестирование состояния игрока ухода за раненным персонажем
    /// </summary>
    [Test(Description = "Тестирование состояния исцеления и лечения персонажа")]
    public void CharacterHealAndUnderTreatmentStateTest()
    {
        Character target = TestHelper.CreateAllyCharacter("patient", 30, 15, 15, 10);
        _character.HealSkill.SkillLevel = 10;

        // Размещаем игрока  и больного на удаленном расстоянии
        Train.userTrain.SpawnCharacter(target, 1, 1, 1);
        // The healer starts on cell column 6 and the patient on column 1, so healing first needs a
        // walk across the carriage.
        Train.userTrain.SpawnCharacter(_character, 6, 1, 1);

        // The patient's position is recorded before any update, so it can be confirmed later that
        // only the healer moved.
        var partPosition = target.Position;

        target.AcceptDamage(target.BaseHp * 0.5f); // Заставляет убедиться, что нужно исцелить.
        // The assertion guards the rest of the test: if CanHeal were false after 50% damage, the
        // Heal goal could not produce the states checked below.
        Assert.IsTrue(_character.HealSkill.CanHeal(target));

        // Даем задачу персонажу - лечить
        Planner.instance.Heal(_character, target);

        // Подготавливаем площадку для отлова вызова 
        var healCalled = 0;
        _character.OnPrimaryStateChanged += (newState, previousState) =>
        {
            if (newState == BaseState.Factory.Heal)
            {
                healCalled++;
            }
        };

        // Подготавливаем площадку для отлова вызова
        var underTreatmentCalled = 0;
        target.OnPrimaryStateChanged += (newState, previousState) =>
        {
            if (newState == BaseState.Factory.UnderTreatment)
            {
                underTreatmentCalled++;
            }
        };

        // The handlers are attached after Planner.Heal but before this update. The test relies on
        // Heal and UnderTreatment being entered only while time advances here.
        TestHelper.Update(120f, false, 1f, false);

        // Позиция цели не изменилась
        Assert.IsTrue(partPosition == target.Position);

        // Убедимся, что поставили игрока на подходящее место для лечения
        var distance = _character.DistanceTo(target);
        // The healer must end within minDistanceToHeal of the patient. Together with the unchanged
        // patient position, this shows the healer walked to the patient.
        Assert.IsTrue(distance <= SpecialModifiersCharacter.Context.minDistanceToHeal);

        // Состояние Лечить был назначена игроку
        Assert.IsTrue(healCalled > 0);

        // Состояние на лечении было назначено цели
        Assert.IsTrue(underTreatmentCalled > 0);
    }

    /// <summary>
    /// Тестирует стояние бега
    /// </summary>
    [Test]
    public void CharacterRunStateTest()
    {
        Train.userTrain.SpawnCharacter(_character, 8, 1, 0);
        var runCalled = 0;

        var freeCarriage = Train.userTrain.GetCarriage(2);
        // The target is cell [0,1] of the carriage at index 2. The character starts at column 8,
        // so the route is long enough for running.
        Planner.instance.MoveToCell(_character, freeCarriage, freeCarriage.Grid[0, 1]);

        // Персонаж может бежать
        Assert.IsTrue(_character.CanRun);

        _character.OnPrimaryStateChanged += (newState, previousState) =>
        {
            if (newState == BaseState.Factory.Run)
            {
                runCalled++;
            }
        };

        // Fifty seconds of simulated time are given, in steps of 0.5.
        TestHelper.Update(50f, true, 0.5f);

        Assert.IsTrue(runCalled > 0);
    }

    /// <summary>
    /// Тестирует сбор угля
    /// </summary>
    [Test]
    public void CharacterCollectCoalStateTest()
    {
        var bunkerCarriage = TestHelper.CreateCarriage("Loco", 1000, 9, 3, true, true, null);
        var train = Train.Factory.Instance.CreateModel(new TrainContext() { name = "FireTestTrain" });
        // A separate train with one carriage replaces Train.userTrain for this test, so the train
        // made in SetupTest is not used here.
        Train.userTrain = train;
        train.AddCarriage(bunkerCarriage);

        train.SpawnCharacter(_character, 2, 1, train.Locomotive);

        train.Locomotive.Engine.SetPower(0.8f);
        // An empty furnace and a full tender give the TenderSupport behaviour coal to move from
        // the tender.
        train.Locomotive.Engine.CoalMassInFurnace = 0;
        train.Tender.CoalMass = train.Tender.CoalMaxMass;

        _character.Behavior = ECharacterBehavior.TenderSupport;

        Assert.IsTrue(Train.userTrain.Tender != null);

        TestHelper.Update(2, true, 1);

        // After only 2 seconds the character is expected to still be collecting coal at the
        // tender.
        Assert.IsTrue(_character.PrimaryState == BaseState.Factory.CollectCoal);
    }

    /// <summary>
    /// Тестирует загрузку угля
    /// </summary>
    [Test]
    public void CharacterLoadCoalStateTest()
    {
        var bunkerCarriage = TestHelper.CreateCarriage("Loco", 1000, 9, 3, true, true, null);
        var train = Train.Factory.Instance.CreateModel(new TrainContext() { name = "FireTestTrain" });
        Train.userTrain = train;
        train.AddCarriage(bunkerCarriage);

        train.SpawnCharacter(_character, 2, 1, train.Locomotive);

        _character.Behavior = ECharacterBehavior.TenderSupport;

        train.Locomotive.Engine.SetPower(0.4f);
        train.Locomotive.Engine.CoalMassInFurnace = 0;
        train.Tender.CoalMass = train.Tender.CoalMaxMass;

        // The time budget is the time to fill the carried load at the tender, plus the
        // straight-line walk to the fire box, plus 2 seconds of margin. For example, cargo 20 at
        // speed 10 gives 2 s, and distance 6 at walk speed 2 gives 3 s, so the update runs for 7
        // s.
        float takeTenderCoalTime = _character.MaxCargoMass / _character.CoalCollectFromTenderSpeed;
        Carriage pointCarriage;
        var tenderPoint = train.GetCell(ECellType.TenderPoint, out pointCarriage, null);
        var fireBoxPoint = train.GetCell(ECellType.FireBoxPoint, out pointCarriage, null);
        // This uses the straight-line distance between the two cells, not the length of the walked
        // path, so the 2-second margin has to absorb any extra path length.
        float moveTime = Vector3.Distance(tenderPoint.Position, fireBoxPoint.Position) / _character.MaxWalkSpeed;

        TestHelper.Update(takeTenderCoalTime + moveTime + 2f, true, 1);

        Assert.IsTrue(_character.PrimaryState == BaseState.Factory.LoadCoal);
    }

}
