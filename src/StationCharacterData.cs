/*
 * Pairs a character GameObject with its grid cell position; even the parameterless constructor
 * creates a position context, so positionContext is set from the start.
 */
using UnityEngine;


[System.Serializable]
public class StationCharacterData {
	
	public GameObject characterContext;
	public CellPositionContext positionContext; 

	public StationCharacterData() {
		positionContext = new CellPositionContext();
	}

	public StationCharacterData(GameObject contextReference, int col, int row) {
		characterContext = contextReference;
		positionContext = new CellPositionContext(col , row);
	}
}
