/*
 * Runs one shop. The constructor loads its assortment settings from the item database and
 * restricts the inventory to the allowed types. Once the restock period has passed, UpdateStore
 * clears and destroys the whole stock, draws fixed items by weight without repeats, then rolls
 * each random rule for one matching item. LoadItem creates, registers and shelves each item. Seed
 * and LastUpdate carry the restock state between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Store
{
	public Store (StoreData data, Inventory storeInventory, Person.ERace fraction)
	{
		this._inventory = storeInventory;
		this.StoreDataUID = data.storeAssortment.itemID;
		this._fraction = fraction;
		this._isActive = data.IsActive;
		this.TradeBonus = data.tradeBonus;
		// A missing assortment leaves _context null; the error below logs it and no inventory
		// restrictions are set.
		ItemStorageData item = ItemDataBase.GetItem (data.storeAssortment);
		if (item != null) {
			AssortmentContext context = item.reference.GetComponent<AssortmentHolder> ().context;
			if (context != null) {
				this._context = context;
			}
		}
		// A zero seed is replaced from the clock and written back into data, so the data object
		// keeps it.
		if (data.seed == 0) {
			data.seed = (int)DateTime.Now.Ticks;
		}
		this.Seed = data.seed;
		this.LastUpdate = data.lastUpdate;
		if (this._context == null) {
			Debug.LogError ("Invalid Shop assortment Id " + this.StoreDataUID);
		} else {
			this._inventory.SetRestrictions (this._context.allowedTypes, this._context.prohibitedItems);
		}
	}

	public DateTime LastUpdate {
		get;
		private set;
	}

	public int Seed {
		get;
		private set;
	}

	public int StoreDataUID {
		get;
		private set;
	}

	public float TradeBonus {
		get;
		private set;
	}

	public bool IsActive {
		get {
			return this._isActive;
		}
	}

	public void UpdateStore (DateTime current)
	{
		if (!this._isActive) {
			return;
		}
		// Reseeding with the stored seed makes the period roll repeat on every call until a
		// restock. Int Random.Range excludes its upper bound, so interval 7 and deviation 2 give 5
		// to 8 days. Elapsed time must exceed the period strictly.
		UnityEngine.Random.seed = this.Seed;
		System.TimeSpan t = new System.TimeSpan (this._context.interval + UnityEngine.Random.Range (-this._context.deviation, this._context.deviation), 0, 0, 0);
		if (t < current - this.LastUpdate) {
			// Iterates backwards because RemoveItem shrinks Items during the loop.
			for (int i = this._inventory.Items.Count - 1; i >= 0; i--) {
				IItemable item = Game.itemManager.ItemById (this._inventory.Items [i]);
				this._inventory.RemoveItem (item, -1, false);
				Game.itemManager.Remove (item);
			}
			List<AssortmentItem> available = new List<AssortmentItem> ();
			foreach (AssortmentItem assortmentItem in this._context.commonItems) {
				// Filters by store permission first, so pSum counts only the weights of items that
				// can appear.
				ItemStorageData commonData = ItemDataBase.GetItem (assortmentItem.item.itemID);
				if (commonData.permissions.allowedInStore) {
					available.Add (assortmentItem);
				}
			}
			float pSum = 0f;
			available.ForEach (delegate(AssortmentItem x) {
				pSum += x.chance;
			});
			// maxCommonItems of zero or less means every available item.
			int commonCount = (this._context.maxCommonItems <= 0) ? available.Count : this._context.maxCommonItems;
			for (int j = 0; j < commonCount; j++) {
				float roll = UnityEngine.Random.value;
				int k;
				for (k = 0; k < available.Count; k++) {
					AssortmentItem candidate = available [k];
					// Weighted draw over normalised weights: with weights 1 and 3 (pSum 4) and
					// roll 0.3, subtracting 0.25 leaves 0.05, then 0.75 goes below zero, picking
					// the second item.
					roll -= candidate.chance / pSum;
					if (roll <= 0f) {
						ItemStorageData itemData = ItemDataBase.GetItem (candidate.item.itemID);
						this.LoadItem (itemData, candidate.item.quality, candidate.item.count, candidate.basePriceModifier);
						break;
					}
				}
				// The picked entry leaves the pool and its weight leaves pSum, so no item is drawn
				// twice. If float rounding lets the loop finish without a pick, k equals Count and
				// this draw adds nothing.
				if (k < available.Count) {
					pSum -= available [k].chance;
					available.RemoveAt (k);
				}
			}
			int l = 0;
			int count = this._context.randonItems.Count;
			while (l < count) {
				RandomizeItem randomizeItem = this._context.randonItems [l];
				// Each rule rolls independently through Game.random, not the seeded
				// UnityEngine.Random, and yields at most one item of count 1.
				if (Store.Test (randomizeItem.chance)) {
					int level = ItemHelper.GetLevel (randomizeItem.levelOffset);
					List<ItemStorageData> candidates;
					if (randomizeItem.itemType == EItemType.RangeWeapon || randomizeItem.itemType == EItemType.MeleeWeapon) {
						candidates = ItemDataBase.GetStoreWeaponItems (randomizeItem.itemType, randomizeItem.weaponType, level, this._fraction);
					} else {
						candidates = ItemDataBase.GetStoreItems (randomizeItem.itemType, level, this._fraction);
					}
					if (candidates.Count > 0) {
						this.LoadItem (candidates [UnityEngine.Random.Range (0, candidates.Count)], randomizeItem.quality, 1, randomizeItem.basePriceModifier);
					}
				}
				l++;
			}
			// A new clock seed gives the next period a fresh length.
			this.Seed = (int)DateTime.Now.Ticks;
			// The next period is measured from this call, not from when the previous one ended.
			this.LastUpdate = current;
		}
	}

	private void LoadItem (ItemStorageData itemData, EItemQualityType quality, int count, float basePriceModifier)
	{
		// Also guards the random-rule path, whose candidates are not prefiltered by store
		// permission here.
		if (itemData == null || !itemData.permissions.allowedInStore || itemData.itemTypeID == -1) {
			return;
		}
		ItemSaveData itemSaveData = new ItemSaveData (itemData);
		itemSaveData.quality = quality;
		itemSaveData.count = count;
		itemSaveData.basePriceModifier = basePriceModifier;
		IItemable itemable = ItemManager.CreateItem (itemSaveData);
		Game.itemManager.RegisterItem (itemable);
		this._inventory.AddItem (itemable);
	}

	private static bool Test (float chance)
	{
		return Game.random.Value < chance;
	}

	private readonly Inventory _inventory;

	private readonly AssortmentContext _context;

	private readonly Person.ERace _fraction;

	private readonly bool _isActive;
}
