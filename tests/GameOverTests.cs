using System.Text.RegularExpressions;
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

    // A second game in the same data folder reuses the first game's autosave slot; its win frees that slot too, so the
    // main menu again has no game to continue.
    [Test]
    public void SecondGamesWinLeavesNoGameToContinue()
    {
        string data = GameRun.NewDataDir();
        GameRun.Play(data, GameRun.NewGame);
        string output = GameRun.Play(data, GameRun.AfterNewGame(
            "key Q", "run 1", "gui Win game", "run 605", "key Space", "run 100", "key Escape", "run 230",
            "click UIManager/NURoot/NULeaderboardDialog(Clone)/Panel/TRU/closeButton", "run 120", "click continueButton"));
        StringAssert.Contains("> no active Button or Toggle at continueButton", output);
    }

    // The defeat in play: day skips with nobody bidding, each share lot left unbid passes its 2 to 5 shares to the Opponent
    // (30 at the start); the shares dialog that a lost lot opens is closed once its scales have settled (a second). Below
    // half the close ends nothing; at half or more it opens the defeat dialog, whose button ends in the main menu.
    [Test]
    public void LostShareLotsEndInDefeat()
    {
        string U = AuctionGame.U, P = AuctionGame.P, S = U + "NUSharesDialog(Clone)";
        using (var game = new GameRun.Live())
        {
            game.Send("click " + P + "TimeOptionsButton", "click " + P + "eventsPanel/TS_OneDayPassed", "click " + P + "eventsPanel/TS_DayNightStarted",
                "click " + P + "eventsPanel/TS_TaskChanged", "click " + P + "eventsPanel/TS_EventStarted", "click " + P + "TimeOptionsButton");
            int opponent = 30;
            for (int day = 0; day < 400 && opponent < 50; day++)
            {
                if (!game.Send("click " + P + "TimeSkipButton", "run 25", "click " + U + "NUStatisticDialog(Clone)/btnOk", "click " + U + "NUMailDialog(Clone)/okButton",
                    "click " + U + "NUNewspaper(Clone)/Panel/TRU/closeButton", "where " + S).Contains(S + " at")) continue;
                string closed = game.Send("run 90", "look", "click " + S + "/Panel/TRU/closeButton", "run 5", "look");
                int now = int.Parse(Regex.Match(closed, @"NUSharesDialog\(Clone\)/textRightBowl: (\d+)%").Groups[1].Value);
                Assert.That(now - opponent, Is.InRange(2, 5));
                opponent = now;
                if (now < 50) StringAssert.DoesNotContain("NUGameOverDialog", closed);
            }
            Assert.That(opponent, Is.AtLeast(50));
            string over = game.Send("look", "click " + U + "NUGameOverDialog(Clone)/button", "run 120", "look");
            StringAssert.Contains("NUGameOverDialog(Clone)/Panel/TU/TopLabel: Fail to get 51%", over);
            StringAssert.Contains("> scene MainMenu", over.Substring(over.IndexOf("> click ")));
            StringAssert.DoesNotContain("NUNewspaperGameOver(Clone)/txtHeader", over);
            StringAssert.Contains("MusicTrack GameOver played", game.Output);
            StringAssert.DoesNotContain("Exception", game.Output);
        }
    }
}
