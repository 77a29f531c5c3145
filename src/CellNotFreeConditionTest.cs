/*
 * Checks two cell-occupancy rules. CellNotFreeCondition reports a target cell as taken only once
 * another character stands on it. IfCellNotEmptyPrecondition supplies a follow-up action only
 * after the character's own cell is switched to Disabled. SetupTest runs the base setup and builds
 * a train through TestHelper before each test.
 */
using GOAP;
using NUnit.Framework;

[TestFixture]
public class CellNotFreeConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 3);
    }

    [Test]
    public void CellNotFreeCondition()
    {
        var character = TestHelper.CreateAllyCharacter("char1");
        var carriage = Train.userTrain.GetCarriage(1);
        var firstCell = carriage.Grid[1, 1];
        Train.userTrain.SpawnCharacter(character, carriage.Grid[0, 1], carriage);
        // The character stands on Grid[0,1], so firstCell at Grid[1,1] is still unoccupied and the
        // condition is expected to be false.
        var cellNotFreeCondition = GOAP.CellNotFreeCondition.Instantiate(character, firstCell);
        Assert.IsTrue(!cellNotFreeCondition.IsSatisfied);
        var character2 = TestHelper.CreateAllyCharacter("char2");
        // A second character placed on firstCell is the change that should flip the result, and a
        // fresh condition is built for the same character and cell.
        Train.userTrain.SpawnCharacter(character2, firstCell, carriage);
        cellNotFreeCondition = GOAP.CellNotFreeCondition.Instantiate(character, firstCell);
        Assert.IsTrue(cellNotFreeCondition.IsSatisfied);
    }

    [Test]
    public void CellNotFreePrecondition()
    {
        var character = TestHelper.CreateAllyCharacter("char1");
        var firstCell = Train.userTrain.GetCarriage(0).Grid[1, 1];
        Train.userTrain.SpawnCharacter(character, Train.userTrain.GetCarriage(0).Grid[1, 1], 0);
        
        var cellNotFreePrecondition = IfCellNotEmptyPrecondition.Instantiate(character);
        Assert.IsTrue(cellNotFreePrecondition.NextAction == null);
       
        // While only the character itself occupies the cell there is no NextAction; disabling the
        // cell is what makes the precondition supply one.
        firstCell.cellType = ECellType.Disabled;
        cellNotFreePrecondition = IfCellNotEmptyPrecondition.Instantiate(character);
        Assert.IsTrue(cellNotFreePrecondition.NextAction != null);
    }
}
