/*
 * One cell in an item grid that shows an item from a holder and lets the player drag it onto
 * another holder. Init binds the item and its origin holder, then fills icon, tooltip, price tag
 * and count label. A permitted drag lifts the cell under the UI root and makes it follow the
 * pointer. On release, the first raycast hit whose drop handler's holder accepts the item gets it.
 * Moving into or out of a market opens a sell or buy dialog whose callback does the transfer;
 * other moves happen at once, and a slot's previous item is swapped out. The static selection is
 * shared by every cell, and the cell showing that item claims it in Update.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemUIController : MonoBehaviour, IDragHandler, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IItemDropHandler
{
    #region Exposed for prefab
    public bool isActive;
    public GameObject priceTagGo;
    public Text priceTag;
    public Text countLabel;
    public Image iconImage;
    public Image priceTagImage;
    public NUToolTip toolTip;
    public NUInfoProvider infoProvider;
    public ItemDropHandler myDropHandler;
    #endregion

    #region Privates
    private IItemable _item;
    /// <summary>
    /// Holder the item came from. It sets the price kind, the tag color, the drag permission and
    /// the source of any transfer, and it is exposed to other cells through Holder.
    /// </summary>
    private IItemHoldable _originHolder;
    private Transform _cachedTransform;
    /// <summary>
    /// Parent and world position saved at drag start; they are restored when a drag ends without a
    /// drop or is forcibly cancelled.
    /// </summary>
    private Transform _cachedParent;
    private Vector3 _beforeDragPosition;
    private Color _cachedTagColor;
    /// <summary>
    /// Updated through ref by UIHelper.IsDoubleClick to tell single clicks from double clicks.
    /// </summary>
    private float _lastClickTime;
    /// <summary>
    /// True only between a permitted OnBeginDrag and the matching end or forced drop; OnDrag and
    /// OnEndDrag do nothing while it is false.
    /// </summary>
    private bool _dragStarted;
    private bool _allowToDrag;
    private bool _showPriceTag;
    private bool _showCountTag;
    // ReSharper disable once InconsistentNaming
    private static IItemable _selected;
    public GameObject selectionObject;
    /// <summary>
    /// Cell that last claimed the selection; ForceDropCurrentItem acts on this one.
    /// </summary>
    private static ItemUIController _selectedController;
    #endregion

    #region Properties
    /// <summary>
    /// Changing to a different item clears the owning controller, so the matching cell's Update
    /// reclaims it and emulates an info click. Setting the same item keeps the owner. Setting null
    /// also clears the info listener, if one exists.
    /// </summary>
    public static IItemable Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            if (_selected != value)
            {
                _selectedController = null;
            }
            _selected = value;

            if (_selected == null && NUInfoProvider.Listener != null)
            {
                NUInfoProvider.Listener.Clear();
            }
        }
    }

    /// <summary>
    /// Market items turn to the disabled color unless BasePrice is strictly less than the player's
    /// money; a price of 100 with 100 money shows disabled. Other holders always use the enabled
    /// color. This needs _originHolder to be set.
    /// </summary>
    private Color PriceTagColor
    {
        get
        {
            SpecialModifiersGUIContext guiContext = SpecialModifiersGUI.Context;
            
            return _originHolder.HolderType == EItemHolderType.MarketChest
                ? (_item.BasePrice < Game.player.Money ? guiContext.clrItemTagPriceEnable : guiContext.clrItemTagPriceDisable) 
                : guiContext.clrItemTagPriceEnable;
        }
    }
    #endregion

    #region Interface
    /// <summary>
    /// Pointing the drop handler at this cell lets other cells' OnEndDrag raycasts read this cell's
    /// Holder as a drop target.
    /// </summary>
    public void Init(IItemable item, IItemHoldable holder, bool showPriceTag, bool allowToDrag)
    {
        _item = item;
        _showPriceTag = showPriceTag;
        _allowToDrag = allowToDrag;

        _cachedTransform = transform;
        myDropHandler.handler = this;
        myDropHandler.enabled = true;

        infoProvider.Init(item);
        _originHolder = holder;
        var equippedSelection = selectionObject.transform.FindChild("Frame").gameObject;
        var halfEquppedSlection = selectionObject.transform.FindChild("Frame2").gameObject;

        // Slot holders show the Frame2 selection frame; every other holder, or a null one, shows
        // Frame.
        var isSlot = holder != null && holder.HolderType == EItemHolderType.Slot;
        equippedSelection.SetActive(!isSlot);
        halfEquppedSlection.SetActive(isSlot);


        iconImage.sprite = item.Icon;
        
        // A quality prefix is localized and placed before the item name, with a space; an empty or
        // null prefix adds nothing.
        string prefix = string.IsNullOrEmpty(item.QualityPrefix) ? string.Empty : item.QualityPrefix.Localize(ELCategory.Items) + " ";
        toolTip.text = prefix + item.Name; 

        if (priceTag != null)
        {
            if (showPriceTag)
            {
                priceTagGo.SetActive(true);
                priceTag.text = GetPrice();
            }
            else
            {
                priceTagGo.SetActive(false);
            }
        }

        // The count label and price tag color are set only when a holder is given. Counts show for
        // stackable items outside slots, for example "x3".
        if (countLabel != null && holder != null)
        {
            _showCountTag = item.IsStackable && holder.HolderType != EItemHolderType.Slot;
            countLabel.gameObject.SetActive(_showCountTag);
            countLabel.text = "x" + item.Count;
            priceTagImage.color = PriceTagColor;
        }
    }

    public int GetItemID()
    {
        return _item.Id;
    }

    /// <summary>
    /// Dragging needs all of these: dragging allowed at Init, the origin holder allowing removal
    /// (asked with null), the item not being the default secondary weapon, and either no current
    /// character or a crew member.
    /// </summary>
    private bool CheckPermission()
    {
        return _allowToDrag && _originHolder.AllowsRemoval(null) && _item.Id != DefaultConstants.DefaultSecondaryWeaponId 
            && (NUPersonEquipped.currentCharacter == null || NUPersonEquipped.currentCharacter.IsCrewMember);
    }

    /// <summary>
    /// Player chest and slot items show what the talking person would pay (SellPrice), and market
    /// items what they charge (BuyPrice), each for one unit. With no UIManager, no talking person,
    /// no holder or another holder type, the result is an empty string.
    /// </summary>
    public string GetPrice()
    {
        var talkingPerson = UIManager.IsAlive ? UIManager.instance.PersonDialog.TalkingPerson : null;
        if (_originHolder != null && talkingPerson != null)
        {
            switch (_originHolder.HolderType)
            {
                case EItemHolderType.PlayerChest:
                case EItemHolderType.Slot:
                    return UIHelper.MoneyToString(talkingPerson.SellPrice(_item, 1), true, false, false);
                case EItemHolderType.MarketChest:
                    return UIHelper.MoneyToString(talkingPerson.BuyPrice(_item, 1), true, false, false);
            }
        }
        return string.Empty;
    }

    #endregion

    #region Drag/Drop
    public void OnBeginDrag(PointerEventData eventData)
    {
        _dragStarted = CheckPermission();
        if (_dragStarted)
        {
            // Reparenting under the UI root keeps world position (true) so the cell does not jump.
            // Disabling its own drop handler keeps the release raycast from treating this cell as
            // a target.
            _cachedParent = _cachedTransform.parent;
            _beforeDragPosition = _cachedTransform.position;
            _cachedTransform.SetParent(UIManager.instance.NURoot, true);
            myDropHandler.enabled = false;

            Selected = _item;
            countLabel.gameObject.SetActive(false);
            if (_showPriceTag)
            {
                priceTagGo.gameObject.SetActive(false);
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if(_dragStarted)
        {
            _cachedTransform.position = eventData.position;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if(!_dragStarted)
        {
            return;
        }
        // The sound plays for every permitted release, including one that returns to its origin.
        Game.soundManager.PlayUISound(ESoundUI.DragAndDrop);

        Selected = _item;
        var movedItem = _item;
        _dragStarted = false;
        var isDropped = false;
        if (_showPriceTag)
        {
            priceTagGo.gameObject.SetActive(true);
        }

        // Hits are walked in the order EventSystem returns them. Only enabled ItemDropHandlers
        // whose holder accepts the item count as targets.
        var raycastedObjects = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raycastedObjects);
        IItemHoldable destinationHolder;
        var sourceHolder = _originHolder;
        for (var i = 0; i < raycastedObjects.Count; i++)
        {
            var raycastedObject = raycastedObjects[i];
            var dropHandler = raycastedObject.gameObject.GetComponent<ItemDropHandler>();
            destinationHolder = dropHandler != null && dropHandler.enabled ? dropHandler.handler.Holder : null;

            if (destinationHolder != null && destinationHolder.Accepts(movedItem))
            {
                countLabel.gameObject.SetActive(movedItem.IsStackable && destinationHolder.HolderType != EItemHolderType.Slot);

                var priceProvider = UIManager.instance.PersonDialog.TalkingPerson;
                // Market-bound from anywhere else is a sale. The transfer and isDropped both
                // happen only inside the dialog callback, so if the dialog answers after this
                // method returns, the later isDropped check sees false and the cell goes back to
                // its place.
                if (destinationHolder.HolderType == EItemHolderType.MarketChest && sourceHolder.HolderType != EItemHolderType.MarketChest)
                {
                    UIManager.instance.MoveGoodsDialog.Show(movedItem, 1, NUMoveGoodsDialog.Type.PlayerSellsFromTrain, priceProvider,
                        (callbackResult, quantity) =>
                        {
                            if (!callbackResult)
                            {
                                return;
                            }
                            // The whole stack is removed, and any excess goes back. A stack of 5
                            // sold 2 at a time leaves 3 in the source and moves a split-off 2.
                            sourceHolder.RemoveItem(movedItem);
                            if (movedItem.Count > quantity)
                            {
                                var removedItem = movedItem.Pop(quantity);
                                sourceHolder.AddItem(movedItem);
                                movedItem = removedItem;
                            }
                            destinationHolder.AddItem(movedItem);
                            Game.player.Sell(priceProvider, movedItem, EPayment.Items, quantity);
                            // The destination's current item becomes the selection. When that is
                            // null, a destination chest holding the moved item selects it
                            // directly; otherwise any open weapon-slot dialogs refresh.
                            Selected = destinationHolder.Current;
                            if (Selected == null)
                            {
                                var destinationChestHolder = destinationHolder as Chest;
                                if (destinationChestHolder != null && destinationChestHolder.Contains(movedItem))
                                {
                                    Selected = movedItem;
                                }
                                else
                                {
                                    if (UIManager.instance.PersonDialog.IsActive)
                                    {
                                        UIManager.instance.PersonDialog.UpdateWeaponSlots();
                                    }
                                    if (UIManager.instance.TeamMateDialog.IsActive)
                                    {
                                        UIManager.instance.TeamMateDialog.UpdateWeaponSlots();
                                    }
                                }
                            }
                            isDropped = true;
                        });
                }
                else if (destinationHolder.HolderType != EItemHolderType.MarketChest && sourceHolder.HolderType == EItemHolderType.MarketChest)
                {
                    UIManager.instance.MoveGoodsDialog.Show(movedItem, 1, NUMoveGoodsDialog.Type.PlayerBuysToTrain, priceProvider,
                        (callbackResult, quantity) =>
                        {
                            if (!callbackResult || !Game.player.CanBuy(priceProvider, movedItem, quantity))
                            {
                                return;
                            }
                            // Before buying into a slot, the slot's item goes to the hero chest,
                            // but only if its Id is non-negative.
                            if (destinationHolder.HolderType == EItemHolderType.Slot)
                            {
                                var currentItem = destinationHolder.Current;
                                if (currentItem != null && currentItem.Id >= 0)
                                {
                                    destinationHolder.RemoveItem(currentItem);
                                    Game.player.HeroChest.AddItem(currentItem);
                                }
                            }
                            sourceHolder.RemoveItem(movedItem);
                            if (movedItem.Count > quantity)
                            {
                                var removedItem = movedItem.Pop(quantity);
                                sourceHolder.AddItem(movedItem);
                                movedItem = removedItem;
                            }
                            Game.player.Buy(priceProvider, movedItem, EPayment.Items, quantity);
                            // A slot takes one unit; the rest go to the hero chest. Buying 3 into
                            // a slot puts 1 in the slot and 2 in the chest.
                            if (destinationHolder.HolderType == EItemHolderType.Slot && movedItem.Count > 1)
                            {
                                var removedItem = movedItem.Pop(1);
                                Game.player.HeroChest.AddItem(movedItem);
                                movedItem = removedItem;
                            }
                            destinationHolder.AddItem(movedItem);
                            Selected = destinationHolder.Current;
                            if (Selected == null)
                            {
                                var destinationChestHolder = destinationHolder as Chest;
                                if (destinationChestHolder != null && destinationChestHolder.Contains(movedItem))
                                {
                                    Selected = movedItem;
                                }
                                else
                                {
                                    if (UIManager.instance.PersonDialog.IsActive)
                                    {
                                        UIManager.instance.PersonDialog.UpdateWeaponSlots();
                                    }
                                    if (UIManager.instance.TeamMateDialog.IsActive)
                                    {
                                        UIManager.instance.TeamMateDialog.UpdateWeaponSlots();
                                    }
                                }
                            }
                            isDropped = true;
                        });
                }
                else
                {
                    // A plain move. Into a slot, a stack of 4 is split so 1 moves and 3 go back to
                    // the source; other holders take the whole stack.
                    sourceHolder.RemoveItem(movedItem);
                    if (movedItem.Count > 1 && destinationHolder.HolderType == EItemHolderType.Slot)
                    {
                        var removedItem = movedItem.Pop(1);
                        sourceHolder.AddItem(movedItem);
                        movedItem = removedItem;
                    }
                    // The slot's current item is swapped out. It goes back to the source if the
                    // source is a slot that accepts it, otherwise to the hero chest.
                    if (destinationHolder.HolderType == EItemHolderType.Slot)
                    {
                        var currentItem = destinationHolder.Current;
                        if (currentItem != null && currentItem.Id >= 0)
                        {
                            destinationHolder.RemoveItem(currentItem);
                            if (sourceHolder.HolderType == EItemHolderType.Slot && sourceHolder.Accepts(currentItem))
                            {
                                sourceHolder.AddItem(currentItem);

                            }
                            else
                            {
                                Game.player.HeroChest.AddItem(currentItem);
                            }
                        }
                    }
                    destinationHolder.AddItem(movedItem);
                    Selected = destinationHolder.Current;

                    if (Selected == null)
                    {
                        var destinationChestHolder = destinationHolder as Chest;
                        if (destinationChestHolder != null && destinationChestHolder.Contains(movedItem))
                        {
                            Selected = movedItem;
                        }
                    }
                    isDropped = true;
                }

                // Only the first accepting target is handled; later hits are ignored.
                break;
            }
        }

        // With no drop, the cell goes back to its old parent and position, and the count label
        // gets its Init visibility back.
        if (!isDropped)
        {
            _cachedTransform.SetParent(_cachedParent, true);
            _cachedTransform.position = _beforeDragPosition;
            if (countLabel != null)
            {
                countLabel.gameObject.SetActive(_showCountTag);
            }
        }

        if(UIManager.instance.PersonDialog.IsActive)
        {
            UIManager.instance.PersonDialog.UpdateWeaponSlots();
        }
        if (UIManager.instance.TeamMateDialog.IsActive)
        {
            UIManager.instance.TeamMateDialog.UpdateWeaponSlots();
        }
        // Re-enabling the handler lets other cells drop onto this one again.
        myDropHandler.enabled = true;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(UIHelper.IsDoubleClick(ref _lastClickTime))
        {
            OnDoubleClick(eventData);
        }
        else
        {
            OnClick(eventData);
        }
    }

    private void OnDoubleClick(PointerEventData eventData)
    {
    }

    #endregion

    /// <summary>
    /// Cancels a drag in progress on the selected cell and restores it as a failed drop would,
    /// without moving any item or changing the selection.
    /// </summary>
    public static void ForceDropCurrentItem()
    {
        if(_selectedController != null)
        {
            if (_selectedController._dragStarted)
            {
                _selectedController._dragStarted = false;
                _selectedController._cachedTransform.SetParent(_selectedController._cachedParent, true);
                _selectedController._cachedTransform.position = _selectedController._beforeDragPosition;
                if (_selectedController.countLabel != null)
                {
                    _selectedController.countLabel.gameObject.SetActive(_selectedController._showCountTag);
                }
                if (_selectedController._showPriceTag)
                {
                    _selectedController.priceTagGo.gameObject.SetActive(true);
                }
                _selectedController.myDropHandler.enabled = true;
            }
        }
    }

    [UsedImplicitly]
	private void Update ()
	{
        // Whichever cell shows the selected item takes ownership once and pushes an emulated click
        // to its info provider, so a selection made from elsewhere, such as a finished transfer,
        // still updates the info panel.
        if (_selected == _item && _selectedController != this)
        {
            _selectedController = this;
            infoProvider.EmulateClick();
        }
	    // The selection frame is hidden while this cell is being dragged.
	    selectionObject.SetActive(_selected == _item && !_dragStarted);
        ChackTagColor();
	}

    /// <summary>
    /// Only market items re-evaluate the tag color each frame, because affordability changes with
    /// the player's money. The cached color means the image is written only on a change, and also
    /// on the first check, since the cache starts at the default color.
    /// </summary>
    private void ChackTagColor()
    {
        if (_originHolder == null || _originHolder.HolderType != EItemHolderType.MarketChest)
        {
            return;
        }
        
        var color = PriceTagColor;
        if (_cachedTagColor == color)
        {
            return;
        }

        _cachedTagColor = color;
        priceTagImage.color = _cachedTagColor;
    }

    private void OnClick(PointerEventData eventData)
    {
        // A null event is ignored and changes no selection.
        if (eventData == null)
        {
            return;
        }
        Selected = _item;
        _selectedController = this;
    }

    #region IItemDropHandler
    /// <summary>
    /// Origin holder, read by other cells through their ItemDropHandler as a drop destination.
    /// </summary>
    public IItemHoldable Holder
    {
        get
        {
            return _originHolder;
        }
    }

    public ITransaction OnDropItem(IItemable item, IItemHoldable origin)
    {
        return null;
    }
    #endregion
}
