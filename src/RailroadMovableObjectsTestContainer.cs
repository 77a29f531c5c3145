/*
 * Holds an ordered list of railroad movables and a gap value behind the
 * IRailroadMovableObjectsContainable interface. Objects are appended with AddMovable and dropped
 * together by Reset, which also sets a new gap. The init flag starts false and becomes true
 * through OnInitAccomplished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RailroadMovableObjectsTestContainer : IRailroadMovableObjectsContainable {
    private float _objectGap;
    private List<IRailroadMovable> _objects = new List<IRailroadMovable>();

    public RailroadMovableObjectsTestContainer(float objectGap) {
        _objectGap = objectGap;
        IsInitAccomplished = false;
    }
    /// <summary>
    /// Passes the index straight to the list, so an out-of-range index throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public IRailroadMovable this[int i] {
        get {
            return _objects[i];
        }
    }
    public int Count {
        get {
            return _objects.Count;
        }
    }
    public float ObjectGap {
        get {
            return _objectGap;
        }
        set {
            _objectGap = value;
        }
    }
    public void OnInitAccomplished() {
        IsInitAccomplished = true;
    }
    public bool IsInitAccomplished { get; set; }

    public void AddMovable(IRailroadMovable movable) {
        _objects.Add(movable);
    }
    /// <summary>
    /// Clears all movables and replaces the gap in one call.
    /// </summary>
    public void Reset(float gap) {
        _objects.Clear();
        _objectGap = gap;
    }
    public void ResetMoveables() {
        throw new NotImplementedException();
    }
}
