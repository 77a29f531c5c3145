/*
 * Verifies that ChangePose sets a character's pose within a single Run step, in both directions,
 * starting from the Stand pose that a fresh ally character has.
 */
using GOAP;
using NUnit.Framework;

[TestFixture]
public class ChangePoseTest : BaseTest
{
    [Test]
    public void ActionTest()
    {
        Character character = TestHelper.CreateAllyCharacter("runner", 30, 15, 15, 10);
        Assert.AreEqual(character.Pose, ETacticalPointSlotPose.Stand);
        // Setting Sit directly first means the Stand action below actually has something to
        // change.
        character.Pose = ETacticalPointSlotPose.Sit;
        Assert.AreEqual(character.Pose, ETacticalPointSlotPose.Sit);

        ChangePose action;
        action = ChangePose.Instantiate(character, ETacticalPointSlotPose.Stand);
        action.Run(1);
        Assert.AreEqual(character.Pose, ETacticalPointSlotPose.Stand);
        action = ChangePose.Instantiate(character, ETacticalPointSlotPose.Sit);
        action.Run(1);
        Assert.AreEqual(character.Pose, ETacticalPointSlotPose.Sit);
    }
}
