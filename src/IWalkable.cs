/*
 * Node of a walkable graph with an id, positions and neighbours, counted and indexed per graph
 * kind, EGraphKind.Bidriectional by default.
 */
using UnityEngine;

public interface IWalkable : IPositionProvider
{
	int Id { get; }
	Vector3 GetWorldPosition();
	Vector3 GetDummyWorldPosition();
	int GetAdjacentCount(EGraphKind graphKind = EGraphKind.Bidriectional);
	IWalkable GetAdjacent(int i, EGraphKind graphKind = EGraphKind.Bidriectional);
}
