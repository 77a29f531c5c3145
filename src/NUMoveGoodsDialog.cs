/*
 * Runs one quantity-and-price dialog for moving, buying, selling or destroying goods between the
 * player's train, the warehouse platform and a shop. Each Show overload fills the shared state:
 * mode, price provider, tradeable and item fields, slider range and visible rows. Each one then
 * calls UpdateValues and finally Show(true). Slider, arrow buttons and text input all feed
 * SliderValue; each slider change reruns UpdateValues, which recomputes the signed trade sum, the
 * cargo, mass and warehouse readouts and the trade button. The caller's DialogResultInt is invoked
 * once, with true from the trade button or false on close, and then cleared.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;

/// <summary>
/// The dialog for the movement of goods - of all kinds
/// dialogType = 
///  -  2 - PlayerBuysToTrain    - покупка товара игроком    
///  -  3 - PlayerBuysToPlatform  - покупка товара игроком    
///  -  4 - PlayerSellsFromTrain - продажа товара игроком    
///  -  5 - PlayerSellsFromPlatform - продажа товара игроком    
///  -  0 - MoveTrainToPlatform  - из поезда на склад   
///  -  1 - MovePlatformToTrain  - со склада в поезд    
///  -  6 - SelectQuantity  - обычное перемещение предметов
///  -  7 - DestroyFromTrain  - уничтожение предметов
/// </summary>
public class NUMoveGoodsDialog : NUDialog<NUMoveGoodsDialog>
{
    /// <summary>
    /// Members are numbered 0 to 7 in declaration order, which is the numbering used in the class
    /// summary.
    /// </summary>
    public enum Type
    {
        MoveTrainToPlatform,
        MovePlatformToTrain,
        PlayerBuysToTrain,
        PlayerBuysToPlatform,
        PlayerSellsFromTrain,
        PlayerSellsFromPlatform,
        SelectQuantity,
        DestroyFromTrain
    }

    public GameObject sliderRow;
    public GameObject infoRow;
    public GameObject coalInfoRow;
    public GameObject profitRow;
    public GameObject currentPriceRow;
    public GameObject warehousePanel;
    public Text carriageText;
    public Text carriageMass;
    public Text warehouseText;
    public Text tenderText;
    public Text tenderMass;
    public Text profitText;
    public Text currentPriceText;
    public Text tradeButtonText;
    public Image imgDealResult;

    public Type dialogType;
    public Slider slider;

    /// <summary>
    /// Economy goods type stored as an int; it is used for economy lookups and cast back to
    /// EEconomyGoodsType when reading item mass.
    /// </summary>
    private int _goodsIndex;
    /// <summary>
    /// Signed total of the pending deal: negative when the player pays and positive when the player
    /// receives; zero disables the trade button in buy and sell modes.
    /// </summary>
    private int _tradeSum;
    private int _tradeSign = 1;
    /// <summary>
    /// Used as slider.minValue by every Show overload; a slider at 0 disables the button in move
    /// modes.
    /// </summary>
    private int _minimumSliderValue;
    /// <summary>
    /// True only after the ITradeable overload. It makes the trade click close immediately and
    /// makes UpdateValues skip the cargo, mass, warehouse and profit readouts.
    /// </summary>
    private bool _isTradeableItem;

    private Button _tradeButton;
    private Text _descriptionText;
    private Text _goodsNameText;
    private Image _getIcon;
    private InputField _inputField;

    /// <summary>
    /// Private copy of the ids passed to the list overload; when non-null, UpdateValues computes
    /// the profit row from these items' bought prices.
    /// </summary>
    private List<int> _itemIds;

    private IPriceProvider _priceProvider;
    private IItemable _itemable;
    private ITradeable _tradeable;
    private ItemContext _itemContext;


    private DialogResultInt CallBackResult { get; set; }

    private bool PlayerBuys
    {
        get
        {
            return dialogType == Type.PlayerBuysToTrain
                   || dialogType == Type.PlayerBuysToPlatform;
        }
    }

    private bool PlayerSells
    {
        get { return dialogType == Type.PlayerSellsFromTrain || dialogType == Type.PlayerSellsFromPlatform; }
    }

    private bool PlayerMoves
    {
        get { return dialogType == Type.MoveTrainToPlatform || dialogType == Type.MovePlatformToTrain || dialogType == Type.DestroyFromTrain; }
    }

    [UsedImplicitly]
    private void Awake()
    {
        // Child paths are fixed. If a renamed or moved object makes FindChild return null, the
        // chained call throws here.
        _tradeButton = transform.FindChild("Main/BottomRow/ButtonTrade").gameObject.GetComponent<Button>();
        _descriptionText = transform.FindChild("Main/Description/BlueBack/Frame/Text").GetComponent<Text>();
        _goodsNameText = transform.FindChild("Main/Description/BlueBack/Frame/TitleRow/Title/Text").GetComponent<Text>();
        _getIcon = transform.FindChild("Main/Row0/Icon").GetComponent<Image>();
        _inputField = transform.FindChild("Main/ValueRow/Input").GetComponent<InputField>();
    }

    private string Description
    {
        set { _descriptionText.text = value; }
    }

    private string GoodsName
    {
        set { _goodsNameText.text = value.ToUpper(); }
    }

    /// <summary>
    /// Parses the typed text and returns 0 on empty or non-numeric input, including numbers too
    /// large for an int.
    /// </summary>
    private int InputField
    {
        get
        {
            int value;
            if (int.TryParse(_inputField.text, out value))
                return value;
            return 0;
        }
    }

    private void SetInputField(string value)
    {
        // Validation is switched off while the value is written, so the assigned text is stored as
        // given; integer-only typing is restored for the user afterwards.
        _inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.None;
        _inputField.text = value;
        _inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.Integer;
    }

    private int SliderValue
    {
        get { return (int)slider.value; }
        set
        {
            // Unity's Slider clamps assigned values to minValue..maxValue, so the arrow buttons
            // and typed input cannot push it out of range.
            slider.value = value;
        }
    }

    private int MaxSliderValue
    {
        get { return (int)slider.maxValue; }
    }

    /// <summary>
    /// Opens the dialog for a single tradeable entity and does nothing when no price provider is
    /// given. When the entity is an item, or a transaction whose subject is an item, the item's own
    /// Count replaces the quantity argument, and its item context supplies the mass.
    /// </summary>
    public void Show(ITradeable entity, int quantity, Type showDialogType, IPriceProvider shop,
        DialogResultInt callBackResult)
    {
        if (shop == null)
            return;

        dialogType = showDialogType;
        _priceProvider = shop;
        _itemContext = null;
        _itemIds = null;

        CallBackResult = callBackResult;
        _isTradeableItem = true;
        infoRow.SetActive(false);
        coalInfoRow.SetActive(false);
        profitRow.SetActive(false);
        currentPriceRow.SetActive(false);

        GoodsName = entity.Name.Localize(ELCategory.Name);
        _getIcon.sprite = entity.Icon;

        String caption = string.Empty;
        String trailingMsg = string.Empty;
        _tradeable = entity;
        
        IItemable item = entity as IItemable;
        ITransaction trans = entity as ITransaction;
        _itemable = item;

        // Falls back to the item carried by a transaction so that count and mass still come from a
        // real item.
        if (_itemable == null && trans != null) _itemable = trans.Subject as IItemable;

        if (_itemable != null)
        {
            quantity = _itemable.Count;
            _itemContext = ItemDataBase.GetItemContext(_itemable.BaseTypeID);
        }
        else
        {
            sliderRow.SetActive(false);
            _inputField.gameObject.SetActive(false);
        }
            

        // These lines decide the final visibility: the slider and input appear only when more than
        // one unit can be chosen, whatever the earlier branch set.
        sliderRow.SetActive(quantity > 1);
        _inputField.gameObject.SetActive(quantity > 1);
        slider.minValue = _minimumSliderValue;
        slider.maxValue = quantity;
        SliderValue = quantity;

        caption = PlayerBuys ? "Do you want to buy {itemName}?" : "Do you want to sell {itemName}?";
        caption = caption.Localize(ELCategory.GameLogic).Replace("{itemName}", entity.Name.Localize(ELCategory.Items));
        caption += trailingMsg;

        // With nothing appended to the question, it is padded with a blank line above and below.
        if (string.IsNullOrEmpty(trailingMsg))
            caption = "\n" + caption + "\n";

        Description = caption;
        UpdateValues();
        Show(true);
    }

    /// <summary>
    /// Opens the dialog for a bulk economy good, building the description from the good's context,
    /// with colour-coded flammability and fragility. Buy modes shrink the default quantity to what
    /// fits and what the economy allows; the slider maximum keeps the passed quantity.
    /// </summary>
    public void Show(EEconomyGoodsType goodsType, int quantity, Type showDialogType, Economy economy,
        DialogResultInt callBackResult)
    {
        _priceProvider = economy;
        _itemIds = null;
        _itemContext = null;
        _isTradeableItem = false;
        dialogType = showDialogType;
        CallBackResult = callBackResult;
        // Buy modes show the general cargo info row, or the coal-specific row for coal, but never
        // both.
        infoRow.SetActive(PlayerBuys && goodsType != EEconomyGoodsType.Coal);
        coalInfoRow.SetActive(PlayerBuys && goodsType == EEconomyGoodsType.Coal);
        profitRow.SetActive(false);
        sliderRow.SetActive(true);
        currentPriceRow.SetActive(true);
        _inputField.gameObject.SetActive(true);

        _goodsIndex = (int) goodsType;

        EconomyItemContext c =
            BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.GetEconomyItemContext(goodsType);

        _tradeable = economy[goodsType];

        GoodsName = c.name.Localize(ELCategory.Items);

        StringBuilder sb = new StringBuilder();
        sb.Append(c.description.Localize(ELCategory.Items));
        sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);

        // Ratings at 0.9 or lower get the positive colour, above 1.1 the negative colour, and
        // anything in between grey; for example 0.8 is positive and 1.2 is negative.
        Color clr = (c.flammability <= 0.9f) ? UIHelper.clrPositiveDarkBG :
                        ((c.flammability > 1.1f) ? UIHelper.clrNegativeDarkBG : UIHelper.clrLightGray);
        sb.Append("Flammability".Localize(ELCategory.Items));
        sb.Append(": ");
        sb.Append(UIHelper.FlamabilityToString(c.flammability).SetColor(clr));
        sb.Append(Environment.NewLine);

        clr = (c.fragility <= 0.9f) ? UIHelper.clrPositiveDarkBG :
                        ((c.fragility > 1.1f) ? UIHelper.clrNegativeDarkBG : UIHelper.clrLightGray);
        sb.Append("Fragility".Localize(ELCategory.Items));
        sb.Append(": ");
        sb.Append(UIHelper.FragilityToString(c.fragility).SetColor(clr));


        Description = sb.ToString();

        _getIcon.sprite = c.icon;
        slider.minValue = _minimumSliderValue;
        slider.maxValue = quantity;
        // Worked example: quantity 50, 10 free cargo slots, coal needing 5 more gives 15. If
        // MaxQuantityPlayerCanBuy returns 12, the default becomes 12, while the slider can still
        // reach 50.
        if (PlayerBuys)
        {
            int totalFreeSpace = Train.userTrain.FreeCargoSpace;

            // Coal can also go into the tender, so what the train still needs is added to the free
            // cargo space.
            if (goodsType == EEconomyGoodsType.Coal)
                totalFreeSpace += Train.userTrain.CoalItemsNeeded;

            if (quantity > totalFreeSpace)
                quantity = totalFreeSpace;
            
            int maxQuantPlayerCanBuy = economy.MaxQuantityPlayerCanBuy(_goodsIndex);
            
            if (maxQuantPlayerCanBuy < quantity)
                quantity = maxQuantPlayerCanBuy;   
        }

        // The default is never below 1, even with no free space; the trade button and cargo checks
        // handle the rest.
        if (quantity < 1) quantity = 1;

        SliderValue = quantity;
        SetInputField(SliderValue.ToString());
        UpdateValues();
        Show(true);
    }

    /// <summary>
    /// Opens the dialog for concrete warehouse or cargo items given by id. The goods type comes
    /// from the first id, and the method returns without showing anything when the list is empty or
    /// that first item is not an EconomyItem. Sell modes also show a profit row based on the items'
    /// bought prices.
    /// </summary>
    public void Show(List<int> itemIds, Type showDialogType, Economy economy,
      DialogResultInt callBackResult)
    {
        _itemContext = null;
        _priceProvider = economy;
        // The list is copied, so later changes to the caller's list do not affect the profit
        // calculation.
        _itemIds = new List<int>(itemIds);

        if (_itemIds.Count == 0)
            return;

        _isTradeableItem = false;
        int itemsQuantity = _itemIds.Count;
        EconomyItem ei = Game.itemManager.ItemById(_itemIds[0]) as EconomyItem;

        if (ei == null)
            return;

        EEconomyGoodsType goodsType = ei.goodsType;

        dialogType = showDialogType;
        CallBackResult = callBackResult;
        _tradeable = economy[goodsType];

        currentPriceRow.SetActive(true);
        infoRow.SetActive(goodsType != EEconomyGoodsType.Coal);
        coalInfoRow.SetActive(PlayerBuys && goodsType == EEconomyGoodsType.Coal);
        profitRow.SetActive((showDialogType == Type.PlayerSellsFromTrain) || (showDialogType == Type.PlayerSellsFromPlatform));
        sliderRow.SetActive(true);
        _inputField.gameObject.SetActive(true);

        _goodsIndex = (int)goodsType;

        EconomyItemContext c =
            BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.GetEconomyItemContext(goodsType);

        GoodsName = c.name.Localize(ELCategory.Items);

        StringBuilder sb = new StringBuilder();
        sb.Append(c.description.Localize(ELCategory.Items));
        sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);

        Color clr = (c.flammability <= 0.9f) ? UIHelper.clrPositiveDarkBG :
                        ((c.flammability > 1.1f) ? UIHelper.clrNegativeDarkBG : UIHelper.clrLightGray);
        sb.Append("Flammability".Localize(ELCategory.Items));
        sb.Append(": ");
        sb.Append(UIHelper.FlamabilityToString(c.flammability).SetColor(clr));
        sb.Append(Environment.NewLine);

        clr = (c.fragility <= 0.9f) ? UIHelper.clrPositiveDarkBG :
                        ((c.fragility > 1.1f) ? UIHelper.clrNegativeDarkBG : UIHelper.clrLightGray);
        sb.Append("Fragility".Localize(ELCategory.Items));
        sb.Append(": ");
        sb.Append(UIHelper.FragilityToString(c.fragility).SetColor(clr));

        // Production info is appended after a line break; the check is always true because p
        // starts with a newline.
        String p = Environment.NewLine;
        p += economy[_goodsIndex].ProductionToString;

        if (!string.IsNullOrEmpty(p))
            sb.Append(p);

        Description = sb.ToString();

        _getIcon.sprite = c.icon;
        slider.minValue = _minimumSliderValue;

        // For PlayerBuysToTrain only the default value shrinks; maxValue stays the full item
        // count. For MovePlatformToTrain the maximum itself shrinks. Example: 10 items with 4 free
        // slots gives a range and default of 4.
        int maxValue = itemsQuantity;
        int freeSpace = Train.userTrain.FreeCargoSpace;

        if (showDialogType == NUMoveGoodsDialog.Type.PlayerBuysToTrain)
        {
            if (itemsQuantity > freeSpace)
                itemsQuantity = freeSpace;

            int maxQuantityPlayerCanBuy = economy.MaxQuantityPlayerCanBuy(_goodsIndex);
            if (itemsQuantity > maxQuantityPlayerCanBuy)
                itemsQuantity = maxQuantityPlayerCanBuy;

        }
        else if (showDialogType == NUMoveGoodsDialog.Type.MovePlatformToTrain)
        {
            // Coal moved from the platform can also fill the tender, so its free coal space adds
            // to the limit.
            if(goodsType == EEconomyGoodsType.Coal)
            {
                int freeCoalFreeSpace = Train.userTrain.Tender.FreeCoalSpace;
                freeSpace += freeCoalFreeSpace;
            }

            maxValue = Mathf.Min(itemsQuantity, freeSpace);
        }

        if (itemsQuantity < 1)
            itemsQuantity = 1;


        // Keeps the default inside 1..maxValue; Mathf.Clamp checks the low bound first.
        itemsQuantity = Mathf.Clamp(itemsQuantity, 1, maxValue);

        slider.maxValue = maxValue;
        SliderValue = itemsQuantity;


        // Buying coal is further capped by free tender space. With no train or tender, or a full
        // tender, an alert is shown and the method returns before Show(true), so the dialog stays
        // hidden.
        if (goodsType == EEconomyGoodsType.Coal && PlayerBuys)
        {
            if (Train.userTrain == null || Train.userTrain.Tender == null)
            {
                UIManager.instance.ShowNoTenderForCoalAlert();
                return;
            }

            int freeCoalFreeSpace = Train.userTrain.Tender.FreeCoalSpace;
            maxValue = Mathf.Min(maxValue, freeCoalFreeSpace);
            SliderValue = maxValue;
            slider.maxValue = maxValue;

            if (maxValue == 0)
            {
                UIManager.instance.ShowNoRoomForCoalAlert();
                return;
            }
        }

        SetInputField(SliderValue.ToString());
        UpdateValues();
        Show(true);
    }

    /// <summary>
    /// Opens the dialog to destroy a number of units of a train item. There is no price provider,
    /// so prices are 0. The item context's localized description is appended to the text, and the
    /// optional caption replaces the dialog caption.
    /// </summary>
    public void ShowForDestruction(IGridableItem item, int quantity,
                                   DialogResultInt callBackResult, String caption = null)
    {
        dialogType = Type.DestroyFromTrain;

        if (caption != null)
            Caption = caption;

        _priceProvider = null;
        _itemIds = null;

        CallBackResult = callBackResult;
        _isTradeableItem = false;
        infoRow.SetActive(true);
        coalInfoRow.SetActive(false);
        profitRow.SetActive(false);
        currentPriceRow.SetActive(false);
        GoodsName = item.Name.Localize(ELCategory.Name);
        _getIcon.sprite = item.Icon;
        _itemContext = ItemDataBase.GetItemContext(item.BaseTypeID);

        String _caption = string.Empty;
        // Supplies the body text; if it is empty, the text is padded with newlines below.
        String trailingMsg = _itemContext.description;
        
        _tradeable = null;
        _itemable = item;

        sliderRow.SetActive(quantity > 1);
        _inputField.gameObject.SetActive(quantity > 1);
        slider.minValue = _minimumSliderValue;
        slider.maxValue = quantity;
        SliderValue = quantity;

        _caption = _caption.Localize(ELCategory.GameLogic).Replace("{itemName}", item.Name.Localize(ELCategory.Items));
        _caption += trailingMsg.Localize(ELCategory.Items);

        if (string.IsNullOrEmpty(trailingMsg))
            _caption = "\n" + _caption + "\n";

        Description = _caption;
        UpdateValues();
        Show(true);
    }

    public void Hide()
    {
        Show(false);
    }

    /// <summary>
    /// Confirms the choice. For non-tradeable buys into the train it returns without a callback or
    /// closing when the UI manager reports too little cargo space for the chosen amount.
    /// </summary>
    public void OnButtonTradeClicked()
    {
        if (_isTradeableItem)
            Show(false);
        else
        {
            int sliderValue = SliderValue;

            if (dialogType == Type.PlayerBuysToTrain && !UIManager.instance.IsTrainHaveCargoSpace(sliderValue))
                return;
        }

        if (CallBackResult != null)
        {
            CallBackResult(true, SliderValue);
            // Cleared after use, so a later OnCloseAction does not also report false for the same
            // dialog.
            CallBackResult = null;
        }

        Show(false);
    }

    public void OnButtonLeftClicked()
    {
        SliderValue--;
    }

    public void OnButtonRightClicked()
    {
        SliderValue++;
    }

    /// <summary>
    /// Move and destroy modes enable the button whenever the quantity is nonzero and show a fixed
    /// label. Buy and sell modes need a nonzero trade sum, and purchases also need money plus the
    /// (negative) sum to stay at or above 0. Example: 50 money and a sum of -60 disables Buy.
    /// </summary>
    private void UpdateTradeButton()
    {
        if (PlayerMoves)
        {
            _tradeButton.interactable = (SliderValue == 0) ? false : true;

            if (dialogType == Type.DestroyFromTrain)
                tradeButtonText.text = "Delete".Localize(ELCategory.GameLogic);
            else
                tradeButtonText.text = "Move".Localize(ELCategory.GameLogic);

            return;
        }

        int money = (int)Game.player.Money;
        _tradeButton.interactable = (_tradeSum != 0) && !(PlayerBuys && (money + _tradeSum) < 0);

        // The price is shown without its sign and coloured by it: black for 0, dark red for cost,
        // dark green for income.
        string color = _tradeSum == 0 ? "black" : _tradeSum < 0 ? "#440000" : "#004000";
        string tmpl = PlayerBuys ? "Buy {price}".Localize(ELCategory.GameLogic) : "Sell {price}".Localize(ELCategory.GameLogic);
        int price = Math.Abs(_tradeSum);
        tradeButtonText.text = tmpl.Replace("{price}", UIHelper.MoneyToString(price, true, false, false).SetColor(color));
    }

    /// <summary>
    /// Recomputes everything that depends on the slider and ends by refreshing the trade button;
    /// OnSliderChanged calls it on every change. It writes the value back to the input field first
    /// so typed and slid values stay in step.
    /// </summary>
    private void UpdateValues()
    {
        SetInputField(SliderValue.ToString());

        _tradeSign = PlayerBuys ? -1 : 1;

        // The provider quotes a per-unit price for the whole chosen amount. Without a provider
        // both prices are 0, so destroy mode yields a zero sum.
        float buyPrice = _priceProvider != null ? _priceProvider.BuyPrice(_tradeable, SliderValue) : 0;
        float sellPrice = _priceProvider != null ? _priceProvider.SellPrice(_tradeable, SliderValue) : 0;

        float unitPrice = PlayerBuys ? buyPrice : sellPrice;

        // The unit price is truncated before multiplying. Example: buying 5 at 12.7 gives 12 × 5 ×
        // -1 = -60.
        _tradeSum = ((int)unitPrice) * SliderValue * _tradeSign;

        // A sum equal to Int32.MinValue is logged as invalid and zeroed, which leaves the trade
        // button disabled.
        if (_tradeSum == Int32.MinValue)
        {
            Debug.LogError("Bad _tradeSum. Check BasePrice.");
            _tradeSum = 0;
        }

        if (!_isTradeableItem)
        {
            currentPriceText.text = (SliderValue > 0) ? UIHelper.MoneyToString(unitPrice, true, false, false) + " / " + "pcs".Localize(ELCategory.GameLogic) :
                                                        string.Empty;

            if (PlayerBuys)
            {
                Sprite sprite = Game.economyManager.statistic.GetDealBuyForecastSprite(_goodsIndex, unitPrice);

                // The forecast icon is hidden when no sprite is found, nothing is chosen, trading
                // clues are off, or the goods index is 8.
                if (sprite == null || SliderValue == 0 || !Game.economyManager.TradingClues || _goodsIndex == 8)
                {
                    imgDealResult.gameObject.SetActive(false);
                    
                }
                else
                {
                    imgDealResult.gameObject.SetActive(true);
                    imgDealResult.sprite = sprite;
                }
            }
            else
            {
                imgDealResult.gameObject.SetActive(false);
            }

            Train train = Train.userTrain;
            int freeCargoSpace = train.FreeCargoSpace;
            int busyCargoSpace = train.MaxCargoSpace - train.FreeCargoSpace;
            // Signed change in train cargo. Loading fills at most the free slots; unloading from
            // the train is shown as negative and capped at the occupied slots; platform-only
            // trades leave the train unchanged. Example: slider 7, 5 free gives 5; selling from
            // the train with 3 occupied gives -3.
            int itemsPostTrading = (SliderValue > freeCargoSpace) ? freeCargoSpace : SliderValue;

            if (dialogType == Type.MoveTrainToPlatform || dialogType == Type.PlayerSellsFromTrain || dialogType == Type.DestroyFromTrain)
                itemsPostTrading = (SliderValue > busyCargoSpace) ? -busyCargoSpace : -SliderValue;
            else if (dialogType == Type.PlayerSellsFromPlatform || dialogType == Type.PlayerBuysToPlatform)
                itemsPostTrading = 0;

            float massNow = _itemContext != null ? _itemContext.mass : BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.GetEconomyItemContext((EEconomyGoodsType)_goodsIndex).mass;
            float massAfterTrading = itemsPostTrading * massNow;

            // The town's minimum leave speed is converted from mph to m/s so it can be compared
            // with the train's mass-limited top speed. The mass text turns red when the traded
            // mass would drop the train below that speed.
            float minSpeed = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.minSpeedLeaveTownMph * MathHelper.CnvMilePerHourToMeterPerSec;
            float maxSpeed = train != null ? train.Movement.GetMaxSpeedByMass(
                train.Mass + massAfterTrading, false) : minSpeed;
            string maxSpeedColor = (maxSpeed >= minSpeed) ? "#B3AF8D" : "#FF3333";
            
            carriageText.text = ((itemsPostTrading > 0) ? itemsPostTrading.ToString().SetColor("#44CC44") : "0")
                                + "/" + freeCargoSpace;

            // Negative changes replace the coloured "n/free" form with the bare signed number.
            if(itemsPostTrading < 0)
                carriageText.text = itemsPostTrading.ToString();


            
            carriageMass.text = (itemsPostTrading != 0) ?
                UIHelper.ExtendedMassToString(massAfterTrading, true, default(Color), true, false).SetColor(maxSpeedColor) : string.Empty;

            // Units that do not fit in the train are shown as going to the warehouse. Example:
            // slider 7 with 5 free slots shows "+2". The mode-specific branches below may
            // overwrite this.
            if (SliderValue > freeCargoSpace && dialogType != Type.DestroyFromTrain)
            {
                warehousePanel.gameObject.SetActive(true);
                warehouseText.text = "+" + (SliderValue - freeCargoSpace);
            }
            else
                warehousePanel.gameObject.SetActive(false);

            // Selling from the train takes any excess beyond the train's occupied slots from the
            // warehouse. Example: 7 sold with 3 aboard shows "-4".
            if (dialogType == Type.PlayerSellsFromTrain)
            {
                if (SliderValue > busyCargoSpace)
                {
                    warehousePanel.gameObject.SetActive(true);
                    warehouseText.text = "-" + (SliderValue - busyCargoSpace);
                }
                else
                    warehousePanel.gameObject.SetActive(false);

            }
            else if (dialogType == Type.PlayerSellsFromPlatform || dialogType == Type.MovePlatformToTrain)
            {
                if (SliderValue > 0)
                {
                    warehousePanel.gameObject.SetActive(true);
                    warehouseText.text = "-" + SliderValue;
                }
                else
                    warehousePanel.gameObject.SetActive(false);
            }
            else if (dialogType == Type.MoveTrainToPlatform || dialogType == Type.PlayerBuysToPlatform)
            {
                if (SliderValue > 0)
                {
                    warehousePanel.gameObject.SetActive(true);
                    warehouseText.text = "+" + SliderValue;
                }
                else
                    warehousePanel.gameObject.SetActive(false);
            }

            // The tender readout assumes the whole chosen amount is coal going into the tender,
            // whatever the goods type.
            if (train.Tender != null)
            {
                tenderText.text = ((SliderValue > 0) ? SliderValue.ToString().SetColor("#44CC44") : "0")
                                + "/" + train.Tender.FreeCoalSpace;

                tenderMass.text = (SliderValue > 0) ?
                    UIHelper.ExtendedMassToString(SliderValue * massNow, true, default(Color), false, false).SetColor(maxSpeedColor) : string.Empty;
            }

            if (_itemIds != null)
            {
                float price = 0;


                // Averages bought prices over the first MaxSliderValue items and scales the
                // average to the chosen amount. Example: bought at 10, 20 and 30 with a maximum of
                // 3 gives an average of 20. Selling 2 for a sum of 50 against a cost of 40 shows a
                // profit of 10.
                for (int i = 0, iLen = Mathf.Min(_itemIds.Count, MaxSliderValue); i < iLen; i++)
                {
                    EconomyItem ei = Game.itemManager.ItemById(_itemIds[i]) as EconomyItem;

                    if (ei == null)
                        continue;

                    
                    price += ei.boughtPrice;
                }


                // A zero maximum gives an average of 0 and avoids dividing by zero.
                float averagePrice = (MaxSliderValue != 0) ? (price / MaxSliderValue) : 0;

                price = averagePrice * SliderValue;

                string color = _tradeSum > price ? "#33DD33" : "#FF3333";
                profitText.text = (_tradeSum > price) ? "Profit".Localize(ELCategory.GameLogic) : "Loss".Localize(ELCategory.GameLogic);
                profitText.text += " " + UIHelper.MoneyToString(_tradeSum - price, true, false, false).SetColor(color);
            }
        }

        UpdateTradeButton();
    }

    public void OnSliderChanged()
    {
        UpdateValues();
    }

    public void OnInputChanged()
    {
    }

    /// <summary>
    /// Applies typed text to the slider, which clamps it to its range; the field is then rewritten
    /// so it shows the clamped number. Example: 999 with a maximum of 20 shows 20.
    /// </summary>
    public void OnInputFinished()
    {
        SliderValue = InputField;
        SetInputField(SliderValue.ToString());
    }

    /// <summary>
    /// Closing reports false with the current quantity to any pending callback and drops the price
    /// provider before the base close.
    /// </summary>
    public override void OnCloseAction()
    {
        if (CallBackResult != null)
        {
            CallBackResult(false, SliderValue);
            CallBackResult = null;
        }

        _priceProvider = null;
        base.OnCloseAction();
    }
}
