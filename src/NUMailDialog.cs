/*
 * Wraps NUMail in a dialog, choosing which buttons to show and running the mail's actions. A quest
 * mail not yet shown offers accept, plus reject only for optional quests; every other case shows
 * just OK. Each button runs the mail's actions. Accept also runs the success actions and reject
 * the fail actions. The optional callback receives 1, -1 or 0 to report which button was used.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUMailDialog : NUDialog<NUMailDialog>
{
    private NUMail _mail;

    public Button okButton;

    public Button acceptButton;

    public Button rejectButton;

    private DialogResultInt CallBackResult { get; set; }

    public void Show(Mail mail, DialogResultInt callBackResult = null)
    {
        this._mail = this.transform.FindChild("Main/NUMail").gameObject.GetComponent<NUMail>();
        this._mail.Init(mail);

        if (!mail.shown && (mail.data.type == EMailType.MandatoryQuest || mail.data.type == EMailType.OptionalQuest))
        {
            this.okButton.gameObject.SetActive(false);
            this.acceptButton.gameObject.SetActive(true);
            this.rejectButton.gameObject.SetActive(mail.data.type == EMailType.OptionalQuest);
        }
        else
        {
            this.okButton.gameObject.SetActive(true);
            this.acceptButton.gameObject.SetActive(false);
            this.rejectButton.gameObject.SetActive(false);
        }

        this.CallBackResult = callBackResult;
        // The close button is hidden only when a caller waits for a result and the mail is
        // unshown, so such a mail must be answered through the buttons.
        this.CloseButtonShown = callBackResult == null || mail.shown;

        var caption = ("You've Got Mail").Localize(ELCategory.Tooltip);
        this.SetDialogLocalizedCaption(caption);

        this.Show(true);
    }

    /// <summary>
    /// Closing runs the mail's actions but does not invoke the callback.
    /// </summary>
    public override void OnCloseAction()
    {
        _mail.CurrentMail.data.actions.DoActions();
    }

    [UsedImplicitly]
    public void OnButtonAssetsClicked()
    {
        UIManager.instance.PlayerStaff.Show();
    }

    [UsedImplicitly]
    public void OnButtonQuestsClicked()
    {
        UIManager.instance.JournalDialog.Show();
    }

    [UsedImplicitly]
    public void OnButtonOkClicked()
    {
        _mail.CurrentMail.data.actions.DoActions();
        if (CallBackResult != null) CallBackResult(true, 0);
        this.Show(false);
    }

    [UsedImplicitly]
    public void OnButtonAcceptClicked()
    {
        // The quest is looked up by the id stored in the mail and activated before the mail's
        // actions run.
        var quest = Game.questManager.QuestById(_mail.CurrentMail.data.quest.questId);
        Game.questManager.ActivateQuest(quest.id);
        _mail.CurrentMail.data.actions.DoActions();
        _mail.CurrentMail.data.actions.DoSuccessActions();
        if (CallBackResult != null) CallBackResult(true, 1);
        this.Show(false);
    }

    [UsedImplicitly]
    public void OnButtonRejectClicked()
    {
        _mail.CurrentMail.data.actions.DoActions();
        _mail.CurrentMail.data.actions.DoFailActions();
        if (CallBackResult != null) CallBackResult(true, -1);
        this.Show(false);
    }
}
