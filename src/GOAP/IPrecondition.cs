/*
 * Precondition of an action, with a kind, the next action it leads to, a settable debug name and
 * Release.
 */
namespace GOAP
{
	public interface IPrecondition
	{
		string DebugName { get; set; }
		IAction NextAction { get; }
		void Release();
		EPreconditionKind Kind { get; }
	}
}
