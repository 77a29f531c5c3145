/*
 * Tests two distance checks between a pair of ally characters. DistanceCondition becomes true once
 * the world distance exceeds maxDistance. CellDistanceCondition's expected results follow the grid
 * coordinates passed to TestHelper.MoveCharacterTo. Each step moves the second character, asserts
 * that the move succeeded, then builds a new condition instance and checks it.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class DistanceConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }
    [Test]
    public void DistanceCondition_Test()
    {
        var firstCharacter = TestHelper.CreateAllyCharacter("char1");
        Train.userTrain.SpawnCharacter(firstCharacter);
        var secondCharacter = TestHelper.CreateAllyCharacter("char2");
        Train.userTrain.SpawnCharacter(secondCharacter);
        // This value is both the threshold for the raw DistanceTo asserts and the condition's
        // limit, so each setup is confirmed before the condition is judged.
        float maxDistance = 1;
        Assert.IsTrue(TestHelper.MoveCharacterTo(secondCharacter, 3, 0, 100));
        Assert.IsTrue(firstCharacter.DistanceTo(secondCharacter) <= maxDistance);
        var distanceCondition = DistanceCondition.Instantiate(firstCharacter, secondCharacter, maxDistance);
        // Within maxDistance the condition is false. After the move to (2, 0) the distance is
        // asserted to be above the limit and the condition turns true, so it is satisfied only
        // when the distance exceeds maxDistance.
        Assert.IsTrue(!distanceCondition.IsSatisfied);
        Assert.IsTrue(TestHelper.MoveCharacterTo(secondCharacter, 2, 0, 50));
        Assert.IsTrue(firstCharacter.DistanceTo(secondCharacter) > maxDistance);
        distanceCondition = DistanceCondition.Instantiate(firstCharacter, secondCharacter, maxDistance);
        Assert.IsTrue(distanceCondition.IsSatisfied);
    }

    [Test]
    public void CellDistanceConditionTest()
    {
        var firstCharacter = TestHelper.CreateAllyCharacter("char1");
        Train.userTrain.SpawnCharacter(firstCharacter, 0, 0, 0);
        var secondCharacter = TestHelper.CreateAllyCharacter("char2");
        Train.userTrain.SpawnCharacter(secondCharacter, 1, 0, 0);

        // The satisfied cases track the first argument of MoveCharacterTo. With maxDistance 1 it
        // turns true only at 2 (2 > 1), and with maxDistance 2 only at 3 (3 > 2). Changing only
        // the second argument, as in (1, 1) or (2, 2), leaves it false.
        var maxDistance = 1;
        var cellDistanceCondition = CellDistanceCondition.Instantiate(firstCharacter, secondCharacter, maxDistance);
        Assert.IsTrue(!cellDistanceCondition.IsSatisfied);
        Assert.IsTrue(TestHelper.MoveCharacterTo(secondCharacter, 1, 1, 50));

        cellDistanceCondition = CellDistanceCondition.Instantiate(firstCharacter, secondCharacter, maxDistance);
        Assert.IsTrue(!cellDistanceCondition.IsSatisfied);
        Assert.IsTrue(TestHelper.MoveCharacterTo(secondCharacter, 2, 1, 50));

        cellDistanceCondition = CellDistanceCondition.Instantiate(firstCharacter, secondCharacter, maxDistance);
        Assert.IsTrue(cellDistanceCondition.IsSatisfied);

        // Raising the limit while the second character stays at (2, 1) makes the same position
        // unsatisfied again, so the result depends on maxDistance and not only on position.
        maxDistance = 2;

        cellDistanceCondition = CellDistanceCondition.Instantiate(firstCharacter, secondCharacter, maxDistance);
        Assert.IsTrue(!cellDistanceCondition.IsSatisfied);
        Assert.IsTrue(TestHelper.MoveCharacterTo(secondCharacter, 2, 2, 50));

        cellDistanceCondition = CellDistanceCondition.Instantiate(firstCharacter, secondCharacter, maxDistance);
        Assert.IsTrue(!cellDistanceCondition.IsSatisfied);
        Assert.IsTrue(TestHelper.MoveCharacterTo(secondCharacter, 3, 2, 50));

        cellDistanceCondition = CellDistanceCondition.Instantiate(firstCharacter, secondCharacter, maxDistance);
        Assert.IsTrue(cellDistanceCondition.IsSatisfied);
    }

}
