/*
 * Checks that EnemyAroundCondition becomes true when an enemy is spawned next to an ally in
 * carriage 1.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class EnemyAroundConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }
    [Test]
    public void EnemyAroundCondition()
    {
        int startCarriageIdx = 1;
        var startCarriage = Train.userTrain.GetCarriage(startCarriageIdx);

        var character = TestHelper.CreateAllyCharacter();
        Train.userTrain.SpawnCharacter(character, startCarriage.Grid[0, 1], startCarriageIdx);

        var enemyAroundCondition = GOAP.EnemyAroundCondition.Instantiate(character);
        Assert.IsTrue(!enemyAroundCondition.IsSatisfied);
        var enemy2 = TestHelper.CreateEnemyCharacter();
        // The enemy goes to Grid[1,1], beside the ally at Grid[0,1]. The same instance is asserted
        // again without being rebuilt, so IsSatisfied is evaluated on every read.
        Train.userTrain.SpawnCharacter(enemy2, startCarriage.Grid[1, 1], startCarriageIdx);
        Assert.IsTrue(enemyAroundCondition.IsSatisfied);
    }

}
