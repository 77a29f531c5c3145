/*
 * Manages one world-map area that hosts at most one WMNpc at a time, switching between Sleep and
 * Active. Init copies a WMNpcAreaContext, rolls the area's organization from weighted quotas,
 * collects the world-map nodes inside its rotated ellipse and takes the first as its node. Update
 * wakes a sleeping area once wakeUpDate is reached by asking the manager for a free NPC. It puts
 * the area back to sleep when the NPC's life ends or it finishes outside an action. It also sleeps
 * when an aggressive area has no battle scene. Sleep schedules the next wake date, tears the NPC
 * down and marks the node dirty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class WMNpcArea
{
	/// <summary>
	/// -1 until ChangeLocation takes the first selected node.
	/// </summary>
	public int takedNodeId;

	public string name;

	// From the vanilla
	public float rechargeTimeRate;
	public float rechargeTimeSpreadRate;

	public EGameContentFlags contentFlag;
	[JsonIgnore]
    public Vector2 ellipseAxles = new Vector2(3f, 5f);
	[JsonIgnore]
    public Vector3 position;
	[JsonIgnore]
    public Quaternion rotation;
	public WMNpc wmNpc;
	public TimeSpan rechargeTime;
	public TimeSpan rechargeTimeRnd;
	public DateTime wakeUpDate;
	public List<OrganizationQuota> organizationQuotas;

	[JsonProperty]
	private OrganizationRef _currentOrg;
	/// <summary>
	/// While an NPC is present its organization takes precedence over the stored value.
	/// </summary>
	public OrganizationRef CurrentFraction
	{
		get
		{
			if (wmNpc != null) { return wmNpc.organization; }
			return _currentOrg;
		}
		set { _currentOrg = value; }
	}

	public ENpcAreaState state;

	public int offsetPlayerLevelForFight;
	public ENpcAreaLandscape landscapeType;
	public List<AggressiveRateDatePair> aggressiveRateList;
	public EAreaAggressiveType aggressiveType;

	#region My

	public enum ENpcAreaState
	{
		Active,
		Sleep,
		NotUsed,
	}

	#region EditMode
	bool _showActionScenes;
	bool _showTimeParams;
	#endregion

	public bool IsSleep { get { return state == ENpcAreaState.Sleep; } }

	public bool IsEmpty { get { return wmNpc == null; } }

	/// <summary>
	/// The NPC's own flag takes precedence; an empty area falls back to the rolled aggressiveType.
	/// </summary>
	public bool IsAggressive
	{
		get
		{
			if (wmNpc != null) { return wmNpc.IsAggressive; }
			return aggressiveType == EAreaAggressiveType.Aggressive;
		}
	}

	[NonSerialized]
	Vector3[] _ellipsePointArray;
	[NonSerialized]
	Color _color;

	[NonSerialized]
	bool _isInit;
	[NonSerialized]
	Vector3[] _linePoints;
	
	public const int EllipseResolution = 50;
	const int _lineThick = 8;

	public WMNpcArea()
	{
		takedNodeId = -1;
		organizationQuotas = new List<OrganizationQuota>();
		_currentOrg = new OrganizationRef();
	}

	/// <summary>
	/// Leaves the area asleep with wakeUpDate at the timeline start, so it can wake on the first
	/// Update after that date. FillNodeList must run before ChangeLocation, which reads the list it
	/// fills. organizationQuotas shares the context's list instance.
	/// </summary>
	public void Init(WMNpcAreaContext context)
	{
		contentFlag = context.contentFlag;

		position = context.position;
		rotation = context.rotation;
		ellipseAxles = context.ellipseAxles;
		name = context.name;

		rechargeTime = context.rechargeTime.SystemTimeSpan;
		rechargeTimeRnd = context.rechargeTimeRnd.SystemTimeSpan;

		organizationQuotas = context.organizationQuotas;

		CurrentFraction = _getOrgByQuotas();

		wakeUpDate = GameTimeLine.startDate;

		rechargeTimeRate = context.rechargeTimeRate;
		rechargeTimeSpreadRate = context.rechargeTimeSpreadRate;

		offsetPlayerLevelForFight = context.offsetPlayerLevelForFight;

		landscapeType = context.landscapeType;

		if (context.aggressiveRateList != null)
		{
			aggressiveRateList = new List<AggressiveRateDatePair>();
			foreach (var pair in context.aggressiveRateList)
			{
				aggressiveRateList.Add(pair);
			}
			if (aggressiveRateList.Count > 0)
			{
				// Sorted by ascending date so UpdateAggressiveType can stop at the first entry not
				// yet reached.
				aggressiveRateList.Sort((AggressiveRateDatePair x, AggressiveRateDatePair y) =>
				{
					return x < y ? -1 : x > y ? 1 : 0;
				});
			}
		}

		state = ENpcAreaState.Sleep;
		
		FillNodeList();
		ChangeLocation();
	}

	/// <summary>
	/// Takes the rate of the latest entry dated before now, or 0.5 if none is, and raises it by the
	/// difficulty factor before rolling. Example: rate 0.4 with a difficulty value of 0.5 gives
	/// 0.6.
	/// </summary>
	public void UpdateAggressiveType()
	{
		if (aggressiveRateList == null || aggressiveRateList.Count == 0)
		{
			aggressiveType = EAreaAggressiveType.NotAggressive;
			return;
		}
		float aggressiveRate = 0.5f;
		foreach (var pair in aggressiveRateList)
		{
			if (pair.date.SystemDateTime < Game.timeLine.Date)
				aggressiveRate = pair.rate;
			else break;
		}
		aggressiveRate += aggressiveRate * Game.player.DifficultyValue(EHardcoreOptions.NPCAggressionLevel);
		aggressiveType = (Game.random.Value < aggressiveRate) ?
			EAreaAggressiveType.Aggressive : EAreaAggressiveType.NotAggressive;
	}

	public string StateToString()
	{
		if (state != ENpcAreaState.Sleep)
		{
			return state.ToString();
		}
		else 
		{
			// Remaining time is shown as whole days.
			return state + " " + (wakeUpDate - Game.timeLine.Date).Days + " day(s)";
		}
	}

	/// <summary>
	/// Weighted pick that subtracts each quota's share of the total from a random value and takes
	/// the first organization where it drops to zero or below. Example: quotas 1 and 3 with random
	/// 0.5 give 0.25, then -0.5, so the second wins. A new empty OrganizationRef is returned when
	/// nothing is picked, as with an empty list.
	/// </summary>
	OrganizationRef _getOrgByQuotas()
	{
		float pSum = 0f;
		organizationQuotas.ForEach(x => pSum += x.quota);

		float rnd = Game.random.Value;
		OrganizationRef org = null;
		foreach (var q in organizationQuotas)
		{
			rnd -= q.quota / pSum;
			if (rnd <= 0)
			{
				org = q.org;
				break;
			}
		}
		return org ?? new OrganizationRef();
	}

	public void Update(WMNpcManager wmNpcManager)
	{
		if (state == ENpcAreaState.NotUsed)
			return;

		if (!Game.featureManager.FeatureValue(new AreaWhatKey(name)))
			return;

		if (state == ENpcAreaState.Sleep)
		{
			if (IsTimeWakeUp())
			{
				bool result = WakeUp(wmNpcManager);
				if (!result) { return; }
			}
			else { return; }
		}
		if (IsEmpty) { return; }

		if (wmNpc.finishDate <= Game.timeLine.Date)
		{
			Sleep();
			return;
		}
		// A finished NPC is kept while an action is in progress.
		if (wmNpc.IsFinished && !Game.IsAction)
		{
			Sleep();
			return;
		}

		wmNpc.Update();

		bool hasBattle = wmNpc.HasBattleOldVersion() ||
						 wmNpc.HasBattleObstacle() ||
						 wmNpc.HasBattleChase();

		// An aggressive area needs at least one battle scene to stay active.
		if (IsAggressive && !hasBattle)
		{
			Sleep();
			return;
		}
	}

	/// <summary>
	/// Uses the same schedule as Sleep but counts from the timeline start and only drops the NPC
	/// reference without tearing it down.
	/// </summary>
	public void InitialSleep()
	{
		state = ENpcAreaState.Sleep;

		var modifiersContext = SpecialModifiers.Context;
		TimeSpan baseTime = modifiersContext.baseWMNPCAreaRechargeTime.SystemTimeSpan;
		TimeSpan spreadTime = modifiersContext.baseWMNPCAreaRechargeTimeSpread.SystemTimeSpan;

		// The rates scale the shared base times; for example, a rate of 2 doubles the base
		// recharge time.
		baseTime = new TimeSpan((long)(baseTime.Ticks * rechargeTimeRate));
		spreadTime = new TimeSpan((long)(spreadTime.Ticks * rechargeTimeSpreadRate));

		TimeSpan rechargeTimeSpan = MathHelper.GetTimeSpanWithSpread(baseTime, spreadTime);
		wakeUpDate = GameTimeLine.startDate.Add(rechargeTimeSpan);
		wakeUpDate = wakeUpDate.Set0h0m0s0ms();

		wmNpc = null;
	}

	public void Sleep()
	{
		state = ENpcAreaState.Sleep;

		var modifiersContext = SpecialModifiers.Context;
		TimeSpan baseTime = modifiersContext.baseWMNPCAreaRechargeTime.SystemTimeSpan;
		TimeSpan spreadTime = modifiersContext.baseWMNPCAreaRechargeTimeSpread.SystemTimeSpan;

		baseTime = new TimeSpan((long)(baseTime.Ticks * rechargeTimeRate));
		spreadTime = new TimeSpan((long)(spreadTime.Ticks * rechargeTimeSpreadRate));

		TimeSpan rechargeTimeSpan = MathHelper.GetTimeSpanWithSpread(baseTime, spreadTime);
		wakeUpDate = Game.timeLine.Date.Add(rechargeTimeSpan);
		wakeUpDate = wakeUpDate.Set0h0m0s0ms();

		if (wmNpc == null) { return; }

		// Moves the player off this node first when they are standing at its station.
		if (Game.IsStation && Game.player.CurrentNodeId == takedNodeId)
		{
			WorldMap.EnterWorldMapOrTown();
		}

		wmNpc.ClearNpcTown(takedNodeId);
		// Non-reusable NPCs are removed from the manager before being destroyed.
		if (!wmNpc.IsReusable)
		{
			Game.wmNpcManager.RemoveNpc(wmNpc);
		}
		wmNpc.Destroy();
		wmNpc = null;
		UpdateNodeView();
	}

	public bool IsTimeWakeUp()
	{
		return wakeUpDate <= Game.timeLine.Date;
	}

	/// <summary>
	/// Re-rolls the organization, then, when no NPC is given, asks the manager for a free one,
	/// first with the last argument true and then false. Returns false without changing state when
	/// none is found. A non-zero duration overrides finishDate with that many days and disables
	/// level-driven updates.
	/// </summary>
	public bool WakeUp(
		WMNpcManager wmNpcManager,
		WMNpc newNpc = null,
		WMNpcContext newNpcContext = null,
		float duration = 0.0f)
	{
		if (!IsEmpty)
		{
			Debug.LogError("Can't wake-up living area");
		}

		CurrentFraction = _getOrgByQuotas();

		var context = newNpcContext;
		if (newNpc == null)
		{
			newNpc = wmNpcManager.GetFreeNpcByOrganization(CurrentFraction, ref context, this, true);
			if (newNpc == null)
				newNpc = wmNpcManager.GetFreeNpcByOrganization(CurrentFraction, ref context, this, false);
		}
		if (newNpc == null) { return false; }

		wmNpc = newNpc;

		state = ENpcAreaState.Active;
		wmNpc.TakePlaceInArea(takedNodeId, context);

		if (MathHelper.IsNotZero(duration))
		{
			wmNpc.finishDate = Game.timeLine.Date + TimeSpan.FromDays(duration);
			wmNpc.DisableUpdateByGameLevel = true;
		}

		UpdateNodeView();
		return true;
	}

	public List<int> selectedNodeList = new List<int>();

	public void ChangeLocation()
	{
		if (selectedNodeList.Count == 0)
		{
			return;
		}
		takedNodeId = selectedNodeList[0];
	}

	public void UpdateNodeView()
	{
		WorldMapNode node = Game.wmNodeManager.GetNode(takedNodeId);
		if (node == null) { return; }
		node.IsDirty = true;
	}

	/// <summary>
	/// The copy gets its own selectedNodeList, while the other reference fields such as wmNpc and
	/// organizationQuotas stay shared with the original.
	/// </summary>
	public WMNpcArea GetCopy()
	{
		WMNpcArea ret = (WMNpcArea)this.MemberwiseClone();
		ret._currentOrg = _currentOrg ?? new OrganizationRef();
		ret.selectedNodeList = new List<int>();
		selectedNodeList.ForEach(x => ret.selectedNodeList.Add(x));
		return ret;
	}

	/// <summary>
	/// Appends the ids of nodes inside the ellipse rotated by the area's yaw; the list is not
	/// cleared first.
	/// </summary>
	public void FillNodeList()
	{
		var contextList = WorldMap.NodeContextList;
		int cnt = contextList.Count;
		for (int i = 0; i < cnt; i++)
		{
			WorldMapNodeContext wmNodeContext = contextList[i];

			if (
				!MathHelper.CheckEntryToEllipse(
					ellipseAxles,
					position,
					rotation.eulerAngles.y,
					wmNodeContext.position))
			{
				continue;
			}

			selectedNodeList.Add(wmNodeContext.id);
		}
	}

	/// <summary>
	/// Built from the start and destination of the route that contains the area's node.
	/// </summary>
	public SpanRef Span
	{
		get
		{
			var span = new SpanRef();
			var route = WorldMap.RouteMatrix.GetRouteContainNode(takedNodeId);
			span.First = route.startNodeId;
			span.Second = route.destinationNodeId;
			return span;
		}
	}

	#endregion
}
