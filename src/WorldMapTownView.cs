/*
 * Presents one world-map town: collider, flag, name caption, building and history icon panels,
 * tooltip, smoke and queued town effects. InitView builds these pieces and marks the model dirty;
 * Start then moves the object under the scene's town root. Update runs every frame and feeds the
 * town's screen position to the history panel and the effect queue. Only while the model is dirty
 * does it refresh caption colour, smoke and tooltip text, and it clears the dirty flag at the end
 * of the frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Text;

public class WorldMapTownView : BaseView<WorldMapTown, WorldMapTownContext>
{
	private TownNameCaption _townNameCaption;

#region NUPanelTownBuildingIcons

	private NUPanelTownBuildingIcons _panelTownBuildingIcons;

#endregion

#region NUPanelHistoryEventsIcons

	private NUPanelHistoryEventsIcons _panelHistoryEventsIcons;

#endregion

	private readonly Queue<NUTownEffect> _townEffecQueue = new Queue<NUTownEffect>();
	private NUTownEffect _activeTownEffect;

	private TownSmokeEffect _townSmoke;

	private NUToolTip _toolTip;

	public void Start()
	{
		// Parenting with worldPositionStays false keeps the local position, rotation and scale set
		// in InitView, now relative to the town root; the old parent object is then destroyed.
		GameObject reserveTown = transform.parent.gameObject;
		{
			transform.SetParent(BaseGameScene<WorldMapScene>.instance.townObjectRootTr, false);
			Destroy(reserveTown); // no needed any more
		}
	}

	public override void InitView(WorldMapTown town, WorldMapTownContext context)
	{
		base.InitView(town, context);
		transform.localPosition = Model.Position;
		transform.eulerAngles = Model.EulerAngle;
		transform.localScale = Model.LocalScale;
		name = Model.Name;

		// A node view on the same object would also drive the transform from its own model in
		// Update, so it is removed.
		var wmNodeView = gameObject.GetComponent<WorldMapNodeView>();
		if (wmNodeView != null)
			Destroy(wmNodeView);

		var boxCollider = gameObject.GetComponent<BoxCollider>();
		// A collider is added only when none exists: a flat slab 0.2 high, covering the mesh
		// bounds horizontally and centred at y -0.05.
		if (boxCollider == null)
		{
			boxCollider = gameObject.AddComponent<BoxCollider>();
			var boundBox = new BoundBox(transform.gameObject);
			var center = boundBox.bounds.center;
			center.y = -0.05f;
			boxCollider.center = center;
			boxCollider.size = new Vector3(boundBox.bounds.size.x, 0.2f, boundBox.bounds.size.z);
		}

		// ArrowPos is the collider centre offset from the town position, then rotated around that
		// position by the town's euler angles.
		Model.ArrowPos = Model.Position + boxCollider.center;
		Model.ArrowPos = Model.ArrowPos.RotatePointAroundPivot(Model.Position, transform.eulerAngles);

		gameObject.AddComponent<Highlighting>();

		// The caption exists only if a child named cityname has a MeshRenderer; otherwise caption
		// updates are skipped.
		var townNameGo = transform.Find("cityname");
		if (townNameGo != null)
		{
			var renderer = townNameGo.GetComponent<MeshRenderer>();
			if (renderer != null)
				_townNameCaption = new TownNameCaption(renderer.material);
		}

		CreateFlag(Model);

		_panelTownBuildingIcons = new NUPanelTownBuildingIcons(town, context);
		_panelHistoryEventsIcons = new NUPanelHistoryEventsIcons(town);

		_toolTip = gameObject.AddComponent<NUToolTip>();
		_toolTip.text = Model.Name;

		// The first Update then builds the caption colour, smoke state and tooltip text.
		Model.IsDirty = true;
	}

	private void CreateFlag(WorldMapTown town)
	{
		GameObject flagPrefab = Instantiate(SpecialModifiersGUI.Context.PrefWMTownFlag);
		flagPrefab.transform.SetParent(transform, false);
		flagPrefab.transform.eulerAngles = MathHelper.Vec3One;
		flagPrefab.transform.transform.position = Model.FlagPos;
		flagPrefab.transform.localScale = Vector3.one * 0.7f;
		flagPrefab.name = "Flag";

		var anim = flagPrefab.GetComponentInChildren<Animator>();
		// Starting the Idle clip at a random normalized time between 0 and 1 keeps flags from
		// animating in step.
		if (anim != null)
			anim.Play("Idle", 0, UnityEngine.Random.Range(0f, 1f));

		var cityHall = flagPrefab.AddComponent<CityHallFlag>();
		cityHall.SetTown(town);
	}

	public void Update()
	{
		if (Model == null) return;

		// The screen position is computed once per frame and shared by the history panel and the
		// effects.
		var screenPos = Camera.main.WorldToScreenPoint(transform.position);

		if (_panelTownBuildingIcons != null)
			_panelTownBuildingIcons.Update();
		if (_panelHistoryEventsIcons != null)
			_panelHistoryEventsIcons.Update(screenPos);

		CheckTownEffect(screenPos);

		if (Model.IsDirty)
		{
			if (_townNameCaption != null)
				_townNameCaption.Update(Model.CaptionState, Model.ParentId);

			// Smoke is created once when a fire appears and is stopped, not cleared, when fires
			// end; ClearTownSmoke discards it.
			if (IsFirePresent())
			{
				if (_townSmoke == null)
					_townSmoke = new TownSmokeEffect(this);
			}
			else if (_townSmoke != null)
				_townSmoke.Stop();

			UpdateToolTip();
		}

		// Smoke keeps updating on real time even after Stop.
		if (_townSmoke != null)
			_townSmoke.Update(Game.RealDeltaTime);

		// The flag is cleared here, so dirty changes are handled at most once per frame.
		Model.IsDirty = false;
	}

	/// <summary>
	/// Tooltip lines come in this order: name, government head, attitude, buildings for visited
	/// towns, wanted people, contraband, depot info.
	/// </summary>
	private void UpdateToolTip()
	{
		StringBuilder builder = new StringBuilder();

		var gov = Model.government;

		builder.Append(Model.Name.Localize(ELCategory.Name).ToUpper().SetColor(UIHelper.ClrHighlight));

		if (!Model.IsVisited)
		{
			var str = " (" + "Not visited".Localize() + ")";
			builder.Append(str.SetColor("#7D7D7D"));
		}

		builder.Append(Environment.NewLine);

		builder.Append("Government".Localize());
		builder.Append(": ");
		builder.Append(gov.Org.Head.LocalizedName);
		builder.Append(Environment.NewLine);

		var attitude = gov.Attitude();
		builder.Append("Attitude".Localize());
		builder.Append(": ");
		// Attitude is shown as a signed percentage, e.g. 0.25 becomes 25 with its sign, followed
		// by a coloured word from AttitudeToText.
		builder.Append(UIHelper.NumberWithSignToString(attitude * 100f).SetColor(UIHelper.ClrHighlight));

		builder.Append(" (");
		builder.Append(UIHelper.AttitudeToText(attitude, UIHelper.clrNegativeDarkBG, default(Color), UIHelper.clrPositiveDarkBG, false));
		builder.Append(")");

		if (Model.IsVisited)
		{
			var buildingsStr = UIHelper.TownBuildingToString(Model.Buildings);
			if (!string.IsNullOrEmpty(buildingsStr))
			{
				builder.Append(Environment.NewLine);
				builder.Append(buildingsStr);
			}
        }

        var wantedStr = Contraband.WantedPersonNames(gov);
		if (!string.IsNullOrEmpty(wantedStr))
		{
			builder.Append(Environment.NewLine);
			builder.Append("Wanted".Localize());
			builder.Append(": ");
			builder.Append(wantedStr.SetColor(UIHelper.clrNegativeDarkBG));
		}

		// Contraband shows for visited towns, or for any town unless the NoTradingClues hardcore
		// option is set.
		bool showContraband = Model.IsVisited || !Game.player.DifficultyFlags.IsSet(EHardcoreOptions.NoTradingClues);

		if (showContraband)
		{
			var contraband = Model.Economy.ContrabandGoods;
			if (contraband.Count > 0)
			{
				builder.Append(Environment.NewLine);
				builder.Append("Contraband".Localize());
				builder.Append(": ");
				for (int i = 0, count = contraband.Count; i < count; i++)
				{
					var item = contraband[i];
					builder.Append(item.ToString().Localize().SetColor(UIHelper.clrNegativeDarkBG));
					if (i < count - 1)
						builder.Append(", ");
				}
			}
		}

		// Depot info needs NoTradingClues unset; with a subscription it lists the dealers'
		// carriages, otherwise it shows a No Subscription notice.
		var showDepoInfo = !Game.player.DifficultyFlags.IsSet(EHardcoreOptions.NoTradingClues);
		var showSubscriptionDealersInfo = Model.Economy.HasSubscription && showDepoInfo;
		if (showSubscriptionDealersInfo)
		{
			var depoInfo = Model.Depo.MarketCarriageData;
			if (depoInfo.Count > 0)
			{
				builder.Append(Environment.NewLine);
				string locoStr = string.Empty;
				string carStr = string.Empty;
				for (int i = 0, count = depoInfo.Count; i < count; i++)
				{
					var item = depoInfo[i];
					var ctype = item.Context.carriageType;
					// Locomotives and other carriages go into separate indented lists, one name
					// per line; tenders are left out.
					if (ctype == ECarriageType.Locomotive)
					{
						if (!string.IsNullOrEmpty(locoStr))
							locoStr += UIHelper.newLine;

						locoStr += "    " + item.Context.name.Localize(ELCategory.Carriage).SetColor(UIHelper.ClrHighlight);
					}

					else if (item.Context.carriageType != ECarriageType.Tender)
					{
						if (!string.IsNullOrEmpty(carStr))
							carStr += UIHelper.newLine;

						carStr += "    " + item.Context.name.Localize(ELCategory.Carriage).SetColor(UIHelper.ClrHighlight);
					}
				}

				if (!string.IsNullOrEmpty(locoStr))
				{
					builder.Append(UIHelper.newLine + "Depot Locomotives".Localize(ELCategory.DLC1));
					builder.Append(":" + UIHelper.newLine);
					builder.Append(locoStr);
				}

				if (!string.IsNullOrEmpty(carStr))
				{
					builder.Append(UIHelper.newLine + "Depot Carriages".Localize(ELCategory.DLC1));
					builder.Append(":" + UIHelper.newLine);
					builder.Append(carStr);
				}
			}
		}
		else if(showDepoInfo)
		{
			builder.Append(UIHelper.newLine);
			builder.Append(UIHelper.newLine + "Depot Info".Localize(ELCategory.DLC1));
			builder.Append(":" + UIHelper.newLine);
			builder.Append("No Subscription".Localize(ELCategory.DLC1).SetColor(UIHelper.ClrHighlight));
		}

		_toolTip.setPointAtEndOfString = false;
		_toolTip.text = builder.ToString();
	}

	private bool IsFirePresent()
	{
		// Unknown event ids are skipped; the first Fire event found returns true.
		foreach (var historyId in Model.historyEventList)
		{
			var historyEvent = Game.historyEventManager.GetHistoryEventByGuid(historyId);
			if (historyEvent == null)
				continue;
			else if (historyEvent.Type == EHistoryEventType.Fire)
				return true;
		}

		return false;
	}

	private void CheckTownEffect(Vector3 townPos)
	{
		// add new  town effects
		if (Model.TownEffectList != null && Model.TownEffectList.Count > 0)
		{
			// New effects move from the model into the local queue and the model list is cleared,
			// so each effect is queued once.
			Model.TownEffectList.ForEach(x => _townEffecQueue.Enqueue(x));
			Model.TownEffectList.Clear();
		}

		if (_activeTownEffect != null)
		{
			// Update returning true means the effect has finished; its view is removed and the
			// slot is freed.
			if (_activeTownEffect.Update(townPos))
			{
				_activeTownEffect.DeleteView();
				_activeTownEffect = null;
			}
		}

		// get new effect
		if (_activeTownEffect == null && _townEffecQueue.Count > 0)
		{
			// One effect plays at a time in arrival order; the next one starts in the same frame
			// the previous one ends.
			_activeTownEffect = _townEffecQueue.Dequeue();
			_activeTownEffect.CreateView(UIManager.instance.NUBalloonRoot.transform, townPos);
		}
	}

	public override void Destroy()
	{
		if (_panelTownBuildingIcons != null)
			_panelTownBuildingIcons.Destroy();

		if (_panelHistoryEventsIcons != null)
			_panelHistoryEventsIcons.Destroy();

		// OnDestroyView runs on every call; only the UI teardown and the GameObject destruction
		// are guarded by _isDestroyed.
		OnDestroyView();

		if (!_isDestroyed)
		{
			_isDestroyed = true;
			OnDestroyUIInternal();

			if (gameObject != null)
				Destroy(gameObject);
		}
	}

	public void ClearTownSmoke()
	{
		// Requires existing smoke; afterwards, a dirty Update with a fire still present creates a
		// fresh one.
		_townSmoke.Clear();
		_townSmoke = null;
	}

	#region Nested

	/// <summary>
	/// Colours the town name material by caption state, skipping work when the state has not
	/// changed.
	/// </summary>
	private class TownNameCaption
	{
		private readonly Material _material;
		private ECaptionState _cacheState;

		public TownNameCaption(Material material)
		{
			_material = material;
		}

		public void Update(ECaptionState state, int parentId)
		{
			if (_cacheState == state || _material == null)
				return;

			_cacheState = state;

			switch (state)
			{
				case ECaptionState.PlayerPresent:
					_material.color = UIHelper.clrTownWithPlayer;
					break;
				case ECaptionState.WayEnable:
					_material.color = UIHelper.clrTownWayEnable;
					break;
				case ECaptionState.WayDisable:
					_material.color = UIHelper.clrTownWayDisable;
					break;
				case ECaptionState.NoWay:
					_material.color = UIHelper.clrTownNoWay;
					break;
			}

			// A real-town parent node without a station scene overrides the colour with NoWay and
			// caches NoWay, so a later NoWay state is skipped as unchanged.
			var node = Game.wmNodeManager.GetNode(parentId);
			if (node != null && node.IsRealTown)
			{
				var hasScene = node.Town.HasStationScene();
				if (!hasScene)
				{
					_cacheState = ECaptionState.NoWay;
					_material.color = UIHelper.clrTownNoWay;
				}
			}
		}
	}

	#endregion
}
