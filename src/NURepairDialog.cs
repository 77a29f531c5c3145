/*
 * Lets the player choose how much hit point repair and which breakages to fix for one carriage,
 * prices that choice, and starts a repair or stops a running one. Show(Carriage, DialogResult)
 * loads the carriage state, builds a fresh transaction and rebuilds the breakage rows, then calls
 * OnChangeSlider. The slider, the step buttons and every breakage row all feed back into
 * OnChangeSlider, which recomputes hours, cost, time and which buttons are enabled. The result
 * callback fires at most once per Show and is cleared after use: true from the repair button,
 * false from closing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class NURepairDialog : NUDialog<NURepairDialog> {

	#region Inspector

	[Header("Templates")]
	public GameObject breakageItemTemplateGo;

	[Header("Roots")]
	public GameObject breakageRootGo;
	public Transform tableTransform;

	[Header("Common")]
	public Text txtDealMoney;
	public Text txtDealTime;
	public Text txtDealHp;
	public Text txtDealBreakage;

	public Text txtSliderHp;
	public Text txtSliderMoney;
	public Text txtSliderTime;

	public Text txtButtonDeal;
	public Image currentHpImage;

	public Image expectedHpImage;
	public Button btnRepair;

	public NUToolTip priceToolTip;

	public Button decreaseTimeButton;
	public Button increaseTimeButton;
	public Button maxTimeButton;
	public Slider slider;

	#endregion

	#region Disposables

	/// <summary>
	/// _hp is the slider's lower bound and _baseHp its upper bound. _isOnRepairing locks every
	/// input while this carriage already has a registered repair.
	/// </summary>
	private int _repairHours;
	private float _hp;
	private float _baseHp;
	private bool _isOnRepairing;
	private Carriage _carriage;
	private CarriageRepairService _repairService;
	private RepairCarriageTransaction _repairTransaction;
	private readonly List<RepairDialogContentItem> _contentItemList = new List<RepairDialogContentItem>();

	#endregion

	/// <summary>
	/// Nulled after it is invoked, so closing the dialog after a repair cannot report a second
	/// result.
	/// </summary>
	private DialogResult CallBackResult { get; set; }

	protected override DialogCustomize Customize() {
		return new DialogCustomize("Repair".Localize(ELCategory.GameLogic));
	}

	private void Awake() {
		btnRepair.onClick.RemoveAllListeners();
		btnRepair.onClick.AddListener(OnClickButtonRepair);

		decreaseTimeButton.onClick.RemoveAllListeners();
		decreaseTimeButton.onClick.AddListener(OnClickButtonSliderDecrement);

		increaseTimeButton.onClick.RemoveAllListeners();
		increaseTimeButton.onClick.AddListener(OnClickButtonSliderIncrement);

		maxTimeButton.onClick.RemoveAllListeners();
		maxTimeButton.onClick.AddListener(OnClickButtonMax);

		slider.onValueChanged.RemoveAllListeners();
		slider.onValueChanged.AddListener(OnChangeSlider);
	}

	/// <summary>
	/// Hiding this dialog also hides the carriage dialog.
	/// </summary>
	public override void Show(bool show = true) {
		if(!show) {
			UIManager.instance.CarriageDialog.Show(false);
		}

		base.Show(show);
	}

	public void Show(Carriage carriage, DialogResult callBackResult) {
		_carriage = carriage;

		SetDialogLocalizedCaption(_carriage.Name.Localize(ELCategory.Name));

		CallBackResult = callBackResult;

		// Truncated so the slider floor and the added HP count whole hit points; e.g. 42.7 HP
		// becomes 42.
		_hp = (int)_carriage.Hp;
		_baseHp = _carriage.BaseHp;

		_repairHours = 0;
		_repairService = Singleton<StationCarriageManager>.instance.Town.CarriageRepairService;
		currentHpImage.fillAmount = _hp/_baseHp;
		_isOnRepairing = _repairService.IsContainEntity(carriage.UID);
		btnRepair.interactable = !_isOnRepairing;
		// A new transaction on each Show keeps hours and breakages from an earlier carriage from
		// carrying over.
		_repairTransaction = new RepairCarriageTransaction(_repairService);
		_repairTransaction.Init(_carriage);
		_repairTransaction.SetHours(_repairHours);
		slider.minValue = 0;
		// The range starts at 0 so the handle sits on the full HP scale, and OnChangeSlider keeps
		// the value at or above _hp.
		slider.maxValue = _baseHp;

		RepairEntityData repairEntityData = null;
		// For a running repair the slider shows the HP the repair will end with: current HP plus
		// remaining hours times HP per hour, e.g. 40 + 3 × 10 = 70. Otherwise it defaults to full
		// HP.
		if(_isOnRepairing) {
			repairEntityData = _repairService.GetRepairDataByUID(carriage.UID);
			slider.value = _hp + (repairEntityData.serviceTimeLeft*_repairService.HpAmountPerHour);
		}else {
			slider.value = _baseHp;
		}

		breakageRootGo.SetActive(!_carriage.Breakage.IsBreakageEmpty);

		// price 
		var builder = new StringBuilder();
		builder.AppendLine(("Repair price".Localize(ELCategory.GameLogic) + ":").SetColor(UIHelper.ClrHighlight));
		builder.Append("{money} for {hp}".Localize(ELCategory.Items));
		// The tooltip quotes a fixed 100 HP, so its price is 100 times the cost per HP.
		builder.Replace("{money}", UIHelper.MoneyToString(100*_repairService.CostPerHP));
		builder.Replace("{hp}", 100 + " " + "hit points".Localize(ELCategory.PhysUnits));
		priceToolTip.text = builder.ToString();

		FillBreakageTable(_carriage, repairEntityData);

		// Setting slider.value above fires OnChangeSlider before the rows are rebuilt, and does
		// not fire at all if the value is unchanged. This call reprices against the new rows.
		OnChangeSlider(slider.value);
		slider.interactable = !_isOnRepairing;

		Show();
	}

	private void FillBreakageTable(Carriage carriage, RepairEntityData data) {
		var breakage = carriage.Breakage;

		// Rows from an earlier Show are destroyed first, so the table holds only this carriage's
		// breakages.
		foreach(var item in _contentItemList) {
			Destroy(item.gameObject);
		}
		_contentItemList.Clear();

		for(int i = 0, count = breakage.BreakageList.Count; i < count; i++) {
			var go = Instantiate(breakageItemTemplateGo);
			var contentItem = go.GetComponent<RepairDialogContentItem>();

			go.transform.SetParent(tableTransform, false);

			var breakageIndex = breakage.BreakageList[i];

			contentItem.Init(breakageIndex);
			_contentItemList.Add(contentItem);

			// The stored breakage value indexes the context list for this carriage type,
			// locomotive or not.
			contentItem.context = CarriageBreakage.GetBreakageContextList(carriage.IsLocomotive)[breakageIndex];

			// The last row hides its border.
			if (i == count - 1) {
				contentItem.imgBorder.SetActive(false);
			}

			contentItem.txtMoney.text = UIHelper.MoneyToString(contentItem.context.FixPrice);
			contentItem.txtTime.text = UIHelper.HoursShortToString(contentItem.context.FixTimeHours);
			contentItem.txtCaption.text = contentItem.context.Name.Localize(ELCategory.GameLogic);
			contentItem.txtDescription.text = contentItem.context.Description.Localize(ELCategory.GameLogic);

			// With a running repair, only the breakages in that repair are ticked and greyed. With
			// no repair, every breakage starts selected.
			if (data != null) {
				foreach(var breakageSerializeData in data.breakageSerializeList) {
					if(breakageSerializeData.index == breakageIndex) {
						contentItem.Toggle();
						contentItem.checkBoxImg.color = Color.grey;
						break;
					}
				}
			}else {
				contentItem.Toggle();
			}

			contentItem.itemButton.interactable = !_isOnRepairing;
			// A click flips the row's selection and reprices. The listener is added only to
			// freshly instantiated rows, so it is never doubled.
			contentItem.itemButton.onClick.AddListener(() => {
				contentItem.Toggle();
				OnChangeSlider(slider.value);
			});
		}
	}

	public void OnClickButtonRepair() {
		

		// While a repair runs, this button stops it. Only a yes answer with value 1 breaks the
		// repair, reports true and closes the dialog.
		if (_isOnRepairing) {

			UIManager.instance.InfoDialog.Show("Warning".Localize(ELCategory.GameLogic), 
				"Early termination of the repair".Localize(ELCategory.GameLogic), 
				"The money spent on repair will not be returned. Are you sure you want to stop the repair?".Localize(ELCategory.GameLogic),
				"Yes".Localize(ELCategory.GameLogic),
				"No".Localize(ELCategory.GameLogic),
				null,
				(yes, value) => {
				if (yes && value == 1) {
					OwnershipHelper.BreakRepairing(_carriage);
					if (CallBackResult != null) {
						CallBackResult(true);
						CallBackResult = null;
					}
					Show(false);
				}
			});


		}else {
			// The breakage list is rebuilt from the selected rows. The trade combines the
			// transaction, whose hours OnChangeSlider last set, with one priced item per selected
			// breakage.
			_repairTransaction.BreakageSerializeDataList = new List<BreakageSerializeData>();
			var trade = new MultiTradeableEntity(_repairTransaction);

			for(int i = 0; i < _contentItemList.Count; i++) {
				var item = _contentItemList[i];

				if(!item.isSelected) {
					continue;
				}

				var data = new BreakageSerializeData();
				data.index = item.breakageIndex;
				data.timeHours = item.context.FixTimeHours;
				_repairTransaction.BreakageSerializeDataList.Add(data);
				trade.Add(new BreakageTradeableItem(item.context.FixPrice));
			}

			// Payment is tried only after the carriage is moved to a repair platform, and the
			// repair is registered only if the purchase succeeds.
			if(OwnershipHelper.MoveCarriageToRepairPlatform(_carriage)) {
				if (Game.player.Buy(Game.economyManager.TownEconomy, trade, EPayment.CarriageRepair, 1)) {
					_repairService.RegisterCarriage(_repairTransaction);
				}
			}

			// The callback gets true and the dialog closes whichever way those two calls went.
			if (CallBackResult != null) {
				CallBackResult(true);
				CallBackResult = null;
			}

			Show(false);
		}
	}

	public void OnChangeSlider(float value) {
		// The value is clamped to [_hp, _baseHp]. If clamping changes it, the slider fires
		// onValueChanged and this method runs once more with an in-range value.
		slider.value = Mathf.Clamp(value, _hp, _baseHp);

		decreaseTimeButton.interactable = slider.value > _hp && !_isOnRepairing;
		increaseTimeButton.interactable = slider.value < _baseHp && !_isOnRepairing;
		maxTimeButton.interactable = slider.value < _baseHp && !_isOnRepairing;

		var additionalHp = (int)(slider.value - _hp);
		// Hours are the added HP divided by HP per hour, rounded up; e.g. going from 40 to 100 HP
		// at 10 HP per hour gives 60 added HP and 6 hours.
		_repairHours = Mathf.CeilToInt((additionalHp)/_repairService.HpAmountPerHour);

		_repairTransaction.SetHours(_repairHours);

		// The HP part costs the transaction's price for those hours, and any nonzero HP gain costs
		// at least 1.
		var totalCost = (int)(_repairTransaction.BasePrice);

		if(additionalHp > 0 && totalCost == 0) {
			totalCost = 1;
		}

		var totalTime = _repairHours;

		txtSliderHp.text = "HP".Localize(ELCategory.UGUI) + ": " + additionalHp;
		txtSliderMoney.text = UIHelper.MoneyToString(totalCost);
		txtSliderTime.text = UIHelper.HoursShortToString(totalTime);

		// Selected breakages add their fix price and time to the deal totals, while the slider
		// texts above show only the HP part.
		for(int i = 0, count = _contentItemList.Count; i < count; i++) {
			var item = _contentItemList[i];
			if(!item.isSelected) {
				continue;
			}
			totalCost += (int)(item.context.FixPrice);
			totalTime += item.context.FixTimeHours;
			
		}
		txtDealMoney.text = UIHelper.MoneyToString(totalCost);

		var t = UIHelper.HoursShortToString(totalTime);
		// An empty time string shows as a dash.
		txtDealTime.text = !string.IsNullOrEmpty(t) ? t : "-";

		txtButtonDeal.text = _isOnRepairing ? "Stop Repair".Localize(ELCategory.UGUI) :  "Start Repair".Localize(ELCategory.GameLogic) + " " + UIHelper.MoneyToString(totalCost).SetColor(UIHelper.clrNegative);

		txtDealHp.text = additionalHp.ToString();

		var breackageCount = 0;
		for(int i = 0, count = _contentItemList.Count; i < count; i++) {
			if(_contentItemList[i].isSelected) {
				breackageCount++;
			}
		}
		txtDealBreakage.text = breackageCount.ToString();

		// While a repair runs, the button stays usable so the repair can be stopped. Otherwise the
		// deal must be nonzero and affordable.
		btnRepair.interactable = _isOnRepairing || totalCost <= Game.player.MoneyInt && totalCost != 0;
	}


	/// <summary>
	/// These buttons only move the slider, in steps of 10 HP or to the maximum. The onValueChanged
	/// listener then clamps the value and reprices through OnChangeSlider.
	/// </summary>
	public void OnClickButtonMax() {
		slider.value =  _baseHp;
	}

	public void OnClickButtonSliderIncrement() {
		slider.value += 10;
	}

	public void OnClickButtonSliderDecrement() {
		slider.value -= 10;
	}

	/// <summary>
	/// Carries only a fixed price for one breakage fix. Its name and icon stay unset, with a
	/// modifier of 1 and no discount.
	/// </summary>
	public class BreakageTradeableItem :ITradeable {

		public BreakageTradeableItem(float buyPrice) {
			BasePrice = buyPrice;
		}

		public string Name { get; private set; }
		public Sprite Icon { get; private set; }
		public float BasePrice { get; private set; }
		public float BasePriceModifier { get { return 1;} }
		public EDiscountMask DiscountMask { get { return EDiscountMask.None; } }
	}

	/// <summary>
	/// Closing without a repair reports false, and does so once.
	/// </summary>
	public override void OnCloseAction() {
		if(CallBackResult != null) {
			CallBackResult(false);
			CallBackResult = null;
		}

		base.OnCloseAction();
	}
}
