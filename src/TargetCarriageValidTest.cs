/*
 * Checks that TargetCarriageValid turns true for carriage 2 once an enemy captures the moving
 * train, meaning the user train no longer reports that carriage as its own.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class TargetCarriageValidTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }

    [Test]
    public void TargetCarriageValid()
    {
        var carriage = Train.userTrain.GetCarriage(2);
        var carriageValidCondition = GOAP.TargetCarriageValid.Instantiate(carriage);
        Assert.IsTrue(!carriageValidCondition.IsSatisfied);
        // Engine power is set, the furnace is filled to its maximum and the simulation is
        // advanced, so the train is moving with speed above 0.1 before the capture.
        Train.userTrain.Locomotive.Engine.SetInstantaneousPower(0.5f);
        Train.userTrain.Locomotive.Engine.CoalMassInFurnace = Train.userTrain.Locomotive.Engine.CoalMassInFurnaceMax;
        TestHelper.Update(10f, true, 1f);
     
        Assert.IsTrue(Train.userTrain.Speed > 0.1f);
        var inAllyCharacter = TestHelper.CreateEnemyCharacter();
        var joint = Train.userTrain.GetJoint(1);
        // The enemy is placed on the tail slot cell of joint 1 in carriage 2, and the planner is
        // told it captures the train. After a further TestHelper.Update(100f, ...), the carriage
        // must no longer count as in the train.
        Train.userTrain.SpawnCharacter(inAllyCharacter, joint.TailSlot.cell, 2);
        Singleton<Planner>.instance.CaptureTrain(inAllyCharacter);
        
        TestHelper.Update(100f, true, 1f);
        Assert.IsTrue(carriageValidCondition.IsSatisfied);
    }
 
}
