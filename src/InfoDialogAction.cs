/*
 * Shows the tutorial info dialog with localized caption, header, body and button text, optionally
 * pausing the game while it is open. Completion depends only on the dialog's result callback. That
 * callback resumes the game if this action paused it and then sets the completion flag;
 * UpdateAction does nothing.
 */
using UnityEngine;

public class InfoDialogAction : GameAction
{
    [Multiline]
    public string text;
    public string caption;
    public string header;
    public string buttonText = "Ok";
    public bool pauseOnShow = true;
    public bool isModal = true;

    private bool _isComplete;

    public override GameActionType Actiontype
    {
        get { return GameActionType.UIAction; }
    }

    protected override void InitializeInternal()
    {
        // Reset here so that a re-initialized action waits again for a new dialog callback.
        _isComplete = false;
        if (pauseOnShow)
        {
            Game.Pause();
        }

        // IsModal is assigned before Show, so the dialog opens with this action's modal setting.
        UIManager.instance.TutorialInfoDialog.IsModal = isModal;
        UIManager.instance.TutorialInfoDialog
            .Show(caption.Localize(ELCategory.Tutorial), header.Localize(ELCategory.Tutorial),
                text.Localize(ELCategory.Tutorial), buttonText.Localize(ELCategory.GameLogic),
                null, null, (result, value) =>
                {
                    // Resume only when this action did the pausing, matching the Pause call above.
                    if(pauseOnShow)
                    {
                        Game.Resume(false);
                    }
                    _isComplete = true;
                });
    }

    public override bool IsComplete
    {
        get
        {
            return _isComplete;
        }
    }

    public override void UpdateAction(float dt)
    {

    }
}
