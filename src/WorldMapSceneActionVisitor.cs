/// <summary>
/// On the world map, a click on ground or a town triggers the route dialog's stop button, but only
/// while the UI manager is alive.
/// </summary>
public class WorldMapSceneActionVisitor : BaseActionVisitor
{
	public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.WorldMapSceneHoverVisitor; } }

	public override void Interact(Ground ground)
	{
		if (UIManager.IsAlive)
		{
			UIManager.instance.RouteDialog.OnStopButtonClick();
		}
	}

	public override void Interact(WorldMapTownController worldMapTown)
	{
		if (UIManager.IsAlive)
		{
			UIManager.instance.RouteDialog.OnStopButtonClick();
		}
	}
}
