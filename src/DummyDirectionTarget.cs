/*
 * A settable holder for a position and a direction; Direction stays the zero vector until
 * SetDirection is called.
 */
using UnityEngine;

public class DummyDirectionTarget : ICoursable, IMovable {
    public DummyDirectionTarget(Vector3 position) {
        Position = position;
    }

    public void SetPosition(Vector3 position) {
        Position = position;
    }

    public void SetDirection(Vector3 direction) {
        Direction = direction;
    }

    public Vector3 Position { get; private set; }
    public Vector3 Direction { get; private set; }
}
