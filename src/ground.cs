/*
 * Ground represents a click, hover, drag or hit on open terrain. Each entry point that receives a
 * position stores it in HitPoint before dispatching, so visitors read the clicked spot through
 * Position. Ground also owns the point targets made by CreateDummyTarget. Each Update moves every
 * such target by the velocity of the user train's carriage nearest to it. Damage, evasion and
 * SetPosition calls do nothing, and Hp is float.MaxValue.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A point target with id -1, no parent carriage and unlimited Hp, moved only through
/// AdvancePosition.
/// </summary>
public class GroundTarget : IAttackable, ICoursable, IDirectionProvider, IPositionProvider
{
	private Vector3 _lastPosition;

	public GroundTarget(Vector3 initialPosition)
	{
		Position = initialPosition;
		Direction = Vector3.forward;
	}

    public Vector3 Position { get; private set; }

    public Vector3 Direction { get; private set; }

	public float Hp { get { return float.MaxValue; } }

    public int Id { get { return -1; } }

    public int ParentId { get { return -1; } }

    public bool IsConnectedToCarriage { get { return false; } }

    public Vector3 AttackOffset { get { return Vector3.zero; } }

    public void AdvancePosition(Vector3 offset)
	{
		// Draws a yellow post and a heading line in the Scene view for debugging.
		Debug.DrawRay(Position, Vector3.up * 5f, Color.yellow);
		Debug.DrawRay(Position + Vector3.up * 5f, Direction * 2f, Color.yellow);
		_lastPosition = Position;
		Position += offset;
		// Direction changes only on a nonzero move, so a zero offset keeps the last heading, which
		// starts as forward.
		if (Vector3.SqrMagnitude(Position - _lastPosition) > 0f)
		{
			Direction = (Position - _lastPosition).normalized;
		}
	}

	public void Destroy() { }
}

public class Ground : IDraggable, IHoverable, IVisitable, IDamageable, ICoursable, IDirectionProvider, IMovable, IPositionProvider, IInteractable, ISelectable
{
	private readonly List<GroundTarget> _dummyTargets;

	public Ground()
	{
		_dummyTargets = new List<GroundTarget>();
	}

	public Vector3 HitPoint { get; private set; }

	public float Hp
	{
		get { return float.MaxValue; }
	}

	public float BaseHp { get { return float.MaxValue; } }

	public Vector3 Position
	{
		get { return HitPoint; }
	}

	public Vector3 Direction
	{
		get { return Vector3.forward; }
	}

	public object Parent
	{
		get { return this; }
	}

	public bool IsDraggable
	{
		get { return true; }
	}

	public bool IsDragged
	{
		get { return false; }
	}

	public GroundTarget CreateDummyTarget(Vector3 point)
	{
		var result = new GroundTarget(point);
		_dummyTargets.Add(result);
		return result;
	}

	/// <summary>
	/// Null or unknown targets are ignored, and a released target is no longer advanced by Update.
	/// </summary>
	public void ReleaseTarget(GroundTarget target)
	{
		if (target != null && _dummyTargets.Contains(target))
		{
			_dummyTargets.Remove(target);
		}
	}

	public void Update()
	{
		// No target moves without a user train.
		if (Train.userTrain != null)
		{
			for (int i = 0, count = _dummyTargets.Count; i < count; i++)
			{
				var target = _dummyTargets[i];
				if (target != null)
				{
					var carriage = Train.userTrain.FindNearestCarriage(target.Position);
					// The step is the carriage Velocity times Time.timeScale per call, so with a
					// timeScale of 0 the targets hold still.
					var distance = carriage.Velocity * Time.timeScale;
					target.AdvancePosition(distance);
				}
			}
		}
	}

	public void Accept(IVisitor visitor, Vector3 hitPoint)
	{
		// Stored before dispatch so the visitor can read the spot through Position.
		HitPoint = hitPoint;
		visitor.Visit(this);
	}

	public void CheckPenetration(IPenetrableVisitor projectile)
	{
		projectile.Visit(this);
	}

	public void AcceptProjectile(IDamageableVisitor projectile)
	{
		projectile.Visit(this);
	}

	public void AcceptEffect(IEffectVisitor effect)
	{
		effect.EffectVisit(this);
	}

    public void AcceptDamage(float damage, bool isCritical, Vector3 contactPoint = new Vector3(), ExpReceiver receiver = null)
    {
    }

    public void Evade()
    {
    }

	public void DragStart(IDragVisitor visitor, Vector3 hitPoint)
	{
		if (visitor != null)
		{
			visitor.DragStart(this, hitPoint);
		}
	}

	public void Drag(IDragVisitor visitor, Vector3 hitPoint)
	{
		visitor.Drag(this, hitPoint);
	}

	public void DragEnd(IDragVisitor visitor, Vector3 hitPoint)
	{
		visitor.DragEnd(this, hitPoint);
	}

	public void SetPosition(Vector3 position)
	{
	}

	public void SetDirection(Vector3 direction)
	{
	}

	public void Action(IActionVisitor actionVisitor, InputOptions inputOptions)
	{
		actionVisitor.Interact(this);
	}

	public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions)
	{
		// Selection, like hover, refreshes HitPoint from the input options first.
		HitPoint = inputOptions.hitPosition;
		selectionVisitor.Select(this);
	}

	public void HoverStart(IHoverVisitor visitor)
	{
		visitor.HoverStart(this);
	}

	public void Hover(IHoverVisitor visitor, InputOptions options)
	{
		HitPoint = options.hitPosition;
		visitor.Hover(this);
	}

	public void HoverEnd(IHoverVisitor visitor)
	{
		visitor.HoverEnd(this);
	}

	public void Destroy()
	{
		// GroundTarget.Destroy does nothing, so in effect this only empties the list.
		foreach (var target in _dummyTargets)
		{
			target.Destroy();
		}
		_dummyTargets.Clear();
	}
}
