/*
 * Recharges the medkit of each character occupying one of the owner's slots on every update,
 * capped at the medkit base value. Characters are switched into the medkit-reloading state when
 * they enter a slot and back to no state when they leave.
 */
using UnityEngine;

public class ForgeExtensionLogic : TacticalPointBaseLogicExtension
{
	public ForgeExtensionLogic (ForgeExtensionContext context)
	{
		this._medkitChargeSpeed = context.medkitChargeSpeed;
	}

	public override void UpdateLogic (float dt, TacticalPoint owner)
	{
		int slotsCount = owner.SlotsCount;
		for (int i = 0; i < slotsCount; i++) {
			TacticalPointSlot slot = owner.GetSlot (i);
			if (slot.Attached != null) {
				// The cast assumes slot occupants are Characters.
				Character character = (Character)slot.Attached;
				// Example: rate 1, dt 0.5, MedkitHp 9.8 and base 10 give min(10.3, 10) = 10, so
				// the cap holds however long the stay.
				character.MedkitHp = Mathf.Min (character.MedkitHp + this._medkitChargeSpeed * dt, character.MedkitBaseHp);
			}
		}
	}

	public override void InitLogicWithTacticalPoint (TacticalPoint owner)
	{
		this.IsOperable = true;
		owner.Kind = ETacticalPointKind.Forge;
		owner.Destructible = true;
	}

	public override void OnDestroy (TacticalPoint owner)
	{
	}

	public override void OnEnterSlot (TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
	{
		Character character = (Character)attachable;
		character.PrimaryState = BaseState.Factory.ReloadMedkit;
	}

	public override void OnLeaveSlot (TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
	{
		Character character = (Character)attachable;
		character.PrimaryState = BaseState.Factory.None;
		character.ResetVistedTactcialPoints ();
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

	private readonly float _medkitChargeSpeed;
}
