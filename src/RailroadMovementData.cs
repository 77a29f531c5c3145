/*
 * Holds the state of one movable on a railroad: railroad and segment ids, distance passed, and
 * positions and vectors of its rear, centre and front. Init resets every id to -1 and lays the
 * object out from the origin along a given direction, and the constructor runs it with the
 * supplied or default values.
 */
using UnityEngine;

public class RailroadMovementData {
    public RailroadMovementData(float length = 0f, Vector3 direction = default(Vector3)) {
        Init(length, ref direction);
    }
    public float RailroadOffset { get; set; }
    public Vector3 RailroadPosition { get; set; }
    public Vector3 RailroadFrontPosition { get; set; }
    public Vector3 RailroadRearPosition { get; set; }
    public Vector3 RailroadFrontVector { get; set; }
    public Vector3 RailroadVector { get; set; }
    public Vector3 RailroadRearVector { get; set; }
    public float PassedForCurrentSegment { get; set; }
    public int RearSegmentId { get; set; }
    public int SegmentId { get; set; }
    public int FrontSegmentId { get; set; }
    public int RailroadId { get; set; }

    public void Init(float length, ref Vector3 direction) {
        // -1 marks that the object is not yet on any railroad or segment.
        RailroadId = -1;
        int illegalIndex = -1;
        RearSegmentId = illegalIndex;
        SegmentId = illegalIndex;
        FrontSegmentId = illegalIndex;
        PassedForCurrentSegment = 0;
		RailroadRearPosition = Vector3.zero;
		// With length 4 and direction (0, 0, 1): rear (0, 0, 0), front (0, 0, 4), centre (0, 0, 2)
		// and offset 2.
		RailroadFrontPosition = RailroadRearPosition + length * direction;
		float halfLength = 0.5f * length;
        RailroadPosition = RailroadRearPosition + halfLength * direction;
        RailroadOffset = halfLength;
    }
}
