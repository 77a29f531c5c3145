/*
 * Holds one editable description per ETownBuilding kind, indexed by flag bit position as
 * Building.IndexOf returns it. The holder is fetched from a prefab on SpecialModifiersGUI.Context
 * rather than created.
 */
using System;
using UnityEngine;

[Serializable]
public class BuildingDescriptionHolder : MonoBehaviour
{
	public static readonly int BuildingKindQuantity = Enum.GetNames(typeof(ETownBuilding)).Length;

	[Serializable]
	public class BuildingDef
	{
		[HideInInspector]
		public string name;
		public string caption;
		[Multiline(4)]
		public string desription;
		/// <summary>
		/// x is the start hour and y the end hour; an end earlier than the start wraps past
		/// midnight, and an x below -0.9 makes Building.IsOpened report the building as open.
		/// </summary>
		public Vector2 openingHours = new Vector2(8, 20);
	}
	public BuildingDef[] buildingDefArray = new BuildingDef[BuildingKindQuantity];
 
	public static BuildingDescriptionHolder Create()
	{
		return SpecialModifiersGUI.Context.PrefBuildingDescription.GetComponent<BuildingDescriptionHolder>();
	}
}
