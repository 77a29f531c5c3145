/*
 * Tests how an ally character moves coal: filling its cargo from the tender, emptying it into the
 * firebox, and how many workers the tender accepts. Before each test, SetupTest builds a user
 * train and spawns one character with Default behavior, so every test starts with an empty cargo.
 * The load methods take a time budget and return the part they could not use. The tests check both
 * the cargo mass and that leftover.
 */
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class TenderSupportTest : BaseTest
{
    /// <summary>
    /// The one character the tests act on; SetupTest replaces it before each test.
    /// </summary>
    private Character _characters;
    public TenderSupportTest()
    {
    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(100, 5, 3, 3, 2);
        _characters = TestHelper.CreateAllyCharacter("Clone1", 30, 15, 15, 10);
        Train.userTrain.SpawnCharacter(_characters);
        _characters.Behavior = ECharacterBehavior.Default;
    }

    [Test]
    public void LoadCoal()
    {
        // testTime is how long an empty cargo takes to fill; e.g. a capacity of 20 at 4 per second
        // gives 5 s. Half of it fills half the cargo with nothing left over. 0.6 of it needs only
        // the remaining 0.5 and returns 0.1 × testTime unused. Once the cargo is full, the whole
        // 10× budget comes back.
        var testTime = _characters.MaxCargoMass / _characters.CoalCollectFromTenderSpeed;

        Assert.AreEqual(_characters.CargoMass, 0);
        Assert.AreEqual(_characters.CollectFromTender(testTime * 0.5f), 0);
        Assert.AreEqual(_characters.CargoMass, _characters.MaxCargoMass * 0.5f);
        Assert.AreEqual(_characters.CollectFromTender(testTime * 0.6f), 0.1f * testTime);
        Assert.AreEqual(_characters.CargoMass, _characters.MaxCargoMass);
        Assert.AreEqual(_characters.CollectFromTender(testTime * 10f), testTime * 10f);
        Assert.AreEqual(_characters.CargoMass, _characters.MaxCargoMass);
    }

    public void LoadCoalFrom2Tenders()
    {
        var testTime = _characters.MaxCargoMass / _characters.CoalCollectFromTenderSpeed;
        var tenderCoal = Train.userTrain.Tender.CoalMass;
        Train.userTrain.Tender.CoalMass = _characters.MaxCargoMass * 0.5f;

        Assert.AreEqual(_characters.CargoMass, 0);
        Assert.AreEqual(_characters.CollectFromTender(testTime), 0);
        Assert.AreEqual(tenderCoal - _characters.MaxCargoMass * 0.5f, Train.userTrain.Tender.CoalMass);
    }

    [Test]
    public void LoadToFirebox()
    {
        // testTime2 is the time to empty a full cargo into the firebox. 0.4 of it leaves 60% of
        // the cargo. A full testTime2 then needs only 0.6, returns 0.4 × testTime2 and leaves the
        // cargo at zero.
        var testTime = _characters.MaxCargoMass / _characters.CoalCollectFromTenderSpeed;
        var testTime2 = _characters.MaxCargoMass / _characters.LoadToFireboxSpeed;

        Assert.AreEqual(_characters.CargoMass, 0);
        Assert.AreEqual(_characters.CollectFromTender(testTime), 0);
        Assert.AreEqual(_characters.LoadToFirebox(testTime2 * 0.4f), 0);
        Assert.AreEqual(_characters.CargoMass, _characters.MaxCargoMass * 0.6f);

        Assert.AreEqual(_characters.LoadToFirebox(testTime2), testTime2 * 0.4f);
        Assert.AreEqual(_characters.CargoMass, 0);
    }

    [Test]
    public void MaxTenderCrewTest()
    {
        // Rebuilds the train with a tender whose MaxCrewSize is 1, then spawns two workers set to
        // TenderSupport so that they compete for that single place.
        TestHelper.CreateTrain(100, 5, 8, 3, 1);
        var character1 = TestHelper.CreateAllyCharacter("Worker1", 30, 15, 15, 10);
        var character2 = TestHelper.CreateAllyCharacter("Worker2", 30, 15, 15, 10);
        Train.userTrain.SpawnCharacter(character1, 0, 0);
        character1.Behavior = ECharacterBehavior.TenderSupport;
        character2.Behavior = ECharacterBehavior.TenderSupport;
        Train.userTrain.SpawnCharacter(character2, 0, 1);
        Assert.IsTrue(Train.userTrain.Locomotive.Tender.MaxCrewSize == 1);
        Assert.IsTrue(Train.userTrain.Locomotive.Tender.CoalMass > 0);
        var engine = Train.userTrain.Locomotive.Engine;
        engine.CoalMassInFurnace = engine.CoalMassInFurnaceMax / 2;
        engine.SetPower(0.8f);
        var pos = Train.userTrain.GetCarriage(0).GetCellForPos(character1.Position);
        Carriage tenderCarriage;
        var tenderCell = Train.userTrain.GetCell(ECellType.TenderPoint, out tenderCarriage);
        // The first worker does not start on the tender point, so it has to reach it during the
        // one-second update.
        Assert.IsTrue(tenderCell != pos);
        UpdateTrain(1f);
        TestHelper.Update(1f);
        // After one second the single place is taken: the first worker holds CollectFromTender
        // while the second, left without a place, plans Idle.
        Assert.IsTrue(Train.userTrain.Locomotive.Tender.MaxCrewSize ==
                      Train.userTrain.Locomotive.Tender.CrewSize);
        Assert.IsTrue(Planner.instance.UnitHasAction(character1, typeof(CollectFromTender)));
        Assert.IsTrue(Planner.instance.UnitHasAction(character2, typeof(Idle)));
        Assert.IsTrue(Planner.instance.UnitHasAction(character2, typeof(Idle)));
    }


    /// <summary>
    /// Advances the engine and then the train in 0.02 s ticks. The counter is compared with the
    /// float dt / 0.02, so a fractional count such as 2.5 runs 3 ticks. No coal is added here.
    /// </summary>
    private void UpdateTrain(float dt)
    {
        float ticks = dt / 0.02f;
        for (int i = 0; i < ticks; i++)
        {
            Train.userTrain.Locomotive.Engine.Update(0.02f);
            Train.userTrain.Update(0.02f);
        }
    }
}
