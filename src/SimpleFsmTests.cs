/*
 * Walks the PlayerTest machine through Idle, Walk, Idle and Walk, then forces NoTransition. It
 * checks that the next Update reports false and that Idle's Update callback ran.
 */
using NUnit.Framework;


[TestFixture]
public class SimpleFsmTests
{
    [Test]
    public void SimpleFsmTest()
    {
        var player = new PlayerTest();
        Assert.IsTrue(player.GetState() == PlayerTest.EState.Idle);
        player.Update(1);
        Assert.IsTrue(player.GetState() == PlayerTest.EState.Walk);
        player.Update(1);
        Assert.IsTrue(player.GetState() == PlayerTest.EState.Idle);
        player.Update(1);
        Assert.IsTrue(player.GetState() == PlayerTest.EState.Walk);
        player.testTransition = true;
        player.Update(1);
        Assert.IsTrue(player.GetState() == PlayerTest.EState.NoTransition);
        // NoTransition has no Transition callback, so Update returns false.
        Assert.IsTrue(player.Update(1) == false);
        Assert.IsTrue(player.updateWorks);
    }
}
