/*
 * Checks that the planner's JointRepair action restores a joint's DetachDuration to its base
 * value. SetupTest builds a two-carriage train and a fresh ally stored in _character. The test
 * spawns that ally on the joint's head slot, halves the duration, orders the repair and updates
 * for a time derived from the ally's fix speed. It then expects the ally back on Idle.
 */
using GOAP;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

[TestFixture(Category = "JointRepairTests")]
public class JointRepairTests : BaseTest
{
    /// <summary>
    /// Recreated in SetupTest, so each test gets its own character.
    /// </summary>
    Character _character;
    public JointRepairTests()
    {

    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        TestHelper.CreateTrain(800, 2, 7);
		_character = TestHelper.CreateAllyCharacter("JointFixer", 30, 15, 15, 10, false);
    }

    [Test]
    public void JointRepair()
    {
        var joint = Train.userTrain.GetJoint(0);

        Train.userTrain.SpawnCharacter(_character, joint.HeadSlot.cell, 0);

        // Halving the duration leaves half of the base duration to restore.
        joint.DetachDuration *= 0.5f;
        Assert.IsTrue(joint.DetachDuration < joint.BaseDetachDuration);

        Singleton<Planner>.instance.JointRepair(_character, joint);

        // The wait is the missing duration times FixSkill.FixSpeed. For example, with a base of
        // 10, a duration of 5 and a FixSpeed of 2, the wait is 10 seconds, and the update below
        // adds a one-second margin.
        float fixingTime = (joint.BaseDetachDuration - joint.DetachDuration) * _character.FixSkill.FixSpeed;

        TestHelper.Update(fixingTime + 1.0f, true);

        // The duration must be exactly back to its base, and the character must have returned to
        // Idle.
        Assert.AreEqual(joint.DetachDuration, joint.BaseDetachDuration);
        Assert.IsTrue(Planner.instance.UnitHasAction(_character, typeof(Idle)));
    }
}
