using System;
using NUnit.Framework;

// The economy's screens from the top panel: reputation (raised by a bank credit returned early).
[TestFixture]
public class EconomyTests
{
    const string U = "click UIManager/NURoot/";
    const string Say = U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say ";

    [Test]
    public void ReputationRisesWithACreditReturned()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            U + "NUPanelTop(Clone)/Attitude", "run 5", "look", U + "NUReputation(Clone)/Panel/TRU/closeButton",
            "click Portland/Bank", "run 100", Say + 2, "run 100", U + "NUPersonDialog(Clone)/Left/BankPanel/NUBankPanel/button", "run 100",
            U + "NUPersonDialog(Clone)/Left/BankOps/NUBankOps/currentOperationItemParentGO/0/Right/btnTake", "run 5",
            U + "NUInfoDialog(Clone)/yesButton", "run 100", Say + 4, "run 100", U + "NUPanelTop(Clone)/Attitude", "run 5", "look"));
        string[] screens = output.Split(new[] { "> " + U + "NUPanelTop(Clone)/Attitude" }, StringSplitOptions.None);
        Assert.AreEqual(3, screens.Length);
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("NUReputation(Clone)/Union/value: 0", screens[1]);
        StringAssert.Contains("NUReputation(Clone)/Union/text: Neutral", screens[1]);
        StringAssert.Contains("NUReputation(Clone)/Union/value: +3", screens[2]);
        StringAssert.Contains("NUReputation(Clone)/Bandits/value: 0", screens[2]);
    }
}
