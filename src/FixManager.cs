/// <summary>
/// Manages fix-point entities; its constructor resets the FixPoint model id counter to 0.
/// </summary>
public class FixManager : EntityManager<FixPoint, FixManager, FixPointContext>
{
	public FixManager() 
	{
		TypedModel<FixPointContext, FixPoint>.InitId(0);
	}
}
