/*
 * Builds a table listing where the player's belongings are: one row for the player's train and one
 * row per world-map town, showing carriages, persons, cargo and player-owned companies at each.
 * UpdateInfo rebuilds the whole list, with the train row first and then one row per town. Each
 * ContentItem gathers its row's data in its constructor and then builds a ContentItemView, which
 * instantiates the row's GameObject from the dialog's templates. Sort orders the rows by the
 * chosen column while keeping the train row on top. ShowLines then moves rows between bufferRoot
 * and tableRoot to set their on-screen order and visibility. Showing the dialog or changing the
 * language triggers a full rebuild.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zallelia;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUPlayerStuff : NUDialog<NUPlayerStuff>, ILocalized
{
	#region Enums

	/// <summary>
	/// The member order matters: Sort casts the value to an int and uses it as an index into
	/// highlightImageList, so the array's entries must follow this order.
	/// </summary>
	private enum ESortType
	{
		Distance,
		TownName,
		Carriage,
		Person,
		Goods,
		Companies
	}

	#endregion

	#region ContentItem

	/// <summary>
	/// One table row. It holds either a town's contents (Town set) or the train's contents (Town
	/// null), and builds its view as the last step of either constructor.
	/// </summary>
	private class ContentItem
	{
		#region Properties

		public ContentItemView View { get; private set; }

		public float Distance { get; private set; }

		public WorldMapTown Town { get; private set; }

		public string TownName { get; private set; }

		public List<CarriageInfo> CarriageList { get; private set; }

		public List<Person> PersonList { get; private set; }

		public Dictionary<EEconomyGoodsType, List<int>> GoodsDict { get; private set; }

		public Dictionary<int, List<int>> CargoDict { get; private set; }

		public List<StationCompany> CompanyList { get; private set; }

		/// <summary>
		/// The train constructor never sets Town, so a null Town marks the train row. Sort relies
		/// on this to find and pin that row.
		/// </summary>
		public bool IsTrain
		{
			get { return Town == null; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Town row. Distance is measured in miles from the last visited town to this town's
		/// ParentId, which is also the key for the platform goods and cargo lookups.
		/// </summary>
		public ContentItem(WorldMapTown town, List<Person> personList, NUPlayerStuff nuPlayerStuff)
		{
			Town = town;
			TownName = town.Name;
			Distance = WorldMap.GetDistanceBetweenTownsInMiles(Game.wmNodeManager.LastVisitedTownId, town.ParentId);
			PersonList = personList;

			CarriageList = new List<CarriageInfo>();
			// Each depot container becomes one CarriageInfo built from its first carriage. Empty
			// containers are skipped, so indexing element zero is only reached when at least one
			// carriage exists.
			foreach (CarriageDataContainer item in town.Depo.PlayerCarriageData)
			{
				if (item.carriages.Count == 0) continue;

				CarriageHolder holder = ItemDataBase.GetItem<CarriageHolder, CarriageContext>(item.carriages[0].carriageSaveData.itemTypeUID);
				CarriageModifiersContext modifiersContext = item.carriages[0].modifiersContext;
				int uid = modifiersContext.uid;
				float hp = modifiersContext.hpModifier;
				CarriageBreakage.UIBreakageContent breakageContent = CarriageBreakage.Factory.CreateUIBreakageContent(holder.Context.HasEngine(),
					modifiersContext.breakageList);

				CarriageList.Add(new CarriageInfo(holder.Context.name, holder.Context.icon, uid, hp, breakageContent));
			}

			GoodsDict = Game.itemManager.PlayerGoodsOnTownPlatform(town.ParentId);
			CargoDict = Game.itemManager.PlayerCargoTypesOnPlatform(town.ParentId);

			CompanyList = new List<StationCompany>();
			// Only companies the player owns are kept, so the Companies column and its sort count
			// player-owned companies only.
			foreach (StationCompany tCom in Town.Economy.StationCompanyList)
			{
				if (tCom.IsOwnedByPlayer)
				{
					CompanyList.Add(tCom);
				}
			}

			if (PersonList == null)
			{
				PersonList = new List<Person>();
			}

			if (GoodsDict == null)
			{
				GoodsDict = new Dictionary<EEconomyGoodsType, List<int>>();
			}

			if (CargoDict == null)
			{
				CargoDict = new Dictionary<int, List<int>>();
			}

			if (CarriageList == null)
			{
				CarriageList = new List<CarriageInfo>();
			}

			if (CompanyList == null)
			{
				CompanyList = new List<StationCompany>();
			}

			View = new ContentItemView(this, nuPlayerStuff);
		}

		/// <summary>
		/// Train row. Distance is set to -1, which ContentItemView treats as "no distance" and
		/// shows as "---". CompanyList is left null here, and since Sort takes this row out before
		/// comparing, the company comparison never reads it.
		/// </summary>
		public ContentItem(List<Person> personList, NUPlayerStuff nuPlayerStuff)
		{
			Distance = -1;
			PersonList = personList;

			CarriageList = new List<CarriageInfo>();
			foreach (Carriage item in Train.userTrain.Carriages)
			{
				// Carriages that have a tender but no engine are left out of the list. A carriage
				// with both a tender and an engine is still listed.
				if (item.Tender != null && item.Engine == null) continue;

				CarriageBreakage.UIBreakageContent breakageContent = CarriageBreakage.Factory.CreateUIBreakageContent(item);
				// The ratio of current to base HP, for example 30 / 120 = 0.25. The view uses it
				// directly as the HP bar fill amount.
				float hp = item.Hp/item.BaseHp;

				CarriageList.Add(new CarriageInfo(item.Name, item.Icon, item.UID, hp, breakageContent));
			}

			GoodsDict = Game.itemManager.GoodsInTrain();
			CargoDict = Game.itemManager.CargoInTrain();

			View = new ContentItemView(this, nuPlayerStuff);
		}

		/// <summary>
		/// Each collection is null-checked, so this also works on a row whose lists were never
		/// assigned. ShowLines hides rows for which this returns false unless the show-all toggle
		/// is on.
		/// </summary>
		public bool HasContent()
		{
			return (PersonList != null && PersonList.Count > 0) || (GoodsDict != null && GoodsDict.Count > 0) ||
				   (CargoDict != null && CargoDict.Count > 0) || (CarriageList != null && CarriageList.Count > 0) ||
				   (CompanyList != null && CompanyList.Count > 0);
		}

		/// <summary>
		/// Sorts ascending, nearest first. Distances within MathHelper's tolerance count as equal.
		/// </summary>
		public static int ComparisonByDistance(ContentItem itemA, ContentItem itemB)
		{
			if (MathHelper.AreFloatsEqual(itemA.Distance, itemB.Distance))
			{
				return 0;
			}

			return itemA.Distance > itemB.Distance ? 1 : -1;
		}

		/// <summary>
		/// Compares the stored, unlocalized town name ordinally, so the order does not follow the
		/// displayed localized text.
		/// </summary>
		public static int ComparisonByTownName(ContentItem itemA, ContentItem itemB)
		{
			return string.CompareOrdinal(itemA.TownName, itemB.TownName);
		}

		public static int ComparisonByCarriagesCount(ContentItem itemA, ContentItem itemB)
		{
			int carriagesA = itemA.CarriageList.Count;
			int carriagesB = itemB.CarriageList.Count;

			return IntComparator(carriagesA, carriagesB);
		}

		public static int ComparisonByPersonsCount(ContentItem itemA, ContentItem itemB)
		{
			int personsA = itemA.PersonList.Count;
			int personsB = itemB.PersonList.Count;

			return IntComparator(personsA, personsB);
		}

		/// <summary>
		/// Counts cargo type entries in CargoDict (the dictionary the Cargo column draws from), not
		/// the entries of GoodsDict.
		/// </summary>
		public static int ComparisonByGoodsCount(ContentItem itemA, ContentItem itemB)
		{
			int goodsA = itemA.CargoDict.Count;
			int goodsB = itemB.CargoDict.Count;

			return IntComparator(goodsA, goodsB);
		}

		public static int ComparisonByCompaniesCount(ContentItem itemA, ContentItem itemB)
		{
			int companiesA = itemA.CompanyList.Count;
			int companiesB = itemB.CompanyList.Count;

			return IntComparator(companiesA, companiesB);
		}

		/// <summary>
		/// Reversed on purpose relative to natural order: the smaller value sorts after the larger,
		/// so all count-based sorts put the largest counts first. For example, 5 vs 2 returns -1,
		/// so the row with 5 comes first.
		/// </summary>
		private static int IntComparator(int a, int b)
		{
			if (a == b)
			{
				return 0;
			}

			return a < b ? 1 : -1;
		}

		#endregion

		#region CarriageInfo

		public class CarriageInfo
		{
			public CarriageInfo(string name, Sprite icon, int uid, float hpRate, CarriageBreakage.UIBreakageContent breakage)
			{
				Name = name;
				Icon = icon;
				UID = uid;
				Breakage = breakage;
				HPRate = hpRate;
			}

			public string Name { get; private set; }

			public Sprite Icon { get; private set; }

			public int UID { get; private set; }

			public float HPRate { get; private set; }

			public CarriageBreakage.UIBreakageContent Breakage { get; private set; }
		}

		#endregion
	}

	#endregion

	#region ContentItemView

	/// <summary>
	/// Instantiates and fills the GameObject for one ContentItem. Child objects are looked up by
	/// fixed path names, so those names must exist in the dialog's templates.
	/// </summary>
	private class ContentItemView
	{
		#region Fields

		public readonly GameObject lineGO;

		#endregion

		#region Properties

		public Image ImgBG { get; private set; }

		#endregion

		#region Public methods

		public ContentItemView(ContentItem contentItem, NUPlayerStuff nuPlayerStuff)
		{
			lineGO = Instantiate(nuPlayerStuff.lineTemplate);
			// The line starts under tableRoot. ShowLines later moves it between bufferRoot and
			// tableRoot to set its order and visibility.
			lineGO.transform.SetParent(nuPlayerStuff.tableRoot.transform, false);

			ImgBG = lineGO.GetComponent<Image>();

			Text txtDistance = lineGO.transform.FindChild("distance/txtValue").GetComponent<Text>();
			Text txtTime = lineGO.transform.FindChild("distance/txtTime").GetComponent<Text>();

			float distance = contentItem.Distance;
			if (MathHelper.AreFloatsEqual(distance, -1))
			{
				txtDistance.text = "---";
				txtTime.text = string.Empty;
			}
			else
			{
				if (UIHelper.IsMetricSystem)
				{
					// Converts miles to kilometres. The int cast below truncates, so 10 miles
					// shows as 16 (16.09) in metric and 10 otherwise.
					distance *= 1.609344f;
				}

				txtDistance.text = ((int) distance).ToString();

				// The distance in miles is multiplied by 1000 before being passed on, so travel
				// time depends only on the route, not on the unit setting.
				float days = Train.GetDaysInTheWay(contentItem.Distance*1000, Train.userTrain.Movement.MaxSpeed);
				txtTime.text = UIHelper.DaysHoursShortToString(days);
			}

			Transform town = lineGO.transform.FindChild("townName");
			if (contentItem.Town != null)
			{
				GameObject go = Instantiate(nuPlayerStuff.townNameTemplate);
				RectTransform rt = go.GetComponent<RectTransform>();
				rt.position = Vector3.zero;
				go.transform.SetParent(town.transform, false);
				Text txtTown = go.transform.FindChild("text").GetComponent<Text>();
				txtTown.text = contentItem.TownName.Localize(ELCategory.Name);
				Image imgIcon = go.transform.FindChild("imgFlag").GetComponent<Image>();
				imgIcon.sprite = contentItem.Town.government.Org.Icon;

				Image imgAttitude = go.transform.FindChild("imgAttitude").GetComponent<Image>();
				Text txtAttitude = go.transform.FindChild("imgAttitude/txt").GetComponent<Text>();
				// The attitude value is scaled by 100 and truncated, so 0.756 becomes 75. The same
				// integer selects the attitude sprite.
				int attitude = (int) (contentItem.Town.government.Attitude() * 100);
				txtAttitude.text = attitude.ToString("0");
				imgAttitude.sprite = UIHelper.GetAttitudeSprite(attitude);

				Transform panel = go.transform.FindChild("panelBuildingIcons");

				WorldMapTown town1 = contentItem.Town;
				ETownBuilding buildings = contentItem.Town.Buildings;
				ETownBuilding curBuilding;

				// In a visited town, each building present gets its own icon, in this fixed order.
				curBuilding = ETownBuilding.Bank;
				if (town1.IsVisited)
				{
					if (buildings.IsSet(ETownBuilding.Bank))
					{
						CreateBuildingIcon(curBuilding, town1).transform.SetParent(panel, false);
					}

					curBuilding = ETownBuilding.Hospital;
					if (buildings.IsSet(ETownBuilding.Hospital))
					{
						CreateBuildingIcon(curBuilding, town1).transform.SetParent(panel, false);
					}

					curBuilding = ETownBuilding.Sheriff;
					if (buildings.IsSet(ETownBuilding.Sheriff))
					{
						CreateBuildingIcon(curBuilding, town1).transform.SetParent(panel, false);
					}

					curBuilding = ETownBuilding.ShopGuns;
					if (buildings.IsSet(ETownBuilding.ShopGuns))
					{
						CreateBuildingIcon(curBuilding, town1).transform.SetParent(panel, false);
					}

					curBuilding = ETownBuilding.ShopItems;
					if (buildings.IsSet(ETownBuilding.ShopItems))
					{
						CreateBuildingIcon(curBuilding, town1).transform.SetParent(panel, false);
					}

					curBuilding = ETownBuilding.Haunt;
					if (buildings.IsSet(ETownBuilding.Haunt))
					{
						CreateBuildingIcon(curBuilding, town1).transform.SetParent(panel, false);
					}

					curBuilding = ETownBuilding.Drugstore;
					if (buildings.IsSet(ETownBuilding.Drugstore))
					{
						CreateBuildingIcon(curBuilding, town1).transform.SetParent(panel, false);
					}
				}
				else
				{
					// In an unvisited town curBuilding is still Bank, and CreateBuildingIcon picks
					// its icon and tooltip using the town's visited flag.
					CreateBuildingIcon(curBuilding, town1).transform.SetParent(panel, false);
				}
			}
			else
			{
				// The train row shows the train template in the town-name cell instead of town
				// details.
				GameObject go = Instantiate(nuPlayerStuff.trainTemplate);
				go.transform.position = Vector3.zero;
				go.transform.SetParent(town.transform, false);
			}

			Transform carriages = lineGO.transform.FindChild("carriages");
			foreach (ContentItem.CarriageInfo carriageInfo in contentItem.CarriageList)
			{
				GameObject go = Instantiate(nuPlayerStuff.carriageTemplate);
				go.transform.SetParent(carriages, false);

				Image imgCarriageIcon = go.transform.FindChild("imgCarriageIcon").GetComponent<Image>();
				if (carriageInfo.Icon != null)
				{
					imgCarriageIcon.sprite = carriageInfo.Icon;
				}

				Image imgHP = go.transform.FindChild("imgHpBg/imgHp").GetComponent<Image>();
				imgHP.fillAmount = carriageInfo.HPRate;

				Image imgRepairIcon = go.transform.FindChild("repairIcon").GetComponent<Image>();

				if (carriageInfo.Icon != null)
				{
					imgCarriageIcon.sprite = carriageInfo.Icon;
				}

				// The tooltip starts as the localized carriage name. For a town row, the remaining
				// repair time is appended when the town's repair service has data for this
				// carriage's UID.
				string toolTipText = carriageInfo.Name.Localize();
				if (contentItem.Town != null)
				{
					RepairEntityData redRD = contentItem.Town.CarriageRepairService.GetRepairDataByUID(carriageInfo.UID);
					int remain = contentItem.Town.CarriageRepairService.GetRemaindHours(carriageInfo.UID);
					if (redRD != null)
					{
						imgRepairIcon.gameObject.SetActive(true);
						StringBuilder sb = new StringBuilder();
						sb.Append(Environment.NewLine);
						sb.Append("Repair will last: {days}".Localize());
						// The "{days}" placeholder is replaced after localization, so translated
						// strings must keep that token.
						sb.Replace("{days}", UIHelper.HoursShortToString(remain).SetColor( UIHelper.ClrHighlight));
						toolTipText += sb.ToString();
					}
					else
					{
						imgRepairIcon.gameObject.SetActive(false);
					}
				}
				else
				{
					imgRepairIcon.gameObject.SetActive(false);
				}

				NUToolTip toolTip = go.GetComponent<NUToolTip>();
				toolTip.text = toolTipText;

				if (carriageInfo.Breakage.IsBreakagePresent)
				{
					Transform imgBreakage = go.transform.FindChild("imgBreakage");
					NUToolTip toolTipBreakage = imgBreakage.GetComponent<NUToolTip>();
					toolTipBreakage.text = carriageInfo.Breakage.Text;
					imgBreakage.gameObject.SetActive(true);
				}
			}

			Transform persons = lineGO.transform.FindChild("persons");
			foreach (Person person in contentItem.PersonList)
			{
				// Invalidated before LocalizedToolTipText is read below, so the tooltip reflects
				// the person's current state.
				person.InvalidateTooltip();
				GameObject go = Instantiate(nuPlayerStuff.personTemplate);
				go.transform.SetParent(persons, false);

				Image image = go.transform.GetComponent<Image>();
				image.sprite = person.portrait.obj;

				GameObject medic = go.transform.FindChild("imgTreatment").gameObject;
				Image hpImage = go.transform.FindChild("imgHpBg/imgHp").GetComponent<Image>();
				float healthPoints = person.RelativeHP;
				hpImage.fillAmount = healthPoints;
				medic.SetActive(person.IsOnMedicalTreatment);

				StringBuilder toolTipText = new StringBuilder();
				toolTipText.Append(person.LocalizedToolTipText);

				// A person found among the jail manager's prisoners gets the jail icon switched
				// on.
				Prisoner prisoner = Game.jailManager.FindPrisonerById(person.UID);
				if (prisoner != null)
				{
					GameObject imgJail = go.transform.FindChild("imgJail").gameObject;
					if (imgJail != null)
					{
						imgJail.SetActive(true);
					}
				}

				NUToolTip toolTip = go.GetComponent<NUToolTip>();
				toolTip.text = toolTipText.ToString();
				toolTip.isLocalized = true;

				Button button = go.GetComponent<Button>();
				// Only persons in the pool's manageable set get a click handler that opens the
				// teammate dialog. Others get a button that does nothing.
				if (Game.personPool.Manageable().Contains(person))
				{
					Person tempPerson = person;
					button.onClick.AddListener(() =>
					{
						UIManager.instance.TeamMateDialog.Show(tempPerson);
					});
				}
			}

			Transform goods = lineGO.transform.FindChild("goods");
			// Zero for the train row. This never matters there, because the storage alert is only
			// evaluated for town rows.
			int maxGoodsQuantity = contentItem.Town != null ? contentItem.Town.Economy.MaxGoodsQuantity : 0;

			// Each entry maps an item type id to the list of item UIDs of that type. The shown
			// quantity is the list's length, and the first UID stands for the whole group.
			foreach (KeyValuePair<int, List<int>> pair in contentItem.CargoDict)
			{
				GameObject go = Instantiate(nuPlayerStuff.goodsTemplate);
				Transform rt = go.transform;
				rt.SetParent(goods, false);

				ItemContext item = ItemDataBase.GetItemContext(pair.Key);
				if (item == null)
				{
					continue;
				}

				int quantity = pair.Value.Count;

				Image icon = rt.FindChild("imgIcon").GetComponent<Image>();
				icon.sprite = item.icon;
				Text text = rt.FindChild("text").GetComponent<Text>();
				text.text = "x" + quantity;

				EconomyItem ei = Game.itemManager.ItemById(pair.Value[0]) as EconomyItem;
				Transform alert = rt.FindChild("imgAlert");

				if (contentItem.Town != null)
				{
					// The storage alert shows when the quantity has reached the town's maximum and
					// the town has a player company for this goods type. For example, with a
					// maximum of 20, 20 items trigger it and 19 do not.
					bool c = ei != null && quantity >= maxGoodsQuantity
						&& contentItem.Town.Economy.HasPlayerCompanyByGoodsType(ei.goodsType);

					Image imgAlert = alert.GetComponent<Image>();
					NUToolTip toolTipAlert = alert.GetComponent<NUToolTip>();
					toolTipAlert.text = "Storage is full tooltip".Localize(ELCategory.Tooltip);
					imgAlert.gameObject.SetActive(c);
				}
				else
				{
					alert.gameObject.SetActive(false);
				}

				Button btnDelete = rt.FindChild("btnDelete").GetComponent<Button>();
				// Deleting cargo is only offered on the train row, and only while the person
				// dialog is not open.
				if (contentItem.IsTrain && !UIManager.instance.PersonDialog.isActiveAndEnabled)
				{
					//В поезде
					//Удаление груза (если оно на улице и в поезде не открыт диалог)
					List<int> cargoList = pair.Value;

					// A fresh event replaces any listeners already on the button, so the
					// template's handlers do not also run.
					btnDelete.onClick = new Button.ButtonClickedEvent();
					btnDelete.onClick.AddListener(() =>
					{
						IGridableItem igi = Game.itemManager.ItemById(cargoList[0]) as IGridableItem;

						// The callback receives whether the player confirmed and how many items to
						// destroy.
						UIManager.instance.MoveGoodsDialog.ShowForDestruction(igi, cargoList.Count, (result, value) =>
							{
								if (result)
								{
									// Removes `value` UIDs from the front of the captured list.
									// That list is the same one stored in CargoDict, so the row's
									// data shrinks along with the item manager's contents. For
									// example, a list of 5 with value 2 leaves 3.
									while (value-- > 0)
									{
										int uid = cargoList[0];
										cargoList.RemoveAt(0);
										IItemable discardedItem = Game.itemManager.ItemById(uid);
										Game.itemManager.Remove(discardedItem);
									}

									// After removal, the train's mass is recalculated and the info
									// views are refreshed so weight and counts match.
									Train.userTrain.InvalidateMass();
									UIManager.instance.PlayerStaff.UpdateInfo();
									UIManager.instance.PanelTrainInfo.UpdateInfo();

									WorldMapTown currentTown = Game.player.CurrentTown;
									if (Game.IsWorldMap && !WorldMap.instance.IsTrainMoving)
									{
										//Check if we are on a platform and not in a town.
										if (currentTown == null || !currentTown.PlayerIsInside)
										{
											// Contraband state is re-evaluated after cargo leaves
											// the train, and the game saves when the current node
											// passes the contraband check.
											Contraband contraband = Game.economyManager.contraband;
											contraband.Invalidate();

											if (Contraband.CheckNode(Game.player.CurrentNodeId))
											{
												Game.SaveOnTownReached();
											}
										}
									}
								}
							}, null);
					});
				}
				else
				{
					btnDelete.gameObject.SetActive(false);
				}

				//NUToolTip
				NUToolTip toolTip = rt.GetComponent<NUToolTip>();
				// Economy goods get the tooltip for their goods type; any other item gets a
				// generic tooltip built from its type id and count.
				if (toolTip != null)
				{
					toolTip.isLocalized = true;
					if (ei != null)
					{
						toolTip.text = UIHelper.GetEconomyGoodsToolTipByType(ei.goodsType);
					}
					else
					{
						toolTip.text = UIHelper.GetItemToolTip(pair.Key, pair.Value.Count);
					}
				}
			}

			if (contentItem.CompanyList != null)
			{
				Transform companies = lineGO.transform.FindChild("companies");
				foreach (StationCompany com in contentItem.CompanyList)
				{
					GameObject go = Instantiate(nuPlayerStuff.companyTemplate);
					Transform rt = go.transform;
					rt.SetParent(companies, false);

					Image imgIcon = rt.FindChild("imgIcon").GetComponent<Image>();
					imgIcon.sprite = com.SmallIcon;

					Image imgGoods = rt.FindChild("imgGoods").GetComponent<Image>();
					imgGoods.sprite = com.ProductIcon;

					NUToolTip toolTip = go.GetComponent<NUToolTip>();

					StringBuilder sb = new StringBuilder();
					// The company name is localized as an item name and highlighted, followed by
					// its profit text, with the agglomeration info added on a new line only when
					// present.
					sb.AppendLine(SystemClassExtension.Localize(com.Name, ELCategory.Items).SetColor( UIHelper.ClrHighlight));
					sb.Append(com.ProfitToString);

					string gaInfo = com.AgglomerationInfo;
					if (!string.IsNullOrEmpty(gaInfo))
					{
						sb.AppendLine();
						sb.Append(com.AgglomerationInfo);
					}

					toolTip.text = sb.ToString();
					toolTip.isLocalized = true;
				}
			}
		}

		#endregion
	}

	#endregion

	#region Private members

	/// <summary>
	/// Pairs with the registration in Customize so that LocalizationChanged stops being called once
	/// the dialog is destroyed.
	/// </summary>
	[UsedImplicitly]
	private void OnDestroy()
	{
		LocalizationHelper.UnregisterLocalized(this);
	}

	protected override DialogCustomize Customize()
	{
		// Registering here means LocalizationChanged will rebuild the table whenever the language
		// changes.
		LocalizationHelper.RegisterLocalized(this);

		return new DialogCustomize("Information".Localize());
	}

	/// <summary>
	/// Public entry points for the column sort controls. Each passes checkLastType as true, so
	/// picking the current column again does nothing.
	/// </summary>
	[UsedImplicitly]
	public void SortByDistance()
	{
		Sort(ESortType.Distance);
	}

	[UsedImplicitly]
	public void SortByTownName()
	{
		Sort(ESortType.TownName);
	}

	[UsedImplicitly]
	public void SortByCarriage()
	{
		Sort(ESortType.Carriage);
	}

	[UsedImplicitly]
	public void SortByPerson()
	{
		Sort(ESortType.Person);
	}

	[UsedImplicitly]
	public void SortByGoods()
	{
		Sort(ESortType.Goods);
	}

	[UsedImplicitly]
	public void SortByCompanies()
	{
		Sort(ESortType.Companies);
	}

	/// <summary>
	/// Rebuilds everything from scratch. Header texts are re-localized, the old row objects under
	/// both roots are destroyed, and a new ContentItem is created for the train and for each town.
	/// </summary>
	public void UpdateInfo()
	{
		txtDistance.text = "Distance".Localize();
		txtTown.text = "Town".Localize();
		txtCompanies.text = "Companies".Localize();
		txtCarriage.text = "Carriages".Localize();
		txtPersons.text = "Characters".Localize();
		txtGoods.text = "Cargo".Localize();

		_contentItemList.Clear();

		SystemClassExtension.DeleteAllChildren(tableRoot.transform, 0);
		SystemClassExtension.DeleteAllChildren(bufferRoot.transform, 0);

		List<WorldMapTown> towns = Game.wmNodeManager.TownList;

		//Первой строкой - в поезде

		ContentItem contentItem = new ContentItem(Game.personPool.PersonsInTrain(), this);
		_contentItemList.Add(contentItem);

		//Строки городов
		foreach (WorldMapTown town in towns)
		{
			// Persons already marked as in the train are dropped from each town's list, so they
			// appear only in the train row.
			List<Person> personList = Game.personPool.TeamAndPassengersInTown(town.ParentId);

			//Удаление персонажей в поезде из списка
			List<Person> personListInTown = new List<Person>();
			foreach (Person person in personList)
			{
				if (person.IsInTrain == false)
				{
					personListInTown.Add(person);
				}
			}

			_contentItemList.Add(new ContentItem(town, personListInTown, this));
		}

		// Passed as false so the rebuilt list is always sorted, even when the sort type has not
		// changed.
		const bool LastTypeCheck = false;

		// On the first rebuild the sort defaults to Distance and its toggle is switched on. Later
		// rebuilds keep the last chosen sort.
		if (_inited == false)
		{
			_inited = true;
			sortByDistance.isOn = true;
			Sort(ESortType.Distance, LastTypeCheck);
		}
		else
		{
			Sort(_sortType, LastTypeCheck);
		}
	}

	/// <summary>
	/// The train row is taken out, the town rows are sorted, and the train row is put back at index
	/// 0, so it stays on top whatever the sort. All header highlights are cleared and only the
	/// chosen column's highlight is set.
	/// </summary>
	private void Sort(ESortType sortType, bool checkLastType = true)
	{
		if (_sortType == sortType && checkLastType)
		{
			return;
		}

		foreach (Image image in highlightImageList)
		{
			// A default Color is fully transparent, which hides the highlight.
			image.color = new Color();
		}

		_sortType = sortType;

		//Первая строка - персонажи в поезде. Сохраняем

		ContentItem firstItem = _contentItemList.Find(item => item.Town == null);
		_contentItemList.Remove(firstItem);

		switch (_sortType)
		{
			case ESortType.Distance:
				_contentItemList.Sort(ContentItem.ComparisonByDistance);
				break;
			case ESortType.TownName:
				_contentItemList.Sort(ContentItem.ComparisonByTownName);
				break;
			case ESortType.Carriage:
				_contentItemList.Sort(ContentItem.ComparisonByCarriagesCount);
				break;
			case ESortType.Person:
				_contentItemList.Sort(ContentItem.ComparisonByPersonsCount);
				break;
			case ESortType.Goods:
				_contentItemList.Sort(ContentItem.ComparisonByGoodsCount);
				break;
			case ESortType.Companies:
				_contentItemList.Sort(ContentItem.ComparisonByCompaniesCount);
				break;
		}

		// The highlight is looked up by the enum's numeric value, so Distance uses index 0 and
		// Companies uses index 5.
		highlightImageList[(int) sortType].color = UIHelper.GetColor(160, 160, 160, 160);

		//Возвращаем строку с персонажами поезда на первое место

		_contentItemList.Insert(0, firstItem);

		ShowLines();
	}

	/// <summary>
	/// Moving every line to bufferRoot first and then reparenting the visible ones to tableRoot in
	/// list order makes their sibling order match the sorted list. Hidden lines stay under
	/// bufferRoot.
	/// </summary>
	private void ShowLines()
	{
		foreach (ContentItem item in _contentItemList)
		{
			item.View.lineGO.transform.SetParent(bufferRoot.transform, false);
		}

		int index = 0;
		foreach (ContentItem item in _contentItemList)
		{
			// When the show-all toggle is off, rows with nothing in any column are hidden.
			if (togleShowAllTowns.isOn || item.HasContent())
			{
				item.View.lineGO.SetActive(true);
				item.View.lineGO.transform.SetParent(tableRoot.transform, false);
			}
			else
			{
				item.View.lineGO.SetActive(false);
			}

			if (item.View.lineGO.activeSelf)
			{
				// The stripe index only counts visible rows, so the 1st, 3rd, 5th visible rows get
				// a dark background and the others are transparent, regardless of how many rows
				// are hidden between them.
				item.View.ImgBG.color = (index++ % 2 == 0) ? UIHelper.GetColor(0, 0, 0, 50) : new Color();
			}
		}
	}

	public void OnToggleShowAllTowns()
	{
		ShowLines();
	}

	/// <summary>
	/// Showing the dialog always rebuilds the table before the base class shows it.
	/// </summary>
	public override void Show(bool show = true)
	{
		if (show)
		{
			UpdateInfo();
		}
		else
		{
			Clear();
		}

		base.Show(show);
	}

	private void Clear()
	{
	}

	/// <summary>
	/// Instantiates the town icon prefab. Both the sprite and the tooltip text depend on whether
	/// the town has been visited, and a tooltip component is added to the new object.
	/// </summary>
	private static GameObject CreateBuildingIcon(ETownBuilding type, WorldMapTown town)
	{
		SpecialModifiersGUIContext Context = SpecialModifiersGUI.Context;

		GameObject go = Instantiate(Context.PrefTownIconItem);

		go.name = "IconItem";

		Image image = go.transform.FindChild("img").GetComponent<Image>();
		image.sprite = Context.GetTownBuildingIcon(type, town.IsVisited);

		NUToolTip toolTip = go.AddComponent<NUToolTip>();
		toolTip.text = Context.GetBuildingIconToolTipText(type, town.IsVisited);
		toolTip.isLocalized = true;

		return go;
	}

	#endregion

	#region Fields

	/// <summary>
	/// Parent of the visible rows, in display order.
	/// </summary>
	public GameObject tableRoot;

	public GameObject lineTemplate;

	public GameObject townNameTemplate;

	public GameObject trainTemplate;

	public GameObject carriageTemplate;

	public GameObject personTemplate;

	public GameObject goodsTemplate;

	public GameObject breakingTemplate;

	/// <summary>
	/// The column the rows are currently sorted by. Sort compares against it to skip repeated
	/// requests.
	/// </summary>
	private ESortType _sortType;

	/// <summary>
	/// Holds lines that are hidden or being reordered. UpdateInfo clears it along with tableRoot.
	/// </summary>
	public GameObject bufferRoot;

	public GameObject companyTemplate;

	/// <summary>
	/// One header highlight per ESortType value, indexed by the enum's numeric value.
	/// </summary>
	public Image[] highlightImageList;

	public Toggle togleShowAllTowns;

	public Toggle sortByDistance;

	public Text txtDistance;
	public Text txtTown;
	public Text txtCarriage;
	public Text txtPersons;
	public Text txtGoods;
	public Text txtCompanies;

	/// <summary>
	/// False until the first UpdateInfo, which uses it to set the default Distance sort once.
	/// </summary>
	private bool _inited;
	private readonly List<ContentItem> _contentItemList = new List<ContentItem>();

	#endregion


	/// <summary>
	/// Called after a language change. It rebuilds every row so all localized texts are refreshed.
	/// </summary>
	public void LocalizationChanged()
	{
		UpdateInfo();
	}
}
