/*
 * Opens the journal dialog. On every Show it looks up the quest log, mail box, monthly statistics
 * and history event log child components, refreshes each one, shows the dialog and then switches
 * one tab toggle on. The tab is remembered in _initialTab, so a later Show without a tab argument
 * reopens the last tab explicitly asked for, or tab 0 if none ever was.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUJournalDialog : NUDialog<NUJournalDialog>
{
    [Header("Tabs")]
    public Toggle[] togglesArray;

    public GameObject questsSection;

    public GameObject mailboxSection;

    public GameObject monthlyStatisticsSection;

    private NUQuestLog _questLog;

    private NUMailLog _mailLog;

    private NUStatistic _monthlyStatistics;

    private NUHistoryEventLog _historyEventLog;

    private int _initialTab;

    public void Show(int startingTab = -1, string heGuid = "")
    {
        this.SetDialogLocalizedCaption("Journal".Localize(ELCategory.GameLogic));

        this._questLog = this.transform.FindChild("Main/Quests/NUQuestLog").gameObject.GetComponent<NUQuestLog>();
        this._mailLog = this.transform.FindChild("Main/MailBox/NUMailLog").gameObject.GetComponent<NUMailLog>();
        this._monthlyStatistics = this.transform.FindChild("Main/MonthlyStatistics/NUStatistic").gameObject.GetComponent<NUStatistic>();
        this._historyEventLog = this.transform.FindChild("Main/HistoryEventLog/NUHistoryEventLog").gameObject.GetComponent<NUHistoryEventLog>();

        this._questLog.UpdateQuests();
        this._mailLog.UpdateMailBox();
        this._monthlyStatistics.Init();
        this._historyEventLog.Init(heGuid);

        this.Show(true);

        if (startingTab != -1)
        {
            this._initialTab = startingTab;
        }

        this.togglesArray[this._initialTab].isOn = true;
    }

    public void ShowSelectedHistoryEvent(string heGuid)
    {
        // Opens tab index 3 and passes the identifier on to the history event log's Init.
        this.Show(3, heGuid);
    }
}
