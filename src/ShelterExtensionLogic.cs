/*
 * Logic for a shelter tactical point. Initialisation marks the owner as a destructible shelter and
 * makes it operable. Every other hook, including the per-update step and slot entry and exit, does
 * nothing, so occupants' states stay unchanged.
 */
using UnityEngine;

public class ShelterExtensionLogic : TacticalPointBaseLogicExtension
{
	public ShelterExtensionLogic (ShelterExtensionContext context)
	{
	}

	public override void UpdateLogic (float dt, TacticalPoint owner)
	{
	}

	public override void InitLogicWithTacticalPoint (TacticalPoint owner)
	{
		this.IsOperable = true;
		owner.Kind = ETacticalPointKind.Shelter;
		owner.Destructible = true;
	}

	public override void OnDestroy (TacticalPoint owner)
	{
	}

	public override void OnEnterSlot (TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
	{
	}

	public override void OnLeaveSlot (TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
	{
	}

	public override void OnPositionChange (Vector3 position, TacticalPoint owner)
	{
	}

	public override void OnDirectionChange (Vector3 direction, TacticalPoint owner)
	{
	}

	public override bool IsOperable {
		get;
		protected set;
	}
}
