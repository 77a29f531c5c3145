/*
 * Fills an item details panel. GetDrawData turns an item into a header, a description and a list
 * of ItemInfo rows. Set lays those rows out across caption, value, comparison and skill holders
 * using pooled row objects, and clones a button template for button rows. Rows come from comparing
 * a weapon against the equipped weapon of the same kind when one is set, and otherwise from the
 * item's own info. A Consume button or a Buy/Sell button is appended depending on the shopping
 * flag and the item's holder. Clear returns pooled rows and destroys the button before every
 * redraw.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Text, color, alignment and tooltip settings for one cell, passed to ItemInfoBaseComponent.Draw.
/// </summary>
[Serializable]
public struct DrawOptions
{
	public string value;
	public Color textColor;
	public TextAnchor textAligment;
	public string tooltipText;
	public bool enableTooltip;

	public DrawOptions(string value, Color color, TextAnchor aligment, string tooltipText, bool isTooltipEnabled)
	{
		this.value = value;
		textColor = color;
		textAligment = aligment;
		this.tooltipText = tooltipText;
		this.enableTooltip = isTooltipEnabled;
	}
}

public class NUItemInfoComponent : NUBaseComponent
{
	public Color defaultCaptionColor;
	public Color defaultValueColor;
	public Color defaultComparationColor;
	public Color defaultSkillColor;
	public GameObject template;
	public GameObject buttonTemplate;
	public GameObject captionHolder;
	public GameObject valueHolder;
	public GameObject comparationHolder;
	public GameObject skillHolder;
	public Image icon;
	public Text header;
	public Text description;
	public GameObject descriptionPanel;

	/// <summary>
	/// Rows currently on screen; Clear returns them to _baseInfoItemPool.
	/// </summary>
	private readonly List<ItemInfoBaseComponent> _objectsPool = new List<ItemInfoBaseComponent>();
	private readonly BaseInfoItemPool _baseInfoItemPool = new BaseInfoItemPool();
	private IItemable _item;
	private GameObject _activeButton;
	/// <summary>
	/// When true, the Consume button is left out and Buy or Sell buttons are offered instead.
	/// </summary>
	public bool shopping;
	
	[UsedImplicitly]
	private void Awake()
	{
		// Hides the template so only pooled copies appear as rows.
		template.SetActive(false);
		_baseInfoItemPool.Prepare(template, 5);
	}

	/// <summary>
	/// Hides the header and icon and returns every row to the pool, so the next Set starts from an
	/// empty panel.
	/// </summary>
	public void Clear()
	{
		if (header != null)
		{
			header.transform.parent.gameObject.SetActive(false);
		}
		if (icon != null)
		{
			icon.gameObject.SetActive(false);
		}
		if (_objectsPool.Count > 0)
		{
			for (int i = 0; i < _objectsPool.Count; i++)
			{
				_baseInfoItemPool.Retain(_objectsPool[i]);
			}
			_objectsPool.Clear();
		}
		if (_activeButton != null)
		{
			Destroy(_activeButton);
			_activeButton = null;
		}
	}
	
	/// <summary>
	/// Redraws the last item, which picks up any change in prices, comparisons or trade state.
	/// </summary>
	public void Refresh()
	{
		if (_item != null)
		{
			Set(_item);
		}
	}

	public void Set(IItemable item)
	{
		_item = item;
		// Draw data is built from the new item before Clear tears down the old rows.
		DrawData drawData = GetDrawData(_item);
		Clear();
		if (header != null)
		{
			header.transform.parent.gameObject.SetActive(true);
			header.text = drawData.header;
		}
		if (descriptionPanel != null)
		{
			if (string.IsNullOrEmpty(drawData.description))
			{
				descriptionPanel.gameObject.SetActive(false);
			}
			else
			{
				description.text = drawData.description;
				descriptionPanel.gameObject.SetActive(true);
			}
		}
		if (icon != null)
		{
			icon.gameObject.SetActive(true);
			icon.sprite = _item.Icon;
			icon.color = Color.white;
		}
		// A normal row adds three cells and an advanced weapon row adds four, one per holder, so
		// the holders stay aligned row by row.
		for (int i = 0; i < drawData.info.Count; i++)
		{
			ItemInfo itemInfo = drawData.info[i];
			ItemInfo.Type type = itemInfo.itemInfoType;
			if (type != ItemInfo.Type.Button)
			{
				if (type != ItemInfo.Type.AdvancedWeapon)
				{
					_objectsPool.Add(AddInfoValue(captionHolder, new DrawOptions(itemInfo.caption, defaultCaptionColor, TextAnchor.MiddleRight, string.Empty, false)));
					_objectsPool.Add(AddInfoValue(valueHolder, new DrawOptions(itemInfo.value, defaultValueColor, TextAnchor.MiddleLeft, string.Empty, false)));
					// A comparison result of 0 shows no text; a positive result uses the positive
					// color and a negative result uses the negative color.
					string comparationText = itemInfo.comparationResult == 0 ? string.Empty : itemInfo.comparationValue;
					Color comparationColor = itemInfo.comparationResult > 0 ? BaseSpecialModifiers<SpecialModifiersWeapon, SpecialModifiersWeaponContextHolder, SpecialModifiersWeaponContext>.Context.comparationPositiveColor : BaseSpecialModifiers<SpecialModifiersWeapon, SpecialModifiersWeaponContextHolder, SpecialModifiersWeaponContext>.Context.comparationNegativeColor;
					DrawOptions option = new DrawOptions(comparationText, comparationColor, TextAnchor.MiddleRight, string.Empty, false);
					_objectsPool.Add(AddInfoValue(comparationHolder, option));
				}
				else
				{
					// The caption and skill cells get a tooltip only when their tooltip text is
					// non-empty.
					_objectsPool.Add(AddInfoValue(captionHolder, new DrawOptions(itemInfo.caption, defaultCaptionColor, TextAnchor.MiddleRight, itemInfo.advancedWeaponData.captionTooltip, !string.IsNullOrEmpty(itemInfo.advancedWeaponData.captionTooltip))));
					_objectsPool.Add(AddInfoValue(valueHolder, new DrawOptions(itemInfo.advancedWeaponData.totalValue, defaultValueColor, TextAnchor.MiddleLeft, string.Empty, false)));
					_objectsPool.Add(AddInfoValue(comparationHolder, new DrawOptions(itemInfo.advancedWeaponData.baseValue, defaultComparationColor, TextAnchor.MiddleLeft, string.Empty, false)));
					_objectsPool.Add(AddInfoValue(skillHolder, new DrawOptions(itemInfo.advancedWeaponData.skillValue, defaultSkillColor, TextAnchor.MiddleLeft, itemInfo.advancedWeaponData.tooltipText, !string.IsNullOrEmpty(itemInfo.advancedWeaponData.tooltipText))));
				}
			}
			else
			{
				_activeButton = Instantiate(buttonTemplate);
				// The button is placed right after the template among its siblings.
				_activeButton.transform.SetParent(buttonTemplate.transform.parent, true);
				_activeButton.transform.localScale = Vector3.one;
				_activeButton.transform.SetSiblingIndex(buttonTemplate.transform.GetSiblingIndex() + 1);
				Text buttonText = _activeButton.transform.GetTransformInChildren("Text").GetComponent<Text>();
				if (buttonText != null)
				{
					buttonText.text = itemInfo.caption;
				}
				Button button = _activeButton.GetComponent<Button>();
				if (button != null)
				{
					// Listeners copied with the template are removed. A row with no callback, such
					// as an unaffordable purchase, gives a disabled button.
					button.onClick.RemoveAllListeners();
					if (itemInfo.onButtonClick != null)
					{
						button.onClick.AddListener(itemInfo.onButtonClick.Invoke);
					}
					button.interactable = (itemInfo.onButtonClick != null);
				}
				_activeButton.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Takes a row from the pool, parents it without keeping world position, resets its scale and
	/// draws the options into it.
	/// </summary>
	private ItemInfoBaseComponent AddInfoValue(GameObject parent, DrawOptions options)
	{
		ItemInfoBaseComponent itemInfoBaseComponent = _baseInfoItemPool.Get();
		itemInfoBaseComponent.gameObject.SetActiveOnce(true);
		itemInfoBaseComponent.transform.SetParent(parent.transform, false);
		itemInfoBaseComponent.transform.localScale = Vector3.one;
		itemInfoBaseComponent.Draw(options);
		return itemInfoBaseComponent;
	}

	/// <summary>
	/// Clones the template under its parent. The default color keeps the template's color, and a
	/// tooltip component is added only when text is given.
	/// </summary>
	private static GameObject AddValue(GameObject template, string value, string tooltipText = "", Color color = default(Color))
	{
		GameObject valueObject = Instantiate(template);
		Text valueText = valueObject.GetComponent<Text>();
		if (color != default(Color))
		{
			valueText.color = color;
		}
		if (!string.IsNullOrEmpty(tooltipText))
		{
			NUToolTip nutoolTip = valueObject.GetComponent<NUToolTip>() ?? valueObject.AddComponent<NUToolTip>();
			nutoolTip.text = tooltipText;
			nutoolTip.isLocalized = true;
		}
		valueText.text = value;
		valueObject.transform.SetParent(template.transform.parent, true);
		valueObject.transform.localScale = Vector3.one;
		valueObject.SetActive(true);
		return valueObject;
	}

	/// <summary>
	/// Uses the item only when there is an active teammate with a character and the holder has an
	/// interactor, then clears the selection and re-shows any open person or teammate dialog so
	/// they reflect the change.
	/// </summary>
	private static void OnConsumeClick(IConsumable item)
	{
		Person activePerson = UIManager.instance.TeamMateDialog.GetActivePerson();
		if (activePerson != null && activePerson.character != null && item.Holder.Interactor != null)
		{
			ItemHelper.UseItem(item);
			ItemUIController.Selected = null;
			if (UIManager.instance.PersonDialog.IsActive)
			{
				UIManager.instance.PersonDialog.Show(UIManager.instance.PersonDialog.GetActivePerson(), ETownBuilding.None, null);
			}
			if (UIManager.instance.TeamMateDialog.IsActive)
			{
				UIManager.instance.TeamMateDialog.Show(UIManager.instance.TeamMateDialog.GetActivePerson());
			}
		}
	}

	/// <summary>
	/// Opens the goods dialog starting at quantity 1 with the talking person as price provider;
	/// nothing happens if no one is talking.
	/// </summary>
	private static void OnBuyClick(IItemable item)
	{
		Person priceProvider = UIManager.instance.PersonDialog.TalkingPerson;
		if (priceProvider != null)
		{
			UIManager.instance.MoveGoodsDialog.Show(item, 1, NUMoveGoodsDialog.Type.PlayerBuysToTrain, priceProvider, delegate(bool callbackResult, int quantity)
			{
				if (callbackResult)
				{
					IItemHoldable holder = item.Holder;
					Chest heroChest = Game.player.HeroChest;
					// The item leaves its holder first. When the stack is larger than the
					// quantity, the part returned by Pop goes to the hero chest and the rest is
					// put back; otherwise the whole item moves.
					holder.RemoveItem(item, -1, false);
					if (item.Count > quantity)
					{
						IItemable boughtItem = item.Pop(quantity);
						holder.AddItem(item);
						heroChest.AddItem(boughtItem);
					}
					else
					{
						heroChest.AddItem(item);
					}
					ItemUIController.Selected = null;
					Game.player.Buy(priceProvider, item, EPayment.Items, quantity);
					UIManager.instance.PersonDialog.UpdateWeaponSlots();
				}
			});
		}
	}

	/// <summary>
	/// Works like OnBuyClick, but the goods go into the talking person's inventory and the trade is
	/// recorded as a sale.
	/// </summary>
	private static void OnSellClick(IItemable item)
	{
		Person priceProvider = UIManager.instance.PersonDialog.TalkingPerson;
		if (priceProvider != null)
		{
			UIManager.instance.MoveGoodsDialog.Show(item, 1, NUMoveGoodsDialog.Type.PlayerSellsFromTrain, priceProvider, delegate(bool callbackResult, int quantity)
			{
				if (callbackResult)
				{
					IItemHoldable holder = item.Holder;
					Inventory inventory = priceProvider.character.Inventory;
					holder.RemoveItem(item, -1, false);
					if (item.Count > quantity)
					{
						IItemable soldItem = item.Pop(quantity);
						holder.AddItem(item);
						inventory.AddItem(soldItem);
					}
					else
					{
						inventory.AddItem(item);
					}
					Game.player.Sell(priceProvider, item, EPayment.Items, quantity);
					ItemUIController.Selected = null;
					UIManager.instance.PersonDialog.UpdateWeaponSlots();
				}
			});
		}
	}

	private DrawData GetDrawData(IItemable item)
	{
		List<ItemInfo> info = null;
		// The localized quality prefix carries its own trailing space so it can be placed directly
		// before the name.
		string qualityPrefix = string.IsNullOrEmpty(item.QualityPrefix) ? string.Empty : (item.QualityPrefix.Localize(ELCategory.Items) + " ");
		// Melee weapons are compared with the comparable secondary weapon and ranged weapons with
		// the primary. A weapon is never compared with itself; in that case, or when no comparison
		// applies, the item's own info is used.
		if (item.Type == EItemType.MeleeWeapon && NUPersonEquipped.comparableSecondaryWeapon != null)
		{
			Weapon weapon = item as Weapon;
			if (weapon != null && weapon != NUPersonEquipped.comparableSecondaryWeapon)
			{
				info = weapon.Compare(NUPersonEquipped.comparableSecondaryWeapon);
			}
		}
		else if (item.Type == EItemType.RangeWeapon && NUPersonEquipped.comparablePrimaryWeapon != null)
		{
			Weapon weapon = item as Weapon;
			if (weapon != null && weapon != NUPersonEquipped.comparablePrimaryWeapon)
			{
				info = weapon.Compare(NUPersonEquipped.comparablePrimaryWeapon);
			}
		}
		if (info == null)
		{
			info = item.GetItemInfo();
		}
		// Consume is offered only outside shopping and only for a consumable sitting in a slot.
		if (item is IConsumable && !shopping && item.Holder != null && item.Holder.HolderType == EItemHolderType.Slot)
		{
			IConsumable consumable = item as IConsumable;
			ItemInfo consumeInfo = new ItemInfo("Consume".Localize(ELCategory.UGUI), string.Empty, ItemInfo.Type.Basic)
			{
				itemInfoType = ItemInfo.Type.Button,
				onButtonClick = delegate()
				{
					OnConsumeClick(consumable);
				}
			};
			info.Add(consumeInfo);
		}
		if (shopping && item.Holder != null)
		{
			Person priceProvider = UIManager.instance.PersonDialog.TalkingPerson;
			// The default secondary weapon never gets a trade button.
			if (item.Id != DefaultConstants.DefaultSecondaryWeaponId && priceProvider != null)
			{
				IItemHoldable holder = item.Holder;
				// An item in a market chest is being bought. Any other holder means a sale, which
				// also needs the trader's inventory to accept the item.
				bool isBuy = holder.HolderType == EItemHolderType.MarketChest;
				Inventory inventory = priceProvider.character.Inventory;
				bool inventoryAccepts = !isBuy && inventory != null && inventory.Accepts(item);
				float price = isBuy ? priceProvider.BuyPrice(item, item.Count) : priceProvider.SellPrice(item, item.Count);
				// A zero price gives no trade button at all.
				if (MathHelper.IsNotZero(price) && (isBuy || inventoryAccepts))
				{
					string caption = isBuy ? "Buy {price}".Localize(ELCategory.GameLogic) : "Sell {price}".Localize(ELCategory.GameLogic);
					string color = (!isBuy) ? "#004000" : "#440000";
					caption = caption.Replace("{price}", UIHelper.MoneyToString(price, true, false, false).SetColor(color));
					ItemInfo tradeInfo = new ItemInfo(caption, string.Empty, ItemInfo.Type.Basic)
					{
						itemInfoType = ItemInfo.Type.Button,
						onButtonClick = null
					};
					if (isBuy)
					{
						// The buy button still appears when the player cannot buy one unit, but
						// with a null callback Set makes it non-interactable.
						if (Game.player.CanBuy(priceProvider, item, 1))
						{
							tradeInfo.onButtonClick = delegate()
							{
								OnBuyClick(item);
							};
						}
					}
					else
					{
						tradeInfo.onButtonClick = delegate()
						{
							OnSellClick(item);
						};
					}
					info.Add(tradeInfo);
				}
			}
		}
		return new DrawData(qualityPrefix + item.Name.Localize(ELCategory.Items), item.Description.Localize(ELCategory.Items), info);
	}

	/// <summary>
	/// Clears the selection whenever the panel is disabled.
	/// </summary>
	private void OnDisable()
	{
		ItemUIController.Selected = null;
	}
}
