/*
 * Builds and refreshes the info dialog for one carriage at a station. Init stores the controller
 * and its model, and UpdateInfo then rebuilds the whole view. It clears the info list and appends
 * rows through the Fill methods in a fixed order: common stats, locomotive stats, condition and
 * breakage chance, then current breakages. It then sets the trade and repair buttons from
 * ownership and the town repair service, and recreates the upgrade panel. Every row is a template
 * instance parented under infoItemRootGo, and for locomotives each stat can carry a coloured delta
 * against the player's current locomotive. The sell, buy and fix handlers act on the stored
 * controller's model and either close the dialog or run Init again to refresh it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NUCarriageDialog : NUDialog<NUCarriageDialog> {
	/// <summary>
	/// AddInfoItem splits a value at this character into displayed text and tooltip, and
	/// FillBreakageChance joins the two with it. Only the first two parts are used, so a tooltip
	/// containing '|' is cut off at that point.
	/// </summary>
	const string ToolTipSeparatorText = "|";
	[Header("Templates")]
	public GameObject InfoItemGo;
	public GameObject InfoBreakingGo;
	public GameObject HorSeparatorGo;
	public GameObject UpgradeItem;
	[Header("Roots")]
	public GameObject infoItemRootGo;
	public GameObject infoLine;
	[Header("Common")]
	public GameObject commentLine;
	public GameObject btnLocoHistoryInfoGo;
	public Text txtDescription;
	[Header("Upgrades")]
	public GameObject upgradePanelRoot;
	public GameObject defaultUpgradePref;
	
	/// <summary>
	/// Both are set only by Init; until then UpdateInfo returns without touching the view.
	/// </summary>
	StationCarriageController _carriageController;
	Carriage _carriage;

	Text _repairTime;
	Button _tradeButton;
	Button _repairButton;
	Text _tradeButtonText;
	Text _commentText;
	Transform _repairLine;

	/// <summary>
	/// Read by AddInfoItem to decide whether a row's Delta column is shown.
	/// </summary>
	bool _showComparsion;

	/// <summary>
	/// Caches child widgets by name and wires the trade and fix buttons once per instance. The
	/// repair line starts hidden and is shown by UpdateInfo only while the carriage is in the town
	/// repair service.
	/// </summary>
	public void Awake() {
		Transform t = this.transform;

		_repairTime = t.GetTransformInChildren("RepairTime").GetComponent<Text>();
		_commentText = t.FindChild("TextPanel/InfoLine/CommentLine/Name/txt").GetComponent<Text>();
		_repairLine = t.GetTransformInChildren("RepairLine");
		_repairLine.gameObject.SetActive(false);

		_tradeButton = t.GetTransformInChildren("TradeButton").GetComponent<Button>();
		if (_tradeButton != null) {
			_tradeButton.onClick.AddListener(OnTradeButtonClick);
			_tradeButtonText = _tradeButton.transform.GetTransformInChildren("TradeButtonText").GetComponent<Text>();
		}

		_repairButton = t.GetTransformInChildren("FixButton").GetComponent<Button>();
		if (_repairButton != null) {
			_repairButton.onClick.AddListener(OnFixButtonClick);
		}
	}

	/// <summary>
	/// OnFixButtonClick calls this again after the fix dialog closes, so the cached model is
	/// re-read and the whole view rebuilt.
	/// </summary>
	public void Init(StationCarriageController carriageController) {
		_carriageController = carriageController;
		_carriage = _carriageController.Model;

		UpdateInfo();
	}

	public void UpdateInfo() {
		if (_carriageController == null || _carriage == null) {
			return;
		}

		SetDialogLocalizedCaption(_carriage.Name.Localize(ELCategory.Name));
		infoLine.SetActive(false);

		// Rows are deleted before refilling so repeated calls do not stack duplicates.
		ClearInfoItems();

		_showComparsion = _carriage.IsLocomotive;
		btnLocoHistoryInfoGo.SetActive(_carriage.IsLocomotive);
		
		// The call order sets the row order in the list; the locomotive, breakage-chance and
		// breakage sections each begin with their own separator.
		FillCommonParams(_carriage);
		FillLocomotiveParams(_carriage);
		FillBreakageChance(_carriage);
		FillBreakages(_carriage);
		
		txtDescription.text = _carriage.Description.Localize(ELCategory.Carriage);
		
		float wearAndTear = _carriage.Hp;
		float baseWearAndTear = _carriage.BaseHp;
		
		ITradeable tradeableEntity = OwnershipHelper.GetTradeableEntity(_carriage);
		
		if (_carriage.IsOwnedByPlayer) {
			_tradeButton.gameObject.SetActive(true);
			float sellPrice = Game.economyManager.GetTownSellPrice(tradeableEntity, 1); // Sell carriage only in Town Economy, because only there we can Sell it
			_tradeButtonText.text = "Sell {price}".Localize(ELCategory.GameLogic).Replace("{price}", UIHelper.MoneyToString(sellPrice, true, false, false).SetColor("#003300"));
			_tradeButton.interactable = true;
		} else {
			// For a carriage the player does not own, the button is hidden only when it has a
			// tender but no engine; with no tender, or with both engine and tender, it is shown.
			_tradeButton.gameObject.SetActive(_carriage.Tender == null || _carriage.Engine != null && _carriage.Tender != null);
			float buyPrice = Game.economyManager.GetTownBuyPrice(tradeableEntity, 1);
			_tradeButtonText.text = "Buy {price}".Localize(ELCategory.GameLogic).Replace("{price}", UIHelper.MoneyToString(buyPrice, true, false, false).SetColor("#440000"));
			// The buy price is always displayed, but the button is clickable only when the economy
			// manager reports that the purchase is possible.
			bool canBuy = Game.economyManager.CheckPossibleToBuy(_carriage, 1);
			_tradeButton.interactable = canBuy;
		}

		CarriageRepairService crs = Station.Instance.CurrentTown.CarriageRepairService;

		bool isEntityRepairing = crs.IsContainEntity(_carriage.UID);
		_repairButton.gameObject.SetActive(_carriage.IsOwnedByPlayer);
		// Lost HP alone enables repair, even while the carriage is already being repaired.
		// Breakages count only for an owned carriage that is not in the repair service. For
		// example, Hp 80 with BaseHp 100 enables the button in every case.
		bool isNeedRepair = wearAndTear < baseWearAndTear || (_carriage.Breakage.IsNotEmpty && _carriage.IsOwnedByPlayer && !isEntityRepairing); 
		_repairButton.interactable = isNeedRepair;
		
		_repairLine.gameObject.SetActive(isEntityRepairing);
		if (isEntityRepairing) {
			_repairTime.text = UIHelper.HoursToString(crs.GetRemaindHours(_carriage.UID), true);
		}
		
		// The info line holds both the repair timer and the caboose note, so it is shown when
		// either applies.
		infoLine.SetActive(isEntityRepairing || _carriage.CarriageType.IsSet(ECarriageType.Caboose));
		if (_carriage.CarriageType.IsSet(ECarriageType.Caboose)) {
			commentLine.SetActive(true);
			_commentText.text = "You can have only 1 caboose in the train.".Localize(ELCategory.Carriage);
		} else {
			commentLine.SetActive(false);
		}


		// The upgrade panel is rebuilt last, and the dialog is shown only after every section is
		// filled.
		FillUpgradePanel(_carriage);

		Show(true);
	}

	/// <summary>
	/// Maps a condition value to a label by descending thresholds. For example, 0.95 gives Perfect,
	/// 0.7 gives Good, 0.65 gives Average, 0.2 gives Bad and 0.1 gives Terrible; a NaN fails every
	/// comparison and gives Terrible.
	/// </summary>
	public static string CarriageConditionToString(float val) {
		if (val >=0.9f) {
			return "Perfect".Localize(ELCategory.GameLogic);
		}
		if (val >= 0.7f) {
			return "Good".Localize(ELCategory.GameLogic);
		}
		if (val >= 0.4f) {
			return "Average".Localize(ELCategory.GameLogic);
		}
		if (val >= 0.2f) {
			return "Bad".Localize(ELCategory.GameLogic);
		}
		return "Terrible".Localize(ELCategory.GameLogic);
	}

	/// <summary>
	/// Swaps the ContentPanel child of upgradePanelRoot for a fresh instance of the carriage's
	/// upgrade UI prefab. When that prefab does not load, defaultUpgradePref is attached instead
	/// and nothing more is done. Otherwise every known slot is hidden first, and then one slot is
	/// activated and filled for each upgrade the carriage has.
	/// </summary>
	void FillUpgradePanel(Carriage carriage) {
		if (carriage.enumeratedUpgrades == null) {
			return;
		}

		// Delete old prefab. Create new.
		var panel = upgradePanelRoot.transform.FindChild("ContentPanel");
		if (panel != null) {
			Destroy(panel.gameObject);
		}

		var prefab = Preloader.LoadPrefab(carriage.CarriageUpgradeUIUri, string.Empty, false);
		var container = Instantiate(prefab ?? defaultUpgradePref);
		container.name = "ContentPanel";
		container.transform.SetParent(upgradePanelRoot.transform, false);
		if (prefab == null) { return; }

		// Hide all prefab items.
		int type = 1;
		// type starts at 1 and doubles each step, so the loop visits flag values 1, 2, 4, … once
		// per enum name; with n names the last value tried is 1 << (n-1). Values without a path
		// are skipped.
		for (int index = 0; index < Enum.GetNames(typeof(ECarriageUpgrade)).Length; index++, type<<=1) {
			string updateItemPath = GetUpdateItemPath((ECarriageUpgrade)type); // All exist update types must present in prefab 
			if (string.IsNullOrEmpty(updateItemPath)) {
				continue;
			}

			Transform updateItem = container.transform.FindChild(updateItemPath);
			if (updateItem != null) {
				updateItem.gameObject.SetActive(false);
			}
		}

		// A copy is made so the container's tender upgrade can be appended for a locomotive
		// without changing the carriage's own list.
		var enumeratedUpgrades = new System.Collections.Generic.List<ICarriageUpgrade>(carriage.enumeratedUpgrades);
		if (carriage.IsLocomotive && carriage.ContainableCarriage != null && carriage.ContainableCarriage.tenderUpgrade != null) {
			enumeratedUpgrades.Add(carriage.ContainableCarriage.tenderUpgrade);
		}
		foreach (ICarriageUpgrade carriageUpgrade in enumeratedUpgrades) {
			if (carriageUpgrade == null) {
				continue;
			}

			string updateItemPath = GetUpdateItemPath(carriageUpgrade.UpgradeType);
			if (string.IsNullOrEmpty(updateItemPath)) {
				continue;
			}

			Transform updateItem = container.transform.FindChild(updateItemPath);
			updateItem.gameObject.SetActive(true);

			// The prefab's placeholder Icon is destroyed and replaced by an UpgradeItem instance
			// centred at the slot's origin.
			Transform icon = updateItem.transform.FindChild("Icon");
			if (icon != null) {
				Destroy(icon.gameObject);
			}

			var updItemGO = Instantiate(UpgradeItem);
			var t = updItemGO.transform;
			t.SetParent(updateItem.transform, false);
			var rectTransform = updItemGO.GetComponent<RectTransform>();
			rectTransform.localPosition = Vector2.zero;
			// The ownership flag passed here decides whether clicking the item opens the upgrade
			// dialog or an information message.
			NUCarriageUpgardeItem itm = updItemGO.GetComponent<NUCarriageUpgardeItem>();
			if (itm != null) {
				itm.Init(carriageUpgrade, carriage.IsOwnedByPlayer);
			}
		}
	}

	/// <summary>
	/// Adds the stat rows shared by all carriages. Rows whose count is zero, such as cargo, crew,
	/// passengers or turret slots, are left out, and the healing rows appear only when the carriage
	/// has a HealZone.
	/// </summary>
	void FillCommonParams(Carriage carriage) {
		bool isLoco = carriage.IsLocomotive;
		SpecialModifiersGUIContext ctx = SpecialModifiersGUI.Context;

		// HP is rounded up before display and comparison. For example, Hp 79.2 with BaseHp 100
		// shows "80/100" with 80 in the negative colour, while Hp 99.4 rounds to 100 and stays
		// uncoloured.
		float wearAndTear = Mathf.Ceil(carriage.Hp);
		float baseWearAndTear = carriage.BaseHp;
		float mass = carriage.BaseMass;

		Carriage userLoco = Train.userTrain.Locomotive;

		// Displayed mass includes the mass of any contained carriage.
		if (carriage.ContainableCarriage != null )
			mass += carriage.ContainableCarriage.Mass;

		float delta;

		string name = "HP".Localize(ELCategory.UGUI);
		string value = ((int)wearAndTear).ToString();
		// deltatx is reassigned only inside the locomotive branches, so for a non-locomotive, or
		// when the player has no locomotive, every row gets an empty comparison.
		string deltatx = string.Empty;

		if (MathHelper.AreFloatsNotEqual(wearAndTear, baseWearAndTear)) {
			value = value.SetColor(UIHelper.clrNegativeDarkBG);
		}

		if (isLoco && userLoco != null) {
			delta = carriage.BaseHp - userLoco.BaseHp;
			deltatx = GetComparsionText(delta, delta.ToString());
		}

		value = value + "/" + baseWearAndTear;

		AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconHp);
		
		name = "MASS".Localize(ELCategory.Carriage);
		value = UIHelper.ExtendedMassToString(mass);
		
		if (isLoco && userLoco != null) {
			delta = carriage.Mass - userLoco.Mass;
			// Mass differences of 100 or less count as zero so no delta is shown. For example,
			// 12050 against 12000 gives 50, which becomes 0. invertColor marks a heavier
			// locomotive as worse.
			if (Mathf.Abs(delta) <= 100.0f) {
				delta = 0.0f;
			}
			deltatx = GetComparsionText(delta, UIHelper.ExtendedMassToString(delta, false), true);
		}

		AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconMass);

		name = "ARMOR".Localize(ELCategory.Carriage);
		// Adding 0.5 before the int cast rounds a non-negative armour value to the nearest whole
		// number, so 7.5 gives 8 and 7.4 gives 7.
		value = ((int)(_carriage.Wall.Armor + 0.5f)).ToString(string.Empty);

		if (isLoco && userLoco != null) {
			// The two 0.5 terms cancel, so this is the raw armour difference formatted with no
			// decimals.
			delta = carriage.Wall.Armor + 0.5f - (userLoco.Wall.Armor + 0.5f);
			deltatx = GetComparsionText(delta, delta.ToString("0"));
		}

		AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconArmor);

		name = "CARGO SIZE".Localize(ELCategory.Carriage);
		value = ((int)(_carriage.MaxCargoVolume + 0.5f)).ToString(string.Empty);

		if (value != "0") {	// To remove missed Cargo displaying for loco (via container)
			AddInfoItem(name, value, string.Empty, ctx.carriagePropertyIconCargoSize);
		}

		// The smuggler-hide row appears only for carriages that can hold cargo.
		if (_carriage.MaxCargoVolume > 0) {
			name = "SMUGGLERS HIDE".Localize(ELCategory.Carriage);
			value = UIHelper.PercentToString(_carriage.ContrabandDetection);
			AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconSmuglersHide);
		}

		name = "CREW SIZE".Localize(ELCategory.Carriage);
		value = _carriage.MaxCrewCount.ToString(string.Empty);
		
		if (value != "0") {	// To remove missed crew size displaying for loco (via container)
			AddInfoItem(name, value, string.Empty, ctx.carriagePropertyIconCrewSize);
		}

		name = "PASSENGER SIZE".Localize(ELCategory.Carriage);
		value = _carriage.MaxPassengerSize.ToString(string.Empty);
		
		if (value != "0") {	// To remove missed passenger size displaying for loco (via container)
			AddInfoItem(name, value, string.Empty, ctx.carriagePropertyIconPassangerSize);
		}
	   
		name = "DURABILITY".Localize(ELCategory.Carriage);
		value = UIHelper.DurabilityToString(_carriage.Durability);

		if (isLoco && userLoco != null) {
			delta = MathHelper.Round(_carriage.Durability - userLoco.Durability, 2);
			deltatx = GetComparsionText(delta, UIHelper.DurabilityToString(delta));
		}

		AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconDurability);

		name = "FIRE PROTECTION".Localize(ELCategory.Carriage);
		value = UIHelper.PercentToString(_carriage.fireProtection.Flammability);

		if (isLoco && userLoco != null) {
			delta = _carriage.fireProtection.Flammability - userLoco.fireProtection.Flammability;
			deltatx = GetComparsionText(delta, UIHelper.PercentToString(delta, false));
		}

		AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconFireProtection);

		if( _carriage.TurretSlots != null )
		{
			name = "TURRET SLOTS".Localize(ELCategory.Carriage);
			value = _carriage.TurretSlots.Length.ToString();

			if( value != "0" )
			{
				AddInfoItem(name, value, string.Empty, ctx.carriagePropertyIconTurretSlots);
			}
		}

		// Healing rows show remaining over base repair-kit HP, and the heal amount per second.
		if (carriage.HealZone != null){

			name = "Healing materials".Localize(ELCategory.Carriage);
			value = carriage.HealZone.RepairKitHp + "/" + carriage.HealZone.RepairKitBaseHp;
			AddInfoItem(name, value, string.Empty, ctx.carriagePropertyIconHealingMaterial);

			name = "Healing speed".Localize(ELCategory.Carriage);
			value = carriage.HealZone.HealAmount + " " + "hp/s".Localize(ELCategory.PhysUnits);
			AddInfoItem(name, value, string.Empty, ctx.carriagePropertyIconHealAmount);
		}

	}

	/// <summary>
	/// Adds a separator, then power, pulling capacity, tender size, consumption and boost time, but
	/// only for locomotives. Each row is compared with the player's locomotive engine when there is
	/// one.
	/// </summary>
	void FillLocomotiveParams(Carriage carriage) {
		if (!carriage.IsLocomotive) {
			return;
		}
		
		SpecialModifiersGUIContext ctx = SpecialModifiersGUI.Context;

		string deltatx;
		Carriage userLoco = Train.userTrain.Locomotive;
		TrainEngine userEngine = userLoco != null ? userLoco.Engine : null;
		TrainEngine engine = _carriage.Engine;
		
		AddSeparator();
		float delta;
		
		string name = "POWER".Localize(ELCategory.PhysUnits);
		string value = UIHelper.PowerToString(_carriage.Engine.MaxPower);
		
		if (userEngine != null) {
			delta = engine.MaxPower - userEngine.MaxPower;
			deltatx = GetComparsionText(delta, UIHelper.PowerToString(delta, false));
		} else {
			deltatx = string.Empty;
		}
		
		AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconPower);
		
		name = "MAX PULLING POWER".Localize(ELCategory.PhysUnits);

		// The displayed capacity is MaxMassLeaveStation minus the locomotive's own mass, which is
		// what it can pull behind itself. The delta instead compares MaxMassLeaveStationForUI for
		// both engines and hides differences of 100 or less.
		float trainMaxTractionMass = new TrainMovement(_carriage.Engine).MaxMassLeaveStation;
		trainMaxTractionMass -= _carriage.Mass;
		value = UIHelper.ExtendedMassToString(trainMaxTractionMass);

		float uiValue = new TrainMovement(engine).MaxMassLeaveStationForUI;

		if (userEngine != null) {
			float userTrainMaxTractionMass = new TrainMovement(userEngine).MaxMassLeaveStationForUI;
			delta = uiValue - userTrainMaxTractionMass;
			deltatx = Mathf.Abs(delta) > 100.0f ? GetComparsionText(delta, UIHelper.ExtendedMassToString(delta, false)) : string.Empty;
		} else {
			deltatx = string.Empty;
		}

		AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconMaxPussingWeight);

		name = "TENDER SIZE".Localize(ELCategory.PhysUnits);

		// we may have tender size in the same object (carriage) and in the container for locos
		Tender tender = null;
		// The container's tender takes priority over a tender on the carriage itself; "-" is shown
		// when neither exists.
		if (_carriage.ContainableCarriage != null && _carriage.ContainableCarriage.Tender != null) {
			tender = _carriage.ContainableCarriage.Tender;
		} else if (_carriage.Tender != null) {
			tender = _carriage.Tender;
		}

		value = tender != null ? UIHelper.ExtendedMassToString(tender.CoalMaxMass) : "-";
		
		if (Train.userTrain.Tender != null) {
			// A locomotive without a tender gets a delta of 0, so GetComparsionText returns an
			// empty comparison.
			delta = tender != null ? tender.CoalMaxMass - Train.userTrain.Tender.CoalMaxMass : 0;
			deltatx = GetComparsionText(delta, UIHelper.ExtendedMassToString(delta, false));
		} else {
			deltatx = string.Empty;
		}

		// 1000 / 1000 is integer division, so d is exactly 1 and is passed as the distance
		// argument to GetSpendedCoalKgPerMeter.
		float d = 1000 / 1000; // Count on KM, not for METER.

		AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconTender);
		
		name = "CONSUMPTION".Localize(ELCategory.PhysUnits);
		uiValue = engine.GetSpendedCoalKgPerMeter(_carriage.Mass, d);
		value = UIHelper.CoalConsumptionToString(uiValue);
		
		if (userEngine != null) {
			float uiUserValue = userEngine.GetSpendedCoalKgPerMeter(userLoco.Mass, d);
			delta = uiValue - uiUserValue;
			// invertColor makes higher consumption appear in the negative colour.
			deltatx = GetComparsionText(delta, UIHelper.CoalConsumptionToString(delta, false), true);
		} else {
			deltatx = string.Empty;
		}
		
		AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconConsumption);
		
		name = "BOOST TIME".Localize(ELCategory.GameLogic);
		value = UIHelper.TimeToString(engine.Faf.ActiveTimeInterval);
		
		if (userEngine != null) {
			delta = engine.Faf.ActiveTimeInterval - userEngine.Faf.ActiveTimeInterval;
			deltatx = GetComparsionText(delta, UIHelper.TimeToString(delta, false));
		} else {
			deltatx = string.Empty;
		}
		
		AddInfoItem(name, value, deltatx, ctx.carriagePropertyIconBoostTime);
	}

	/// <summary>
	/// Builds the multi-line breakage tooltip: a header and description, then one line per entry of
	/// breakageRateByMileageArray. Line i covers mileage up to MaxMileage*(i+1)/count and shows
	/// that entry times (1 - Durability). The band holding the current mileage is highlighted. For
	/// example, with 4 entries, MaxMileage 2000 and MileageRate01 0.6, the index is (int)2.4 = 2,
	/// so the band up to 1500 is highlighted.
	/// </summary>
	string GetBreakageChanceToolTipText(Carriage carriage) {
		SpecialModifiersTrainContext ctxTrain = SpecialModifiersTrain.Context;
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.AppendLine("Breakage chance".Localize(ELCategory.GameLogic).SetColor(UIHelper.ClrHighlight));
		sb.Append("Depreciation_Desc_tootlip".Localize(ELCategory.Tooltip));
		sb.Append(Environment.NewLine);
		sb.Append(Environment.NewLine);
		
		sb.AppendLine("Chance per {distance} {units}_tooltip".Localize(ELCategory.Tooltip).SetColor(UIHelper.ClrHighlight));
		sb.Replace("{distance}", CarriageBreakage.Holder.distanceForCheckInUIKm.ToString());
		sb.Replace("{units}", UIHelper.IsAmericanSystem ? "mile".Localize(ELCategory.PhysUnits) : "km".Localize(ELCategory.PhysUnits));
		
		int totalBreakageRateCount = ctxTrain.breakageRateByMileageArray.Length;
		int curBreakageRateIndex = (int) (totalBreakageRateCount*carriage.MileageRate01);
		// The clamp keeps the index in range; MileageRate01 of 1 with 4 entries gives 4, which
		// becomes 3.
		curBreakageRateIndex = Mathf.Clamp(curBreakageRateIndex, 0, ctxTrain.breakageRateByMileageArray.Length-1);
		float deltaMileage = carriage.MaxMileage/totalBreakageRateCount;
		for (int i = 0, n=totalBreakageRateCount; i < n; ++i) {
			System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
			sb2.Append("{chance} until mileage {distance}_tooltip".Localize(ELCategory.Tooltip));
			float distance = deltaMileage*(i+1);
			// The {0,8} and {0,4} widths right-align distance and chance into columns.
			string num = string.Format("{0,8}", UIHelper.ExtendedDistanceToString(distance));
			sb2.Replace("{distance}", num);
			float breakageRate = ctxTrain.breakageRateByMileageArray[i]*(1.0f-carriage.Durability);
			sb2.Replace("{chance}", string.Format("{0, 4}", UIHelper.PercentToString(breakageRate)));
			
			string str = sb2.ToString();
			if (i == curBreakageRateIndex) {
				str = str.SetColor(UIHelper.ClrHighlight2);
			}
			sb.Append(str);
			// Lines are separated by newlines, with none after the last one.
			if (i < n-1) {
				sb.AppendLine(string.Empty);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Adds the condition, mileage and breakage-chance rows. The chance row's value carries the
	/// full tooltip after ToolTipSeparatorText, and AddInfoItem attaches it as an NUToolTip.
	/// </summary>
	void FillBreakageChance(Carriage carriage) {
		AddSeparator();

		SpecialModifiersGUIContext ctx = SpecialModifiersGUI.Context;
		string name = "Carriage condition".Localize(ELCategory.Carriage);
		string val = CarriageConditionToString(carriage.Breakage.CarriageCondition);

		AddInfoItem(name, val, string.Empty, ctx.carriagePropertyIconCondition);

		name = "Mileage".Localize(ELCategory.Carriage);
		val = UIHelper.ExtendedDistanceToString(carriage.Mileage);

		AddInfoItem(name, val, string.Empty, ctx.carriagePropertyIconMileage);
		
		float br = carriage.Breakage.BreakageChance;
		float deltaKm = CarriageBreakage.Holder.distanceForCheckInUIKm;
		float birk = br/deltaKm;
		
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb = new System.Text.StringBuilder();
		br = birk*deltaKm;
		// The displayed value is the percentage followed by a question-mark hint that a tooltip
		// exists.
		sb.Append(UIHelper.PercentToString(br));
		sb.Append(" " + UIHelper.unicodeQuestion);
		sb.Append(ToolTipSeparatorText);
		sb.Append(GetBreakageChanceToolTipText(carriage));
		AddInfoItem("Breakage chance".Localize(ELCategory.GameLogic), sb.ToString(), string.Empty, ctx.carriagePropertyIconProbability);
	}

	/// <summary>
	/// Adds one row per current breakage; when there are none, no separator is added either.
	/// </summary>
	void FillBreakages(Carriage carriage) {
		System.Collections.Generic.List<int> breakageList = carriage.Breakage.BreakageList;
		if (breakageList.Count == 0) {
			return;
		}

		AddSeparator();
		
		for (int i = 0, n = breakageList.Count; i < n; ++i) {
			int breakageIndex = breakageList[i];
			// Breakage indices refer to separate context lists for locomotives and for other
			// carriages, chosen by IsLocomotive.
			CarriageBreakageContext breakageContext = CarriageBreakage.GetBreakageContextList(carriage.IsLocomotive)[breakageIndex];

			AddInfoBreaking(breakageContext.Name, breakageContext.Description);
		}

	}

	public void OnClickLocomotiveInfo() {
		UIManager.instance.LocomotiveInfo.Show(_carriage);
	}

	#region Utils
	/// <summary>
	/// Returns an empty string when the value is zero or the text is empty. Otherwise a '+' is
	/// prefixed to positive values, and the colour is positive for value &gt; 0 unless invertColor
	/// flips it. For example, -3 gives "-3" in the negative colour, while +250 with invertColor is
	/// shown in the negative colour.
	/// </summary>
	string GetComparsionText(float value, string text, bool invertColor = false) {
		if (MathHelper.IsZero(value) || string.IsNullOrEmpty(text)) {
			return string.Empty;
		}
		
		string str = (value > 0 ? "+" : string.Empty) + text;
		bool posColor = value > 0;
		
		if (invertColor) {
			posColor = !posColor;
		}
		
		return posColor ? str.SetColor(UIHelper.clrPositiveDarkBG) : str.SetColor(UIHelper.clrNegativeDarkBG); // Loco value - better than carriage
	}
	#endregion

	#region Handlers

	/// <summary>
	/// Ownership picks the action: owned carriages are sold and others are bought.
	/// </summary>
	void OnTradeButtonClick() {
		if (_carriage.IsOwnedByPlayer) {
			SellCarriage();
		} else {
			BuyCarriage();
		}
	}

	void OnFixButtonClick() {
		// The callback ignores the result and re-runs Init so HP and breakages are re-read after
		// any repair.
		UIManager.instance.CarriageFixDialog.Show(_carriageController.Model, result => {
			Init(_carriageController);
		});
	}

	void DialogResult(bool value) {
		Show(false);
	}

	#endregion

	#region Actions

	void SellCarriage() {
		ITradeable tradeableEntity = OwnershipHelper.GetTradeableEntity(_carriageController.Model);
		// The sale runs only when the confirmation dialog reports success, and it is priced
		// against the town economy.
		UIManager.instance.MoveGoodsDialog.Show(tradeableEntity, 1, NUMoveGoodsDialog.Type.PlayerSellsFromTrain, Game.economyManager.TownEconomy, (result, value) => {
			if (result) {
				OwnershipHelper.SellCarriage(_carriageController.Model);
				Show(false);
			}
		});
	}

	void BuyCarriage() {
		// Buying happens at once without a confirmation step, then the dialog closes.
		OwnershipHelper.BuyCarriage(_carriageController.Model);
		Show(false);
	}

	#endregion


	#region Info

	void ClearInfoItems() {
		infoItemRootGo.transform.DeleteAllChildren(0);
	}

	/// <summary>
	/// Instantiates one stat row under infoItemRootGo. The value is split at '|' into displayed
	/// text and tooltip, and name, value and delta are upper-cased. An NUToolTip is added only when
	/// tooltip text exists. A null icon hides the whole icon background.
	/// </summary>
	void AddInfoItem(string txt, string val, string delta = "", Sprite icon = null) {
		_showComparsion = true;
		var itemGO = Instantiate(InfoItemGo);
		var t = itemGO.transform;
		t.SetParent(infoItemRootGo.transform, false);
		string tooltip = string.Empty;
		string[] splitVal = val.Split(ToolTipSeparatorText.ToCharArray());
		if (splitVal.Length > 1) {
			val = splitVal[0];
			tooltip = splitVal[1];
		}
		Text txtName = t.FindChild("txtName").GetComponent<Text>();
		Text txtValue = t.FindChild("Value/txt").GetComponent<Text>();
		Text txtInfo = t.FindChild("Delta/txt").GetComponent<Text>();
		Image imgIcon = t.FindChild("Icon/imgBg/img").GetComponent<Image>();
		Transform imgBg = t.FindChild("Icon/imgBg");

		txtName.text = txt.ToUpper();
		txtValue.text = val.ToUpper();
		txtInfo.text = _showComparsion ? delta.ToUpper() : string.Empty;
		if (!_showComparsion) {
			txtInfo.transform.parent.gameObject.SetActive(false);
		}

		if (!string.IsNullOrEmpty(tooltip)) {
			// Marked as localized because the tooltip text is built from strings that were already
			// localized.
			NUToolTip toolTip = itemGO.AddComponent<NUToolTip>();
			toolTip.text = tooltip;
			toolTip.isLocalized = true;
		}

		if (icon != null) {
			imgIcon.sprite = icon;
		} else {
			imgBg.gameObject.SetActive(false);
		}


		txtInfo.transform.parent.gameObject.SetActive(_showComparsion);
	}

	/// <summary>
	/// Name and description arrive unlocalized from the breakage context and are localized here.
	/// </summary>
	void AddInfoBreaking(string txt, string description) {
		var itemGO = Instantiate(InfoBreakingGo);
		var t = itemGO.transform;
		t.SetParent(infoItemRootGo.transform, false);

		Text txtName = t.FindChild("Name/txt").GetComponent<Text>();
		txtName.text = txt.Localize(ELCategory.GameLogic);

		Text txtDescription = t.FindChild("Name/txtDescription").GetComponent<Text>();
		txtDescription.text = description.Localize(ELCategory.GameLogic);
	}

	void AddSeparator() {
		var itemGO = Instantiate(HorSeparatorGo);
		var t = itemGO.transform;
		t.SetParent(infoItemRootGo.transform, false);
	}


	#endregion

	/// <summary>
	/// Maps an upgrade type to the path of its slot inside the upgrade panel prefab. Any other
	/// value gives an empty string, which callers skip.
	/// </summary>
	string GetUpdateItemPath(ECarriageUpgrade type) {
		switch (type) {
			case ECarriageUpgrade.Armor:			return "CommonPanel/Armour";
			case ECarriageUpgrade.Durability:		return "CommonPanel/Durab";
			case ECarriageUpgrade.FireProtect:		return "CommonPanel/Fire";
			case ECarriageUpgrade.Cargo:			return "CarriagePanel/Cargo";
			case ECarriageUpgrade.Smuggle:			return "CarriagePanel/Smuggle";
			case ECarriageUpgrade.PassengerClass:	return "CarriagePanel/Passenger";
			case ECarriageUpgrade.Hospital:			return "CarriagePanel/Hospital";
			case ECarriageUpgrade.HospitalMedKit:	return "CarriagePanel/HealPool";
			case ECarriageUpgrade.EnginePower:		return "LocoPanel/Power";
			case ECarriageUpgrade.EngineConsumption:return "LocoPanel/FireBox";
			case ECarriageUpgrade.TenderSize:		return "LocoPanel/Tender";
			case ECarriageUpgrade.EngineBooster:	return "LocoPanel/Booster";
			default:
				return string.Empty;
		}
	}

}
