/*
 * Shows the items of an IContainerItem as a grid of item views, filtered by item type and sorted
 * by ascending base price. Init binds a container and subscribes Rebuild to its OnUpdate, so each
 * container change recreates all views. Rebuild ends by calling UpdateGrid, which sizes the layout
 * and the empty slot markers from the filtered item count. Items dropped onto the panel become
 * transactions into the bound container.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NUChestComponent : NUBaseComponent, IEventSystemHandler, IItemDropHandler
{
	public Transform slotParent;

	public LayoutElement layout;

	public GridLayoutGroup grid;

	public GameObject slotPrefab;

	private IContainerItem _container;

	private int _colCount;

	private int _rowCount;

	private int _initialRows;

	private bool _showPriceTags;

	private readonly List<GameObject> _gridMarkItems = new List<GameObject>();

	private readonly List<ItemUIController> _items = new List<ItemUIController>();

	private bool _showRanged = true;

	private bool _showMelee = true;

	private bool _showPotions = true;

	private bool _showThrowables = true;

	private bool _showQuestItems = true;

	private bool useSortByPrice = true;

	public IItemHoldable Holder => _container;

	public void Init(IContainerItem chest, bool showPriceTags = true, int colCount = 5, int rowCount = 4)
	{
		_showPriceTags = showPriceTags;
		_colCount = colCount;
		_initialRows = rowCount;
		// -1 never equals a computed row count, so the UpdateGrid reached through the Rebuild
		// below always resizes the layout for the new container.
		_rowCount = -1;
		// Detaching from a previous container stops a second Init from leaving Rebuild subscribed
		// to two containers.
		if (_container != null)
		{
			_container.OnUpdate -= Rebuild;
		}
		_container = chest;
		_container.OnUpdate += Rebuild;
		Rebuild();
	}

	public void UpdateGrid()
	{
		// One row more than the filled rows, and never fewer than the initial rows. With 5 columns
		// and 4 initial rows, 12 items give 12/5+1 = 3, raised to 4; 23 items give 5, and exactly
		// 20 items also give 5, leaving an empty row.
		int rowCount = _itemsCount() / _colCount + 1;
		if (rowCount < _initialRows)
		{
			rowCount = _initialRows;
		}
		if (_rowCount == rowCount)
		{
			return;
		}
		_rowCount = rowCount;
		SpecialModifiersGUIContext context = SpecialModifiersGUI.Context;
		// Each dimension is a fixed 64 plus the cells plus the gaps between them: 5 columns of
		// size 80 with offset 4 give 64+400+16 = 480.
		float preferredSize = 64f + _colCount * context.itemSize.x + (_colCount - 1) * context.itemOffset;
		layout.preferredWidth = preferredSize;
		layout.minWidth = preferredSize;
		preferredSize = 64f + _rowCount * context.itemSize.y + (_rowCount - 1) * context.itemOffset;
		layout.preferredHeight = preferredSize;
		layout.minHeight = preferredSize;
		// Markers are rebuilt only when the cell count changes. They are parented to the grid,
		// apart from the item views under slotParent.
		if (_gridMarkItems.Count != _colCount * _rowCount)
		{
			_gridMarkItems.ForEach(Object.Destroy);
			_gridMarkItems.Clear();
			for (int i = 0; i < _colCount * _rowCount; i++)
			{
				GameObject slot = Object.Instantiate(slotPrefab);
				slot.transform.localScale = Vector3.one;
				slot.transform.position = Vector3.zero;
				slot.transform.SetParent(grid.transform, false);
				slot.SetActive(true);
				_gridMarkItems.Add(slot);
			}
		}
		// Walks up from this object to the nearest ScrollRect and scrolls it to the top, because
		// the content height has just changed.
		ScrollRect scrollRect = null;
		Transform transform = base.transform;
		while (transform != null && scrollRect == null)
		{
			scrollRect = transform.GetComponent<ScrollRect>();
			transform = transform.parent;
		}
		if (scrollRect != null)
		{
			scrollRect.verticalNormalizedPosition = 1f;
		}
	}

	/// <summary>
	/// Only stores the flags; the shown items change on the next Rebuild.
	/// </summary>
	public void SetFilters(bool ranged, bool melee, bool potions, bool throwables, bool questItems)
	{
		_showRanged = ranged;
		_showMelee = melee;
		_showPotions = potions;
		_showThrowables = throwables;
		_showQuestItems = questItems;
	}

	private int _itemsCount()
	{
		int count = 0;
		// With every flag off nothing is filtered. This test and the checks below must match
		// Rebuild, or the rows would be sized for a different count than the views shown.
		bool showAll = !_showRanged && !_showMelee && !_showPotions && !_showThrowables && !_showQuestItems;
		for (int i = 0; i < _container.Items.Count; i++)
		{
			int itemId = _container.Items[i];
			IItemable itemable = Game.itemManager.ItemById(itemId);
			if (!showAll)
			{
				if (!_showRanged && itemable.Type == EItemType.RangeWeapon)
				{
					continue;
				}
				if (!_showMelee && itemable.Type == EItemType.MeleeWeapon)
				{
					continue;
				}
				if (!_showPotions && itemable.Type == EItemType.Potion)
				{
					continue;
				}
				if (!_showThrowables && itemable.Type == EItemType.ThrowableItem)
				{
					continue;
				}
				if (!_showQuestItems && itemable.Type == EItemType.QuestItem)
				{
					continue;
				}
			}
			count++;
		}
		return count;
	}

	public void Rebuild()
	{
		for (int i = 0; i < _items.Count; i++)
		{
			ItemHelper.Retain(_items[i]);
		}
		_items.Clear();
		if (useSortByPrice)
		{
			// Sorts the container's own Items list in place, so the container's order changes and
			// not only the display.
			_container.Items.Sort(PriceComparator);
		}
		bool showAll = !_showRanged && !_showMelee && !_showPotions && !_showThrowables && !_showQuestItems;
		for (int j = 0; j < _container.Items.Count; j++)
		{
			int itemId = _container.Items[j];
			IItemable itemable = Game.itemManager.ItemById(itemId);
			if (!showAll)
			{
				if (!_showRanged && itemable.Type == EItemType.RangeWeapon)
				{
					continue;
				}
				if (!_showMelee && itemable.Type == EItemType.MeleeWeapon)
				{
					continue;
				}
				if (!_showPotions && itemable.Type == EItemType.Potion)
				{
					continue;
				}
				if (!_showThrowables && itemable.Type == EItemType.ThrowableItem)
				{
					continue;
				}
				if (!_showQuestItems && itemable.Type == EItemType.QuestItem)
				{
					continue;
				}
			}
			// Items with no positive base price get no price tag even when tags are on.
			bool showPriceTag = _showPriceTags && itemable.BasePrice > 0f;
			ItemUIController item = ItemHelper.CreateItemView(itemable, slotParent, _container, showPriceTag, true);
			_items.Add(item);
		}
		UpdateGrid();
	}

	/// <summary>
	/// Orders ids by ascending BasePrice. An id the item manager can't resolve compares equal to
	/// anything.
	/// </summary>
	private static int PriceComparator(int lhsID, int rhsID)
	{
		IItemable lhs = Game.itemManager.ItemById(lhsID);
		IItemable rhs = Game.itemManager.ItemById(rhsID);
		if (lhs == null || rhs == null)
		{
			return 0;
		}
		if (lhs.BasePrice < rhs.BasePrice)
		{
			return -1;
		}
		return (!(lhs.BasePrice > rhs.BasePrice)) ? 0 : 1;
	}

	public ITransaction OnDropItem(IItemable item, IItemHoldable origin)
	{
		// Stacks of more than one go through TradeStackTransaction; single items are moved.
		if (item.Count > 1)
		{
			return new TradeStackTransaction(item, origin, _container);
		}
		return new MoveItemTransaction(item, origin, _container);
	}

	private void OnDisable()
	{
		// Re-enabling does not resubscribe; Init must run again for the panel to follow container
		// updates.
		if (_container != null)
		{
			_container.OnUpdate -= Rebuild;
		}
	}
}
