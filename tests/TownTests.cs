/*
 * Each test plays a new game in Portland and answers the bank's or the mercenary's dialog by "Say"
 * row numbers. Money and crew size are read from the looks.
 */
using System;
using NUnit.Framework;

// Portland's buildings after a new game: the bank lends and takes a deposit; the mercenary is hired (not without the money).
[TestFixture]
public class TownTests
{
    const string Say = "click UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say ";
    const string Deal = "click UIManager/NURoot/NUPersonDialog(Clone)/Left/BankPanel/NUBankPanel/button";

    [Test]
    public void BankLendsAndTakesADeposit()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Portland/Bank", "run 100", Say + 2, "run 100", Deal, "run 100", "look",
            Say + 3, "run 100", Deal, "run 100", "look"));
        // The deal command is split on together with its newline, so only its exact echo separates
        // the parts. There are three: before, after the first deal and after the second.
        string[] deals = output.Split(new[] { "> " + Deal + Environment.NewLine }, StringSplitOptions.None);
        Assert.AreEqual(3, deals.Length, "the deal button is pressed twice");
        // Credit: $2,000 + 500 = $2,500. The deposit of $2,500 then leaves $0.
        StringAssert.Contains("componentText: $2,500", deals[1]);
        StringAssert.Contains("Money: Credit $500", deals[1]);
        StringAssert.Contains("componentText: $0", deals[2]);
        StringAssert.Contains("Money: Deposit $2,500", deals[2]);
    }

    [Test]
    public void MercenaryIsHired()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Mercenary", "run 100", Say + 2, "run 100", Say + 6, "run 100", "look"));
        StringAssert.Contains("Mercenary joined the team", output);
        // Hiring takes $500 of the $2,000, leaving $1,500.
        StringAssert.Contains("componentText: $1,500", output);
        StringAssert.Contains("crew: 2/4", output);
    }

    [Test]
    public void MercenaryIsNotHiredWithoutTheMoney()
    {
        // Four -$400 debug clicks leave $2,000 − 1,600 = $400, below the $500 the hire took in the
        // test above.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "key Q", "run 1", "gui -$400", "run 1", "gui -$400", "run 1", "gui -$400", "run 1", "gui -$400", "run 1", "key Q", "run 1",
            "click Mercenary", "run 100", Say + 2, "run 100", "look"));
        StringAssert.Contains("Requirements not met", output);
        StringAssert.Contains("Person can be hired.", output);
        StringAssert.DoesNotContain("I'll go to your train.", output);
        StringAssert.DoesNotContain("joined the team", output);
        // The crew stays at the Hero alone, 1/4.
        StringAssert.Contains("crew: 1/4", output);
    }
}
