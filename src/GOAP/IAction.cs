/*
 * Contract for an action run for a Character. Run steps it by a time delta. It holds conditions,
 * which IsCancelled checks, and a queue of preconditions, each able to name a next action. Cancel
 * and CancelParent trigger cancellation, reported through OnActionCancel and the settable
 * OnParentActionCancel. The debug delegates at the end carry additions, cancels, preconditions and
 * per-step updates.
 */
using UnityEngine;

namespace GOAP
{
	public delegate void OnActionCompleteDelegate(Character character);
	public interface IAction
	{
		Character Character { get; }
		OnActionCompleteDelegate OnActionCancel { get; }
		OnActionCompleteDelegate OnParentActionCancel { get; set; }
		IAction PreconditionAction { get; }
		EPreconditionKind SpawnedBy { get; set; }
		int PreconditionsCount { get; }
		int Id { get; }

		float Run(float dt);
		bool IsCancelled(bool onlyCritical = false);
		void AddCondition(ICondition condition);
		void EnqueuePrecondition(IPrecondition precondition);
		IPrecondition GetPrecondition(int i);
		ICondition[] Conditions { get; }
		IPrecondition[] Preconditions { get; }
		/// <summary>
		/// Returns whether a precondition of the kind is queued and gives its position through
		/// index.
		/// </summary>
		bool IsPrecondtionOfKindPresent(EPreconditionKind kind, out int index);
		void Cancel();
		void CancelParent();
		string DebugContextInformation();

        bool UpdatePath();
		void Release();
	}

	public delegate void OnActionAddedDebugDelegate(IAction action);
	public delegate void OnActionCancelDebugDelegate(Character character, ICondition condition, IAction action);
	public delegate void OnActionPrecondtionDebugDelegate(IPrecondition precondition, Character character, IAction action);

	public delegate void OnActionDtDebugDelegate(float dt, Character character, IAction action);
	public delegate void OnActionCommonDebugDelegate(Character character, IAction action);
}
