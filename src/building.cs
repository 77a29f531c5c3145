/*
 * A town building whose type is a flag set of ETownBuilding kinds. Its tooltip, caption, opening
 * hours and open state all come from the shared description holder entry for each set bit. On
 * Start it makes its TappableHolder point every input role at itself, registers for localization
 * and builds the tooltip, which is rebuilt when the language changes. Click, hover, selection and
 * action calls are each passed straight to the matching visitor method with this building.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class Building : MonoBehaviour, IHoverable, IVisitable, ILocalized, IInteractable, ISelectable 
{
	[Newtonsoft.Json.JsonProperty]
	[SerializeField]
	private string id;

	/// <summary>
	/// Falls back to the type name when no id was serialized, and stores that name, so later reads
	/// keep the same value.
	/// </summary>
	public string Id
	{
		get
		{
			if (string.IsNullOrEmpty(id))
			{
				id = type.ToString();
			}
			return id;
		}
	}

	[EnumFlag]
	public ETownBuilding type;

	private static BuildingDescriptionHolder _defHolder;
	/// <summary>
	/// Fetched once on first use and shared by all buildings.
	/// </summary>
	public static BuildingDescriptionHolder BuildingDescription
	{
		get
		{
			if (_defHolder == null)
			{
				_defHolder = BuildingDescriptionHolder.Create();
			}
			return _defHolder;
		}
	}

    public ItemSelector shopAssortment;
    public OrganizationRef owner;

	public void Accept(IVisitor visitor, Vector3 hitPoint)
	{
		visitor.Visit(this);
	}

	public void HoverStart(IHoverVisitor visitor)
	{
		visitor.HoverStart(this);
	}

	public void Hover(IHoverVisitor visitor, InputOptions options)
	{
		visitor.Hover(this);
	}

	public void HoverEnd(IHoverVisitor visitor)
	{
		visitor.HoverEnd(this);
	}

	[UsedImplicitly]
	private void Start()
	{
		var holder = gameObject.GetComponent<TappableHolder>();
		if (holder == null) holder = gameObject.AddComponent<TappableHolder>();
		holder.visitableItem = this;
		holder.hoverableItem = this;
		holder.selectableItem = this;
		holder.interactableItem = this;
		LocalizationHelper.RegisterLocalized(this);
		UpdateToolTip();
	}

	private void UpdateToolTip()
	{
		var tp = gameObject.GetComponent<NUToolTip>() ?? gameObject.AddComponent<NUToolTip>();
		tp.text = GetLocalizedToolTipText(type);
		tp.isLocalized = true;
	}

	/// <summary>
	/// Returns the positions of the set bits among the first BuildingKindQuantity bits, lowest
	/// first; for a type value of 5 (bits 0 and 2) it returns [0, 2].
	/// </summary>
	public static List<int> IndexOf(ETownBuilding type)
	{
		var list = new List<int>();
		for (int i = 0; i < BuildingDescriptionHolder.BuildingKindQuantity; i++)
		{
			if (((int) type & 1 << i) != 0)
			{
				list.Add(i);
			}
		}
		return list;
	}

	public static string GetLocalizedToolTipText(ETownBuilding type)
	{
		List<int> enumSizes = IndexOf(type);
		StringBuilder sb = new StringBuilder();
		foreach (int size in enumSizes)
		{
			BuildingDescriptionHolder.BuildingDef def = BuildingDescription.buildingDefArray[size];
			if (def == null)
				continue;
			
			// Every section after the first is preceded by a blank line; a null definition adds no
			// section.
			if (!string.IsNullOrEmpty(sb.ToString()))
			{
				sb.Append("\n\n");
			}
            sb.Append(def.caption.Localize(ELCategory.Tooltip).SetColor(UIHelper.ClrHighlight));
            // This section's own kind, for its hotkey and its hours.
            ETownBuilding kind = (ETownBuilding) (1 << size);
            AddHotKeyText(sb, kind);
			sb.Append(Environment.NewLine);
			sb.Append(def.desription.Localize(ELCategory.Tooltip));
			string openingHours = OpeningHoursText(kind);
			if (openingHours != null)
			{
				sb.Append(Environment.NewLine + openingHours);
			}
		}
		return sb.ToString();
	}

    private static void AddHotKeyText(StringBuilder sb, ETownBuilding type)
    {
        // Only a Depot or Market kind matches, and the caller passes one bit at a time.
        switch (type)
        {
            case ETownBuilding.Depot:
                sb.Append(" ");
                sb.Append(UIHelper.HotKeyToString(SpecialModifiersGUI.Context.enterDepo));
                break;
            case ETownBuilding.Market:
                sb.Append(" ");
                sb.Append(UIHelper.HotKeyToString(SpecialModifiersGUI.Context.enterMarket));
                break;
        }

    }

	public static string OpeningHoursText(ETownBuilding type)
	{
		List<int> enumSizes = IndexOf(type);
		foreach (int size in enumSizes)
		{
			BuildingDescriptionHolder.BuildingDef def = BuildingDescription.buildingDefArray[size];
			if (def == null)
				continue;
			
			// Entries carrying the always-open marker have no hours to show and are skipped, so a
			// type made only of such entries gets null.
			if (def.openingHours.x < -0.9f)
				continue;

			// Length of the open period, wrapping past midnight: 8 to 20 gives 12, 22 to 6 gives
			// 24 - 22 + 6 = 8, and equal hours take the wrap branch and give 24.
			float diff = def.openingHours.x < def.openingHours.y ?
				def.openingHours.y - def.openingHours.x : 
				24 - def.openingHours.x + def.openingHours.y;

			// A length near zero or near a full day is shown as open around the clock instead of
			// as a range.
			if (diff < 0.001f || diff >= 23.999f)
			{
				return "Opened around the clock".Localize(ELCategory.Tooltip);
			}

			string openedText = "Opening hours {hourFrom} - {hourTo}".Localize(ELCategory.Tooltip);
			openedText =
					openedText.Replace(
						"{hourFrom}",
						UIHelper.HoursToString(def.openingHours.x).SetColor(
							UIHelper.ClrHighlight));
			openedText = 
						openedText.Replace(
							"{hourTo}",
							UIHelper.HoursToString(def.openingHours.y).SetColor(
								UIHelper.ClrHighlight));
			// Only the first entry that has hours is used; later kinds in the set are ignored.
			return openedText;
		}
		return null;
	}

	public static string GetCaption(ETownBuilding type)
	{
		var result = string.Empty;
		List<int> enumSizes = IndexOf(type);
		foreach (int size in enumSizes)
		{
			if (!string.IsNullOrEmpty(result))
			{
				result += ", ";
			}
			BuildingDescriptionHolder.BuildingDef def = BuildingDescription.buildingDefArray[size];
			result += def == null ? string.Empty : 
				def.caption.Localize(ELCategory.Tooltip);
		}
		return result;
	}

	public bool IsOpened
	{
		get
		{
			// True when any kind in the set is open; a single always-open entry returns true at
			// once.
			bool result = false;
			var enumSizes = IndexOf(type);
			foreach (int size in enumSizes)
			{
				var def = BuildingDescription.buildingDefArray[size];
				if (def == null)
					continue;

				if (def.openingHours.x < -0.9f)
					return true;

				var day = Game.timeLine.DayHour;
				if (def.openingHours.x < def.openingHours.y)
				{
					// The bounds are inclusive: 8 to 20 is open at 8 and at 20.
					result |= day >= def.openingHours.x && day <= def.openingHours.y;
				}
				else
				{
					// Wrapped range: 22 to 6 is open at 23 and at 5 but not at 12, and equal
					// bounds make this true at every hour.
					result |= day >= def.openingHours.x || day <= def.openingHours.y;
				}
			}
			return result;
		}
	}

	public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions)
	{
		selectionVisitor.Select(this);
	}

	public void Action(IActionVisitor actionVisitor, InputOptions inputOptions)
	{
		actionVisitor.Interact(this);
	}
	
	public void LocalizationChanged()
	{
	    UpdateToolTip();
	}

    [UsedImplicitly]
    private void OnDestroy()
    {
		// Pairs with the registration in Start, so a destroyed building gets no more localization
		// callbacks.
		LocalizationHelper.UnregisterLocalized(this);
    }
}
