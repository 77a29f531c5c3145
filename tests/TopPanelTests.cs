using System.Text.RegularExpressions;
using NUnit.Framework;

[TestFixture]
public class TopPanelTests
{
    const string Rows = "UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
    const string BankButton = "UIManager/NURoot/NUPersonDialog(Clone)/Left/BankPanel/NUBankPanel/button";
    const string Top = "UIManager/NURoot/NUPanelTop(Clone)/";
    const string Item = Top + "eventPanelManager/Tasks/upperContent/itemTemplate(Clone)/";

    [Test]
    public void BankOperationsListInTheTopPanelAndTimeSkipsToTheNextEvent()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Portland/Bank", "run 100", "click " + Rows + "Say 2", "run 100", "click " + BankButton, "run 100",
            "click " + Rows + "Say 3", "run 100", "click " + BankButton, "run 100", "click " + Rows + "Say 4", "run 300", "look",
            "click " + Top + "TimeSkipButton", "run 30", "click " + Item.TrimEnd('/'), "run 2", "look"));
        StringAssert.Contains(Item.TrimEnd('/') + "#2/Caption/Text: Deposit in U.S.", output);
        StringAssert.IsMatch("(?m)" + Regex.Escape(Item) + "Caption/Deadline: 89days$", output);
        // the item's toggle collapses it (after the skip, whose stop rebuilds the list): the short caption shows
        StringAssert.Contains(Item + "Caption/ShrText: Credit in U.S.", output);
        // the skip stops at nightfall (21:00; the game's float day step lands a hair before it)
        StringAssert.IsMatch(Regex.Escape(Top) + "TimeText: (20:59|21:00)", output);
        StringAssert.DoesNotContain("log: Exception", output);
    }
}
