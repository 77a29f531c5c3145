using NUnit.Framework;

[TestFixture]
public class QuestTests
{
    const string Rows = "click UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
    const string Top = "UIManager/NURoot/NUPanelTop(Clone)/";
    const string Task = Top + "eventPanelManager/Tasks/lowerContent/itemTemplate(Clone)/";

    [Test]
    public void TownQuestTakenInTheTownHallReachesItsSecondPhaseAndPaysItsReward()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Portland/TownHall", "run 100", Rows + "Say 2", "run 100", Rows + "Say 8", "run 100", "look",
            Rows + "Say 16", "run 100", "look", Rows + "Say 22", "run 100",
            "click " + Top + "TimeOptionsButton", "click " + Top + "eventsPanel/TS_OneHourPassed", "click " + Top + "TimeOptionsButton",
            "click " + Top + "TimeSkipButton", "run 30", "click Portland/TownHall", "run 100", Rows + "Say 6", "run 100", "look"));
        StringAssert.Contains("NUQuestInfo/Row5/Rewards: \tMoney: $300", output);
        StringAssert.Contains(Task + "Content/LeftPart/Step(Clone)/Text: Post the notices and report at the town hall", output);
        StringAssert.Contains(Task + "Content/LeftPart/Step(Clone)#2/Text: Collect your pay at the town hall", output);
        StringAssert.Contains("Rows/Say 7/TextBlock/Text: The council has met. About my pay?", output);
        StringAssert.Contains(Task + "Caption/Deadline: Completed", output);
        StringAssert.Contains("animatedMoneyLabel/componentText: $2,300", output);
        StringAssert.DoesNotContain("log: Exception", output);
    }

    [Test]
    public void TownQuestGivenUpFailsAndChargesItsFee()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Portland/TownHall", "run 100", Rows + "Say 2", "run 100", Rows + "Say 8", "run 100", Rows + "Say 13", "run 100", "look"));
        StringAssert.Contains(Task + "Caption/Deadline: Failed", output);
        StringAssert.Contains("animatedMoneyLabel/componentText: $1,900", output);
        StringAssert.DoesNotContain("log: Exception", output);
    }
}
