/*
 * Dialog wrapper for NUCustomInfo, used for a lost auction result. Show passes text and icon to
 * the embedded panel before showing, and closing hides the auction dialog as well.
 */
using UnityEngine;

public class NUCustomInfoDialog : NUDialog<NUCustomInfoDialog>
{
    protected override DialogCustomize Customize() {
        return new DialogCustomize("Auction Company Lost Result".Localize(ELCategory.GameLogic));
    }

    public void Show(bool isShow, string text, Sprite icon)
    {
        if (!isShow) {
            Show(false);
            return;
        }
        // Searches inactive children too, since the dialog may still be hidden.
        var items = transform.GetComponentInChildren<NUCustomInfo>(true);
        // With no NUCustomInfo the call returns and the dialog stays hidden.
        if (items == null) {
            return;
        }
        items.Init(text, icon);
        Show(true);
    }

    /// <summary>
    /// Create makes this the close-button handler; unlike the base version it does not raise
    /// OnHide.
    /// </summary>
    public override void OnCloseAction()
    {
        UIManager.instance.CustomInfoDialog.Show(false);
        UIManager.instance.AuctionDialog.Show(false);
    }
}
