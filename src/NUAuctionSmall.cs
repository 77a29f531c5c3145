/*
 * Fills a small auction info panel for one lot, choosing between a company layout and a share
 * layout by auction type. Init is the entry point. Both fill methods set the lot caption, the
 * button text, the icons, the name and a description, and close with a hint about the City Hall.
 * The description is built from localized templates whose placeholder tokens are then replaced.
 * The company layout also shows a goods icon and, when the station has agglomeration text, a
 * tooltip that explains it. Closing goes through the shared auction dialog held by UIManager.
 */
using System;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

public class NUAuctionSmall : NUBaseComponent {
    #region Public variables
    public Text txtLotName;
    public Text txtLotDescription;
    public Text txtLotInformation;
    public Text txtAgglomeration;
    public Text txtButtonClose;
    public Text txtOtherInfo;
    public Image imgLotIcon;
    public Image imgGoodsIcon;
    public Sprite spriteShare;
    public NUToolTip aglomerToolTip;
    
    public GameObject panelGoodsIcon;
    #endregion

    /// <summary>
    /// Any auction type other than Company is treated as a share lot.
    /// </summary>
    public void Init(AuctionBase auction) {
        if (auction.Type == EAuctionType.Company) {
            FillAuctionCompanyInfo(auction);
        } else {
            FillAuctionShareInfo(auction);
        }
    }

    private void FillAuctionCompanyInfo(AuctionBase auction) {
        StationCompany station = auction.Company;

        txtLotInformation.text = auction.Type == EAuctionType.Company ? "Company lot".Localize() : "Shares lot".Localize();
        txtButtonClose.text = "OK".Localize();

        imgLotIcon.sprite = station.Icon;
        imgGoodsIcon.sprite = station.ProductIcon;
        panelGoodsIcon.SetActive(true);

        txtLotName.text = station.Name.Localize(ELCategory.Items).ToUpper().SetColor(UIHelper.ClrHighlight);

        // The template is localized first and its tokens are replaced afterwards, so translated
        // text must keep the same tokens. StringBuilder.Replace leaves the text unchanged when a
        // token is absent, so {quantity}, for example, only takes effect if the localized template
        // or ProfitToString contains it.
        StringBuilder builder = new StringBuilder();
        builder.Append("Start price is: {startPrice}".Localize());
        builder.AppendLine(String.Empty);
        builder.Append(station.ProfitToString);
        builder.Replace("{startPrice}", UIHelper.MoneyToString(auction.PriceStart, true, false, false));
        builder.Replace("{realPrice}", UIHelper.MoneyToString(auction.PriceFinish, true, false, false).SetColor(Color.red));
        builder.Replace("{quantity}", auction.Company.Goods.QuantityPerWeek.ToString());
        txtLotDescription.text = builder.ToString();

        string agglomerInfo = station.AgglomerationInfo;
        if (!string.IsNullOrEmpty(agglomerInfo)) {
            txtAgglomeration.text = agglomerInfo;
        }

        // Without agglomeration text, the tooltip component is disabled so hovering shows nothing.
        // With it, the tooltip gets a highlighted title line plus an explanation and is flagged as
        // already localized.
        if (!string.IsNullOrEmpty(agglomerInfo)) {
            builder = new StringBuilder();
            builder.AppendLine("Agglomeration effect".Localize(ELCategory.Tooltip).SetColor(UIHelper.ClrHighlight));
            builder.Append("This property will produce more if you own suitable buildings in this or nearby city".Localize(ELCategory.Tooltip));
            aglomerToolTip.text = builder.ToString();
            aglomerToolTip.isLocalized = true;
        } else {
            aglomerToolTip.enabled = false;
        }

        txtOtherInfo.text = " " + "In order to take part in the auction you should visit the local City Hall.".Localize();
    }

    private void FillAuctionShareInfo(AuctionBase auction) {
        txtLotInformation.text = auction.Type == EAuctionType.Company ? "Company lot".Localize() : "Shares lot".Localize();
        txtButtonClose.text = "OK".Localize();

        panelGoodsIcon.SetActive(false);

        // The lot name is also built by token replacement, using the share percent formatted by
        // IntPercentToString and the localized main company name.
        StringBuilder builder = new StringBuilder();
        builder.AppendLine("{share} shares of {MainGameCompany}".Localize());
        builder.Replace("{share}", UIHelper.IntPercentToString(auction.Share, true));
        builder.Replace("{MainGameCompany}", "MainGameCompany".Localize());
        txtLotName.text = builder.ToString();

        builder = new StringBuilder();
        builder.Append("Start price is: {startPrice}".Localize());
        builder.AppendLine(String.Empty);
        builder.Replace("{startPrice}", UIHelper.MoneyToString(auction.PriceStart, true, false, false));
        builder.Replace("{realPrice}", UIHelper.MoneyToString(auction.PriceFinish, true, false, false).SetColor(Color.red));

        txtLotDescription.text = builder.ToString();

        // Shares have no agglomeration effect, so the tooltip is turned off on this path.
        aglomerToolTip.enabled = false;

        txtOtherInfo.text = " " + "In order to take part in the auction you should visit the local City Hall.".Localize();

        // Shares use the fixed spriteShare asset instead of a station icon.
        imgLotIcon.sprite = spriteShare;
    }

    /// <summary>
    /// Hides the dialog through the UIManager singleton rather than through this component's own
    /// object.
    /// </summary>
    public void OnClickButtonClose() {
        UIManager.instance.AuctionSmallDialog.Show(false);
    }
}
