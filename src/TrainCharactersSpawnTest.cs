/*
 * Checks where Train.SpawnCharacter places ally characters. Each test starts from a new user train
 * whose carriage 0 has an ally spawn point at Grid[1,1], and some tests mark more grid cells as
 * spawn points. A character's ParentId is resolved through CarriageManager to find its carriage,
 * and GetCellForPos maps its position back to a cell. The asserts fix the order in which free
 * spawn points are taken, and that one character object is spawned only once.
 */
using NUnit.Framework;


[TestFixture]
internal class TrainCharactersSpawnTest : BaseTest
{
    public TrainCharactersSpawnTest()
    {
    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(100, 5, 3, 3, 1);
    }

    [Test]
    public void SimpleSpawn()
    {
        var character1 = TestHelper.CreateAllyCharacter("Clone1", 30, 15, 15, 10);
        var train = Train.userTrain;
        train.SpawnCharacter(character1);

        var carriage = CarriageManager.instance.GetById(character1.ParentId);
        // Grid[1,1] of the carriage found through ParentId is a spawn point, and the character's
        // position maps back to exactly that cell.
        var cell = carriage.Grid[1, 1];
        Assert.IsTrue(cell.IsAllySpawnPoint);
        var retreiveCell = carriage.GetCellForPos(character1.Position);
        Assert.AreEqual(cell, retreiveCell);
    }

    [Test]
    public void ThreeCharactersInOneCarriageSpawn()
    {
        var character2 = TestHelper.CreateAllyCharacter("Clone2", 30, 15, 15, 10);

        var carriage = Train.userTrain.GetCarriage(0);
        var cell1 = carriage.Grid[1, 1];
        Assert.IsTrue(cell1.IsAllySpawnPoint);
        var cell2 = carriage.Grid[1, 2];
        // Setting cellType marks extra spawn points on the carriage's own grid. SetupTest builds a
        // new train before the next test, so the change does not carry over.
        cell2.cellType = ECellType.AllySpawnPoint;
        Assert.IsTrue(cell2.IsAllySpawnPoint);
        var cell3 = carriage.Grid[1, 0];
        cell3.cellType = ECellType.AllySpawnPoint;
        Assert.IsTrue(cell3.IsAllySpawnPoint);

        var train = Train.userTrain;
        train.SpawnCharacter(character2);
        var carriage2 = CarriageManager.instance.GetById(character2.ParentId);
        Assert.AreEqual(carriage, carriage2);
        var retreiveCell = carriage2.GetCellForPos(character2.Position);
        // Taken together, the three checks pass only when the spawn points are used in the order
        // Grid[1,0], Grid[1,1], Grid[1,2]. The second character must land on cell1 or cell2 and
        // the third on cell2, which leaves cell3 for the first.
        Assert.IsTrue(retreiveCell == cell1 || retreiveCell == cell2 || retreiveCell == cell3);

        var character3 = TestHelper.CreateAllyCharacter("Clone3", 30, 15, 15, 10);
        train.SpawnCharacter(character3);
        carriage2 = CarriageManager.instance.GetById(character3.ParentId);
        Assert.AreEqual(carriage, carriage2);
        var retreiveCell2 = carriage2.GetCellForPos(character3.Position);
        Assert.IsTrue(retreiveCell != retreiveCell2 &&
                      (retreiveCell2 == cell1 || retreiveCell2 == cell2));

        var character4 = TestHelper.CreateAllyCharacter("Clone3", 30, 15, 15, 10);
        train.SpawnCharacter(character4);
        carriage2 = CarriageManager.instance.GetById(character4.ParentId);
        Assert.AreEqual(carriage, carriage2);
        var retreiveCell3 = carriage2.GetCellForPos(character4.Position);
        Assert.IsTrue(retreiveCell != retreiveCell3 &&
                      retreiveCell2 != retreiveCell3 &&
                      retreiveCell3 == cell2);
    }

    [Test]
    public void ThreeCharactersInTwoCarriagesSpawn()
    {
        var character2 = TestHelper.CreateAllyCharacter("Clone4", 30, 15, 15, 10);

        var carriage1 = Train.userTrain.GetCarriage(0);
        var cell1 = carriage1.Grid[1, 1];
        Assert.IsTrue(cell1.IsAllySpawnPoint);


        var carriage2 = Train.userTrain.GetCarriage(1);
        var cell2 = carriage2.Grid[1, 1];
        // Setting cellType to 0 makes Grid[1,1] of carriage index 1 a non-spawn cell, so that
        // carriage offers the two cells marked below.
        cell2.cellType = 0;
        Assert.IsTrue(!cell2.IsAllySpawnPoint);


        var cell3 = carriage2.Grid[1, 2];
        cell3.cellType = ECellType.AllySpawnPoint;
        Assert.IsTrue(cell3.IsAllySpawnPoint);
        var cell4 = carriage2.Grid[1, 0];
        cell4.cellType = ECellType.AllySpawnPoint;
        Assert.IsTrue(cell4.IsAllySpawnPoint);

        var train = Train.userTrain;
        train.SpawnCharacter(character2);
        var carriage = CarriageManager.instance.GetById(character2.ParentId);
        Assert.AreEqual(carriage1, carriage);
        var retreiveCell = carriage.GetCellForPos(character2.Position);
        Assert.IsTrue(retreiveCell == cell1 || retreiveCell == cell3 || retreiveCell == cell4);


        var character3 = TestHelper.CreateAllyCharacter("Clone5", 30, 15, 15, 10);
        train.SpawnCharacter(character3);
        carriage = CarriageManager.instance.GetById(character3.ParentId);
        // Once carriage 0's spawn point is taken, the next characters are expected in carriage
        // index 1. As in the single-carriage test, the checks pass only if they take Grid[1,0]
        // first and then Grid[1,2].
        Assert.AreEqual(carriage2, carriage);
        var retreiveCell2 = carriage.GetCellForPos(character3.Position);
        Assert.IsTrue(retreiveCell != retreiveCell2 &&
                      (retreiveCell2 == cell3 || retreiveCell2 == cell4));

        var character4 = TestHelper.CreateAllyCharacter("Clone6", 30, 15, 15, 10);
        train.SpawnCharacter(character4);
        carriage = CarriageManager.instance.GetById(character4.ParentId);
        Assert.AreEqual(carriage2, carriage);
        var retreiveCell3 = carriage.GetCellForPos(character4.Position);
        Assert.IsTrue(retreiveCell != retreiveCell3 &&
                      retreiveCell2 != retreiveCell3 &&
                      retreiveCell3 == cell3);
    }


    [Test]
    public void SpawnTheSameCharacterTwice()
    {
        var character1 = TestHelper.CreateAllyCharacter("Clone7", 30, 15, 15, 10);
        var train = Train.userTrain;
        // SpawnCharacter returns true for a new character and false when the same object is
        // spawned again.
        Assert.IsTrue(train.SpawnCharacter(character1));
        Assert.IsTrue(!train.SpawnCharacter(character1));
    }
}
