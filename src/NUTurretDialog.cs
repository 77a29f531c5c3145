/*
 * Shows a turret's icon, name and description, plus a buy or sell button used in station market
 * mode. Show fills in the texts, decides between buy and sell from the sign of the turret's grid
 * id, prices one unit through the town economy, and colours and enables the trade button. On
 * click, OnTradeButtonClick looks for a free turret cell on the opposite side and passes the move
 * to a TurretMoveSession, whose callback hides the dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NUTurretDialog : NUDialog<NUTurretDialog>
{
    public Image icon;
    public Text description;
    public Text header;
    public Text tradeButtonText;
    public Button tradeButton;

    private Turret _turret;
    private bool _isBigTurret;

    public void Show(Turret turret, bool isBigTurret)
    {
        _isBigTurret = isBigTurret;
        
        _turret = turret;
        icon.sprite = turret.Icon;
        SetDialogLocalizedCaption(_turret.Name.Localize(ELCategory.Items));
        header.text = _turret.Description.Localize(ELCategory.Items);
        description.text = ItemHelper.GetFullDescription(turret);

        // The trade button is visible only for small turrets while the station is in market
        // manager mode.
        tradeButton.gameObject.SetActive(!_isBigTurret && Station.Instance.StationMode == EStationMode.MarketManager);
        // Clearing listeners first stops repeated Show calls from stacking click handlers.
        tradeButton.onClick.RemoveAllListeners();
        tradeButton.onClick.AddListener(OnTradeButtonClick);

        
        Grid gridFrom = ItemManager.GridById(_turret.GridId);
        // A negative grid id is treated as market stock, so the action offered is Buy.
        bool isBuy = gridFrom.Id < 0;

        float price = isBuy ? Game.economyManager.TownEconomy.BuyPrice(turret, 1) : Game.economyManager.TownEconomy.SellPrice(turret, 1);

        // A zero price shows in black, a negative one in dark red and a positive one in dark
        // green; the amount itself is shown as an absolute value.
        string strColorTag = MathHelper.AreFloatsEqual(price, 0f) ? "black" : (price < 0f ? "#440000" : "#004000");
                
        string tradeDescriptionText = isBuy ? "Buy {price}".Localize(ELCategory.GameLogic) : "Sell {price}".Localize(ELCategory.GameLogic);
        float val = Mathf.Abs(price);
        tradeButtonText.text = tradeDescriptionText.Replace("{price}", UIHelper.MoneyToString(val, true, false, false).SetColor(strColorTag));

        int playerMoney = (int)Game.player.Money;
        // Disabled at a zero price. For a purchase, money (truncated to int) plus price must stay
        // at or above zero: with 100 money, a price of -120 gives -20 and disables the button.
        tradeButton.interactable = MathHelper.AreFloatsNotEqual(price, 0f) && (!isBuy || (playerMoney + price >= 0f));

        Show();
    }

    private void OnTradeButtonClick()
    {
        if (Station.Instance.StationMode != EStationMode.MarketManager)
            return;
                        
        bool playerGrid = ItemManager.IsMarketGrid(_turret.GridId);
        Grid gridFrom = ItemManager.GridById(_turret.GridId);
        Cell cellFrom = gridFrom.GetCellForPos(_turret.Position, false);

        TurretMoveSession session = new TurretMoveSession(_turret, gridFrom, cellFrom, () => { Show(false); });

        Grid grid;
        Cell cell = null;

        // Turrets in a market grid go to the player's station grid first, then to each user train
        // carriage in order, taking the first empty turret cell found.
        if (playerGrid)
        {
            grid = Station.Instance.PlayerGrid;
            cell = grid.GetFirstEmtpyCell(ECellType.Turret);

            if (cell == null)
                for (int j = 0; j < Train.userTrain.CarriagesCount; j++)
                {
                    grid = Train.userTrain.Carriages[j].Grid;
                    cell = grid.GetFirstEmtpyCell(ECellType.Turret);

                    if (cell != null)
                        break;
                }
        }
        else
        {
            grid = Station.Instance.StationGrid;
            // Other turrets go to the first station turret cell whose ItemId is -1.
            List<Cell> cells = grid.GetCells(ECellType.Turret);

            for (int i = 0; i < cells.Count; i++)
                if (cells[i].ItemId == -1)
                {
                    cell = cells[i];
                    break;
                }
        }

        // With no free cell, the session is created but never dropped, so nothing moves.
        if (cell == null)
            return;

        session.OnDrop(grid, cell);
    }
}
