using System.Linq;
using NUnit.Framework;

// A new game, and the same game continued in a second run, whose main menu names the saved game through the term table
// (the language lookup: the key NG_Campaign shows as Campaign).
[TestFixture]
public class NewGameTests
{
    const string Notes = "UIManager/NURoot/NUNotesDialog(Clone)";
    string newGame, continued;

    [OneTimeSetUp]
    public void Play()
    {
        string data = GameRun.NewDataDir();
        // The first start opens the change-log notes; their close button closes them before the new game.
        newGame = GameRun.Play(data, new[] { "run 3", "look", "click " + Notes + "/Panel/TRU/closeButton", "run 2", "look" }.Concat(GameRun.NewGame.Skip(2)).Concat(new[] { "look" }).ToArray());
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
    public void ChangeLogNotesOpenOnTheFirstStartOnly()
    {
        int close = newGame.IndexOf("/closeButton");
        StringAssert.Contains(Notes + "/Panel/TU/TopLabel: Change Log", newGame.Substring(0, close));
        StringAssert.Contains("content/textTemplate(Clone)#2: The game runs from its start program", newGame.Substring(0, close));
        StringAssert.DoesNotContain(Notes, newGame.Substring(close, newGame.IndexOf("> click newGameButton") - close));
        StringAssert.DoesNotContain(Notes, continued);
    }

    [Test]
    public void MainMenuNamesTheGameThroughTheTermTable()
    {
        StringAssert.Contains("sessionInfo: Campaign, Portland, 25 Aug 1860", continued);
    }
}
