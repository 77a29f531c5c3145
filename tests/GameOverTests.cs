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
}
