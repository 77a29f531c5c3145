using NUnit.Framework;

[TestFixture]
public class AchievementTests
{
    // The start's first scene holds TestSALHolder: the stats are requested, and the bank credit's money bumps the
    // money-earned stat, which is stored.
    [Test]
    public void MoneyEarnedStatBumped()
    {
        string chat = "UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Portland/Bank", "run 100", "click " + chat + "Say 2", "run 100",
            "click UIManager/NURoot/NUPersonDialog(Clone)/Left/BankPanel/NUBankPanel/button", "run 100"));
        StringAssert.Contains("log: Info StubSALManagerImpl::Request", output);
        StringAssert.Contains("log: Info StubStatImpl::Save for: EARN_X_MONEY val(int): 500", output);
        StringAssert.Contains("log: Info StubSALManagerImpl::Store", output.Substring(output.IndexOf("EARN_X_MONEY val(int): 500")));
    }
}
