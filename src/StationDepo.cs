/*
 * Holds one town depot's stock: market carriages wrapped in CarriageDepoData, plus the player's
 * carriages stored as plain containers. Update runs at most once per configured span of game time.
 * Each pass it moves the market one item toward its locomotive and carriage limits, or, when both
 * limits are met exactly, may swap an expired or random entry for one of the same kind and
 * announce first sightings in the newspaper. InitWithContext or ApplyModifier must run first
 * because they create the lists. GetModifier and ApplyModifier convert the state to and from a
 * StationDepoModifier, and DrawDebugInfo draws a table of all towns.
 */
using System;
using System.Collections.Generic;
using static NUNewspaper;
using UnityEngine;

public class StationDepo
{
	public int MaxLocomotiveCount
	{
		get;
		private set;
	}

	public int MaxCarriageCount
	{
		get;
		private set;
	}

	public DateTime NextUpdateDate
	{
		get;
		set;
	}

	/// <summary>
	/// Adds to the passed counts instead of resetting them, so callers must start both at zero;
	/// entries with an engine count as locomotives.
	/// </summary>
	public void GetCarriageAndLocomotiveCount(ref int locoCount, ref int carriageCount)
	{
		foreach (CarriageDepoData carriage in this._marketCarriageList) {
			if (carriage.Context.HasEngine()) {
				locoCount++;
			} else {
				carriageCount++;
			}
		}
	}

	/// <summary>
	/// Market stock; null until InitWithContext, ApplyModifier or SaveFromCarriageSlider assigns
	/// it.
	/// </summary>
	private List<CarriageDepoData> _marketCarriageList;

	private List<CarriageDataContainer> _playerCarriageList;

	private WorldMapTown _town;

	/// <summary>
	/// Builds a new list on each call, market containers first and then player ones, so adding to
	/// or removing from it leaves the depot unchanged.
	/// </summary>
	public List<CarriageDataContainer> CarriageDataList {
		get {
			List<CarriageDataContainer> list = new List<CarriageDataContainer> ();
			foreach (CarriageDepoData carriage in this._marketCarriageList) {
				list.Add (carriage.DataContainer);
			}
			list.AddRange (this._playerCarriageList);
			return list;
		}
	}

	/// <summary>
	/// Returns the live list, so changes made through it alter the depot directly.
	/// </summary>
	public List<CarriageDataContainer> PlayerCarriageData {
		get {
			return _playerCarriageList;
		}
	}

	public List<CarriageDataContainer> MarketCarriageData {
		get {
			List<CarriageDataContainer> list = new List<CarriageDataContainer> ();
			foreach (CarriageDepoData carriage in this._marketCarriageList) {
				list.Add (carriage.DataContainer);
			}
			return list;
		}
	}

	/// <summary>
	/// No limit check is made here; Update later trims an over-limit market by one entry per pass.
	/// </summary>
	public void AddCarriage (CarriageDataContainer carriageDataContainer, bool isOwnedByPlayer = false)
	{
		if (isOwnedByPlayer) {
			this._playerCarriageList.Add (carriageDataContainer);
		} else {
			this._marketCarriageList.Add (new CarriageDepoData (carriageDataContainer));
		}
	}

	public void Update ()
	{
		if (this.NextUpdateDate > Game.timeLine.Date) {
			return;
		}
		// The next date is counted from the current game date, not from the previous schedule, so
		// a late call pushes later updates back.
		this.NextUpdateDate = Game.timeLine.Date + DepoHolder.Instance.updateSpan.SystemTimeSpan;
		int locoCount = this._marketCarriageList.FindAll ((CarriageDepoData x) => x.Context.HasEngine ()).Count;
		// Example: limits of 2 locomotives and 5 carriages against a stock of 3 and 4 give
		// deltaLoco -1 and deltaCarriage 1, so this pass removes one locomotive and the carriage
		// is added on a later pass.
		int carriageCount = this._marketCarriageList.Count - locoCount;
		int deltaLoco = this.MaxLocomotiveCount - locoCount;
		int deltaCarriage = this.MaxCarriageCount - carriageCount;
		// Replacement only happens when both counts sit exactly at their limits; the two rolls are
		// independent, so one pass can replace two entries or none.
		if (deltaLoco == 0 && deltaCarriage == 0) {
			if (Game.random.Value < DepoHolder.Instance.replaceOldCarriageClassRate) {
				this.UpdateAssortment (this._marketCarriageList, true);
			}
			if (Game.random.Value < DepoHolder.Instance.changeAssortmentRate) {
				this.UpdateAssortment (this._marketCarriageList, false);
			}
			return;
		}
		this.UpdateQuantity (this._marketCarriageList, deltaLoco, deltaCarriage);
	}

	/// <summary>
	/// Picks uniformly among entries of the included kinds and returns null when none match.
	/// </summary>
	private CarriageDepoData FindCarriageForRemove (List<CarriageDepoData> dataList, bool includeLoco, bool includeCarriage)
	{
		List<CarriageDepoData> candidates = new List<CarriageDepoData> ();
		foreach (CarriageDepoData carriage in dataList) {
			bool hasEngine = carriage.Context.HasEngine ();
			if ((hasEngine && includeLoco) || (!hasEngine && includeCarriage)) {
				candidates.Add (carriage);
			}
		}
		if (candidates.Count <= 0) {
			return null;
		}
		return candidates [Game.random.Range (0, candidates.Count)];
	}

	private void UpdateQuantity (List<CarriageDepoData> dataList, int deltaLoco, int deltaCarriage)
	{
		// Removal takes priority: if either kind is over its limit, one entry of an over-limit
		// kind is removed and nothing is added in the same pass.
		bool removeLoco = deltaLoco < 0;
		bool removeCarriage = deltaCarriage < 0;
		if (removeLoco || removeCarriage) {
			CarriageDepoData carriageToRemove = this.FindCarriageForRemove (dataList, removeLoco, removeCarriage);
			if (carriageToRemove != null) {
				dataList.Remove (carriageToRemove);
			}
			return;
		}
		// A kind already at its limit (delta 0) is excluded; if both are short, a candidate of
		// either kind may be added. Candidates come from DepoHolder, given the current stock and
		// the town's station type.
		bool includeLoco = deltaLoco > 0;
		bool includeCarriage = deltaCarriage > 0;
		List<CarriageDepoData> carriageDataList = DepoHolder.Instance.GetCarriageDataList (dataList, this._town.StationType, includeLoco, includeCarriage);
		if (carriageDataList.Count == 0) {
			return;
		}
		CarriageDepoData newCarriage = carriageDataList [Game.random.Range (0, carriageDataList.Count)];
		dataList.Add (newCarriage);
	}

	private void UpdateAssortment (List<CarriageDepoData> dataList, bool onlyOldCarriage)
	{
		CarriageDepoData replacedCarriage = null;
		// Expired means start time plus usage span lies before the game date; only the first such
		// entry in stock order is replaced.
		if (onlyOldCarriage) {
			foreach (CarriageDepoData carriage in dataList) {
				CarriageContext context = carriage.Context;
				DateTime expireDate = context.startTime.SystemDateTime + context.usingTimeSpan.SystemTimeSpan;
				if (expireDate < Game.timeLine.Date) {
					replacedCarriage = carriage;
					break;
				}
			}
		} else if (dataList.Count > 0) {
			replacedCarriage = dataList [Game.random.Range (0, dataList.Count)];
		}
		if (replacedCarriage == null) {
			return;
		}
		bool includeLoco = false;
		bool includeCarriage = false;
		// The replacement is drawn from the same kind as the removed entry, so both counts stay at
		// their limits.
		if (replacedCarriage.Context.HasEngine ()) {
			includeLoco = true;
		} else {
			includeCarriage = true;
		}
		List<CarriageDepoData> carriageDataList = DepoHolder.Instance.GetCarriageDataList (dataList, this._town.StationType, includeLoco, includeCarriage);
		// With no candidate the old entry stays, so the stock never shrinks here.
		if (carriageDataList.Count == 0) {
			return;
		}
		CarriageDepoData newCarriage = carriageDataList [Game.random.Range (0, carriageDataList.Count)];
		dataList.Remove (replacedCarriage);
		dataList.Add (newCarriage);
		// The manager drops the uid on its first match, so across all depots the newspaper notice
		// can appear only once for each listed uid, and only when the DepoHolder flag allows it.
		bool isNew = Game.stationDepoManager.CheckIsAddedCarriageNewInGame (newCarriage);
		if (isNew && DepoHolder.Instance.EnableShowMessageAboutNewCarriage) {
			Data data = new Data ();
			data.context = newCarriage.Context;
			data.townName = this._town.Name;
			UIManager.instance.Newspaper.Show (data);
		}
	}

	/// <summary>
	/// Replaces both lists with new ones built from the two sliders' carriages; NextUpdateDate and
	/// the limits are kept.
	/// </summary>
	public void SaveFromCarriageSlider (CarriageSlider playerCarriageSlider, CarriageSlider marketCarriageSlider)
	{
		List<CarriageDataContainer> carriagesContainerData = OwnershipHelper.GetCarriagesContainerData (playerCarriageSlider.Carriages);
		this._playerCarriageList = new List<CarriageDataContainer> ();
		foreach (CarriageDataContainer data in carriagesContainerData) {
			this._playerCarriageList.Add (data);
		}
		carriagesContainerData = OwnershipHelper.GetCarriagesContainerData (marketCarriageSlider.Carriages);
		this._marketCarriageList = new List<CarriageDepoData> ();
		foreach (CarriageDataContainer data in carriagesContainerData) {
			this._marketCarriageList.Add (new CarriageDepoData (data));
		}
	}

	/// <summary>
	/// The lists are new, but the containers in them are shared with the depot.
	/// StationDepoModifier's copy constructor clones them instead. lastUpdateDate receives the next
	/// update date, and ApplyModifier reads it back into NextUpdateDate.
	/// </summary>
	public StationDepoModifier GetModifier ()
	{
		StationDepoModifier stationDepoModifier = new StationDepoModifier ();
		stationDepoModifier.playerCarriageDataList = ((this._playerCarriageList != null) ? new List<CarriageDataContainer> (this._playerCarriageList) : new List<CarriageDataContainer> ());
		stationDepoModifier.marketCarriageDataList = new List<CarriageDataContainer> ();
		foreach (CarriageDepoData carriageDepoData in this._marketCarriageList) {
			stationDepoModifier.marketCarriageDataList.Add (carriageDepoData.DataContainer);
		}
		stationDepoModifier.lastUpdateDate = this.NextUpdateDate;
		return stationDepoModifier;
	}

	/// <summary>
	/// Starts an empty player list and leaves NextUpdateDate untouched; with the default date the
	/// first Update runs at once.
	/// </summary>
	public void InitWithContext (WorldMapTownContext context, WorldMapTown town)
	{
		this._town = town;
		this._playerCarriageList = new List<CarriageDataContainer> ();
		this.MaxLocomotiveCount = context.maxLocomotiveCount;
		this.MaxCarriageCount = context.maxCarriageCount;
		this._marketCarriageList = new List<CarriageDepoData> ();
		// A town with no configured carriages starts with an empty market.
		if (context.townCarriagesData != null) {
			foreach (CarriageDataContainer data in context.townCarriagesData) {
				this._marketCarriageList.Add (new CarriageDepoData (data));
			}
		}
	}

	/// <summary>
	/// Null lists in the modifier become empty lists, and the player list is copied so later
	/// changes to the modifier don't reach the depot. The town and limits are not set here, so
	/// Update still relies on InitWithContext.
	/// </summary>
	public void ApplyModifier (StationDepoModifier modifier)
	{
		this._playerCarriageList = ((modifier.playerCarriageDataList != null) ? new List<CarriageDataContainer> (modifier.playerCarriageDataList) : new List<CarriageDataContainer> ());
		this._marketCarriageList = new List<CarriageDepoData> ();
		if (modifier.marketCarriageDataList != null) {
			foreach (CarriageDataContainer data in modifier.marketCarriageDataList) {
				this._marketCarriageList.Add (new CarriageDepoData (data));
			}
		}
		this.NextUpdateDate = modifier.lastUpdateDate;
	}

	/// <summary>
	/// Uses IMGUI calls such as GUI.Button, so it has to run inside an OnGUI pass. Towns whose
	/// ParentId equals the player's current node are skipped, except on the header pass.
	/// </summary>
	public static void DrawDebugInfo (Rect pos)
	{
		pos.x += 200f;
		pos.y += 100f;
		float startX = pos.x;
		float startY = pos.y;
		List<WorldMapTown> towns = Game.wmNodeManager.TownListSorted;
		bool isHeader = true;
		for (int i = 0, count = towns.Count; i < count; i++) {
			pos.x = startX;
			WorldMapTown town = towns [i];
			if (town.ParentId == Game.player.CurrentNodeId && !isHeader) {
				continue;
			}
			StationDepo depo = town.Depo;
			if (isHeader) {
				UIHelper.AlignmentCenter (150);
				UIHelper.DrawLine (ref pos, SystemClassExtension.SetColor ("Town", Color.yellow), true);
			} else {
				pos.height = 20f;
				pos.width = 150f;
				// Clicking a town stores its ParentId in the static detailedDepoId, which picks
				// the town for the detail panel on later frames.
				if (GUI.Button (pos, town.Name, UIHelper.GUIStyleButton)) {
					detailedDepoId = town.ParentId;
				}
				pos.x += 150f;
			}
			string text = isHeader ? SystemClassExtension.SetColor ("Next update", Color.yellow) : SystemClassExtension.SetColor (depo.NextUpdateDate.ToShortDateString (), Color.grey);
			UIHelper.AlignmentCenter (110);
			UIHelper.DrawLine (ref pos, text, true);
			int locoCount = 0;
			int carriageCount = 0;
			depo.GetCarriageAndLocomotiveCount (ref locoCount, ref carriageCount);
			// Grey means the count equals the limit, cyan means below it and the negative colour
			// means above it; e.g. 3 locomotives against a limit of 2 draws in the negative
			// colour.
			Color color = (locoCount == depo.MaxLocomotiveCount) ? Color.grey : ((locoCount < depo.MaxLocomotiveCount) ? Color.cyan : UIHelper.clrNegativeDarkBG);
			text = (Game.player.CurrentNodeId != town.ParentId) ? (SystemClassExtension.SetColor (locoCount.ToString (), color) + SystemClassExtension.SetColor ("/" + depo.MaxLocomotiveCount, Color.grey)) : SystemClassExtension.SetColor ("-", Color.grey);
			if (isHeader) {
				text = SystemClassExtension.SetColor ("Loco", Color.yellow);
			}
			UIHelper.AlignmentCenter (40);
			UIHelper.DrawLine (ref pos, text, true);
			color = (carriageCount == depo.MaxCarriageCount) ? Color.grey : ((carriageCount < depo.MaxCarriageCount) ? Color.cyan : UIHelper.clrNegativeDarkBG);
			text = (Game.player.CurrentNodeId != town.ParentId) ? (SystemClassExtension.SetColor (carriageCount.ToString (), color) + SystemClassExtension.SetColor ("/" + depo.MaxCarriageCount, Color.grey)) : SystemClassExtension.SetColor ("-", Color.grey);
			if (isHeader) {
				text = SystemClassExtension.SetColor ("Carr", Color.yellow);
			}
			UIHelper.AlignmentCenter (40);
			UIHelper.DrawLine (ref pos, text, true);
			// The header pass doesn't use up a town: i is stepped back, so the loop revisits the
			// same index as a data row.
			if (isHeader) {
				i--;
				isHeader = false;
			}
			pos.y += 20f;
		}
		// The detail panel starts 400 units to the right, level with the top of the table.
		startX += 400f;
		pos.x = startX;
		pos.y = startY;
		if (detailedDepoId == -1) {
			return;
		}
		WorldMapTown detailedTown = Game.wmNodeManager.GetTown (detailedDepoId);
		if (detailedTown == null) {
			return;
		}
		UIHelper.AlignmentCenter (400);
		UIHelper.DrawLine (ref pos, SystemClassExtension.SetColor (detailedTown.Name, Color.yellow), true);
		pos.y += 20f;
		// Reads another depot's private market list directly; locomotives are listed first, then
		// the rest, each group in stock order.
		List<CarriageDepoData> marketList = detailedTown.Depo._marketCarriageList;
		foreach (CarriageDepoData carriage in marketList) {
			if (carriage.Context.HasEngine ()) {
				pos.x = startX;
				UIHelper.AlignmentLeft (400);
				UIHelper.DrawLine (ref pos, SystemClassExtension.SetColor ("Loco: " + carriage.Context.name, Color.cyan), true);
				pos.y += 20f;
			}
		}
		foreach (CarriageDepoData carriage in marketList) {
			if (!carriage.Context.HasEngine ()) {
				pos.x = startX;
				UIHelper.AlignmentLeft (400);
				UIHelper.DrawLine (ref pos, SystemClassExtension.SetColor ("Carr: " + carriage.Context.name, UIHelper.clrCream), true);
				pos.y += 20f;
			}
		}
	}

	/// <summary>
	/// -1 means no town is selected; being static, the choice persists across frames and is shared
	/// by all depots.
	/// </summary>
	public static int detailedDepoId = -1;
}
