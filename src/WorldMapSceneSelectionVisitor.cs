/*
 * Handles clicks on the world map. Clicking a town builds or extends a route to it and shows the
 * route dialog. Double-clicking travels to another town or enters the current one. Clicking an NPC
 * node shows its description.
 */
using UnityEngine;

public class WorldMapSceneSelectionVisitor : BaseSelectionVisitor
{
	private float _lastTimeCkicked;

	public override void Reset()
	{
	}

	public override void Select(WorldMapTownController wmTownController)
	{
		WorldMap instance = WorldMap.instance;
		WorldMapNode currentNode = Game.wmNodeManager.CurrentNode;
		// Town clicks are ignored unless the player stands on a real town, and also while the
		// train moves or is entering a town.
		if (currentNode == null || !currentNode.IsRealTown)
		{
			return;
		}
		bool isTrainMoving = instance.IsTrainMoving;
		bool isEnterToTown = WorldMap.IsEnterToTown;
		if (isTrainMoving || isEnterToTown)
		{
			return;
		}
		if (UIHelper.IsDoubleClick(ref _lastTimeCkicked))
		{
			OnDoubleClick(wmTownController);
			return;
		}
		if (Game.player.CurrentNodeId != wmTownController.Model.ParentId)
		{
			WorldMapRoute route = instance.Route;
			// With no route yet, a bidirectional route is computed from the player's node;
			// otherwise the existing route is extended to the clicked town.
			if (route == null || route.RouteNodes.Count == 0)
			{
				WorldMapNode playerNode = Game.wmNodeManager.GetNode(Game.player.CurrentNodeId);
				WorldMapNode townNode = Game.wmNodeManager.GetNode(wmTownController.Model.ParentId);
				Route newRoute = WorldMapHelper.GetRoute(playerNode, townNode, EGraphKind.Bidriectional);
				if (newRoute != null)
				{
					instance.Route = new WorldMapRoute(newRoute, drawPath: true);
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
			// Clicking the current town replaces any route with a zero-length one whose start and
			// destination are the same node.
			Route zeroLengthRoute = new Route();
			zeroLengthRoute.startNodeId = (zeroLengthRoute.destinationNodeId = wmTownController.Model.ParentId);
			instance.Route = new WorldMapRoute(zeroLengthRoute, drawPath: true);
		}
		if (instance.Route != null)
		{
			instance.Route.ShowRoute();
			UIManager.instance.RouteDialog.SetRoute(instance.Route);
			// The route dialog opens only when the route has nodes; otherwise it is kept hidden.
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

	private void OnDoubleClick(WorldMapTownController controller)
	{
		// A double click on another town presses Travel. On the current town it enters directly
		// under the worldMapTest debug flag, otherwise it runs the contraband check first.
		if (controller.Model.ParentId != Game.player.CurrentNodeId)
		{
			UIManager.instance.RouteDialog.OnTravelButtonClick();
		}
		else if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.worldMapTest)
		{
			WorldMap.EnterWorldMapOrTown();
		}
		else
		{
			Contraband.ShowCheckResultsIfAnyBeforeEnterTown(Game.player.CurrentNodeId);
		}
	}

	public override void Select(WorldMapNodeController nodeController)
	{
		// NPC descriptions appear only when the scene currently allows NPC interaction.
		if (BaseGameScene<WorldMapScene>.instance.CanInteractWithNPC)
		{
			Game.wmNpcManager.ShowNpcDescription(nodeController.Model.Id);
		}
	}

	public override void Select(ButtonController button)
	{
		button.Click();
	}
}
