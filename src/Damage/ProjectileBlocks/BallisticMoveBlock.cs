/*
 * Moves a projectile along a time-driven ballistic path from its origin and checks each step for
 * collisions. Each step advances the accumulated time, places the projectile at origin plus the
 * path offset minus the accumulated train offset, and derives the direction and step length from
 * the previous position. InitMovement resets the clock.
 */
using UnityEngine;

namespace Damage.ProjectileBlocks
{
	public class BallisticMoveBlock : MoveBlock
	{
		private float _totalTime;

		private Vector3 _lastPosition;

		private Vector3 _trainOffsetPosition;

		public override bool ReachedMaxDistance
		{
			get
			{
				// MaxDistance shrinks by each step's length, so this is true only after travel has
				// gone 100 units past the starting budget.
				return base.MaxDistance <= -100f;
			}
		}

		public BallisticMoveBlock()
		{
		}

		protected override void MoveNextInternal(float dTime, Vector3 trainVelocity, int hitMask)
		{
			if (!base.MoveComplete)
			{
				_lastPosition = base.Position;
				// At a coefficient of 1 no offset builds up. At 1.5, half of trainVelocity is
				// added on every call, and dTime does not scale it.
				float offsetCoefficient = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.projRelativeTrainSpeedCoefficient - 1f;
				_trainOffsetPosition += trainVelocity * offsetCoefficient;
				_totalTime += dTime;
				Vector3 positionByTime = MathHelper.GetPositionByTime(base.Speed, _totalTime, originDirection, originAngle);
				base.Position = base.OriginPosition + positionByTime - _trainOffsetPosition;
				base.Direction = (base.Position - _lastPosition).normalized;
				base.Distance = (base.Position - _lastPosition).magnitude;
				base.MaxDistance -= base.Distance;
				RaycastHit[] hits;
				// The cast covers 1.5 times the step length, so a step of 2 checks 3 units.
				base.Damageables = Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics.CheckForCollision(base.Distance + base.Distance / 2f, base.Direction, base.Position, base.OriginPosition, hitMask, out hits);
				base.HitObjects = hits;
				// Movement stops at the first hit object or damageable. Later calls do nothing.
				base.MoveComplete = (base.HitObjects != null && base.HitObjects.Length > 0) || (base.Damageables != null && base.Damageables.Length > 0);
			}
		}

		public override void InitMovement(Vector3 position, Vector3 direction)
		{
			_totalTime = 0f;
			base.InitMovement(position, direction);
		}

		public override void AdjustRotation(Vector3 parentPos, Quaternion rotation)
		{
			// Re-anchors the origin and rotates the launch direction. _totalTime is not reset, so
			// the path carries on from the current time.
			base.OriginPosition = parentPos;
			originDirection = rotation * originDirection;
		}
	}
}
