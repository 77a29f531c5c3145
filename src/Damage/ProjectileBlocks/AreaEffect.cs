/*
 * Applies the effect and damage to everything overlapping a sphere of Radius around Position, then
 * counts characters whose hit points went from positive to zero to unlock multi-kill achievements.
 */
using System.Collections.Generic;
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class AreaEffect : EffectBlock
    {
        protected override void ApplyEffect()
        {
            RaycastHit[] damageables;
            IDamageable[] overlapped = Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics.CheckAreaOverlap(Radius, Position, Vector3.zero, ProjectileMaskProvider.DamageAllMask, out damageables);
            // A null overlap result ends the call with no damage and no achievement check.
            if (overlapped == null)
            {
                return;
            }

            // Living characters are recorded before damage so that only those alive beforehand can
            // count as kills.
            List<Character> killableObjects = new List<Character>();
            foreach (var damageable in overlapped)
            {
                Character character = damageable as Character;
                if (character != null && character.Hp > 0f)
                {
                    killableObjects.Add(character);
                }
            }
            
            for (int i = 0; i < overlapped.Length; i++)
            {
                // Each target accepts the effect before any damage is applied.
                overlapped[i].AcceptEffect(this);
            }

            DamageBlock.ApplyDamage(Position, overlapped);
            
            int killedCharactersCount = 0;
            foreach (var killableObject in killableObjects)
            {
                if (MathHelper.IsZero(killableObject.Hp))
                {
                    killedCharactersCount++;
                }
            }
            
            // The counts must match exactly: two kills unlock the double kill, three the triple,
            // and four or more unlock neither here.
            if (killedCharactersCount == 2)
            {
                SALManager.UnlockAchievement(EAchievement.ACTION_DOUBLE_KILL);
            }
            
            if (killedCharactersCount == 3)
            {
                SALManager.UnlockAchievement(EAchievement.ACTION_TRIPPLE_KILL);
            }
        }
    }
}
