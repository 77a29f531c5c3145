/*
 * Describes one phase of a quest: steps that must all pass, conditions, begin and ending action
 * lists, and the ids of the phases that follow. Runtime state is split between the completed and
 * failed booleans and the EFlags bits. Begin and End each run their action lists at most once,
 * guarded by the Began and Ended bits, until Reset clears them. ApplyDaysDelta counts down the
 * wait of the first unfinished step only, so waits across steps run in sequence. QuestPhaseRef
 * pairs a check list with a phase id.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class QuestPhaseRef
{
	public List<QuestCheck> conditions;
	public int phaseId;
}

[Serializable]
public class QuestPhase
{
	public enum EType
	{
		Consecutive,
		Parallel
	}
	
	[Flags]
	public enum EFlags
	{
		None		= 0,
		/// <summary>
		/// Began and Ended mark one-shot transitions that have run; Failed is only set by End with
		/// success false.
		/// </summary>
		Began		= 1 << 0,
		Ended		= 1 << 1,
		Failed		= 1 << 2,
	}
	
	public QuestPhase.EType type;
	public List<int> nexts = new List<int>();
	public bool autoComplete;
	public bool alwaysShown;
	public bool showDurationIsDeadline;
	
	[HideInInspector]
	public bool completed = false;
	[HideInInspector]
	public bool failed = false;
	
	/// <summary>
	/// IsOverdue turns true only below -0.001, so zero or a tiny negative rounding remainder still
	/// counts as on time.
	/// </summary>
	public float daysLeft = 0;
	public bool successfulDeadline = false;
	
	public QuestCheckList condition;
	public QuestCheckList failCondition;
	public List<QuestAction> beginActions;
	public List<QuestStep> steps;
	public List<QuestActionList> endingActions;
	
	[EnumFlag]
	[HideInInspector]
	public EFlags flags;

	public QuestPhase()
	{
		autoComplete = true;
		condition = new QuestCheckList();
		failCondition = new QuestCheckList();
		beginActions = new List<QuestAction>();
		steps = new List<QuestStep>();
		endingActions = new List<QuestActionList>();
	}
	
	public QuestPhase( QuestPhase other )
	{
		type = other.type;
		autoComplete = other.autoComplete;
		alwaysShown = other.alwaysShown;
		showDurationIsDeadline = other.showDurationIsDeadline;
		
		completed = other.completed;
		failed = other.failed;
		
		daysLeft = other.daysLeft;
		successfulDeadline = other.successfulDeadline;
		
		condition = new QuestCheckList( other.condition );
		failCondition = new QuestCheckList( other.failCondition );
		
		beginActions = new List<QuestAction>( other.beginActions.Count );
		for( int i = 0, count = other.beginActions.Count; i < count; i++ )
			beginActions.Add( new QuestAction( other.beginActions[i] ) );

		steps = new List<QuestStep>( other.steps.Count );
		for( int i = 0, count = other.steps.Count; i < count; i++ )
			steps.Add( new QuestStep( other.steps[i] ) );

		endingActions = new List<QuestActionList>( other.endingActions.Count );
		for( int i = 0, count = other.endingActions.Count; i < count; i++ )
			endingActions.Add( new QuestActionList( other.endingActions[i] ) );

		nexts = new List<int>(other.nexts);
		flags = other.flags;
	}
	
	public bool IsOverdue
	{
		get
		{
			if( daysLeft < -0.001f )
				return true;
				
			return false;
		}
	}
	
	/// <summary>
	/// Returns false once the Failed bit is set or the phase is completed, then requires each
	/// step's IsOk, stopping at the first failing step. A phase with no steps can be completed (0
	/// equals 0).
	/// </summary>
	public bool CanBeCompleted( Quest quest = null )
	{
		if( (flags & EFlags.Failed) != 0 )
			return false;
		if( completed )
			return false;
		
		int complete = 0;
		foreach( QuestStep step in steps )
		{
			bool stepOk = step.IsOk;
			if( stepOk )
				complete++;
			else
				return false;
		}
		
		return (complete == steps.Count);
	}
	
	/// <summary>
	/// Only the first step that is not yet OK is touched; e.g. daysToWait 1.5 with a delta of 2
	/// clamps to 0, and later steps keep their full wait.
	/// </summary>
	public void ApplyDaysDelta( float daysDelta )
	{
		if( (flags & EFlags.Failed) != 0 )
			return;
		if( completed )
			return;
		
		foreach( QuestStep step in steps )
		{
			bool stepOk = step.IsOk;
			if( !stepOk )
			{
				if( step.daysToWait > 0 )
				{
					step.daysToWait -= daysDelta;
					if( step.daysToWait < 0 )
						step.daysToWait = 0;
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Clearing flags to zero lets Begin and End run their action lists again.
	/// </summary>
	public void Reset()
	{
		foreach( QuestStep step in steps )
		{
			step.pointChecked = false;
		}
		
		completed = false;
		failed = false;
		flags = 0;
	}
	
	/// <summary>
	/// Marking every step pointChecked makes each IsOk true regardless of its check; flags are left
	/// untouched.
	/// </summary>
	public void Complete()
	{
		foreach( QuestStep step in steps )
		{
			step.pointChecked = true;
		}
		
		completed = true;
		failed = false;
	}
	
	public void Fail()
	{
		completed = false;
		failed = true;
	}
	
	public void Begin( Quest quest )
	{
		if( (flags & EFlags.Began) != 0 )
			return;
		
		QuestActionList.PerformActionList( beginActions, null, true, quest );
		
		flags |= EFlags.Began;
	}
	
	/// <summary>
	/// A list marked Successful is skipped on failure and one marked Failed is skipped on success;
	/// lists with any other condition run in both cases.
	/// </summary>
	public void End( Quest quest, bool success )
	{
		if( (flags & EFlags.Ended) != 0 )
			return;
		
		foreach( QuestActionList action in endingActions )
		{
			if( (action.condition == QuestActionList.ECondition.Successful && !success)
				|| (action.condition == QuestActionList.ECondition.Failed && success) )
				continue;
				
			QuestActionList.PerformActionList( action.actionList, null, true, quest );
		}
		
		flags |= EFlags.Ended;
		
		// Failure sets both the Failed bit and the failed field; completed is left as it was.
		if( !success )
		{
			flags |= EFlags.Failed;
			failed = true;
		}
	}
}
