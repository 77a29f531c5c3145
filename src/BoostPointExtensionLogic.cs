/*
 * Turns a tactical point into a booster that only works while occupied: each update it adds itself
 * to enemy characters within range and takes itself off enemies that leave range, keeping the ids
 * of boosted characters in _characters. The first character entering a slot activates it and is
 * switched into the boosting state. When the last occupant leaves it deactivates and releases
 * tracked characters on the owner's side. Destroying the point removes the booster from every
 * tracked character that can still be found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoostPointExtensionLogic : TacticalPointBaseLogicExtension, IBooster, IComparable<IBooster>
{
	public float AttackRange
	{
		get;
		private set;
	}

	public float Damage
	{
		get;
		private set;
	}

	public float MovementSpeed
	{
		get;
		private set;
	}

	public float ReloadSpeed
	{
		get;
		private set;
	}

	public float ShootingSpeed
	{
		get;
		private set;
	}

	public float MoraleBoost
	{
		get;
		private set;
	}

	public float TTL
	{
		get;
		set;
	}

	public bool IsGoodForPlayer
	{
		get
		{
			return false;
		}
	}

	public float Range
	{
		get
		{
			return this._range;
		}
	}

	public bool IsActive
	{
		get;
		private set;
	}

	public BoostPointExtensionLogic (BoostPointExtensionContext context)
	{
		this._range = context.range;
		this.AttackRange = context.attackRange;
		this.Damage = context.damage;
		this.MovementSpeed = context.movementSpeed;
		this.ReloadSpeed = context.reloadSpeed;
		this.ShootingSpeed = context.shootingSpeed;
		// MoraleBoost and TTL are fixed here and do not come from the context; nothing in this
		// class counts TTL down.
		this.MoraleBoost = 1f;
		this.TTL = -1f;
	}

	/// <summary>
	/// Compares squared distances to avoid a square root: with range 10, an enemy 9 units away (81
	/// &lt; 100) gets boosted and one 11 away (121) is released. The Contains check keeps a
	/// character from being added twice across frames. Nothing happens while inactive.
	/// </summary>
	public override void UpdateLogic (float dt, TacticalPoint owner)
	{
		List<Character> list = Singleton<CharacterManager>.instance.Entities ();
		int count = list.Count;
		if (this.IsActive) {
			for (int i = 0; i < count; i++) {
				Character character = list [i];
				if (character.IsEnemy) {
					if (Vector3.SqrMagnitude (owner.Position - character.Position) < this._range * this._range) {
						if (!this._characters.Contains (character.Id)) {
							this._characters.Add (character.Id);
							character.AddBooster (this);
							character.IsBoostedbyDrum = true;
						}
					} else if (this._characters.Contains (character.Id)) {
						this._characters.Remove (character.Id);
						character.RemoveBooster (this);
						character.IsBoostedbyDrum = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Does nothing if the CharacterManager singleton is null; only tracked characters on the
	/// owner's side are taken off the list.
	/// </summary>
	private void RemoveBooster (TacticalPoint owner)
	{
		if (Singleton<CharacterManager>.instance != null) {
			List<Character> list = Singleton<CharacterManager>.instance.Entities ();
			for (int i = list.Count, j = 0; j < i; j++) {
				Character character = list [j];
				if (character.Side == owner.Side && this._characters.Contains (character.Id)) {
					this._characters.Remove (character.Id);
					character.RemoveBooster (this);
				}
			}
		}
	}

	/// <summary>
	/// Starts inactive, so UpdateLogic boosts no one until OnEnterSlot runs.
	/// </summary>
	public override void InitLogicWithTacticalPoint (TacticalPoint owner)
	{
		this.IsOperable = true;
		owner.Kind = ETacticalPointKind.BoostPoint;
		owner.Destructible = true;
		this.IsActive = false;
	}

	public override void OnDestroy (TacticalPoint owner)
	{
		// Ids whose character is no longer found are skipped; the list is cleared afterwards in
		// every case.
		foreach (int id in this._characters) {
			Character character = Singleton<CharacterManager>.instance.GetById (id);
			if (character != null) {
				character.RemoveBooster (this);
			}
		}
		this._characters.Clear ();
	}

	public override void OnEnterSlot (TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
	{
		if (!this.IsActive) {
			this.IsActive = true;
		}
		// The cast assumes every occupant is a Character; any other IAttachable throws
		// InvalidCastException.
		Character character = (Character)attachable;
		character.PrimaryState = BaseState.Factory.Boosting;
	}

	public override void OnLeaveSlot (TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
	{
		if (this.IsActive) {
			// Counts only occupants other than the leaving one, so the result is the same whether
			// or not its slot has already been cleared.
			bool hasOtherAttached = false;
			int slotsCount = owner.SlotsCount;
			for (int i = 0; i < slotsCount; i++) {
				TacticalPointSlot otherSlot = owner.GetSlot (i);
				if (otherSlot.Attached != null && otherSlot.Attached != attachable) {
					hasOtherAttached = true;
					break;
				}
			}
			this.IsActive = hasOtherAttached;
			if (!hasOtherAttached) {
				this.RemoveBooster (owner);
			}
		}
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

	/// <summary>
	/// Reports every booster as equal, so sorting boosters gives this one no precedence.
	/// </summary>
	public int CompareTo (IBooster other)
	{
		return 0;
	}

	private readonly float _range;

	/// <summary>
	/// Ids of characters this booster is currently applied to; a List, so Contains and Remove scan
	/// it linearly.
	/// </summary>
	private readonly List<int> _characters = new List<int> ();
}
