/*
 * Serializable snapshot of a train route: node id lists for the path and the stops, plus position
 * and motion state. Both lists start empty.
 */
using System.Collections.Generic;

[System.Serializable]
public class RouteSaveData {
    public List<int> way;
    public List<int> stopNodes;
    public float trainAngle;
    public int lastTownNodeId;
    public int startNodeId;
    public int currentRouteIndex;
    public bool isMoving;
    public float distance;

    public RouteSaveData() {
        way = new List<int>();
        stopNodes = new List<int>();
    }
}
