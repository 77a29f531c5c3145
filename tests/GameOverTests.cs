using System.Collections.Generic;
using NUnit.Framework;

[TestFixture]
public class GameOverTests
{
    // The debug panel's "Win game": the win achievement, the newspaper (a key while it fades in is ignored; Escape then
    // closes it), the end credits read to their end, the victory leaderboard, whose close ends in the main menu with
    // no game to continue (the win frees the save slots).
    [Test]
    public void WinEndsInTheMainMenu()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "key Q", "run 1", "gui Win game", "run 605", "key Space", "run 100", "look", "key Escape", "run 230", "look",
            "click UIManager/NURoot/NULeaderboardDialog(Clone)/Panel/TRU/closeButton", "run 120", "click continueButton"));
        StringAssert.Contains("StubAchievementImpl::Unlock QUESTS_WIN_THE_GAME", output);
        string newspaper = output.Substring(output.IndexOf("> key Space"));
        StringAssert.StartsWith("> key Space", newspaper);
        StringAssert.Contains("NUNewspaperGameOver(Clone)/txtHeader: CHRONICLE TIMES", newspaper.Substring(0, newspaper.IndexOf("> key Escape")));
        StringAssert.DoesNotContain("MusicTrack Credits", newspaper.Substring(0, newspaper.IndexOf("> key Escape")));
        string credits = newspaper.Substring(newspaper.IndexOf("> key Escape"));
        StringAssert.Contains("MusicTrack Credits played", credits);
        StringAssert.Contains("StubAchievementImpl::Unlock READ_CREDITS_ACHIEVEMENT", credits);
        StringAssert.Contains("NULeaderboardDialog(Clone)/Panel/TU/TopLabel: Leaderboard", credits);
        StringAssert.Contains("> scene MainMenu", output.Substring(output.IndexOf("/closeButton")));
        StringAssert.Contains("> no active Button or Toggle at continueButton", output);
        StringAssert.DoesNotContain("Exception", output);
    }

    // The defeat: the shares dialog closed with the Opponent below half (48 of 100) ends nothing; after the first share
    // lot runs out unbid (the day stop's skips, closing the newspaper, the lot's mail and the monthly report), his
    // shares pass half, the dialog opens by itself, and closing it opens the defeat dialog, whose button leads to the
    // main menu.
    [Test]
    public void SharesLostToTheOpponentEndInDefeat()
    {
        const string U = "UIManager/NURoot/", P = U + "NUPanelTop(Clone)/";
        var lines = new List<string> { "click " + P + "Shares", "run 100", "look", "click " + U + "NUSharesDialog(Clone)/Panel/TRU/closeButton",
            "run 5", "look", "click " + P + "TimeOptionsButton", "click " + P + "eventsPanel/TS_OneDayPassed",
            "click " + P + "eventsPanel/TS_DayNightStarted", "click " + P + "TimeOptionsButton" };
        string[] closes = { U + "NUNewspaper(Clone)/Panel/TRU/closeButton", U + "NUMailDialog(Clone)/okButton", U + "NUStatisticDialog(Clone)/btnOk", null };
        int[] skips = { 2, 2, 6, 12 };
        for (int i = 0; i < skips.Length; i++)
        {
            for (int k = 0; k < skips[i]; k++) lines.AddRange(new[] { "click " + P + "TimeSkipButton", "run 30" });
            if (closes[i] != null) lines.AddRange(new[] { "click " + closes[i], "run 5" });
        }
        lines.AddRange(new[] { "run 100", "click " + U + "NUSharesDialog(Clone)/Panel/TRU/closeButton", "run 5", "look",
            "click " + U + "NUGameOverDialog(Clone)/button", "run 120" });
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(lines.ToArray()));
        string below = output.Substring(0, output.IndexOf("> click " + P + "TimeOptionsButton"));
        StringAssert.Contains("NUSharesDialog(Clone)/textRightBowl: 48%", below);
        StringAssert.DoesNotContain("NUGameOverDialog", below);
        string closed = output.Substring(output.LastIndexOf("> click " + U + "NUSharesDialog(Clone)/Panel/TRU/closeButton"));
        StringAssert.Contains("NUGameOverDialog(Clone)/Panel/TU/TopLabel: Fail to get 51%", closed);
        StringAssert.Contains("> scene MainMenu", closed.Substring(closed.IndexOf("> click " + U + "NUGameOverDialog(Clone)/button")));
        StringAssert.DoesNotContain("Exception", output);
    }
}
