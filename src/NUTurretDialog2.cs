/*
 * A turret dialog that lists the turret's short info as rows cloned from a template. Show calls
 * UpdateInfo and then the base Show. UpdateInfo sets the caption, rebuilds the rows, sets trade
 * button visibility, builds the price label and decides whether the button is enabled.
 * HasDestinationCell repeats the destination search that OnClickButtonTrade performs, so the
 * button is disabled whenever a click would find no free cell. The two searches must be kept
 * identical, or the button state and the click result can disagree.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NUTurretDialog2 : NUDialog<NUTurretDialog2>
{
    public Text txtTradeButton;
    public Button tradeButton;
    public Transform gridRootTr;
    public GameObject contentItemTemplateGo;

    private Turret _turret;
    private bool _isBigTurret;

    public void Show(Turret turret, bool isBigTurret)
    {
        UpdateInfo(turret, isBigTurret);
        base.Show();
    }

    private void UpdateInfo(Turret turret, bool isBigTurret)
    {
        _isBigTurret = isBigTurret;

        _turret = turret;
        
        SetDialogLocalizedCaption(_turret.Name.Localize(ELCategory.Items));
        FillContent(_turret.GetItemInfoShortInternal());
       
        // Visible only for small turrets in market manager mode.
        tradeButton.gameObject.SetActive(!_isBigTurret && Station.Instance.StationMode == EStationMode.MarketManager);
        // Clearing listeners first stops repeated updates from stacking click handlers.
        tradeButton.onClick.RemoveAllListeners();
        tradeButton.onClick.AddListener(OnClickButtonTrade);

        Grid gridFrom = ItemManager.GridById(_turret.GridId);
        // Negative grid ids mean Buy, except grid -11, which is treated as a sale.
        bool isBuy = gridFrom.Id < 0 && gridFrom.Id != -11;

        float price = isBuy ? Game.economyManager.TownEconomy.BuyPrice(turret, 1) : Game.economyManager.TownEconomy.SellPrice(turret, 1);
        
        // Selling is always allowed; buying needs money strictly above the price, so 500 money
        // against a price of 500 disables the button.
        tradeButton.interactable = !isBuy || Game.player.Money > price;
        
        // A trade that affordability allows is still blocked when no destination cell is free.
        if (!HasDestinationCell())
            tradeButton.interactable = false;
        
        // Buying uses the negative colour and selling the positive one, with the amount shown as
        // an absolute value.
        Color clrPrice = isBuy ? UIHelper.clrNegative : UIHelper.clrPositive;
        string tradeDescriptionText = isBuy ? "Buy {price}".Localize(ELCategory.GameLogic) : "Sell {price}".Localize(ELCategory.GameLogic);
        float val = Mathf.Abs(price);
        txtTradeButton.text = tradeDescriptionText.Replace("{price}", UIHelper.MoneyToString(val, true, false, false).SetColor(clrPrice));
    }

    private void FillContent(List<ItemInfoShort> list)
    {
        // Removes the old rows first so reopening the dialog does not duplicate them.
        gridRootTr.DeleteAllChildren(0);
        foreach (var infoShort in list)
        {
            // Each entry clones the template under the grid root and writes the upper-cased
            // caption and value into its Name/txt and Value/txt children.
            Transform item = Instantiate(contentItemTemplateGo).transform;
            item.SetParent(gridRootTr, false);

            Text name = item.FindChild("Name/txt").GetComponent<Text>();
            Text value = item.FindChild("Value/txt").GetComponent<Text>();

            name.text = infoShort.caption.ToUpper();
            value.text = infoShort.value.ToUpper();
        }
    }


    private void OnClickButtonTrade()
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;
        
        bool playerGrid = ItemManager.IsMarketGrid(_turret.GridId);
        Grid gridFrom = ItemManager.GridById(_turret.GridId);
        Cell cellFrom = gridFrom.GetCellForPos(_turret.Position, false);

        TurretMoveSession session = new TurretMoveSession(_turret, gridFrom, cellFrom, () => { Show(false); });

        Grid gridTo;
        Cell cellTo = null;

        // Market-grid turrets go to the player's station grid first, then to the user train's
        // carriages in order.
        if (playerGrid)
        {
            gridTo = Station.Instance.PlayerGrid;
            cellTo = gridTo.GetFirstEmtpyCell(ECellType.Turret);
            if (cellTo == null)
            {
                for (int j = 0; j < Train.userTrain.CarriagesCount; j++)
                {
                    gridTo = Train.userTrain.Carriages[j].Grid;
                    cellTo = gridTo.GetFirstEmtpyCell(ECellType.Turret);

                    if (cellTo != null)
                        break;
                }
            }
        }
        else
        {
            gridTo = Station.Instance.StationGrid;
            List<Cell> cells = gridTo.GetCells(ECellType.Turret);

            for (int i = 0; i < cells.Count; i++)
                if (cells[i].ItemId == -1)
                {
                    cellTo = cells[i];
                    break;
                }
        }

        // The session is dropped only when a target cell was found.
        if (cellTo != null)
            session.OnDrop(gridTo, cellTo);
    }
    
    /// <summary>
    /// Runs the same destination search as OnClickButtonTrade without creating a session, and
    /// reports whether a free turret cell exists.
    /// </summary>
    private bool HasDestinationCell()
    {
        Grid gridTo;
        
        bool playerGrid = ItemManager.IsMarketGrid(_turret.GridId);
       
        Cell cellTo = null;

        if (playerGrid)
        {
            gridTo = Station.Instance.PlayerGrid;
            cellTo = gridTo.GetFirstEmtpyCell(ECellType.Turret);
            if (cellTo == null)
            {
                for (int j = 0; j < Train.userTrain.CarriagesCount; j++)
                {
                    gridTo = Train.userTrain.Carriages[j].Grid;
                    cellTo = gridTo.GetFirstEmtpyCell(ECellType.Turret);

                    if (cellTo != null)
                        break;
                }
            }
        }
        else
        {
            gridTo = Station.Instance.StationGrid;
            List<Cell> cells = gridTo.GetCells(ECellType.Turret);

            for (int i = 0; i < cells.Count; i++)
                if (cells[i].ItemId == -1)
                {
                    cellTo = cells[i];
                    break;
                }
        }

        return cellTo != null;
    }
}
