/*
 * Wraps one goods cell GameObject and looks up its text and image children by name once, in the
 * constructor. It then switches their visibility together.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUGoodsItem
{
    public GameObject go;
    public Text txtPrice;
    public Text txtQuantity;
    public Image imgContraband;
    public Image imgTrandSmall;

    public NUGoodsItem(GameObject _go)
    {
        go = _go;
        txtPrice = go.transform.FindChild("txtPrice").GetComponent<Text>();
        txtQuantity = go.transform.FindChild("txtQuantity").GetComponent<Text>();
        imgContraband = go.transform.FindChild("imgContraband").GetComponent<Image>();
        imgTrandSmall = go.transform.FindChild("imgTrandSmall").GetComponent<Image>();

        SetVisible(true);
    }

    public void SetVisible(bool enableShowInfo)
    {
        txtPrice.enabled = enableShowInfo;
        txtQuantity.enabled = enableShowInfo;
        // The small trend image appears only when info is shown and the economy manager's
        // TradingClues flag is set.
        imgTrandSmall.enabled = enableShowInfo && Game.economyManager.TradingClues;
    }
}
