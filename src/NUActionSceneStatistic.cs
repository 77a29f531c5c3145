/*
 * Shows the post-fight statistics dialog and applies what was won. Show clears the previous
 * content, then fills the crew, received and lost panels from a FightSceneStatistics, and finally
 * clears that statistics object. Money and generated or inventory loot are credited to the player
 * while Show runs. Captured town goods are different: they only get QuantityControls, limited by
 * free cargo space, and are moved into the train in OnCloseAction before the world map scene
 * loads. Whenever a control changes, _redistributeGoods recomputes the remaining space and each
 * control's maximum.
 */
using System;
using System.Collections.Generic;
using GameLogic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class NUActionSceneStatistic : NUDialog<NUActionSceneStatistic>
{
	/// <summary>
	/// Captured goods type to its on-screen control. Filled by AddGoods and read by
	/// _redistributeGoods and OnCloseAction. Dictionary.Add throws on a repeated key, so Show must
	/// clear this before it is refilled.
	/// </summary>
	private readonly Dictionary<EEconomyGoodsType, QuantityControl> _quantityCtrlMap = new Dictionary<EEconomyGoodsType, QuantityControl>();
	/// <summary>
	/// Goods available from the town economy, holding only positive quantities. It is the upper
	/// bound for each control in _redistributeGoods.
	/// </summary>
	private readonly Dictionary<EEconomyGoodsType, int> _capturedGoodsMap = new Dictionary<EEconomyGoodsType, int>();

	#region public

	[Header("Root/Template objects")]
	public GameObject teammateTemplate;
	public GameObject carriageTemplate;
	public GameObject goodsTemplate;
	public GameObject itemTemplate;
	public GameObject moneyTemplate;

	[Header("Panels")]
	public HorizontalLayoutGroup crewItems;
	public HorizontalLayoutGroup receivedItems;
	public HorizontalLayoutGroup lostItems;
	public GameObject noLoot;
	public GameObject noLosses;

	[Header("Buttons")]
	public GameObject restartButton;
	public Text freeCargoSpace;

	protected override DialogCustomize Customize()
	{
		DialogCustomize customize = new DialogCustomize("Statistics".Localize(ELCategory.GameLogic))
		{
			closeButton = false,
		};

		return customize;
	}

	/// <summary>
	/// The goods are committed here rather than in Show, so only the quantities the player left
	/// selected reach the train. Types set to zero are skipped.
	/// </summary>
	public override void OnCloseAction()
	{
		foreach (var quantityCtrl in _quantityCtrlMap)
		{
			int quantity = quantityCtrl.Value.Value;

			if (quantity == 0)
				continue;

			Game.itemManager.AddEconomyItemsToTrain(quantityCtrl.Key, ref quantity, false);
		}
		base.OnCloseAction();

		// Leaving the dialog always returns to the world map scene.
		NUScreenLoader.LoadScene(SpecialModifiers.Context.WorldMapSceneName);
	}

	#endregion

	#region private

	/// <summary>
	/// Content is built in panel order: the crew, then money, goods and items in the received
	/// panel, then lost carriages. The statistics object is cleared only after every reader has
	/// used it.
	/// </summary>
	public void Show(FightSceneStatistics statistics)
	{
		Game.soundManager.PlayUISound(ESoundUI.TakeLoot);

		// clear
        _quantityCtrlMap.Clear();
        _capturedGoodsMap.Clear();
        crewItems.transform.DeleteAllChildren();
		receivedItems.transform.DeleteAllChildren();
		lostItems.transform.DeleteAllChildren();
		AddTeammates(statistics);
		AddMoney(statistics);
		CompareAndAddGoods(statistics);
		AddLootItems(statistics);
		AddCarriagesLost(statistics);
		statistics.Clear();
		restartButton.SetActive(false);

		Show(true);
	}

	/// <summary>
	/// Captured goods are offered only when the current node is an NPC town with an economy, held
	/// by a non-aggressive NPC area. The item diff compares per-template counts from before the
	/// fight with current ones; for example, before {7:3, 9:1} and after {7:1, 12:2} give lost
	/// {7:2, 9:1} and found {12:2}.
	/// </summary>
	private void CompareAndAddGoods(FightSceneStatistics statistic)
	{
		var before = statistic.GridItemsBeforeFightMap;
		var after = FightSceneStatistics.GetGridItemTemplateIdMap();
		int capturedGoodsCount = 0;

		WorldMapNode node = Game.wmNodeManager.GetNode(Game.player.CurrentNodeId);
		WMNpcArea area = Game.wmNpcManager.GetAreaHoldedNode(Game.player.CurrentNodeId);
		WMNpc npc = area != null ? area.wmNpc : null;
		// npc is non-null only when area is, so area.IsAggressive is reached only with an existing
		// area.
		if (node != null && node.IsNpcTown && node.Town.Economy != null && npc != null && !area.IsAggressive)
		{

			Economy citiEconomy = node.Town.Economy;
			foreach (var goods in citiEconomy.GoodsList)
			{
				if (goods.Quantity <= 0)
					continue;

				_capturedGoodsMap.Add(goods.type, goods.Quantity);
				capturedGoodsCount += goods.Quantity;
			}
		}

		// CHECK FOR ITEMS LAST
		Dictionary<int, int> lostItemsMap = new Dictionary<int, int>();
		Dictionary<int, int> foundItemsMap = new Dictionary<int, int>();
		// An item missing after the fight counts wholly as lost; a present one counts only if its
		// count dropped.
		foreach (var kvp in before)
		{
			int itemTypeUID = kvp.Key;
			if (after.ContainsKey(itemTypeUID))
			{
				int count = before[itemTypeUID] - after[itemTypeUID];
				if (count > 0)
				{
					lostItemsMap.Add(itemTypeUID, count);
				}
			}
			else
			{
				lostItemsMap.Add(itemTypeUID, before[itemTypeUID]);
			}
		}
		// Mirror of the loop above for gains. A type only in the after map counts wholly as found.
		foreach (var kvp in after)
		{
			int itemTypeUID = kvp.Key;
			if (before.ContainsKey(itemTypeUID))
			{
				int count = after[itemTypeUID] - before[itemTypeUID];
				if (count > 0)
				{
					foundItemsMap.Add(itemTypeUID, count);
				}
			}
			else
			{
				foundItemsMap.Add(itemTypeUID, after[itemTypeUID]);
			}
		}

		// Goods go in first, so their quantity controls lead the received panel.
		AddGoods(receivedItems, _capturedGoodsMap);
		AddItems(receivedItems, foundItemsMap);
		AddItems(lostItems, lostItemsMap);

		// The placeholders are only ever hidden here. AddMoney and AddLootItems may hide noLoot
		// too.
		if (foundItemsMap.Count > 0 || _capturedGoodsMap.Count > 0)
			noLoot.gameObject.SetActive(false);
		if (lostItemsMap.Count > 0)
			noLosses.gameObject.SetActive(false);
	}

	/// <summary>
	/// Display-only entries: one goodsTemplate per item type showing the absolute count, with its
	/// Quantity child hidden. Types with no ItemContext are skipped.
	/// </summary>
	private void AddItems(HorizontalLayoutGroup root, Dictionary<int, int> itemMap)
	{
		foreach (var kvp in itemMap)
		{
			ItemContext itemCtx = ItemDataBase.GetItemContext(kvp.Key);
			if (itemCtx != null)
			{
				GameObject item = Instantiate(goodsTemplate);
				Image image = item.transform.FindChild("Icon").gameObject.GetComponent<Image>();
				Text itemName = item.transform.FindChild("Text").gameObject.GetComponent<Text>();

				image.sprite = itemCtx.icon;
				int count = Mathf.Abs(kvp.Value);
				itemName.text = "x" + count;

				item.transform.SetParent(root.transform, false);
				item.transform.localScale = Vector3.one;

				NUToolTip toolTip = item.GetComponent<NUToolTip>();
				toolTip.isLocalized = true;
				toolTip.text = itemCtx.name.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight) +
							   (count > 1 ? " x " + count : string.Empty);

				GameObject qtyTextParent = item.transform.FindChild("Quantity").gameObject;
				qtyTextParent.SetActive(false);
			}
		}
	}

	/// <summary>
	/// A running free-space budget is handed out in dictionary order. Each control's value and
	/// maximum are min(remaining space, count), and that amount is then taken from the budget. For
	/// example, with 10 free and goods A=6, B=8, A gets 6 and B gets 4, and the label shows 0.
	/// </summary>
	private void AddGoods(HorizontalLayoutGroup root, Dictionary<EEconomyGoodsType, int> itemMap, bool useControl = true)
	{
		int freeCargoSpaceCount = Train.userTrain.FreeCargoSpace;

		foreach (var kvp in itemMap)
		{
			EconomyItemContext context = SpecialModifiersEconomy.Context.GetEconomyItemContext(kvp.Key);
			ItemContext itemCtx = ItemDataBase.GetItemContext(context.itemUID);
			if (itemCtx != null)
			{
				int count = Mathf.Abs(kvp.Value);

				GameObject item = Instantiate(goodsTemplate);
				Image image = item.transform.FindChild("Icon").gameObject.GetComponent<Image>();
				image.sprite = itemCtx.icon;

				Text itemName = item.transform.FindChild("Text").gameObject.GetComponent<Text>();
				itemName.text = "x" + count;

				if (useControl)
				{
					var freeSpaceCount = Mathf.Min(freeCargoSpaceCount, count);
					var selectedValue = count;
					if (selectedValue > freeSpaceCount) 
					{
						selectedValue = freeSpaceCount;
					}
					var qtyControlObj = item.transform.FindChild("Quantity").gameObject;
					var qtyControl = qtyControlObj.GetComponent<QuantityControl>();
					qtyControl.SetValue(selectedValue, freeSpaceCount);
					qtyControlObj.SetActive(true);
					// Changing any control triggers a rebalance of all controls against the shared
					// cargo space.
					qtyControl.ValueChangeNotification += _redistributeGoods;
					_quantityCtrlMap.Add(kvp.Key, qtyControl);
					if (freeCargoSpaceCount >= freeSpaceCount)
					{
						freeCargoSpaceCount -= freeSpaceCount;
					}
				}

				item.transform.SetParent(root.transform, false);
				item.transform.localScale = Vector3.one;

				NUToolTip toolTip = item.GetComponent<NUToolTip>();
				toolTip.isLocalized = true;
				toolTip.text = itemCtx.name.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight) +
							   (count > 1 ? " x " + count : string.Empty);
			}
		}
		// The label shows the space left after the default selections. With useControl false, it
		// shows the full free space.
		freeCargoSpace.text = freeCargoSpaceCount.ToString();
	}

	/// <summary>
	/// The remaining space is the train's free space minus the sum of all selected values. Each
	/// control keeps its value, but its maximum becomes min(value + remaining, captured amount).
	/// For example, with 10 free, A=3 and B=4, 3 remain; A's max becomes min(6, 6)=6 and B's
	/// becomes min(7, 8)=7.
	/// </summary>
	private void _redistributeGoods(QuantityControl ctrl)
	{
		int freeCargoSpaceCount = Train.userTrain.FreeCargoSpace;
		var tempFreeCargoSpaceCount = freeCargoSpaceCount;
		foreach (var valuePair in _quantityCtrlMap)
		{
			tempFreeCargoSpaceCount -= valuePair.Value.Value;
		}
		freeCargoSpace.text = tempFreeCargoSpaceCount.ToString();

		foreach (var valuePair in _quantityCtrlMap)
		{
			int selectedValue = valuePair.Value.Value;
			int actualValue = Mathf.Min(selectedValue + tempFreeCargoSpaceCount, _capturedGoodsMap[valuePair.Key]);
			valuePair.Value.SetValue(selectedValue, actualValue);
		}
	}

	/// <summary>
	/// Runs only when statistic.money is positive. The shown and credited sum includes
	/// marauderMoney, and the player is paid immediately rather than on close.
	/// </summary>
	private void AddMoney(FightSceneStatistics statistic)
	{
		if (statistic.money > 0f)
		{
			GameObject itemGo = GameObject.Instantiate(moneyTemplate);
			Text moneyLbl = itemGo.transform.FindChild("Text").gameObject.GetComponent<Text>();
			float money = statistic.money + statistic.marauderMoney;
			moneyLbl.text = UIHelper.MoneyToString(money);

			itemGo.transform.SetParent(receivedItems.transform, false);
			itemGo.transform.localScale = Vector3.one;

			Game.player.ChangeMoney(money, EPayment.Loot, true, false);

			var toolTip = itemGo.GetComponent<NUToolTip>();
			toolTip.isLocalized = true;
			toolTip.text = moneyLbl.text.SetColor(UIHelper.ClrHighlight);

			noLoot.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Builds one crew entry. The label uses the first space-separated word of stat.name (or the
	/// whole name if that word is empty), localized, with underscores turned into spaces. Dead and
	/// lost persons are greyed out and tagged. For living teammates still in the person pool,
	/// experience, level and skill gains are computed against stat.modifierBefore.
	/// </summary>
	private void AddTeammate(PersonStat stat)
	{
		GameObject itemGo = GameObject.Instantiate(teammateTemplate);
		itemGo.SetActive(true);
		itemGo.transform.SetParent(crewItems.transform);
		itemGo.transform.localScale = Vector3.one;

		Text itemName = itemGo.transform.FindChild("Name").gameObject.GetComponent<Text>();
		string[] temp = stat.name.Split(' ');
		string first = (!string.IsNullOrEmpty(temp[0]) ? temp[0] : stat.name).Localize(ELCategory.Name);
		first = first.Replace('_', ' ');
		itemName.text = first;

		itemName.color = stat.color;

		Image image = itemGo.transform.FindChild("Icon").gameObject.GetComponent<Image>();
		image.sprite = stat.sprite;

		if (stat.personState == EPersonStatState.Dead || stat.personState == EPersonStatState.Lost)
		{
			image.material = new Material(Shader.Find("Custom/GrayScale"));
			image.material.SetColor("_Color", new Color(0.6f, 0.6f, 0.6f, 1f));
		}

		// Add tooltip
		var toolTip = itemGo.GetComponent<NUToolTip>();
		toolTip.isLocalized = true;

		if (stat.personState == EPersonStatState.Dead)
		{
			GameObject list = itemGo.transform.FindChild("List/Dead").gameObject;
			list.SetActive(true);
            toolTip.text = UIHelper.LocalizedPersonName(stat.name).SetColor(UIHelper.ClrHighlight) + "\n" + "DEAD".Localize(ELCategory.Person);
		}
		else if (stat.personState == EPersonStatState.Lost)
		{
			GameObject list = itemGo.transform.FindChild("List/Lost").gameObject;
			list.SetActive(true);
			Text dead = list.GetComponent<Text>();
			if (dead != null) {
				dead.text = "LOST".Localize(ELCategory.Person);
			}
			toolTip.text = UIHelper.LocalizedPersonName(stat.name).SetColor(UIHelper.ClrHighlight) + "\n" + "LOST".Localize(ELCategory.Person);
		}
		else
		{
			Person student = Game.personPool.PersonById(stat.personUID);
			if (student != null && stat.teammate)
			{
				toolTip.text = student.LocalizedToolTipText;

				// A fresh context from the person's current character supplies the after-fight
				// values that the saved modifierBefore is compared with.
				CharacterModifiersContext modifierAfter = new CharacterModifiersContext(student.character);

				GameObject exp = itemGo.transform.FindChild("List/Exp").gameObject;
				Text expText = exp.transform.FindChild("Text").gameObject.GetComponent<Text>();
				expText.text = "+" + (int)(modifierAfter.totalExperience - stat.modifierBefore.totalExperience);
				exp.SetActive(true);

				int levelDiff = modifierAfter.level - stat.modifierBefore.level;
				if (levelDiff > 0)
				{
					GameObject levelUp = itemGo.transform.FindChild("List/LevelUp").gameObject;
					Text levelText = levelUp.transform.FindChild("Text").gameObject.GetComponent<Text>();
					levelText.text = "+" + levelDiff;
					levelUp.SetActive(true);
				}

				SkillCreationContext skillBefore = null;
				SkillCreationContext skillAfter = null;
				ESkillKind kind;

				// Both skill contexts are walked in step, each Next call taking the previous
				// result as its cursor. The loop ends when the before side returns null, and kind
				// comes from the after call. This relies on both sides yielding skills in the same
				// order.
				while (true)
				{
					skillBefore = stat.modifierBefore.skillContext.Next(out kind, skillBefore);
					skillAfter = modifierAfter.skillContext.Next(out kind, skillAfter);
					if (skillBefore == null)
						break;

					int skillLevelDiff = skillAfter.level - skillBefore.level;
					if (skillLevelDiff > 0)
					{
						GameObject skillImage = itemGo.transform.FindChild("List/SkillUp").gameObject;

						// Each raised skill gets a clone of the SkillUp template, placed beside it
						// under the same parent.
						GameObject skillGo = Instantiate(skillImage);
						skillGo.SetActive(true);
						skillGo.transform.SetParent(skillImage.transform.parent);
						skillGo.transform.localScale = Vector3.one;

						Image skillIcon = skillGo.transform.FindChild("Icon/imgIcon").gameObject.GetComponent<Image>();
						skillIcon.sprite = SpecialModifiersSkills.Context.GetSkillSpriteByType(kind).skillSprite;

						Text skillText = skillGo.transform.FindChild("Text").gameObject.GetComponent<Text>();
						skillText.text = "+" + skillLevelDiff;
					}
				}


			}
		}
	}

	/// <summary>
	/// Teammates are listed first, whatever their state. Non-teammates are added only when lost or
	/// dead.
	/// </summary>
	private void AddTeammates(FightSceneStatistics statistic)
	{
		foreach (PersonStat delta in statistic.personStatList)
		{
			if (delta.teammate)
			{
				AddTeammate(delta);

			}

		}

		//lost, dead
		foreach (PersonStat delta in statistic.personStatList)
		{
			if (!delta.teammate)
			{
				// The non-short-circuit | evaluates both comparisons, but the result matches ||.
				if (delta.personState == EPersonStatState.Lost | delta.personState == EPersonStatState.Dead)
				{
					AddTeammate(delta);
				}
			}
		}
	}

	/// <summary>
	/// The loot budget is a random money value from the player's loot level. It is scaled by the
	/// ratio of looting characters to enemies required by the kill missions, then by
	/// LootAmountMultiplier. For example, 3 characters against 6 required enemies gives 0.5, so a
	/// roll of 150 becomes 75 before the player multiplier.
	/// </summary>
	private void AddLootItems(FightSceneStatistics statistic)
	{
		int knights = statistic.trainLootCharCount;

		int totalKillsNeeded = 0;
		List<BaseMission> killEnemiesMissions = Singleton<MissionManager>.instance.MainMission.SubmissionsOfType(EMissionType.KillEnemiesInMiniGame);
		bool allEnemiesDead = true;
		killEnemiesMissions.ForEach(delegate(BaseMission mission)
		{
			allEnemiesDead &= mission.IsComplete();
			totalKillsNeeded += ((KillEnemiesInMiniGameMission)mission).TotalOfEnemies;
		});
		if (allEnemiesDead)
		{
			// Characters outside the train count only if every kill-enemies submission is
			// complete.
			knights += statistic.outsideLootCharCount;
		}

		if (totalKillsNeeded == 0)
		{
			return;	
		}

		float lootMultiplier = knights / (float)totalKillsNeeded;

		// A level beyond the loot table uses its last entry; for example, level 12 with 5 entries
		// uses index 4.
		int levelIndex = Mathf.Clamp(Game.player.Level, 0, SpecialModifiersCharacter.Context.loot.Count - 1);
		LootLevel lootLevel = SpecialModifiersCharacter.Context.loot[levelIndex];
		float lootPrice = Game.random.Range(lootLevel.money.min, lootLevel.money.max);
		lootPrice *= (lootMultiplier);
		lootPrice = lootPrice * Game.player.LootAmountMultiplier;

		Dictionary<int, int> allItems = new Dictionary<int, int>();
		Debug.Log("Loot Price = " + lootPrice);

		// Failures are counted across the whole loop, not consecutively, and the sixth null result
		// ends it. Each successful item reduces the budget by its base price until the budget
		// reaches zero or below.
		int attempts = 5; //5 versuche damit nicht endlos geschleift wird!!
		while (lootPrice > 0f)
		{
			EItemType generateIt = lootLevel.RandomLootType();
			ItemSaveData split = null;

			if (generateIt == EItemType.Potion)
			{
				split = PersonPool.GeneratePotionData(lootLevel.level, statistic.lootArmyFlags, 0f, lootPrice);
			}
			else if (generateIt == EItemType.RangeWeapon)
			{
				EWeaponType[] allWeapons = new EWeaponType[] { EWeaponType.Revolver, EWeaponType.Rifle, EWeaponType.Bow };
				List<float> lootFactor = new List<float>() { statistic.lootWeaponTypes[EWeaponType.Revolver], statistic.lootWeaponTypes[EWeaponType.Rifle], statistic.lootWeaponTypes[EWeaponType.Bow] };

				// A -1 index means no weapon type was chosen. split stays null and one attempt is
				// used up.
				var index = lootFactor.ProbsRandom();
				if (index != -1) {
					EWeaponType weaponType = allWeapons[index];
					split = PersonPool.GenerateWeaponData(weaponType, 1 + lootLevel.level, statistic.lootArmyFlags, 0f, lootPrice);
				}
			}
			else if (generateIt == EItemType.MeleeWeapon)
			{
				split = PersonPool.GenerateMeleeWeaponData(1 + lootLevel.level, statistic.lootArmyFlags, 0f, lootPrice);
			}
			else if (generateIt == EItemType.ThrowableItem)
			{
				split = PersonPool.GenerateThrowableData(1 + lootLevel.level, statistic.lootArmyFlags, 0f, lootPrice);
			}
			if (split == null)
			{

				if (--attempts >= 0)
				{
					continue;
				}
				break;
			}

			var context = ItemDataBase.GetItemContext(split.itemTypeUID);
			lootPrice -= context.basePrice;
			if (allItems.ContainsKey(split.itemTypeUID))
			{
				allItems[split.itemTypeUID]++;
				continue;
			}
			allItems.Add(split.itemTypeUID, 1);
		}

		// Each generated type gets one entry with its count. That many new items are then built
		// from the stored item data and put in the hero's chest; types that are not weapons or
		// potions produce no item.
		foreach (int itemTypeUID in allItems.Keys)
		{
			ItemContext itemCtx = ItemDataBase.GetItemContext(itemTypeUID);
			GameObject item = Instantiate(itemTemplate);
			Transform itemTransform = item.transform;
			itemTransform.SetParent(receivedItems.transform);
			itemTransform.localScale = Vector3.one;

			Image image = itemTransform.FindChild("Icon").GetComponent<Image>();
			image.sprite = itemCtx.icon;

			Text itemName = itemTransform.FindChild("Text").GetComponent<Text>();
			int count = allItems[itemTypeUID];
			itemName.text = "x" + count;

			NUToolTip toolTip = item.GetComponent<NUToolTip>();
			toolTip.isLocalized = true;
			toolTip.text = itemCtx.name.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight) +
						   (count > 1 ? " x " + count : string.Empty);

			// create the new items
			ItemStorageData data = ItemDataBase.GetItem(itemTypeUID);
			for (int n = 0; n < count; ++n)
			{
				IItemable itm = null;
				if (data.itemType == EItemType.RangeWeapon || 
				    data.itemType == EItemType.MeleeWeapon ||
				    data.itemType == EItemType.ThrowableItem)
				{
					itm = Weapon.Factory.Instance.CreateWeaponItem(new ItemSaveData(data));
				}
				else if (data.itemType == EItemType.Potion)
				{
					itm = Potion.Factory.Instance.CreatePotionItem(new ItemSaveData(data));
				}

				// add to hero's chest
				if (itm != null)
				{
					Game.player.HeroChest.AddItem(itm);
				}
			}
		}

		// Items already collected during the fight are shown with their own count and handed to
		// the chest as they are.
		foreach (IItemable itemable in statistic.inventoryLoot)
		{
			ItemContext itemCtx = ItemDataBase.GetItemContext(itemable.BaseTypeID);
			GameObject itemGo = Instantiate(itemTemplate);
			Transform itemTransform = itemGo.transform;
			itemTransform.SetParent(receivedItems.transform);
			itemTransform.localScale = Vector3.one;

			Image image = itemTransform.FindChild("Icon").GetComponent<Image>();
			image.sprite = itemCtx.icon;

			Text itemName = itemTransform.FindChild("Text").GetComponent<Text>();

			int count = itemable.Count;
			itemName.text = "x" + count;

			NUToolTip toolTip = itemGo.GetComponent<NUToolTip>();
			toolTip.isLocalized = true;
			toolTip.text = itemCtx.name.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight) +
						   (count > 1 ? " x " + count : string.Empty);

			Game.player.HeroChest.AddItem(itemable);
		}

		if (allItems.Count > 0 || statistic.inventoryLoot.Count > 0)
			noLoot.gameObject.SetActive(false);
	}

	/// <summary>
	/// One entry per lost carriage, showing its sprite and localized name. The noLosses placeholder
	/// is hidden if there is at least one.
	/// </summary>
	private void AddCarriagesLost(FightSceneStatistics statistic)
	{
		for (int i = 0, imax = statistic.lostCarriageList.Count; i < imax; ++i)
		{
			GameObject item = Instantiate(carriageTemplate);
			Transform itemTransform = item.transform;
			itemTransform.SetParent(lostItems.transform);
			itemTransform.localScale = Vector3.one;

			Image image = itemTransform.FindChild("Content/Icon").GetComponent<Image>();
			image.sprite = statistic.lostCarriageList[i].sprite;

			Text itemName = itemTransform.FindChild("Content/Text").GetComponent<Text>();
			itemName.text = statistic.lostCarriageList[i].name.Localize(ELCategory.Name);

			NUToolTip toolTip = item.GetComponent<NUToolTip>();
			toolTip.isLocalized = true;
			toolTip.text = itemName.text.SetColor(UIHelper.ClrHighlight);
		}

		if (statistic.lostCarriageList.Count > 0)
			noLosses.gameObject.SetActive(false);
	}

	#endregion

	public void Test() {
	}
}
