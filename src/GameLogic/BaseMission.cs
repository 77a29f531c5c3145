/*
 * Base of the mission tree: each mission holds child missions, each with its own AND/OR logic,
 * runs its own subclass check, and folds the children's results into its own. InitWithContext
 * copies shared data from a MissionContext before the subclass init runs. IsComplete and IsFailed
 * are then called repeatedly, and each recurses through the whole tree, firing callbacks and
 * running the context's quest action lists. One flag shared by both checks lets at most one of the
 * complete or fail action lists run per init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameLogic
{
	public abstract class BaseMission
	{
		/// <summary>
		/// Index-aligned with _missionOrLogic; AddCompositeMission and RemoveMission add and remove
		/// entries in both lists at the same index.
		/// </summary>
		public readonly List<BaseMission> compositeMissions = new List<BaseMission>();
		public readonly List<ECompositeMissionLogic> _missionOrLogic = new List<ECompositeMissionLogic>();

		protected List<QuestAction> completeActions;
		protected List<QuestAction> failActions;

		private	bool _actionsPerformed;

		protected BaseMission(EMissionType missionType)
		{
			MissionType = missionType;
			// A mission starts in progress; subclass checks move it to complete, satisfied or
			// failed.
			this.State = BaseState.Factory.MissionInProgress;
		}

		public int ID { get; private set; }
		public string	Description { get; private set; } // Mission description (game data)

		public OnMissionComplete OnComplete { get; set; }
		public OnMissionFailed OnFailed { get; set; }
		public bool IsCritical { get; private set; }
		public bool ShowInUI { get; private set; }

		public string MissionCaption { get; protected set; }

		public abstract Sprite Icon { get; }

		public BaseState State { get; protected set; }
		public EMissionType MissionType { get; protected set; }

		/// <summary>
		/// Depth-first, pre-order: checks this mission first, then each child in order, and returns
		/// the first match or null.
		/// </summary>
		public BaseMission SubmissionOfType(EMissionType type)
		{
			if(MissionType == type)
			{
				return this;
			}

			foreach(BaseMission child in compositeMissions)
			{
				BaseMission mission = child.SubmissionOfType(type);
				if(mission != null)
				{
					return mission;
				}
			}

			return null;
		}

		public List<BaseMission> SubmissionsOfType(EMissionType type)
		{
			List<BaseMission> typedMissions = new List<BaseMission>();

			if(MissionType == type)
			{
				typedMissions.Add(this);
			}

			foreach(BaseMission child in compositeMissions)
			{
				typedMissions.AddRange(child.SubmissionsOfType(type));
			}

			return typedMissions;
		}

		public void InitWithContext(MissionContext context)
		{
			Description			= context.description;
			IsCritical			= context.isCritical;
			ShowInUI = context.showInUI;
			ID = context.missionID;
			completeActions		= context.completeActions;
			failActions			= context.failActions;

			// Reset here so that a re-initialized mission can run an action list again.
			_actionsPerformed	= false;

			InitWithContextInternal(context);
		}

		protected abstract void InitWithContextInternal(MissionContext context);

		public void AddCompositeMission(BaseMission mission, ECompositeMissionLogic logic, OnMissionComplete onComplete = null, OnMissionFailed onFailed = null)
		{
			if(onComplete != null)
			{
				mission.OnComplete += onComplete;
			}

			if(onFailed != null)
			{
				mission.OnFailed += onFailed;
			}

			compositeMissions.Add(mission);
			_missionOrLogic.Add(logic);
		}

		/// <summary>
		/// Each descendant of the given mission is looked up in this mission's own list, not in the
		/// list it came from, and only the ones found there are removed; the mission itself is
		/// removed last, together with its logic entry.
		/// </summary>
		public void RemoveMission(BaseMission mission)
		{
			if(mission != null)
			{
				for(int i = 0; i < mission.compositeMissions.Count; i++)
				{
					BaseMission child = mission.compositeMissions[i];
					RemoveMission(child);
				}

				int idx = compositeMissions.IndexOf(mission);
				if(idx >= 0)
				{
					compositeMissions.RemoveAt(idx);
					_missionOrLogic.RemoveAt(idx);
				}
			}
		}

		/// <summary>
		/// With parentCriticalComplete true, the mission fires OnComplete and reports true without
		/// checking its children or running its actions.
		/// </summary>
		public bool IsComplete(bool parentCriticalComplete = false)
		{
			bool result = IsCompleteInternal();

			if(parentCriticalComplete)
			{
				if (OnComplete != null)
				{
					OnComplete();
				}

				return true;
			}

			// A critical mission whose own check passes forces every child to report complete.
			parentCriticalComplete = result && IsCritical;

			// Left-to-right fold with non-short-circuit operators, so every child is checked on
			// each call. For example, an own result of false, then an OR child that is true gives
			// true, then an AND child that is false gives false.
			for(int i = 0; i < compositeMissions.Count; i++)
			{
				if(_missionOrLogic[i] == ECompositeMissionLogic.OR)
				{
					result |= compositeMissions[i].IsComplete(parentCriticalComplete);
				}
				else
				{
					result &= compositeMissions[i].IsComplete(parentCriticalComplete);
				}
			}

			// Fires on every call that returns true, not only the first.
			if(result && OnComplete != null)
			{
				OnComplete();
			}

			// The flag is shared with IsFailed, so whichever action list runs first blocks the
			// other.
			if(result && !_actionsPerformed)
			{
				_actionsPerformed = true;
				if (completeActions != null)
				{
					QuestActionList.PerformActionList(completeActions, null, true, null);
				}
			}

			return result;
		}

		public bool IsFailed(bool checkCritical = false)
		{
			bool result = IsFailedInternal();
			if (result)
			{
				// Overwrites any caption set by the completion check.
				MissionCaption = "FAILED".Localize(ELCategory.GameLogic);
			}

			// Any failed child fails this mission, whatever its AND/OR logic.
			for(int i = 0; i < compositeMissions.Count; i++)
			{
				result |= compositeMissions[i].IsFailed(checkCritical);
			}

			if(result && OnFailed != null)
			{
				OnFailed();
			}

			if(result && !_actionsPerformed)
			{
				_actionsPerformed = true;
				if (failActions != null)
				{
					QuestActionList.PerformActionList(failActions, null, true, null);
				}
			}

			// With checkCritical, only a failed critical mission reports true, although the
			// callbacks and actions above have already run.
			return checkCritical ? result && IsCritical : result;
		}

		protected abstract bool IsCompleteInternal();
		protected abstract bool IsFailedInternal();
	}
}
