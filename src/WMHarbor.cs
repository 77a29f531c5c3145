/*
 * Simulates one harbor's ship traffic between BasePosition and TargetPosition, keeping ship models
 * and a parallel list of views. Ships come from Init for a fresh start or from ApplyModifier on
 * load, and GetMofirier captures them back. Update runs the spawn countdown, advances every ship,
 * then prunes finished ships together with their views. Views exist only after FillShipViewList or
 * for ships spawned while Game.IsWorldMap holds, so FillShipViewList belongs after the ship list
 * is filled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class WMHarbor
{
	public string Name { get; private set; }
	public List<WMShip> ShipList { get; private set; }
	private List<WMShipView> ShipViewList { get; set; }
	public Vector3 BasePosition { get; private set; }
	public Vector3 TargetPosition { get; private set; }
	public float FullDistance { get; private set; }
	public float NextSpawnTime { get; private set; }
	public int MaxShipsCount { get; private set; }
	public WMHarbor(WMHarborContext context)
	{
		this.Name = context.name;
		this.BasePosition = context.position;
		this.TargetPosition = context.targetPosition;
		// Positions are set only here, so this straight-line length stays fixed.
		this.FullDistance = (this.TargetPosition - this.BasePosition).magnitude;
		this.MaxShipsCount = context.maxShipsCount;
		this.ShipList = new List<WMShip>();
		this.ShipViewList = new List<WMShipView>();
	}
	public void FillShipViewList()
	{
		foreach (WMShip model in this.ShipList)
		{
			this.ShipViewList.Add(new WMShipView(model));
		}
	}
	/// <summary>
	/// Drops views without calling their Clear, unlike RemoveFinishedShips.
	/// </summary>
	public void ClearShipViewList()
	{
		this.ShipViewList.Clear();
	}
	public void UpdateShipViewList()
	{
		for (int i = 0, count = this.ShipViewList.Count; i < count; i++)
		{
			this.ShipViewList[i].Update();
		}
	}
	/// <summary>
	/// Appends to the current ship list; modifiers whose type has no ship context are skipped.
	/// </summary>
	public void ApplyModifier(WMHarborModifier mod)
	{
		this.Name = mod.name;
		this.NextSpawnTime = mod.nextSpawnTime;
		foreach (WMShipModifier shipModifier in mod.shipModifierList)
		{
			WMShipContext contextByType = WMShipManager.Holder.GetContextByType(shipModifier.type);
			if (contextByType != null)
			{
				WMShip ship = new WMShip(this, contextByType);
				ship.ApplyModifier(shipModifier);
				this.ShipList.Add(ship);
			}
		}
	}
	public WMHarborModifier GetMofirier()
	{
		WMHarborModifier modifier = new WMHarborModifier();
		modifier.name = this.Name;
		modifier.nextSpawnTime = this.NextSpawnTime;
		modifier.shipModifierList = new List<WMShipModifier>();
		foreach (WMShip ship in this.ShipList)
		{
			modifier.shipModifierList.Add(ship.GetModifier());
		}
		return modifier;
	}
	public void Init()
	{
		this.NextSpawnTime = WMShipManager.Holder.NextShipSpawnTime;
		WMShipHolder holder = WMShipManager.Holder;
		int i = 0;
		int maxShipsCount = this.MaxShipsCount;
		// Each of the MaxShipsCount slots tries one ship, only when the random value reaches
		// addShipOnStartRate, and keeps it only if SetRndPosition accepts a position.
		while (i < maxShipsCount)
		{
			if (Game.random.Value >= holder.addShipOnStartRate)
			{
				WMShipContext rndContext = holder.GetRndContext();
				if (rndContext != null)
				{
					WMShip ship = new WMShip(this, rndContext);
					ship.SetRndDirection();
					if (ship.SetRndPosition(WMShipManager.startShipPositionList))
					{
						this.ShipList.Add(ship);
					}
				}
			}
			i++;
		}
	}
	public void SpawnRndShip()
	{
		WMShipContext rndContext = WMShipManager.Holder.GetRndContext();
		if (rndContext == null)
		{
			return;
		}
		WMShip ship = new WMShip(this, rndContext);
		// Even odds of direction: a ship leaving the harbor starts at BasePosition, otherwise at
		// TargetPosition.
		ship.IsMoveFromHarbor = (Game.random.Value > 0.5f);
		ship.Position = ((!ship.IsMoveFromHarbor) ? this.TargetPosition : this.BasePosition);
		this.ShipList.Add(ship);
		if (Game.IsWorldMap)
		{
			this.ShipViewList.Add(new WMShipView(ship));
		}
	}
	public void Update(float dt)
	{
		this.NextSpawnTime -= dt;
		// Floors the countdown at zero: with min 0 and max equal to a negative value, Clamp
		// returns 0.
		this.NextSpawnTime = Mathf.Clamp(this.NextSpawnTime, 0f, this.NextSpawnTime);
		// When the harbor is full the timer stays at zero, so a ship spawns on the first update
		// after a slot frees up.
		if (this.NextSpawnTime <= 0f && this.MaxShipsCount > this.ShipList.Count)
		{
			this.SpawnRndShip();
			this.NextSpawnTime = WMShipManager.Holder.NextShipSpawnTime;
		}
		bool anyFinished = false;
		int i = 0;
		int count = this.ShipList.Count;
		while (i < count)
		{
			// Finished ships are removed only after the loop, so indexes stay valid while
			// iterating.
			anyFinished |= this.ShipList[i].Update(dt);
			i++;
		}
		if (anyFinished)
		{
			this.RemoveFinishedShips();
		}
	}
	/// <summary>
	/// Builds new lists instead of removing in place; views of finished ships get Clear called
	/// before they are dropped.
	/// </summary>
	private void RemoveFinishedShips()
	{
		List<WMShip> remainingShips = new List<WMShip>();
		foreach (WMShip ship in this.ShipList)
		{
			if (!ship.IsFinished)
			{
				remainingShips.Add(ship);
			}
		}
		this.ShipList = remainingShips;
		List<WMShipView> remainingViews = new List<WMShipView>();
		foreach (WMShipView view in this.ShipViewList)
		{
			if (!view.ShipModel.IsFinished)
			{
				remainingViews.Add(view);
			}
			else
			{
				view.Clear();
			}
		}
		this.ShipViewList = remainingViews;
	}
}
