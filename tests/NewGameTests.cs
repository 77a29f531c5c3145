using NUnit.Framework;

[TestFixture]
public class NewGameTests
{
    [Test]
    public void NewGameStartsInPortlandAndContinues()
    {
        string data = GameRun.NewDataDir();
        string output = GameRun.Play(data, GameRun.NewGame[0], GameRun.NewGame[1], GameRun.NewGame[2], GameRun.NewGame[3], GameRun.NewGame[4], "look");
        StringAssert.Contains("> scene Portland", output);
        StringAssert.Contains("DateText: 25 Aug 1860", output);
        StringAssert.Contains("componentText: $2,000", output);

        output = GameRun.Play(data, "run 3", "click continueButton", "run 120", "look");
        StringAssert.Contains("> click continueButton", output);
        StringAssert.Contains("> scene Portland", output);
        StringAssert.Contains("DateText: 25 Aug 1860", output);
    }
}
