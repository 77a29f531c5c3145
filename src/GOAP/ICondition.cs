/*
 * Condition held by an action, reporting whether it is satisfied and whether it is critical, with
 * Release.
 */
namespace GOAP
{
	public interface ICondition
	{
		bool IsCritical { get; }
		bool IsSatisfied { get; }
		void Release();
	}

}
