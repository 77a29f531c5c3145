using NUnit.Framework;

[TestFixture]
public class DlcTests
{
    // No purchase file: the DLC1 flag stays off, so the main menu hides its DLC button.
    [Test]
    public void MainMenuHasNoDlcButton()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), "run 3", "click dlcButton", "click newGameButton");
        StringAssert.Contains("> no active Button or Toggle at dlcButton", output);
        StringAssert.Contains("> click newGameButton", output);
    }
}
