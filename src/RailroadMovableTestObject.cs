/*
 * A lightweight railroad movable carrying only a length and its movement data. Instances come from
 * Instantiate, which takes one from the SmartObject base, sets its length, then Init resets
 * direction, head and movement data. ApplyMovement only records the direction, offset and init
 * flag it is given, which is how RailroadHelper reads a position back after the railroad moves the
 * object.
 */
using UnityEngine;

public class RailroadMovableTestObject : SmartObject<RailroadMovableTestObject>, ICoursable, IDirectionProvider, IMovable, IPositionProvider, IRailroadMovable {
    private float _length;
    private RailroadMovementData _data = new RailroadMovementData();

    public RailroadMovableTestObject() {
    }

    public static RailroadMovableTestObject Instantiate(float length) {
        RailroadMovableTestObject obj = RailroadMovableTestObject.Allocate();
        // Length is set before Init because Init lays out the movement data from _length.
        obj._length = length;
        obj.Init();
        return obj;
    }

    public bool InitPhase { get; set; }
    public RailroadMovementData Data {
        get {
            return _data;
        }
        set {
            _data = value;
        }
    }
    public IRailroadMovable MovableHead { get; set; }
    public Vector3 Direction { get; set; }
    public Vector3 Position { get; set; }
    public void SetPosition(Vector3 position) {
        throw new System.NotImplementedException();
    }
    public void SetDirection(Vector3 direction) {
        throw new System.NotImplementedException();
    }

    public Vector3 LastRailroadOffset { get;  set; }

    public float Length {
        get {
            return _length;
        }
    }
    /// <summary>
    /// Stores the values without moving anything; Position is not changed here.
    /// </summary>
    public void ApplyMovement(ref Vector3 direction, ref Vector3 offset, bool init = false) {
        Direction = direction;
        LastRailroadOffset = offset;
        InitPhase = init;
    }

    public void ResetMoveable() {
        throw new System.NotImplementedException();
    }
    public void Init() {
        // The default base line direction is both stored and passed to Data.Init, so the object's
        // rear-to-front axis runs along it.
        Vector3 direction = Direction = RailroadSegment.DefaultBaseLineDirection;
        MovableHead = null;
        Data.Init(_length, ref direction);
    }
}

/// <summary>
/// Serializable pair of a scene object and a length, so both can be edited in the Unity inspector.
/// </summary>
[System.Serializable]
public class RailroadMovableTestViewObject {
    public GameObject smulationViewObject;
    public float objectLength;
}
