/*
 * Verifies that DetachCondition on the train's first joint is false right after a character is
 * spawned, both for an ally in carriage 0 and for an enemy in carriage 1.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class DetachConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }


    /// <summary>
    /// Spawns the character at Grid[row, col] of the given carriage, builds the condition against
    /// joint 0 and expects it to be unsatisfied immediately.
    /// </summary>
    private void DetachCondition(Character inCharacter, int row, int col, int carriageIdx)
    {
        var carriage = Train.userTrain.GetCarriage(carriageIdx);
        Train.userTrain.SpawnCharacter(inCharacter, carriage.Grid[row, col], carriageIdx);
        var detachCondition = GOAP.DetachCondition.Instantiate(inCharacter, Train.userTrain.GetJoint(0));
        Assert.IsTrue(!detachCondition.IsSatisfied);
    }

    [Test]
    public void AllyDetachCondition()
    {
        DetachCondition(TestHelper.CreateAllyCharacter(), 0, 1, 0);
    }

    [Test]
    public void EnemyDetachCondition()
    {
        DetachCondition(TestHelper.CreateEnemyCharacter(), 6, 1, 1);
    }

}
