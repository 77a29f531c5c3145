/*
 * Moves a projectile in a straight line: each tick casts along the step for collisions from the
 * position before the step, then advances, and stops moving once anything is hit.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    /// <summary>
    /// Делает шаг для проджекта и проверяет на коллизию.
    /// </summary>
    public class DirectMoveBlock : MoveBlock
    {
        public DirectMoveBlock()
            : base()
        {
        }

        protected override void MoveNextInternal(float dTime, Vector3 offset, int hitMask)
        {
            //выставляет hit и direction
            if (!MoveComplete)
            {
                // The step is velocity times time; a speed of 50 and dTime of 0.02 gives a step of
                // length 1.
                Vector3 nextPosOfProjectile = SpeedVector * dTime;
                // A zero speed keeps the previous direction instead of normalising a zero vector.
                if (SpeedVector.sqrMagnitude > 0f)
                {
                    Direction = SpeedVector.normalized;
                }
                // Only the cast length is capped by the remaining range; Position below still
                // advances by the full step.
                Distance = Mathf.Clamp(nextPosOfProjectile.magnitude, 0f, MaxDistance);
                RaycastHit[] HitInfos;
                Damageables = Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics.CheckForCollision(Distance, Direction, Position, OriginPosition, hitMask, out HitInfos);
                Position = Position + nextPosOfProjectile;
                // The range counts down by the cast length; once it reaches 0, later casts have
                // zero length.
                MaxDistance -= Distance;
                HitObjects = HitInfos;
                MoveComplete = (HitObjects != null && HitObjects.Length > 0) || (Damageables != null && Damageables.Length > 0);
            }
        }
    }
}
