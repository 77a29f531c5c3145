/*
 * Movement stage of a projectile: raycast hits and IDamageable targets found on the way, current
 * position and direction, start point and distance.
 */
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public interface IMovableBlock
    {
        RaycastHit[] HitObjects { get; } 
        IDamageable[] Damageables { get; }

        /// <summary>
        /// Unlike every other member here, these two flags can also be set.
        /// </summary>
        bool MoveComplete { get; set; }
        bool HitComplete { get; set; }
    
        Vector3 Position { get; }
        Vector3 Direction { get; }
        Vector3 OriginPosition { get; }

        float Distance { get; }
    }
}
