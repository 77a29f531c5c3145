/*
 * Serializable world map data: node, harbor, NPC area and NPC lists, each starting empty, plus the
 * way and route matrices.
 */
using System.Collections.Generic;

[System.Serializable]
public class WorldMapContext : BaseContext
{
	public List<WorldMapNodeContext> worldMapNodeList = new List<WorldMapNodeContext>();
    public List<WMHarborContext> wmHarborContextList = new List<WMHarborContext>();

    public List<WMNpcAreaContext> npcAreaContextList = new List<WMNpcAreaContext>();
	public List<WMNpcContext> npcContextList = new List<WMNpcContext>();

	public WorldMapWayMatrix wayMapMatrix;
	public WorldMapRouteMatrix routeMatrix;

	public WorldMapContext()
	{
	}
}
