using NUnit.Framework;

[TestFixture]
public class InputTests
{
    const string BankPanel = "UIManager/NURoot/NUPersonDialog(Clone)/Left/BankPanel/NUBankPanel";

    // key Q opens the debug panel, whose +D button (gui) moves the date a day on; a set on the bank panel's money
    // slider changes the credit shown.
    [Test]
    public void KeyGuiAndSetReachTheGame()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "key Q", "run 1", "gui +D", "run 1", "click Portland/Bank", "run 100",
            "click UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say 2", "run 100",
            "set " + BankPanel + "/sliderMoney 3", "look"));
        StringAssert.Contains("DateText: 26 Aug 1860", output);
        StringAssert.Contains(BankPanel + "/txtMoney: $300", output);
        StringAssert.DoesNotContain("Exception", output);
    }
}
