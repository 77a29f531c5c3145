/// <summary>
/// Reacts to world map clicks: town clicks are ignored while the train moves, and a double click
/// either starts travel through the route dialog or, for the current town, shows contraband check
/// results. A single click on another town builds a route from the player's node to the town's node
/// when there is no route or an empty one, and otherwise hides the route and extends it with
/// ProceedNode. Clicking the current town replaces the route with one that starts and ends there.
/// The route is then shown, and the dialog opens only if it has nodes. Ground clicks do nothing,
/// and node clicks show NPC descriptions when allowed.
/// </summary>
public class WorldMapClickVisitor : BaseClickVisitor
{
	public WorldMapClickVisitor()
	{
	}

	public override void Visit(WorldMapTownController wmTownController)
	{
		WorldMap instance = WorldMap.instance;
		if (instance.IsTrainMoving)
		{
			return;
		}
		if (UIHelper.IsDoubleClick(ref lastTimeCkicked))
		{
			OnDoubleClick(wmTownController);
			return;
		}
		if (Game.player.CurrentNodeId != wmTownController.Model.ParentId)
		{
			WorldMapRoute route = instance.Route;
			if (route == null || route.RouteNodes.Count == 0)
			{
				WorldMapNode node = Game.wmNodeManager.GetNode(Game.player.CurrentNodeId);
				WorldMapNode node2 = Game.wmNodeManager.GetNode(wmTownController.Model.ParentId);
				Route route2 = WorldMapHelper.GetRoute(node, node2, EGraphKind.Bidriectional);
				if (route2 != null)
				{
					instance.Route = new WorldMapRoute(route2, true);
				}
			}
			else
			{
				instance.Route.HideRoute();
				instance.Route.ProceedNode(wmTownController.Model.ParentId);
			}
		}
		else
		{
			if (instance.Route != null)
			{
				instance.Route.HideRoute();
			}
			Route route3 = new Route();
			route3.startNodeId = (route3.destinationNodeId = wmTownController.Model.ParentId);
			instance.Route = new WorldMapRoute(route3, true);
		}
		if (instance.Route != null)
		{
			instance.Route.ShowRoute();
			UIManager.instance.RouteDialog.SetRoute(instance.Route);
			if (instance.Route.RouteNodes.Count > 0)
			{
				UIManager.instance.RouteDialog.Show(true);
				UIManager.instance.RouteDialog.SetHideState(false);
			}
			else
			{
				UIManager.instance.RouteDialog.SetHideState(true);
			}
		}
	}

	public override void Visit(Ground ground)
	{
	}

	private void OnDoubleClick(WorldMapTownController controller)
	{
		if (controller.Model.ParentId != Game.player.CurrentNodeId)
		{
			UIManager.instance.RouteDialog.OnTravelButtonClick();
		}
		else
		{
			Contraband.ShowCheckResultsIfAnyBeforeEnterTown(Game.player.CurrentNodeId);
		}
	}

	public override void Visit(WorldMapNodeController nodeController)
	{
		if (BaseGameScene<WorldMapScene>.instance.CanInteractWithNPC)
		{
			Game.wmNpcManager.ShowNpcDescription(nodeController.Model.Id);
		}
	}
}
