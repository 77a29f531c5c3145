/*
 * Tests EnemyDetachHaltCondition for an enemy at Grid[6,1] of carriage 1, checked against joint 0.
 * It is false with the enemy alone and true once an ally stands at the adjacent Grid[5,1]. It is
 * false again after the joint's DetachDuration is set below
 * SpecialModifiersCharacter.Context.enemyDetachTimeToHalt.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class EnemyDetachHaltConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }

    [Test]
    public void EnemyDetachHaltCondition()
    {
        var enemyCharacter = TestHelper.CreateEnemyCharacter();
        int startCarraigeIdx = 1;
        var carriage = Train.userTrain.GetCarriage(startCarraigeIdx);
        var joint = Train.userTrain.GetJoint(0);
        Train.userTrain.SpawnCharacter(enemyCharacter, carriage.Grid[6, 1], startCarraigeIdx);

        var enemyDetachCondition = GOAP.EnemyDetachHaltCondition.Instantiate(enemyCharacter, joint);
        Assert.IsTrue(!enemyDetachCondition.IsSatisfied);
        var allyCharacter = TestHelper.CreateAllyCharacter();
        Train.userTrain.SpawnCharacter(allyCharacter, carriage.Grid[5, 1], startCarraigeIdx);

        Assert.IsTrue(enemyDetachCondition.IsSatisfied);
        // The duration is 0.8 × enemyDetachTimeToHalt; a halt time of 5, for example, gives a
        // duration of 4, and the same instance is then expected to be false.
        joint.DetachDuration = SpecialModifiersCharacter.Context.enemyDetachTimeToHalt * 0.8f;
        Assert.IsTrue(!enemyDetachCondition.IsSatisfied);
    }
}
