/*
 * Two runs share one data directory. The first starts a new game, saves from the pause menu under
 * the name "Second" and looks for the save notice. The second opens the main menu's load dialog,
 * deletes the selected slot after confirming, and loads the one that remains.
 */
using NUnit.Framework;

[TestFixture]
public class SaveLoadTests
{
    const string Dialog = "UIManager/NURoot/NUSaveLoadDialog2(Clone)";

    [Test]
    public void PauseMenuSavesToASecondSlotThatTheMainMenuListsDeletesAndLoads()
    {
        string data = GameRun.NewDataDir();
        string output = GameRun.Play(data, GameRun.AfterNewGame(
            "click UIManager/NURoot/NUPanelTop(Clone)/MainMenuButton", "run 2",
            "click UIManager/NURoot/NUMainMenuDialog(Clone)/btnSave", "run 2",
            "click " + Dialog + "/actionButton", "run 2",
            "set UIManager/NURoot/NUGetTextDialog(Clone)/enterText Second",
            "click UIManager/NURoot/NUGetTextDialog(Clone)/actionButton", "run 2", "look"));
        StringAssert.Contains("NUInfoPanel(Clone)/text: Game saved", output);

        // The new game's own slot and the one saved from the pause menu (the newest, chosen at first): that one is deleted, the
        // other loaded.
        output = GameRun.Play(data, "run 3", "click loadButton", "run 2", "look",
            "click " + Dialog + "/deleteButton", "run 2", "look",
            "click UIManager/NURoot/NUInfoDialog(Clone)/yesButton", "run 2", "look", "click " + Dialog + "/actionButton", "run 120", "look");
        StringAssert.Contains("template(Clone)/info: Second", output);
        // The first row holds the pause-menu save and the second the new game's own slot, shown
        // with its town and money.
        StringAssert.Contains("template(Clone)#2/info: Portland ($2,000)", output);
        StringAssert.Contains("NUInfoDialog(Clone)/infoText: Are you sure you want to delete saved game in this slot?", output);
        // Everything after the confirm click is checked for the deleted slot's absence and for the
        // loaded game.
        string afterDelete = output.Substring(output.IndexOf("> click UIManager/NURoot/NUInfoDialog(Clone)/yesButton"));
        StringAssert.DoesNotContain("info: Second", afterDelete);
        StringAssert.Contains("> scene Portland", afterDelete);
        StringAssert.Contains("DateText: 25 Aug 1860", afterDelete);
        StringAssert.DoesNotContain("Exception", output);
    }
}
