using NUnit.Framework;

// A new game, and the same game continued in a second run, whose main menu names the saved game through the term table
// (the language lookup: the key NG_Campaign shows as Campaign).
[TestFixture]
public class NewGameTests
{
    string newGame, continued;

    [OneTimeSetUp]
    public void Play()
    {
        string data = GameRun.NewDataDir();
        newGame = GameRun.Play(data, GameRun.AfterNewGame("look"));
        continued = GameRun.Play(data, "run 3", "look", "click continueButton", "run 120", "look");
    }

    [Test]
    public void NewGameStartsInPortland()
    {
        StringAssert.Contains("> scene Portland", newGame);
        StringAssert.Contains("DateText: 25 Aug 1860", newGame);
        StringAssert.Contains("componentText: $2,000", newGame);
    }

    [Test]
    public void ContinueLoadsTheGame()
    {
        StringAssert.Contains("> click continueButton", continued);
        StringAssert.Contains("> scene Portland", continued);
        StringAssert.Contains("DateText: 25 Aug 1860", continued);
    }

    [Test]
    public void MainMenuNamesTheGameThroughTheTermTable()
    {
        StringAssert.Contains("sessionInfo: Campaign, Portland, 25 Aug 1860", continued);
    }
}
