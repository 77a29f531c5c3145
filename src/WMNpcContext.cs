/*
 * Describes a world-map NPC template that WMNpc.Init reads: scenes, persons, organization, meeting
 * and visibility flags, and life and update timings. Clone gives the copy its own person list,
 * person quota and three scene arrays, so these can change independently, while other references
 * stay shared.
 */
using System;
using UnityEngine;

[Serializable]
public class WMNpcContext : BaseContext, ICloneable
{
	public EGameContentFlags contentFlag = EGameContentFlags.Base;

	#region My

	/// <summary>
	/// Loads the station prefab on every access and returns a copy of its town context.
	/// </summary>
	public WorldMapTownContext TownContext
	{
		get
		{
			var townHolder = Preloader.LoadPrefab(stationNpcAsset.uri).GetComponent<WorldMapTownHolder>();
			return townHolder.Context.GetCopy();
		}
	}

	/// <summary>
	/// Derived from isVisibleOnMap alone: a visible NPC counts as not aggressive, and isAggressive
	/// is not consulted.
	/// </summary>
	public EAreaAggressiveType AggressiveType
	{
		get
		{
			return isVisibleOnMap ? EAreaAggressiveType.NotAggressive : EAreaAggressiveType.Aggressive;
		}
	}
	#endregion

	/// <summary>
	/// Needs a non-null source; the elements themselves are not copied, only the array.
	/// </summary>
	private GameActionSceneAsset[] GetArrayCopy(GameActionSceneAsset[] srcArray)
	{
		var ret = new GameActionSceneAsset[srcArray.Length];
		Array.Copy(srcArray, ret, ret.Length);
		return ret;
	}

	public object Clone()
	{
		var ret = (WMNpcContext) this.MemberwiseClone();
		ret.persons = persons.Clone();
		ret.personQuota = new PersonQuota(personQuota);

		ret.actionSceneArray = GetArrayCopy(actionSceneArray);
		ret.actionSceneArrayObstacle = GetArrayCopy(actionSceneArrayObstacle);
		ret.actionSceneArrayChase = GetArrayCopy(actionSceneArrayChase);
		return ret;
	}

	#region From the vanilla

	[Header("Action scenes:")]
	public GameActionSceneAsset[] actionSceneArray;

	public GameActionSceneAsset[] actionSceneArrayObstacle;

	public GameActionSceneAsset[] actionSceneArrayChase;

	public ConversationData conversation;
	[Multiline]
	public string description;
	[HideInInspector]
	public string name;
	[HideInInspector]
	public string sguid;
	public PersonRefFList persons;
	public int randomizeStationPersons;
	
	[Header("Common:")]
	public OrganizationRef organization;
	public int meetCounter;
	public bool isVisibleOnMap;
	public bool isAggressive;
	public bool isStoryLine;
	public GameUsage usage;
	public string shortDescription;
	public StationNpcAsset stationNpcAsset;
	public PersonRefFList stationPersons;
	public PersonQuota personQuota;
	[Multiline]
	public string toolTip;
	public PrefabRef wmNpcView;

	[Range(0f, 1f)]
	public float activeTimeFactor = 1f;
	[Range(1f, 10f)]
	public int cloneQuantity = 1;

	public DateTimeUnityEditorSpan lifeRndTime = new DateTimeUnityEditorSpan(0, 0, 0);
	[Header("Activity time:")]
	public DateTimeUnityEditorSpan lifeTime = new DateTimeUnityEditorSpan(1, 0, 0);
	public float passPriceMax = 100f;
	public float passPriceMin = 20f;
	public DateTimeUnityEditorSpan updateRndTime = new DateTimeUnityEditorSpan(0, 0, 3);
	public DateTimeUnityEditorSpan updateTime = new DateTimeUnityEditorSpan(0, 0, 5);
	#endregion
}
