/*
 * Builds and drives a dialog for raising one carriage upgrade by a level. Show stores the upgrade
 * and calls UpdateInfo, which rebuilds the level rows, progress bar, description and pay button
 * from the upgrade's current state. OnClickButtonPay charges the stored price, raises the level,
 * calls UpdateInfo again and then asks the carriage dialog and train info panel to refresh. _price
 * is the state shared between the two: UpdateInfo sets it from the next level's cost and the click
 * handler spends it.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

[UsedImplicitly]
public class NUCarriageUpgrade : NUDialog<NUCarriageUpgrade>
{
	#region Inspector attached objects
	public GameObject upgradeItemGo;
	public GameObject upgradeItemTableRootGo;
	public GameObject progressBarRootGo;
	public GameObject progressBarTemplateGo;
	public Text txtButton;
	public Text txtUpgradeDescription;
	public Image upgradeIcon;
	public Button buttonPay;
	#endregion

	/// <summary>
	/// Set by Show; UpdateInfo reads it without a null check, so Show must run before any rebuild.
	/// </summary>
	private ICarriageUpgrade _upgrade;
	/// <summary>
	/// Cost of the level after the current one, written by UpdateInfo; at the top level no row
	/// writes it, so it keeps its last value.
	/// </summary>
	private float _price;
	public Color clrSelectFrame = Color.yellow;

	protected override DialogCustomize Customize()
	{
		return new DialogCustomize("Upgrade".Localize(ELCategory.GameLogic));
	}

	public void Show(ICarriageUpgrade upgrade)
	{
		_upgrade = upgrade;

		UpdateInfo();
		Show(true);
	}

	private void UpdateInfo()
	{
		//Очищаем все детей, кроме бэграунда
		int childCount = upgradeItemTableRootGo.transform.childCount;
		// Children named imgBg and imgFrame are kept; every other child is a row from an earlier
		// call and is destroyed.
		for (int i = 0, n = childCount; i < n; ++i)
		{
			GameObject go = upgradeItemTableRootGo.transform.GetChild(i).gameObject;

			if (go.name == "imgBg" || go.name == "imgFrame")
				continue;

			Destroy(go);
		}

		upgradeIcon.sprite = _upgrade.Icon;

		Caption = _upgrade.Name.Localize(ELCategory.Carriage);

		txtUpgradeDescription.text = _upgrade.Description.Localize(ELCategory.Carriage);

		progressBarRootGo.transform.DeleteAllChildren();
		NUProgressBar nuProgressBar = Instantiate(progressBarTemplateGo).GetComponent<NUProgressBar>();
		nuProgressBar.transform.SetParent(progressBarRootGo.transform, false);
		nuProgressBar.Init(_upgrade.MaxLevel, _upgrade.CurrentLevel);

		// Rows cover levels 1 to MaxLevel-1. With MaxLevel 4 and CurrentLevel 1, level 1 is
		// Bought, level 2 is Selected and its cost becomes _price, and level 3 is Disabled and
		// marked as the last row.
		for (int i = 1, n = _upgrade.MaxLevel; i < n; ++i)
		{
			UpgradeViewItem.EState state =
				i < _upgrade.CurrentLevel + 1
				? UpgradeViewItem.EState.Bought
				: i == _upgrade.CurrentLevel + 1
				? UpgradeViewItem.EState.Selected
				: UpgradeViewItem.EState.Disabled;

			UpgradeInfo upgradeInfo = _upgrade.GetUpgradeInfoForLevel(i);

			//Собираем инфомацию об опциях
			System.Text.StringBuilder sbbDescription = new System.Text.StringBuilder();
			// Each option becomes a "caption: value" line, joined by new lines with none before
			// the first.
			for (int j = 0, m = upgradeInfo.infoList.Count; j < m; ++j)
			{
				var optionInfo = upgradeInfo.infoList[j];

				if (j != 0)
					sbbDescription.Append(System.Environment.NewLine);

				sbbDescription.Append(optionInfo.caption);
				sbbDescription.Append(": ");
				sbbDescription.Append(optionInfo.value);
			}

			bool isLastElement = i == (n - 1);
			UpgradeViewItem.AddViewItem(this, upgradeInfo.cost, sbbDescription.ToString(), state, isLastElement);

			if (i == _upgrade.CurrentLevel + 1)
			{
				_price = upgradeInfo.cost;
			}
		}

		// The button is enabled only when the player can afford the next level.
		bool hasEnoughMoney = Game.player.Money >= _price;
		buttonPay.interactable = hasEnoughMoney;

		if (CanBuyUpdate)
		{
			System.Text.StringBuilder sbb = new System.Text.StringBuilder();
			sbb.Append("Upgrade".Localize(ELCategory.GameLogic));
			sbb.Append(" " + UIHelper.MoneyToString(_price, true).SetColor(UIHelper.clrNegative));
			txtButton.text = sbb.ToString();
		}
		else
		{
			// At the top level the button becomes an OK that closes the dialog, so it is enabled
			// whatever the player's money.
			buttonPay.interactable = true;
			txtButton.text = "OK".Localize(ELCategory.GameLogic);
		}
	}

	private bool CanBuyUpdate
	{
		get
		{
			if (_upgrade == null)
				return false;

			// The top level is MaxLevel-1, the same bound the rows in UpdateInfo stop at.
			return _upgrade.CurrentLevel != (_upgrade.MaxLevel - 1);
		}
	}

	#region Обработчики
	[UsedImplicitly]
	public void OnClickButtonPay()
	{
		if (CanBuyUpdate)
		{
			// Money is taken before the level changes, and UpdateInfo runs after SetLevel so the
			// rebuilt rows and the new _price follow the new level.
			Game.player.ChangeMoney(-_price, EPayment.CarriageUpgrade);
			Game.statisticManager.SendEvent(EStatKey.CarriageUpgrade, _upgrade.ToString());

			int level = _upgrade.CurrentLevel + 1;
			_upgrade.SetLevel(level);

			UpdateInfo();

			UIManager.instance.CarriageDialog.UpdateInfo();
			UIManager.instance.PanelTrainInfo.UpdateInfo();
		}
		else
		{
			Show(false);
		}
	}
	#endregion

	private class UpgradeViewItem
	{
		public enum EState
		{
			Bought,
			Selected,
			Disabled,
		};

		/// <summary>
		/// Clones the row template under the table root and styles it by state: a coloured frame
		/// only for Selected, a tinted check box only for Bought, and grey price and description
		/// text for Disabled.
		/// </summary>
		public static void AddViewItem(NUCarriageUpgrade nuCarriageUpgrade, float price, string description, EState state, bool isLastElement = false)
		{
			GameObject go = Instantiate(nuCarriageUpgrade.upgradeItemGo);
			Transform t = go.transform;
			t.SetParent(nuCarriageUpgrade.upgradeItemTableRootGo.transform, false);
			Image imgFrame = t.FindChild("Description/imgFrame").GetComponent<Image>();
			imgFrame.color = state == EState.Selected ? nuCarriageUpgrade.clrSelectFrame : new Color(0, 0, 0, 0);

			// The last row hides its imgBorder child if the template has one.
			if (isLastElement)
			{
				Transform trLastBorder = t.FindChild("imgBorder");
				if (trLastBorder != null)
				{
					trLastBorder.gameObject.SetActive(false);
				}
			}

			Image imgBG = t.FindChild("Description/CheckBox/img").GetComponent<Image>();
			imgBG.color = state == EState.Bought ? UIHelper.clrPositiveDarkBG : new Color(0, 0, 0, 0);

			Text txtPrice = t.FindChild("Description/PricePanel/txt").GetComponent<Text>();
			txtPrice.text = UIHelper.MoneyToString(price, true);

			Text txtDescription = t.FindChild("Description").GetComponent<Text>();
			{
				txtDescription.text = description;
			}
			if (state == EState.Disabled)
			{
				txtPrice.text = txtPrice.text.SetColor(Color.gray);
				txtDescription.text = txtDescription.text.SetColor(Color.gray);
			}
		}
	}
}
