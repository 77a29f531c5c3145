/*
 * Fills a simple info panel with one icon-and-text block and an OK button, and closes both the
 * custom info and auction dialogs when that button is used.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUCustomInfo : NUBaseComponent
{
    [Header("Root")]
    public Transform rootContentPanel;
    public Transform rootButtomPanel;
    
    [Header("Templates")]
    public GameObject panelHeaderTextGo;
    public GameObject panelTextWithIconGo;
    public GameObject panelButtonClose;
    public GameObject spaceGo;

    public void Init(string text, Sprite icon)
    {
        // Clears existing content first, so repeated Init calls do not stack blocks.
        rootContentPanel.DeleteAllChildren(0);

        GameObject instance = Instantiate(panelTextWithIconGo);
        Transform it = instance.transform;
        it.SetParent(rootContentPanel, false);
        // The template must contain the children panelIcon/icon/img and panelText/txt.
        var img = it.FindChild("panelIcon/icon/img").GetComponent<Image>();
        img.sprite = icon;

        var componentText = it.FindChild("panelText/txt").GetComponent<Text>();
        componentText.text = text;

        // DetachChildren only unparents the old button rows; it does not destroy them.
        rootButtomPanel.DetachChildren();

        instance = Instantiate(panelButtonClose);
        it = instance.transform;
        it.SetParent(rootButtomPanel, false);

        var componentButtonText = it.FindChild("btnClose/txt").GetComponent<Text>();
        componentButtonText.text = "OK".Localize(ELCategory.GameLogic);
    }

    /// <summary>
    /// Closing also hides the auction dialog, so both close together.
    /// </summary>
    public void OnCloseAction()
    {
        UIManager.instance.CustomInfoDialog.Show(false);
        UIManager.instance.AuctionDialog.Show(false);
    }
}
