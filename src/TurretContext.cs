/*
 * Serializable turret settings edited in the Unity inspector; Turret.InitWithContext reads them to
 * configure its weapon, crew slots, cell locks and aiming. The WeaponContext property resolves
 * weapon settings from a prefab reference, a prefab loaded by weaponUri, or a directly assigned
 * context.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TurretContext : ItemContext, ISlotableContext
{
	[HideInInspector]
	[SerializeField]
	public Vector3 barrelGameObjectOffset;
	[HideInInspector]
	[SerializeField]
	public float angleOffset;

#region Turret class

	[Header("Turret class")]
	public DateTimeUnityEditor startTime;
	public DateTimeUnityEditorSpan usingTimeSpan;
	public List<EStationType> stationTypeList;

	[SerializeField]
	[NonLocalizable]
	public string currentBarrelName;

	public GameObject weaponPrefab;
	public bool rotateToReloadingPosition;
	public int requierdHardworkSkill;
	public int requierdTurretSkill;
	public SlotContext reloadTargetSlot;
	public SlotContext[] slots;
	public Vector3[] lockPattern;

	private WeaponContext _weaponContext;

#endregion

#region Turret values

	[Header("Turret values")]
	public EItemType turretType = EItemType.Turret;
	/// <summary>
	/// Becomes Turret.ActionAngle, the aiming tolerance in degrees.
	/// </summary>
	public float actionAngle = 0.4f;
	public float rotationSpeed = 20f;
	public float operatingAngle = 360f;
	public bool enabled = true;

#endregion

	[HideInInspector]
	public string weaponUri = string.Empty;

	public SlotContext[] Slots
	{
		get
		{
			return slots;
		}
		set
		{
			slots = value;
		}
	}
	
	public WeaponContext WeaponContext
	{
		get
		{
			// When a prefab or uri is given, the assigned _weaponContext is not used, and a prefab
			// without a WeaponHolder yields null.
			if (weaponPrefab != null || !string.IsNullOrEmpty(weaponUri))
			{
				GameObject prefab = weaponPrefab ?? Preloader.LoadGameObject(weaponUri, false);
				var weaponHolder = prefab.GetComponent<WeaponHolder>();
				if (weaponHolder != null)
				{
					return weaponHolder.Context;
				}
			}
			else
			{
				if (_weaponContext != null)
				{
					return _weaponContext;
				}
			}

			return null;
		}
		set
		{
			_weaponContext = value;
		}
	}
}
