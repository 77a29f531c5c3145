/*
 * Gives an attack target one direction-length step ahead of a character, frozen at construction,
 * with 100 Hp and id -1, and marked as connected to a carriage.
 */
using UnityEngine;

public class DummyAttackableTarget : IAttackable {
    private readonly Vector3 _position;

    public DummyAttackableTarget(Character character) {
        _position = character.Position + character.Direction;
        Direction = character.Direction;
    }

    public Vector3 Position { get { return _position; } }

    public float Hp { get { return 100; } }
    public int Id { get { return -1; } }
    public int ParentId { get { return -1; } }
    public bool IsConnectedToCarriage { get { return true; } }

    public Vector3 AttackOffset { get { return Vector3.zero; } }

    public Vector3 Direction { get; private set; }
}
