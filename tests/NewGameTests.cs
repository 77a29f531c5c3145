using NUnit.Framework;

// A new game, and the same game continued in a second run; an option set in the first run (auto-buy coal, the world
// map's route dialog) is saved and read back in the second, which buys coal on entering Portland.
[TestFixture]
public class NewGameTests
{
    string newGame, continued;

    [OneTimeSetUp]
    public void Play()
    {
        string data = GameRun.NewDataDir();
        newGame = GameRun.Play(data, GameRun.AfterNewGame("look", "click UIManager/NURoot/NUPanelTop(Clone)/WMTButton", "run 60",
            "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", "click UIManager/NURoot/UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal"));
        continued = GameRun.Play(data, "run 3", "click continueButton", "run 120", "look");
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
    public void OptionIsSavedAndReadBack()
    {
        StringAssert.Contains("> click UIManager/NURoot/UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal", newGame);
        StringAssert.Contains("Coal x 10 automatically purchased for $20", continued);
    }
}
