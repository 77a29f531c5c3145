using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Sea lane from BasePosition to TargetPosition that keeps at most MaxShipsCount ships, spawning
/// one each time the spawn timer runs out.
/// </summary>
public class WMHarbor
{
	public string Name { get; private set; }
	public List<WMShip> ShipList { get; private set; }
	/// <summary>
	/// Views exist only while the world map is shown; Fill and Clear create and drop them together.
	/// </summary>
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
	public void ApplyModifier(WMHarborModifier mod)
	{
		this.Name = mod.name;
		this.NextSpawnTime = mod.nextSpawnTime;
		foreach (WMShipModifier current in mod.shipModifierList)
		{
			WMShipContext contextByType = WMShipManager.Holder.GetContextByType(current.type);
			if (contextByType != null)
			{
				WMShip wMShip = new WMShip(this, contextByType);
				wMShip.ApplyModifier(current);
				this.ShipList.Add(wMShip);
			}
		}
	}
	/// <summary>
	/// Snapshot for saving; ApplyModifier restores it and skips ship types no longer known.
	/// </summary>
	public WMHarborModifier GetMofirier()
	{
		WMHarborModifier wMHarborModifier = new WMHarborModifier();
		wMHarborModifier.name = this.Name;
		wMHarborModifier.nextSpawnTime = this.NextSpawnTime;
		wMHarborModifier.shipModifierList = new List<WMShipModifier>();
		foreach (WMShip current in this.ShipList)
		{
			wMHarborModifier.shipModifierList.Add(current.GetModifier());
		}
		return wMHarborModifier;
	}
	public void Init()
	{
		this.NextSpawnTime = WMShipManager.Holder.NextShipSpawnTime;
		WMShipHolder holder = WMShipManager.Holder;
		int i = 0;
		int maxShipsCount = this.MaxShipsCount;
		// One roll per slot, so the start count is anywhere from zero to MaxShipsCount.
		while (i < maxShipsCount)
		{
			// A slot gets a ship only when the roll is at least addShipOnStartRate; for a 0..1
			// roll, a rate of 0.3 fills about 70% of slots.
			if (Game.random.Value >= holder.addShipOnStartRate)
			{
				WMShipContext rndContext = holder.GetRndContext();
				if (rndContext != null)
				{
					WMShip wMShip = new WMShip(this, rndContext);
					wMShip.SetRndDirection();
					bool flag = wMShip.SetRndPosition(WMShipManager.startShipPositionList);
					if (flag)
					{
						this.ShipList.Add(wMShip);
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
		WMShip wMShip = new WMShip(this, rndContext);
		// Even chance of sailing out from the harbor or back from the target.
		wMShip.IsMoveFromHarbor = (Game.random.Value > 0.5f);
		wMShip.Position = ((!wMShip.IsMoveFromHarbor) ? this.TargetPosition : this.BasePosition);
		this.ShipList.Add(wMShip);
		// A view is made only when the world map is shown; otherwise FillShipViewList creates it
		// later.
		if (Game.IsWorldMap)
		{
			this.ShipViewList.Add(new WMShipView(wMShip));
		}
	}
	public void Update(float dt)
	{
		this.NextSpawnTime -= dt;
		// Keeps the timer from going below zero while it waits for a free ship slot.
		this.NextSpawnTime = Mathf.Clamp(this.NextSpawnTime, 0f, this.NextSpawnTime);
		if (this.NextSpawnTime <= 0f && this.MaxShipsCount > this.ShipList.Count)
		{
			this.SpawnRndShip();
			// Reset only after a spawn, so a full harbor spawns as soon as a slot frees.
			this.NextSpawnTime = WMShipManager.Holder.NextShipSpawnTime;
		}
		bool flag = false;
		int i = 0;
		int count = this.ShipList.Count;
		while (i < count)
		{
			// Every ship updates each frame; a true result means it finished, and removal waits
			// until the loop ends so the list is not changed mid-iteration.
			flag |= this.ShipList[i].Update(dt);
			i++;
		}
		if (flag)
		{
			this.RemoveFinishedShips();
		}
	}
	/// <summary>
	/// Rebuilds both lists rather than removing in place; views of finished ships are cleared
	/// before being dropped.
	/// </summary>
	private void RemoveFinishedShips()
	{
		List<WMShip> list = new List<WMShip>();
		foreach (WMShip current in this.ShipList)
		{
			if (!current.IsFinished)
			{
				list.Add(current);
			}
		}
		this.ShipList = list;
		List<WMShipView> list2 = new List<WMShipView>();
		foreach (WMShipView current2 in this.ShipViewList)
		{
			if (!current2.ShipModel.IsFinished)
			{
				list2.Add(current2);
			}
			else
			{
				current2.Clear();
			}
		}
		this.ShipViewList = list2;
	}
}
