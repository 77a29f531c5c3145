/*
 * Wraps the small auction panel in a titled dialog. Show(true, auction) finds the child
 * NUAuctionSmall, even if it is inactive, fills it and opens the dialog, while Show(false) only
 * hides. The dialog registers for localization when customized and unregisters when destroyed.
 */
using JetBrains.Annotations;

using UnityEngine;

public class NUAuctionSmallDialog : NUDialog<NUAuctionSmallDialog>, ILocalized
{
    #region Interface

    protected override DialogCustomize Customize() {
        LocalizationHelper.RegisterLocalized(this);
        return new DialogCustomize("Auction".Localize());
    }

    #endregion

    #region Public methods

    public void Show(bool isShow, AuctionBase auction) {
        if (isShow == false) {
            base.Show(false);
            return;
        }
        NUAuctionSmall panel = transform.GetComponentInChildren<NUAuctionSmall>(true);
        // With no child panel, the call returns without opening the dialog.
        if (panel == null)
            return;
        panel.Init(auction);
        base.Show();
    }

    #endregion

    #region ILocalized implementation

    public void LocalizationChanged()
    {}

    [UsedImplicitly]
    private void OnDestroy() {
        LocalizationHelper.UnregisterLocalized(this);
    }
    #endregion
}
