/// <summary>
/// Component holding a TacticalPointContext through BaseHolder, with no members of its own.
/// </summary>
public class TacticalPointContextHolder : BaseHolder<TacticalPointContext>
{
	#region Distanced






	#endregion
}
