/*
 * Supplies a position, fixed at construction, to anything that needs an IPositionProvider.
 */
using UnityEngine;

public class DummyPositionTarget : IPositionProvider {
    private readonly Vector3 _position;

    public DummyPositionTarget(Vector3 position) {
        _position = position;
    }

    public Vector3 Position { get { return _position; } }
}
