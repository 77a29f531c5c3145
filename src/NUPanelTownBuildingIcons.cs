/*
 * Places a panel of building icons and player company icons over a world-map town. The constructor
 * does nothing when the town context lists no buildings; otherwise it instantiates the panel under
 * the world-map root, adds one icon per listed building for a visited town or a single icon for an
 * unvisited one, and registers for localization. Each Update call moves the panel to the town's
 * screen position and rebuilds the company icons while the town is dirty. Destroy removes the
 * panel and unregisters.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class NUPanelTownBuildingIcons : ILocalized
{
	/// <summary>
	/// Pairs a building type with its tooltip so the text can be rebuilt when the language changes.
	/// </summary>
	private class TownBuildingIcon
	{
		private readonly ETownBuilding _type;
		private readonly NUToolTip _toolTip;

        public TownBuildingIcon(ETownBuilding type, NUToolTip toolTip, bool isVisited)
		{
			_type = type;
			_toolTip = toolTip;
			var context = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context;
			_toolTip.text = context.GetBuildingIconToolTipText(type, isVisited);
			_toolTip.isLocalized = true;
		}

		public void Update(bool isBuildingUnknown)
		{
			var context = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context;
			_toolTip.text = context.GetBuildingIconToolTipText(_type, isBuildingUnknown);
			_toolTip.isLocalized = true;
		}
	}

	private readonly GameObject _rootGO;
	private readonly Vector3 _pos;
	private NUToolTip _toolTip;

	private readonly WorldMapTown _town;
	private readonly Transform _rootCompaniesIcons;
	private readonly List<TownBuildingIcon> _iconList = new List<TownBuildingIcon>();

	public NUPanelTownBuildingIcons(WorldMapTown town, WorldMapTownContext context)
	{
		// Returning here leaves _rootGO null, so Update returns at once.
		if (context.townBuildings == ETownBuilding.None) return;
        
		_pos = town.buildingIconPos;
		_town = town;

		_rootGO = Object.Instantiate(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefTownIconPanel);
		_rootGO.transform.SetParent(UIManager.instance.NUWorldMapRoot, false);
		_rootGO.transform.localScale = Vector3.one;
		Transform transform = _rootGO.transform;
		Transform rootOtherIcons = transform.FindChild("PanelBuildingIcons");

		var type = context.townBuildings;
		
		// Bank is also the type used for the single icon of an unvisited town.
		var currentType = ETownBuilding.Bank;
		if (_town.IsVisited)
		{
			// Buildings are checked in a fixed order, which is the order their icons are added as
			// children.
			currentType = ETownBuilding.Bank;
			if (type.IsSet(currentType))
			{
				CreateIcon(currentType).SetParent(rootOtherIcons, false);
			}

			currentType = ETownBuilding.Hospital;
			if (type.IsSet(currentType))
			{
				CreateIcon(currentType).SetParent(rootOtherIcons, false);
			}

			currentType = ETownBuilding.Sheriff;
			if (type.IsSet(currentType))
			{
				CreateIcon(currentType).SetParent(rootOtherIcons, false);
			}
        
			currentType = ETownBuilding.ShopGuns;
			if (type.IsSet(currentType))
			{
				CreateIcon(currentType).SetParent(rootOtherIcons, false);
			}

			currentType = ETownBuilding.ShopItems;
			if (type.IsSet(currentType))
			{
				CreateIcon(currentType).SetParent(rootOtherIcons, false);
			}

			currentType = ETownBuilding.Haunt;
			if (type.IsSet(currentType))
			{
				CreateIcon(currentType).SetParent(rootOtherIcons, false);
			}

			currentType = ETownBuilding.Drugstore;
			if (type.IsSet(currentType))
			{
				CreateIcon(currentType).SetParent(rootOtherIcons, false);
			}
		}
		else
		{
			CreateIcon(currentType).transform.SetParent(rootOtherIcons, false);
		}

		_rootCompaniesIcons = transform.FindChild("PanelCompanyIcons");

		LocalizationHelper.RegisterLocalized(this);
	}

	public void Update()
	{
		if (_rootGO == null) { return; }
		// Projects the stored world position to screen space with the main camera.
		_rootGO.transform.position = Camera.main.WorldToScreenPoint(_pos);

		// Company icons are rebuilt only while the town is marked dirty; nothing here clears that
		// flag.
		if(!_town.IsDirty) { return; }
		UpdateCompanyIcons();
	}

	private void UpdateCompanyIcons()
	{
		// All company icons are deleted first, so each rebuild starts empty and lists only
		// companies the player owns.
		_rootCompaniesIcons.DeleteAllChildren();
		foreach (StationCompany sc in _town.Economy.StationCompanyList)
		{
			if (sc.IsOwnedByPlayer)
			{
				Transform newIcon = CreateCompanyIcon(sc);
				newIcon.SetParent(_rootCompaniesIcons, false);
			}
		}
	}

	private Transform CreateCompanyIcon(StationCompany company)
	{
		var context = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context;
		GameObject newGO = Object.Instantiate(context.PrefTownIconItem);
		Transform newT = newGO.transform;
		newGO.name = "IconItem";
		Image newImg = newT.FindChild("img").GetComponent<Image>();
		newImg.sprite = company.SmallIcon;
		newImg.transform.localScale = Vector3.one * 0.6f;
		Image imgBG = newT.FindChild("imgBG").GetComponent<Image>();
		imgBG.color = context.clrAuctionHistoryEvent;

		NUToolTip toolTip = newImg.gameObject.AddComponent<NUToolTip>();
		toolTip.text = company.Name.Localize(ELCategory.GameLogic);
		toolTip.isLocalized = true;

		return newT;
	}

	private Transform CreateIcon(ETownBuilding type)
	{
		var context = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context;
		GameObject newGO = Object.Instantiate(context.PrefTownIconItem);
		Transform newT = newGO.transform;
		newT.localScale = Vector3.one;
		newGO.name = "IconItem";
        Image newImg = newT.FindChild("img").GetComponent<Image>();
		newImg.sprite = context.GetTownBuildingIcon(type, _town.IsVisited);

		// _toolTip keeps only the latest icon's tooltip; each icon's own tooltip is also held by
		// its TownBuildingIcon entry.
		_toolTip = newGO.AddComponent<NUToolTip>();
		_toolTip.isLocalized = true;

        _iconList.Add(new TownBuildingIcon(type, _toolTip, _town.IsVisited));
		return newT;
	}

	public void LocalizationChanged()
	{
		// Rebuilds every building tooltip with the town's current visited state.
		_iconList.ForEach(iconItem => iconItem.Update(_town.IsVisited));
	}

	public void Destroy()
	{
		Object.Destroy(_rootGO);
		LocalizationHelper.UnregisterLocalized(this);
	}
}
