/*
 * Fills a world map panel with one town's government flag, attitude, wanted persons and contraband
 * goods. Awake subscribes it to UIManager updates. It then redraws from the current town on each
 * update event and each localization change, using the town from GetTown(5) when none was shown
 * yet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class NUPanelTownContextMenu : NUBaseObject, IEventUpdateable, ILocalized
{
	public Text txtTownName;

	public Text txtLoyalityCaption;

	public Text txtAttitudeCaption;

	public Text txtAttitude;

	public Text txtContrabandCaption;

	public Text txtContraband;

	public Text txtWantedCaption;

	public Text txtWanted;

	public Text txtVisitedInfo;

	public Image imgFlag;

	public GameObject panelContraband;

	public GameObject panelWanted;

	public GameObject panelVisitedInfo;

	private WorldMapTown _town;

	public static NUPanelTownContextMenu Create()
	{
		GameObject menuGo = UnityEngine.Object.Instantiate(SpecialModifiersGUI.Context.PrefNUPanelTownContext);
		if (menuGo != null)
		{
			menuGo.transform.SetParent(UIManager.instance.NURoot, false);
			return menuGo.GetComponent<NUPanelTownContextMenu>();
		}
		return null;
	}

	[UsedImplicitly]
	private void Awake()
	{
		UIManager.instance.SubscribeForUpdate(this);
	}

	public void Show(WorldMapTown town)
	{
		// In world map test mode the panel is left as it is while the map switcher is hidden.
		if (SpecialModifiersDebugFlags.Context.worldMapTest && !WorldMapSwitcher.Instance.IsVisible)
		{
			return;
		}
		if (town == null || (!Game.IsWorldMap && !WorldMapSwitcher.Instance.IsVisible))
		{
			Show(false);
			return;
		}
		Show(true);
		_town = town;
		Economy economy = _town.Economy;
		// Without an enabled economy the panel is shown, but its texts and sub-panels keep their
		// previous content.
		if (economy == null || !economy.IsEnable)
		{
			return;
		}
		panelContraband.SetActive(false);
		panelWanted.SetActive(false);
		panelVisitedInfo.SetActive(false);
		txtTownName.text = _town.Name.Localize(ELCategory.Name);
		txtLoyalityCaption.text = "Government".Localize(ELCategory.GameLogic);
		Organization org = _town.government.Org;
		imgFlag.sprite = org.Icon;
		float attitude = org.Attitude(0);
		txtAttitudeCaption.text = "Attitude".Localize(ELCategory.GameLogic);
		// Attitude is scaled by 100 before formatting, so 0.35 is shown as 35 with its sign,
		// followed by a text label for it.
		txtAttitude.text = UIHelper.NumberWithSignToString(attitude * 100f, "0") + " " + UIHelper.AttitudeToText(attitude, default(Color), default(Color), default(Color), true);
		string wantedNames = Contraband.WantedPersonNames(_town.government);
		if (!string.IsNullOrEmpty(wantedNames))
		{
			panelWanted.SetActive(true);
			txtWantedCaption.text = "Wanted".Localize(ELCategory.GameLogic);
			txtWanted.text = wantedNames;
		}
		else
		{
			panelWanted.SetActive(false);
		}
		// Unvisited towns return here, so the contraband panel hidden above stays hidden.
		if (!_town.IsVisited)
		{
			txtVisitedInfo.text = "Not visited".Localize(ELCategory.GameLogic);
			panelVisitedInfo.SetActive(true);
			return;
		}
		List<EEconomyGoodsType> contrabandGoods = economy.ContrabandGoods;
		if (contrabandGoods.Count > 0)
		{
			panelContraband.SetActive(true);
			txtContrabandCaption.text = "Contraband".Localize(ELCategory.GameLogic);
			StringBuilder stringBuilder = new StringBuilder();
			int i = 0;
			for (int count = contrabandGoods.Count; i < count; i++)
			{
				EEconomyGoodsType goodsType = contrabandGoods[i];
				stringBuilder.Append(goodsType.ToString().Localize(ELCategory.GameLogic));
				// Separators go only between names, so three goods give "A, B, C".
				if (i < count - 1)
				{
					stringBuilder.Append(", ");
				}
			}
			txtContraband.text = stringBuilder.ToString();
		}
		else
		{
			panelContraband.SetActive(false);
		}
	}

	public void UpdateByLastTown()
	{
		// Skipped entirely in world map test mode, so update events don't redraw the panel there.
		if (!SpecialModifiersDebugFlags.Context.worldMapTest)
		{
			if (_town == null)
			{
				_town = Game.wmNodeManager.GetTown(5);
			}
			Show(_town);
		}
	}

	public void OnEventUpdate()
	{
		UpdateByLastTown();
	}

	public void LocalizationChanged()
	{
		UpdateByLastTown();
	}

	[UsedImplicitly]
	private void OnDestroy()
	{
		// UIManager may already be gone when this object is destroyed, so the unsubscribe is
		// conditional.
		if (UIManager.IsAlive)
		{
			UIManager.instance.UnSubscribeForUpdate(this);
		}
	}

	public override void Show(bool showState = true)
	{
		// Activation changes only when it differs from the requested state.
		if (gameObject.activeSelf != showState)
		{
			gameObject.SetActive(showState);
		}
	}
}
