/*
 * End-to-end tests that each start a new game in a fresh data folder, talk at Portland's town hall
 * by clicking chat rows, skip time and read back what the "look" lines print about quests, mail,
 * money and the journal. Each run is its own process, so no quest state passes from one test to
 * the next. The last two tests build quest values and a reward in-process and check only the text
 * they produce.
 */
using NUnit.Framework;

[TestFixture]
public class QuestTests
{
    /// <summary>
    /// A click command prefix; appending "Say n" clicks the chat row with that number, so each
    /// test's row numbers follow the order of the town hall's conversation.
    /// </summary>
    const string Rows = "click UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
    const string Top = "UIManager/NURoot/NUPanelTop(Clone)/";
    /// <summary>
    /// The first task shown in the top panel's task list; its steps appear as Step(Clone) and
    /// Step(Clone)#2 beneath it.
    /// </summary>
    const string Task = Top + "eventPanelManager/Tasks/lowerContent/itemTemplate(Clone)/";
    const string Journal = "UIManager/NURoot/NUJournalDialog(Clone)/";
    const string Log = Journal + "Main/Quests/NUQuestLog/";
    const string Mail = "UIManager/NURoot/NUMailDialog(Clone)/";

    [Test]
    public void TownQuestTakenInTheTownHallReachesItsSecondPhaseAndPaysItsReward()
    {
        // The time-skip options are set to stop after one hour, so the skip ends soon after the
        // quest is taken; the second town hall visit then offers the report row of its second
        // phase.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Portland/TownHall", "run 100", Rows + "Say 2", "run 100", Rows + "Say 9", "run 100", "look",
            Rows + "Say 18", "run 100", "look", Rows + "Say 24", "run 100",
            "click " + Top + "TimeOptionsButton", "click " + Top + "eventsPanel/TS_OneHourPassed", "click " + Top + "TimeOptionsButton",
            "click " + Top + "TimeSkipButton", "run 30", "click Portland/TownHall", "run 100", Rows + "Say 7", "run 100", "look"));
        StringAssert.Contains("NUQuestInfo/Row5/Rewards: \tMoney: $300", output);
        StringAssert.Contains(Task + "Content/LeftPart/Step(Clone)/Text: Post the notices and report at the town hall", output);
        StringAssert.Contains(Task + "Content/LeftPart/Step(Clone)#2/Text: Collect your pay at the town hall", output);
        StringAssert.Contains("Rows/Say 8/TextBlock/Text: The council has met. About my pay?", output);
        StringAssert.Contains(Task + "Caption/Deadline: Completed", output);
        // The new game starts with $2,000, so the $300 reward gives $2,300.
        StringAssert.Contains("animatedMoneyLabel/componentText: $2,300", output);
        StringAssert.DoesNotContain("log: Exception", output);
    }

    [Test]
    public void TownQuestGivenUpFailsChargesItsFeeAndIsFilteredInTheJournal()
    {
        // Row 21 gives the quest up after it was taken with row 14, and the journal's failed
        // filter is switched on only after the first look at the log.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Portland/TownHall", "run 100", Rows + "Say 2", "run 100", Rows + "Say 9", "run 100", Rows + "Say 14", "run 100", "look",
            Rows + "Say 21", "run 100", "click " + Top + "TasksButton", "run 5", "look",
            "click " + Log + "Main/TopPart/failedToggle", "run 5", "look"));
        StringAssert.Contains(Task + "Caption/Deadline: Failed", output);
        // $2,000 less the fee for giving up leaves $1,900, a $100 charge.
        StringAssert.Contains("animatedMoneyLabel/componentText: $1,900", output);
        // the journal lists active quests first (none), the failed filter adds the failed one
        StringAssert.Contains(Log + "Main/BottomPart/Row0/LeftPart/NoQuestsAvailable: No tasks", output);
        StringAssert.Contains(Log + "Main/BottomPart/Row0/LeftPart/ListArea/Mask/QuestVList/QuestItem(Clone)/ItemSelection/Right/State: Failed", output);
        StringAssert.DoesNotContain("log: Exception", output);
    }

    [Test]
    public void TownHallLetterIsShownAcceptedAndKeptInTheJournal()
    {
        // The letter arrives during the time skip, and the mail dialog's accept button must be
        // clicked before the journal is opened on its mailbox tab.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Portland/TownHall", "run 100", Rows + "Say 4", "run 100", Rows + "Say 12", "run 100",
            "click " + Top + "TimeSkipButton", "run 30", "look", "click " + Mail + "acceptButton", "run 10",
            "click " + Top + "TasksButton", "run 5", "click " + Journal + "Tabs/tabMailBox", "run 5", "look"));
        StringAssert.Contains(Mail + "Main/NUMail/body: Captain, the council has a parcel for Salem. Will you carry it?", output);
        StringAssert.Contains(Mail + "Main/NUMail/fromText: Mayor", output);
        StringAssert.Contains(Task + "Caption/ShrText: Parcel for Salem", output);
        StringAssert.Contains(Journal + "Main/MailBox/NUMailLog/Main/BottomPart/Row0/LeftPart/ListArea/Mask/MailVList/MailItem(Clone)/ItemSelection/MailName: Parcel for Salem", output);
        StringAssert.DoesNotContain("log: Exception", output);
    }

    [Test]
    public void ListedHistoryEventIsAnnouncedAndListedInEventsAndTheJournal()
    {
        // The history event is announced within the first 100 steps of a new game with no other
        // input.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "run 100", "look", "click " + Top + "TasksButton", "run 5", "click " + Journal + "Tabs/tabHistoryEventLog", "run 5", "look"));
        StringAssert.Contains("NUInfoPanel(Clone)/text: Boston election", output);
        StringAssert.Contains(Top + "eventPanelManager/Events/upperContent/itemTemplate(Clone)/Caption/Text: Boston election", output);
        StringAssert.Contains("/panelHeader/txtCaption: BOSTON ELECTION", output);
        StringAssert.DoesNotContain("log: Exception", output);
    }

    [Test]
    public void QuestValuesOfADateASpanACarriagePlaceAndTheGameProgressGiveTheirText()
    {
        // The date is stored through DateTime.ToBinary, so the value holds the encoded 25 Aug
        // 1860.
        VValue date = VValue.Create(VValue.EType.DateTime, "realDate");
        ((VValueDateTime)date).value = new System.DateTime(1860, 8, 25).ToBinary();
        // the date as the game shows it (its order follows the language and units options)
        StringAssert.Contains("1860", date.ToString(false));
        // A span value with nothing set prints "<Invalid Span>".
        Assert.AreEqual("<Invalid Span>", VValue.Create(VValue.EType.SpanRef, "span").ToString(true));
        Assert.AreEqual("Train", VValue.Create(VValue.EType.CarriageLocation, "location").ToString(false));
        VValue progress = VValue.Create(VValue.EType.GameProgress, "gameProgress");
        ((VValueGameProgress)progress).value = EGameProgress.CampaignWon;
        Assert.AreEqual("CampaignWon", progress.ToString(false));
    }

    [Test]
    public void RewardTextShownOnlyOnceTheQuestIsDoneIsLeftOutWithNoQuest()
    {
        // A FakeText reward carries only text; FormAction gives it an action whose first bool
        // value decides whether the text waits on the quest.
        Reward thanks = new Reward { type = Reward.EType.FakeText, action = Reward.FormAction(Reward.EType.FakeText) };
        thanks.action.text = "The council's thanks";
        thanks.action.walue.ByIndex<VValueBool>(0).value = true;
        // With that flag set and no quest given, the text is left out and Text returns null.
        Assert.IsNull(thanks.Text(null));
        thanks.action.walue.ByIndex<VValueBool>(0).value = false;
        // With the flag cleared, the text is shown with a leading tab.
        Assert.AreEqual("\tThe council's thanks", thanks.Text(null));
    }
}
