/*
 * Tests NoEmptyCellCondition for an ally at Grid[2,1] of carriage 0: false while nearby cells are
 * free, true after every one of them is filled.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class NoEmptyCellConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }

    [Test]
    public void NoEmptyCellCondition()
    {
        var character = TestHelper.CreateAllyCharacter();
        var carriage = Train.userTrain.GetCarriage(0);
        var carriageCell = carriage.Grid[2, 1];
        Train.userTrain.SpawnCharacter(character, carriageCell, 0);

        var noEmptyCell = GOAP.NoEmptyCellCondition.Instantiate(character, carriage, carriageCell);
        Assert.IsTrue(!noEmptyCell.IsSatisfied);

        // Cell.IsOccupiedByCharacter is passed as the occupancy test, with 1 as the last argument
        // to match the 1 the condition passes to HasEmptyCell. Each returned cell is then occupied
        // by a fire.
        var freeCells = carriage.GetFreeCells(carriageCell, Cell.IsOccupiedByCharacter, 1);

        foreach (var freeCell in freeCells)
        {
            freeCell.Occupy(TestHelper.CreateFire(10f));
        }
        Assert.IsTrue(noEmptyCell.IsSatisfied);
    }


}
