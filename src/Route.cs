/*
 * Serializable path between two nodes: an ordered list of node ids plus its length. Routes can be
 * copied, reversed or joined end to end, and start, destination and distance are updated together
 * each time.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class Route
{
	public int startNodeId;
	public int destinationNodeId;
	public float distance;
	public List<int> nodes;
	public Route()
	{
		this.nodes = new List<int>();
	}
	public Route(Route reference)
	{
		this.startNodeId = reference.startNodeId;
		this.destinationNodeId = reference.destinationNodeId;
		this.distance = reference.distance;
		this.nodes = new List<int>(reference.nodes);
	}
	/// <summary>
	/// Keeps the given list itself rather than a copy, and leaves distance at zero.
	/// </summary>
	public Route(int from, int to, List<int> nodeList)
	{
		this.startNodeId = from;
		this.destinationNodeId = to;
		this.nodes = nodeList;
	}
	public bool IsContainNode(int nodeId)
	{
		return this.nodes.FindIndex((int id) => id == nodeId) != -1;
	}
	/// <summary>
	/// List.Remove drops only the first matching id, so a route [4, 7, 9] from 4 to 9 yields [7].
	/// </summary>
	public List<int> GetSimpleNodeList()
	{
		List<int> simpleNodes = new List<int>(this.nodes);
		simpleNodes.Remove(this.startNodeId);
		simpleNodes.Remove(this.destinationNodeId);
		return simpleNodes;
	}
	/// <summary>
	/// Only the direction flips; distance stays as it was.
	/// </summary>
	public void Reverse()
	{
		int oldStartNodeId = this.startNodeId;
		this.startNodeId = this.destinationNodeId;
		this.destinationNodeId = oldStartNodeId;
		this.nodes.Reverse();
	}
	/// <summary>
	/// Node lists are concatenated unchanged, the distances are summed and the new end comes from
	/// the appended route.
	/// </summary>
	public void PushToTail(Route route)
	{
		this.nodes.AddRange(route.nodes);
		this.distance += route.distance;
		this.destinationNodeId = route.destinationNodeId;
	}
	public void PushToHead(Route route)
	{
		this.nodes.InsertRange(0, route.nodes);
		this.distance += route.distance;
		this.startNodeId = route.startNodeId;
	}
}
