using NUnit.Framework;

[TestFixture]
public class TutorialTests
{
    const string Hint = "UIManager/NURoot/NUHintPanel(Clone)/";
    const string Map = "UIManager/NURoot/NUPanelTop(Clone)/WMTButton";

    // A new game's hints in Portland, paged to the last (a third "next" there is refused), closed, which completes the
    // tutorial and starts its scenario; re-entering Portland (which saves) and continuing the game show no hint.
    [Test]
    public void HintsSteppedThroughAndNotShownAgain()
    {
        string data = GameRun.NewDataDir();
        string output = GameRun.Play(data, GameRun.AfterNewGame("look",
            "click " + Hint + "next", "click " + Hint + "next", "click " + Hint + "next", "run 1", "look",
            "click " + Hint + "closeButton", "run 5", "look", "click " + Map, "run 60", "click " + Map, "run 120", "look"));
        string[] looks = output.Split(new[] { "> click " + Hint + "next" }, System.StringSplitOptions.None);
        StringAssert.Contains(Hint + "hintText: Welcome to Portland station.", looks[0]);
        string afterPaging = output.Substring(output.LastIndexOf("> click " + Hint + "next"));
        StringAssert.Contains(Hint + "hintText: Open the world map to travel to another town.", afterPaging.Split(new[] { "closeButton" }, 2, System.StringSplitOptions.None)[0]);
        string afterClose = output.Substring(output.IndexOf("> click " + Hint + "closeButton"));
        StringAssert.DoesNotContain(Hint + "hintText", afterClose);
        StringAssert.Contains("NUInfoDialog(Clone)/infoText: That is all for now.", afterClose);
        StringAssert.DoesNotContain("Exception", output);

        output = GameRun.Play(data, "run 3", "click continueButton", "run 120", "look");
        StringAssert.Contains("> scene Portland", output);
        StringAssert.DoesNotContain(Hint + "hintText", output);
    }
}
