using System;
using NUnit.Framework;

// Portland's bank after a credit: a second credit is refused by the chat, the operations dialog (the task list's info
// button) lists the credit, and the bank's operations panel returns it early (its empty text shows only then).
[TestFixture]
public class BankTests
{
    const string U = "click UIManager/NURoot/";
    const string Say = U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say ";
    const string Take = U + "NUPersonDialog(Clone)/Left/BankOps/NUBankOps/currentOperationItemParentGO/0/Right/btnTake";

    [Test]
    public void SecondCreditIsRefusedAndTheCreditIsReturnedEarly()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Portland/Bank", "run 100", Say + 2, "run 100", U + "NUPersonDialog(Clone)/Left/BankPanel/NUBankPanel/button", "run 100",
            Say + 2, "run 5", "look", U + "NUInfoDialog(Clone)/yesButton", Say + 4, "run 300",
            U + "NUPanelTop(Clone)/eventPanelManager/Tasks/upperContent/itemTemplate(Clone)/Caption/Buttons/ButtonInfo", "run 5", "look",
            U + "NUBankOpsDialog(Clone)/Panel/TRU/closeButton", "click Portland/Bank", "run 100", Say + 5, "run 5",
            Take, "run 5", U + "NUInfoDialog(Clone)/yesButton", "run 100", "look"));
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("Requirements not met", output);
        StringAssert.Contains("Have no taken loans.", output);
        StringAssert.Contains("NUBankOpsDialog(Clone)/Main/NUBankOps/rows/0/Info/Money: Credit $500", output);
        StringAssert.Contains("You have closed Credit of $525 in U.S.", output);
        StringAssert.Contains("componentText: $1,975", output);
        // The operations panel's empty text shows only once the credit's row is gone.
        int take = output.IndexOf("> " + Take, StringComparison.Ordinal);
        StringAssert.DoesNotContain("No current operations", output.Substring(0, take));
        StringAssert.Contains("NUBankOps/currentOperationEmptyText/text: No current operations", output.Substring(take));
    }
}
