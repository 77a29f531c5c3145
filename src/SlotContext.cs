/*
 * Serializable data for one tactical point slot: character and attachment references, kind, pose,
 * skill kind, angle, attackSector and position.
 */
using UnityEngine;
using System;

[Serializable]
public class SlotContext: BaseContext
{
	[HideInInspector] public string characterUri = string.Empty;
	[HideInInspector] public string attachmentNodeName = string.Empty;
	public GameObject characterPrefab = null;
	public Transform attachmentNodeTransform = null;
	public ETacticalPointSlotKind kind;
	public ETacticalPointSlotPose pose;
	public ESkillKind slotSkillKind;
	/// <summary>
	/// Marked NonSerialized, so it is not saved and is null after loading until code assigns it.
	/// </summary>
	[NonSerialized][HideInInspector] public Character character = null;
	[HideInInspector] public float angle = 0.0f;
	public float attackSector = 180f;
	
	public Vector3 position;
}
