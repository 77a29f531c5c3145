/*
 * Hosts the auction panel in a dialog without a close button. Show binds a company or share lot to
 * the child NUAuction before displaying it, and unbinds it after hiding. While registered with the
 * localization helper, the dialog forwards language changes to the panel.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUAuctionDialog : NUDialog<NUAuctionDialog>, ILocalized
{
    protected override DialogCustomize Customize()
    {
        LocalizationHelper.RegisterLocalized(this);
        var customize = new DialogCustomize("Auction".Localize());
        customize.closeButton = false;
        return customize;
    }

    public void Show(bool isShow, AuctionBase auction)
    {
        var ac = transform.GetComponentInChildren<NUAuction>(true);
        if (ac == null)
        {
            return;
        }
        if (!isShow)
        {
            Show(false);
            ac.Fini();
        }
        else
        {
            // Init runs before Show(true) so the panel is filled when it appears.
            if (auction.Type == EAuctionType.Company)
            {
                ac.Init(auction as AuctionCompany);
            }
            else
            {
                ac.Init(auction as AuctionShare);
            }
            Show(true);
        }
    }

    public void LocalizationChanged()
    {
        var ac = transform.GetComponentInChildren<NUAuction>(true);
        if (ac != null)
        {
            ac.LocalizationChanged();
        }
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
        LocalizationHelper.UnregisterLocalized(this);
    }
}
