/*
 * Tests fire on carriages: growth and spreading over time, damage to the carriage and to a nearby
 * character, refusal to spawn on disabled or fix-point cells, jumps between coupled carriages, and
 * the extinguish goal's reaction to a removed fire. Before each test, SetupTest installs a fixed
 * FireContext as the factory default, so the expected numbers in the asserts follow from its
 * values. It also creates a fresh carriage. Several tests replace Train.userTrain with a train of
 * their own.
 */
using NUnit.Framework;
using UnityEngine;
using System.Collections.Generic;

[TestFixture]
public class CarriageFireTest : BaseTest
{
    private Carriage _carriage;

    public CarriageFireTest() : base()
    {
    }

    [SetUp]
    public override void SetupTest()
    {
		base.SetupTest();
        // Every fire the factory makes in these tests uses these numbers, including a start HP of
        // 500 and a full HP of 1000.
        Fire.Factory.defaultContext = new FireContext
        {
            baseDamage = 100.0f,
            bigFireHpCoeff = 0.9f,
            fireZoneCoeff = 0.5f,
            fullHp = 1000.0f,
            growSpeed = 10.0f,
            reproduceTime = 5.0f,
            startHp = 500.0f
        };

        _carriage = TestHelper.CreateCarriage("carriage", 50001.0f, 7, 3, false, false);
    }

    [Test]
    public void FireSpawnAndGrowTest()
    {
        //спавним огонь и даем ему 50 сек
        _carriage.SpawnFire(Vector3.zero, FireType.Small);
        // Fifty seconds in a single update should leave the first fire grown and one offspring
        // spawned.
        Singleton<FireManager>.instance.Update(50.0f, true);

        //есть ли отрождения?
        List<Fire> fires = Singleton<FireManager>.instance.Entities(_carriage.Id);
        Assert.IsTrue(fires.Count == 2);
        // The stronger fire is taken as the grown original and the weaker one as the offspring; if
        // both had equal HP, fires[1] would be picked for both.
        Fire mFire = fires[0].Hp > fires[1].Hp ? fires[0] : fires[1];
        Fire cFire = fires[0].Hp < fires[1].Hp ? fires[0] : fires[1];
        
        //חושב נזק שגרס
        float damage = mFire.Damage * mFire.Hp / mFire.BaseHp * 50.0f;
        // An HP of 1000 means the fire has grown to fullHp from the context.
        Assert.IsTrue(MathHelper.AreFloatsEqual(mFire.Hp, 1000.0f));
        float delats = _carriage.Hp - 50001.0f - damage;
        Assert.IsTrue(delats < 0.000001f);

        Cell cell = _carriage.GetCellForPos(mFire.Position);
        // The grown fire is expected to lie within columns 2 to 4.
        Assert.IsTrue(cell.column >= 2 && cell.column <= 4);

        // The offspring is expected to still have startHp, 500.
        Assert.IsTrue(MathHelper.AreFloatsEqual(cFire.Hp, 500.0f));
        // Removes and destroys the carriage that SetupTest created.
        Singleton<CarriageManager>.instance.Remove(_carriage);
		_carriage.Destroy();
    }

    [Test]
    public void FireDamageTest()
    {
        //грузим поезд, вагон и огонек
        TestHelper.CreateTrain(500.0f, 1, 9, 3, 1);
        Train.userTrain.AddCarriage(_carriage);
        _carriage.SpawnFire(Vector3.zero, FireType.Small);

        _carriage.AcceptDamage(10.0f, false, Carriage.defaultGridOffset, null);

        List<Fire> fires = Singleton<FireManager>.instance.Entities(_carriage.Id);
        Fire fire = fires[0];
        Cell cell = _carriage.GetCellForPos(fire.Position);

        //делаем людей!
        Character mechanic = TestHelper.CreateAllyCharacter("fireMan", 5, 50, 5, 10);

        mechanic.Behavior = ECharacterBehavior.HoldHosition;
        // The mechanic is placed one column before the fire's cell, in the same row, which is
        // within reach as the next assert checks.
        Train.userTrain.SpawnCharacter(mechanic, cell.column - 1, cell.row, _carriage);

        Assert.IsTrue(mechanic.DistanceTo(cell) <= 1);

        TestHelper.Update(1.0f);

        //пересчитаем дамаг
        float delatHp = fire.Damage * fire.Hp / fire.BaseHp * 1.0f * fire.FireZoneCoeff * mechanic.ExtinguishSkill.FireAcceptCoefficient * mechanic.SurviveSkill.AcceptDamageCoefficient;
        // ost is how far the mechanic's HP lies above the value expected from that loss.
        float ost = mechanic.Hp - (mechanic.BaseHp - delatHp);

        Assert.IsTrue(mechanic.Hp > 0.0f);
        Assert.IsTrue(ost <= 1e-5f);
    }

    /// <summary>
    /// Спавн огня
    /// </summary>
    [Test]
    public void SpawnTest()
    {
        TrainContext trainContext = new TrainContext
        {
            name = "FireTrain"
        };

        Train train = Train.Factory.Instance.CreateModel(trainContext);
        Train.userTrain = train;

        Carriage carriage = TestHelper.CreateCarriage("carriage", 50001.0f, 7, 3, false, false);
        train.AddCarriage(carriage);

        // Grid indexes are column then row, so this is column 6, row 0.
        var fire = carriage.SpawnFire(carriage.Grid[6, 0].Position, FireType.Big);

        // The spawned fire must occupy the cell under its own position.
        Assert.IsTrue(carriage.GetCellForPos(fire.Position).IsOccupied(fire));
    }

    /// <summary>
    /// Спавн огня на закрытом месте
    /// </summary>
    [Test]
    public void SpawnFireInDisabledCellTest()
    {
        CarriageContext context = new CarriageContext
        {
            viewUri = null,
            name = "carriage",
            hp = 100.0f,
            width = 3.0f,
            length = 9.0f,
            armorDensity = 0.4f,
            armorThickness = 100.0f,
            wallEvasion = 0.0f,
            acceptDamageCoeff = 1.0f,
            durability = 0.0f,
            floorCoeff = 1.0f
        };

        List<CellContext> grid = new List<CellContext>();
        // Builds 9 columns by 3 rows, with every cell Disabled, so no cell can hold fire.
        for(int i = 0;i < context.length;i++)
        {
            for(int j = 0;j < context.width;j++)
            {
                grid.Add(new CellContext 
                    { 
                        column = i,
                        row = j,
                        cellType = ECellType.Disabled 
                    }
                );
            }
        }
        
        context.Cells = grid.ToArray();

        Carriage carriage = Carriage.Factory.Instance.CreateModel(context);
        Fire fire = carriage.SpawnFire(carriage.Grid[6, 0].Position, FireType.Big);

        // Spawning must fail completely: no fire is registered, null is returned, and nothing
        // burns within 10 of cell (6, 0).
        Assert.IsTrue(Singleton<FireManager>.instance.Entities().Count == 0);
        Assert.IsTrue(fire == null);
        Assert.IsFalse(carriage.HasFireAround(carriage.Grid[6, 0], 10));
    }

    [Test]
    public void SpawnFireInFixPointTest()
    {
        TrainContext trainContext = new TrainContext
        {
            name = "FireTrain"
        };

        Train train = Train.Factory.Instance.CreateModel(trainContext);
        Train.userTrain = train;

        Carriage carriage = TestHelper.CreateCarriage("carriage", 50001.0f, 7, 3, false, false);
        train.AddCarriage(carriage);

        // A fix point is placed at the carriage position first.
        FixPoint fixPoint = carriage.SpawnFixPoint(carriage.Position, null);
        Assert.IsFalse(fixPoint == null);
        Cell fixPointCell = carriage.GetCellForPos(fixPoint.Position);
        Assert.IsTrue(fixPointCell.IsOccupiedByFixPoint());

        // Cells within 1 of the fix point that are free for fire must not include the fix point's
        // own cell.
        var freeCells = carriage.GetFreeCells(fixPointCell, Cell.IsEnabledForFire, 1);
        foreach(Cell cell in freeCells)
        {
            Assert.IsFalse(cell == fixPointCell);
        }

        // Subtracting (-1, 0, 0) puts the fire one unit along +x from the fix point.
        Fire fire = carriage.SpawnFire(carriage.Position - new Vector3(-1.0f,0.0f,0.0f), FireType.Big);
        Assert.IsFalse(fire == null);
        
        Cell fireCell = carriage.GetCellForPos(fire.Position);
        Assert.IsTrue(fireCell.IsOccupiedByFire());
        
        // After the fire lands, neither the fix point's cell nor the fire's cell may be reported
        // as free.
        freeCells = carriage.GetFreeCells(fixPointCell, Cell.IsEnabledForFire, 1);
        foreach(Cell cell in freeCells)
        {
            Assert.IsFalse(cell == fixPointCell);
            Assert.IsFalse(cell == fireCell);
        }
    }

    [Test]
    public void FireJumpToHeadTest()
    {
        TrainContext trainContext = new TrainContext
        {
            name = "FireTestTrain"
        };

        Train train = Train.Factory.Instance.CreateModel(trainContext);
        Train.userTrain = train;

        Carriage fireJumper = TestHelper.CreateCarriage("carriage", 50001.0f, 7, 3, true, false);
        Carriage burnedCarriage = TestHelper.CreateCarriage("carriage", 50001.0f, 7, 3, false, false);

        train.AddCarriage(fireJumper);
        train.AddCarriage(burnedCarriage);

        // Adding the two carriages in this order must link them with exactly one joint.
        Assert.IsTrue(Train.userTrain.JointsCount == 1);
        Assert.IsTrue(Train.userTrain.CarriagesCount == 2);

        // Fills columns 5 and 6, in all three rows, with big fires, then adds two more on cell (6,
        // 1).
        burnedCarriage.SpawnFire(burnedCarriage.Grid[6, 0].Position, FireType.Big);
        burnedCarriage.SpawnFire(burnedCarriage.Grid[6, 1].Position, FireType.Big);
        burnedCarriage.SpawnFire(burnedCarriage.Grid[6, 2].Position, FireType.Big);

        burnedCarriage.SpawnFire(burnedCarriage.Grid[5, 0].Position, FireType.Big);
        burnedCarriage.SpawnFire(burnedCarriage.Grid[5, 1].Position, FireType.Big);
        burnedCarriage.SpawnFire(burnedCarriage.Grid[5, 2].Position, FireType.Big);

        burnedCarriage.SpawnFire(burnedCarriage.Grid[6, 1].Position, FireType.Big);
        burnedCarriage.SpawnFire(burnedCarriage.Grid[6, 1].Position, FireType.Big);

        TestHelper.Update(5.0f, false, 1.0f);

        Assert.IsTrue(burnedCarriage.Hp > 0.0f);
        Assert.IsTrue(fireJumper.Hp > 0.0f);
        // Fire must have reached the other carriage while both carriages survive.
        Assert.IsTrue(Singleton<FireManager>.instance.Entities(fireJumper.Id).Count > 0);
    }

    [Test]
    public void FireJumpToTailTest()
    {
        TrainContext trainContext = new TrainContext
        {
            name = "FireTestTrain"
        };

        Train train = Train.Factory.Instance.CreateModel(trainContext);
        Train.userTrain = train;

        Carriage firedCarriage = TestHelper.CreateCarriage("carriage", 50001.0f, 7, 3, true, false);
        Carriage fireJumper = TestHelper.CreateCarriage("carriage", 50001.0f, 7, 3, false, false);

        train.AddCarriage(firedCarriage);
        train.AddCarriage(fireJumper);

        Assert.IsTrue(Train.userTrain.JointsCount == 1);
        Assert.IsTrue(Train.userTrain.CarriagesCount == 2);

        // The mirror case: columns 0 and 1 of the first carriage are filled, plus two extra fires
        // on cell (0, 1).
        firedCarriage.SpawnFire(firedCarriage.Grid[1, 0].Position, FireType.Big);
        firedCarriage.SpawnFire(firedCarriage.Grid[1, 1].Position, FireType.Big);
        firedCarriage.SpawnFire(firedCarriage.Grid[1, 2].Position, FireType.Big);

        firedCarriage.SpawnFire(firedCarriage.Grid[0, 0].Position, FireType.Big);
        firedCarriage.SpawnFire(firedCarriage.Grid[0, 1].Position, FireType.Big);
        firedCarriage.SpawnFire(firedCarriage.Grid[0, 2].Position, FireType.Big);

        firedCarriage.SpawnFire(firedCarriage.Grid[0, 1].Position, FireType.Big);
        firedCarriage.SpawnFire(firedCarriage.Grid[0, 1].Position, FireType.Big);

        TestHelper.Update(5.0f, false, 1.0f);

        Assert.IsTrue(fireJumper.Hp > 0.0f);
        Assert.IsTrue(firedCarriage.Hp > 0.0f);
        // Fire must have spread into the second carriage within the five-second update.
        Assert.IsTrue(Singleton<FireManager>.instance.Entities(fireJumper.Id).Count > 0);

    }

	[Test]
	public void OnHoldExtunguishPreconditionGetFireTest()
	{
        Character character = TestHelper.CreateAllyCharacter("Extinguisher", 30, 15, 15, 10);
		
		Train testTrain = TestHelper.CreateTrain(1000.0f, 3, 9, 3, 1);
		Carriage frontCarriage = testTrain.GetCarriage(1);
		testTrain.SpawnCharacter(character, 3, 1, frontCarriage);

		// The fire is spawned one unit ahead of the character, along its direction.
		var fire = frontCarriage.SpawnFire(character.Position + character.Direction, FireType.Big);

		Assert.IsTrue(Singleton<FireManager>.instance.GetCountForParent(frontCarriage.Id) == 1);

		Carriage outNearest;
		// The new fire must be the nearest one to the character, and its carriage must come back
		// through the out parameter.
		Assert.IsTrue(Singleton<FireManager>.instance.GetNearestForPosition(character.Position, out outNearest) == fire);
		Assert.IsTrue(outNearest == frontCarriage);

		var extinguisherGoal = GOAP.OnHoldExtinguishPrecondition.Instantiate(character);
		// With a fire nearby, the goal must have an action to take.
		Assert.IsFalse(extinguisherGoal.NextAction == null);
		// Flagging the fire as removed is enough for the manager to stop counting it. The goal's
		// NextAction is then expected to be null, so it must reflect the current fires each time
		// it is read.
		fire.IsRemoved = true;
		Assert.IsTrue(Singleton<FireManager>.instance.GetCountForParent(frontCarriage.Id) == 0);
		Assert.IsTrue(Singleton<FireManager>.instance.GetNearestForPosition(character.Position, out outNearest) == null);
		Assert.IsTrue(extinguisherGoal.NextAction == null);
	}
}
