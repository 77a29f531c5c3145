/*
 * Stands in as an attack target with a fixed direction and no real identity: Id and ParentId are
 * -1, Hp is 1 and no attack offset applies.
 */
using UnityEngine;

public class DummyAttackable : IAttackable {
    private readonly Vector3 _target;
    private readonly Vector3 _direction;
    private readonly IPositionProvider _targetProvider;

    public DummyAttackable(IPositionProvider originProvider, IPositionProvider target) {
        _targetProvider = target;
        // Direction is computed once here, from origin to target; later movement of either
        // provider changes Position but not Direction.
        _direction = (target.Position - originProvider.Position).normalized;
    }

    public DummyAttackable(Vector3 targetPosition, Vector3 targetDirection) {
        _target = targetPosition;
        _direction = targetDirection;
    }

    public float Hp { get { return 1f; } }
    public int Id { get { return -1; } }
    public int ParentId { get { return -1; } }
    public bool IsConnectedToCarriage { get { return false; } }

    public Vector3 Position { get { return _targetProvider != null ? _targetProvider.Position : _target; } }

    public Vector3 AttackOffset { get { return Vector3.zero; } }

    public Vector3 Direction { get { return _direction; } }
}
