/*
 * NUnit tests that drag a station carriage into the player's train with
 * TrainDragVisitor.InsertCarriageInTrain. They check the train's carriage count, its locomotive
 * and tender, how many values the CarriageSlider holds, and which carriage each onboard character
 * belongs to. Before each test, SetupTest builds a fresh train of locomotive, tender and cargo,
 * plus a slider offering a new locomotive and a new cargo, and makes that train Train.userTrain.
 * Each test asserts its starting state, performs the insert, then asserts the result. The
 * character tests spawn ten characters into carriage index 0 and ten into index 1, and count them
 * with GetCharacterCountInTrain before and after the swap.
 */
using System.Collections.Generic;
using UnityEngine;
using NUnit.Framework;

[TestFixture]
public class ConstructorChangeCarriageTests : BaseTest
{
    /// <summary>
    /// Rebuilt by SetupTest for every test and assigned to Train.userTrain, so no train state
    /// carries over between tests.
    /// </summary>
    private Train _train;

    private Carriage _originLocomotive;
    private Carriage _originTender;
    private Carriage _cargo;

    private StationCarriageController _newCargoController;
    private StationCarriageController _newLocomotiveController;

    //new carriages redacting
    private Carriage _newLocomotive;
    private Carriage _newTender;
    private Carriage _newCargo;

    /// <summary>
    /// Running counter for SetNewUID. UID += 1 yields the incremented value, so the six carriages
    /// get ids 1 through 6 in creation order.
    /// </summary>
    private int UID;

    /// <summary>
    /// Wraps the slider as the source of dragged carriages; _trainProvider wraps the train as the
    /// destination.
    /// </summary>
    private ICallbackProvider _ownershipProvider;
    private CarriageSlider _carriageSlider;
    private ICallbackProvider _trainProvider;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        // A freshly initialized SaveGameData is loaded into a Player before any carriage is built.
        SaveGameData loadedSaveGameData = new SaveGameData();
        loadedSaveGameData.Init();

        Player copyPlayer = new Player();
        copyPlayer.Load(loadedSaveGameData);

        UID = 0;
        //TRAIN init
        _train = new Train();
        _originLocomotive = TestHelper.CreateCarriage("origin locomotive", 500, 7, 3, true, false);
        _originLocomotive.ApplyModifiers(new CarriageData());
        _originLocomotive.SetNewUID(UID += 1);

        _originTender = TestHelper.CreateCarriage("origin tender", 500, 7, 3, false, true);
        _originTender.ApplyModifiers(new CarriageData());
        _originTender.SetNewUID(UID += 1);

        _cargo = TestHelper.CreateCarriage("cargo", 500, 7, 3, false, false);
        _cargo.ApplyModifiers(new CarriageData());
        _cargo.SetNewUID(UID += 1);

        _newCargo = TestHelper.CreateCarriage("new cargo", 500, 7, 3, false, false);
        _newCargo.ApplyModifiers(new CarriageData());
        _newCargo.SetNewUID(UID += 1);
        _newCargoController = new StationCarriageController();
        _newCargoController.InitWithModel(_newCargo);

        _newLocomotive = TestHelper.CreateCarriage("new locomotive", 500, 7, 3, true, false);
        _newLocomotive.ApplyModifiers(new CarriageData());
        _newLocomotive.SetNewUID(UID += 1);
        _newLocomotiveController = new StationCarriageController();
        _newLocomotiveController.InitWithModel(_newLocomotive);

        _newTender = TestHelper.CreateCarriage("new tender", 500, 7, 3, false, true);
        _newTender.ApplyModifiers(new CarriageData());
        _newTender.SetNewUID(UID += 1);

        // Each locomotive carries its tender through ContainableCarriage. The locomotive-swap
        // tests expect that tender to arrive together with the locomotive.
        _newLocomotive.ContainableCarriage = _newTender;
        _originLocomotive.ContainableCarriage = _originTender;

        _newLocomotive.ContainableCarriage = _newTender;
        _originLocomotive.ContainableCarriage = _originTender;

        //train construct
        _train.AddCarriage(_originLocomotive);
        _train.AddCarriage(_originTender);
        _train.AddCarriage(_cargo);

        //Carriagelider init
        CarriageSliderContext sliderContext = new CarriageSliderContext();
        // Five points: the center at x 0, nearest back and forward at -5 and 5, and far back and
        // forward at -20 and 20.
        sliderContext.sliderPoints = new SliderPoint[5];

        sliderContext.sliderPoints[0].pointType = ESliderPointType.Central;
        sliderContext.sliderPoints[0].pointPosition = new Vector3(0, 0, 0);

        sliderContext.sliderPoints[1].pointType = ESliderPointType.NearestBack;
        sliderContext.sliderPoints[1].pointPosition = new Vector3(-5, 0, 0);

        sliderContext.sliderPoints[2].pointType = ESliderPointType.NearestForward;
        sliderContext.sliderPoints[2].pointPosition = new Vector3(5, 0, 0);

        sliderContext.sliderPoints[3].pointType = ESliderPointType.FarBack;
        sliderContext.sliderPoints[3].pointPosition = new Vector3(-20, 0, 0);

        sliderContext.sliderPoints[4].pointType = ESliderPointType.FarForward;
        sliderContext.sliderPoints[4].pointPosition = new Vector3(20, 0, 0);

        _carriageSlider = CarriageSlider.Factory.Instance.CreateModel(sliderContext);


        // The new locomotive goes first and the new cargo last, so the slider starts with
        // ValuesCount 2.
        var candidates = new System.Collections.Generic.LinkedList<Carriage>();
        candidates.AddFirst(_newLocomotive);
        candidates.AddLast(_newCargo);

        _carriageSlider.Init(candidates);


        _ownershipProvider = new OwnershipCallbackProvider(_carriageSlider);
        _trainProvider = new TrainCallbackProvider(_train);

        Train.userTrain = _train;
    }

    [Test]
    public void ChangeCarriageWithoutCharacters()
    {
        // The drop point lies one unit beyond -Length on x; with a Length of 12, for example, the
        // drop is at x -13.
        Vector3 dragPosition = new Vector3(-_train.Length - 1, 0, 0);

        //check start conditions
        Assert.IsTrue(_train.CarriagesCount == 3);
        Assert.IsTrue(_carriageSlider.ValuesCount == 2);

        TrainDragVisitor.InsertCarriageInTrain(_train, _trainProvider, _ownershipProvider, _newCargoController, dragPosition);
        // Does the slider side of the drag by hand. Removing the inserted cargo here is what takes
        // ValuesCount from 2 to 1.
        _carriageSlider.RemoveEntity(_newCargoController.Model);
        //check there is +1 carriage and -1 slider value
        Assert.IsTrue(_train.CarriagesCount == 4);
        Assert.IsTrue(_carriageSlider.ValuesCount == 1);
    }


    [Test]
    public void ChangeLocomotiveWithoutCharacters()
    {
        Vector3 dragPosition = new Vector3(-_train.Length - 1, 0, 0);

        //check start conditions
        Assert.IsTrue(_train.CarriagesCount == 3);
        Assert.IsTrue(_carriageSlider.ValuesCount == 2);

        Assert.IsTrue(_train.Locomotive == _originLocomotive);
        Assert.IsTrue(_train.TenderCarriage == _originTender);

        TrainDragVisitor.InsertCarriageInTrain(_train, _trainProvider, _ownershipProvider, _newLocomotiveController, dragPosition);
        _carriageSlider.RemoveEntity(_newCargoController.Model);
        //check there is the same carriage amount, but dif locomotives            
        Assert.IsTrue(_train.CarriagesCount == 3);
        Assert.IsTrue(_carriageSlider.ValuesCount == 2);

        Assert.IsTrue(_train.Locomotive == _newLocomotive);
        Assert.IsTrue(_train.TenderCarriage == _newTender);

    }

    //check locomotive and tender swith in with data transfer        
    [Test]
    public void ChangeLocomotiveWitCharacters()
    {
        //fill holders with characters
        Character[] cargoWorkers = new Character[10];
        Character[] locomotiveWorkers = new Character[10];

        // Ten characters go into index 0 and ten into index 1, with both sets named character_0 to
        // character_9. The Assert on SpawnCharacter fails the test if a carriage runs out of empty
        // cells.
        for (int i = 0; i < cargoWorkers.Length; i++)
        {
            cargoWorkers[i] = TestHelper.CreateAllyCharacter("character_" + i, 30, 15, 15, 10);
            Cell cellToSpawn = _train.Locomotive.Grid.GetRandomEmtpyCell();
            Assert.IsTrue(_train.SpawnCharacter(cargoWorkers[i], cellToSpawn, 0));

        }

        for (int i = 0; i < locomotiveWorkers.Length; i++)
        {
            locomotiveWorkers[i] = TestHelper.CreateAllyCharacter("character_" + i, 30, 15, 15, 10);
            Cell cellToSpawn = _train.TenderCarriage.Grid.GetRandomEmtpyCell();

            Assert.IsTrue(_train.SpawnCharacter(locomotiveWorkers[i], cellToSpawn, 1));
        }

        Vector3 dragPosition = new Vector3(-_train.Length - 1, 0, 0);

        //check start conditions
        Assert.IsTrue(_train.CarriagesCount == 3);
        Assert.IsTrue(_carriageSlider.ValuesCount == 2);

        Assert.IsTrue(_train.Locomotive == _originLocomotive);
        Assert.IsTrue(_train.TenderCarriage == _originTender);

        int characterCount = GetCharacterCountInTrain();
        Assert.IsTrue(characterCount == cargoWorkers.Length + locomotiveWorkers.Length);

        TrainDragVisitor.InsertCarriageInTrain(_train, _trainProvider, _ownershipProvider, _newLocomotiveController, dragPosition);
        _carriageSlider.RemoveEntity(_newCargoController.Model);

        //check that characters have new parent ID
        for (int i = 0; i < cargoWorkers.Length; i++)
        {
            // Characters move with their slot. Those spawned at index 0 must now belong to the new
            // locomotive and those at index 1 to the new tender, and the total count must not
            // change.
            Assert.IsTrue(cargoWorkers[i].ParentId == _newLocomotive.Id);
        }

        for (int i = 0; i < locomotiveWorkers.Length; i++)
        {
            Assert.IsTrue(locomotiveWorkers[i].ParentId == _newTender.Id);
        }

        characterCount = GetCharacterCountInTrain();
        Assert.IsTrue(characterCount == cargoWorkers.Length + locomotiveWorkers.Length);

        //check there is the same carriage amount, but dif locomotives            
        Assert.IsTrue(_train.CarriagesCount == 3);
        Assert.IsTrue(_carriageSlider.ValuesCount == 2);

        Assert.IsTrue(_train.Locomotive == _newLocomotive);
        Assert.IsTrue(_train.TenderCarriage == _newTender);
    }

    //check locomotive and tender are missing at new train
    [Test]
    public void ChangeLocomotiveWitCharactersAdvanced()
    {
        //Remove locomotive from _carriageSlider
        _carriageSlider.RemoveEntity(_newLocomotive);

        //Create new SuperDuper locomotive without TenderCarriage
        var superDuperLocomotive = TestHelper.CreateCarriage("SuperDuper", 1500, 4, 3, true, true);
        // Unlike the other locomotives and tenders, this carriage has both of its last two
        // creation flags set to true and no ContainableCarriage, so no tender comes with it.
        superDuperLocomotive.ApplyModifiers(new CarriageData());

        var superDuperLocomotiveController = new StationCarriageController();
        superDuperLocomotiveController.InitWithModel(superDuperLocomotive);

        // The slider dropped from 2 values to 1 when the new locomotive was removed above. Adding
        // this one at position 0 brings it back to 2.
        _ownershipProvider.AddAtPosition(superDuperLocomotiveController.Model, 0);

        //fill holders with characters
        Character[] cargoWorkers = new Character[10];
        Character[] locomotiveWorkers = new Character[10];

        for (int i = 0; i < cargoWorkers.Length; i++)
        {
            cargoWorkers[i] = TestHelper.CreateAllyCharacter("character_" + i, 30, 15, 15, 10);
            Cell cellToSpawn = _train.Locomotive.Grid.GetRandomEmtpyCell();
            Assert.IsTrue(_train.SpawnCharacter(cargoWorkers[i], cellToSpawn, 0));
        }

        for (int i = 0; i < locomotiveWorkers.Length; i++)
        {
            locomotiveWorkers[i] = TestHelper.CreateAllyCharacter("character_" + i, 30, 15, 15, 10);
            Cell cellToSpawn = _train.TenderCarriage.Grid.GetRandomEmtpyCell();

            Assert.IsTrue(_train.SpawnCharacter(locomotiveWorkers[i], cellToSpawn, 1));
        }

        Vector3 dragPosition = new Vector3(-_train.Length - 1, 0, 0);

        //check start conditions
        Assert.IsTrue(_train.CarriagesCount == 3);
        Assert.IsTrue(_carriageSlider.ValuesCount == 2);

        Assert.IsTrue(_train.Locomotive == _originLocomotive);
        Assert.IsTrue(_train.TenderCarriage == _originTender);

        int characterCount = GetCharacterCountInTrain();
        Assert.IsTrue(characterCount == cargoWorkers.Length + locomotiveWorkers.Length);

        //Replace locomotive
        TrainDragVisitor.InsertCarriageInTrain(_train, _trainProvider, _ownershipProvider, superDuperLocomotiveController, dragPosition);

        //Check that characters were moved respectively
        for (int i = 0; i < cargoWorkers.Length; i++)
        {
            Assert.IsTrue(cargoWorkers[i].ParentId == superDuperLocomotiveController.Model.Id);
        }

        // With no tender on the new locomotive, the index-1 characters are expected on whichever
        // carriage sits at index 1 after the insert.
        Carriage newCarriage = _train.GetCarriage(1);
        for (int i = 0; i < locomotiveWorkers.Length; i++)
        {
            Assert.IsTrue(locomotiveWorkers[i].ParentId == newCarriage.Id);
        }

        characterCount = GetCharacterCountInTrain();
        Assert.IsTrue(characterCount == cargoWorkers.Length + locomotiveWorkers.Length);

        //check there is the same carriage amount, but dif locomotives            
        Assert.IsTrue(_train.CarriagesCount == 2);
        Assert.IsTrue(_carriageSlider.ValuesCount == 2);

        Assert.IsTrue(_train.Locomotive == superDuperLocomotiveController.Model);
        Assert.IsTrue(_train.TenderCarriage == null);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
    }

    /// <summary>
    /// Counts every non-null character in the CharacterManager that is connected to a carriage, so
    /// characters standing on station grids are not included.
    /// </summary>
    private int GetCharacterCountInTrain()
    {
        int result = 0;
        List<Character> characters = Singleton<CharacterManager>.instance.Entities();

        for (int i = 0; i < characters.Count; i++)
        {
            Character ch = characters[i];
            if (ch == null)
            {
                // may happen in tests
                continue;
            }
            if (!ch.IsConnectedToCarriage)
            {
                continue;
            }

            result++;
        }

        return result;
    }
}
