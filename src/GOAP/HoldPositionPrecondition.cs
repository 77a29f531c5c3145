/*
 * Picks an attack on the nearest enemy without moving the character. An enemy in the same carriage
 * is chosen first; otherwise any enemy within attack range is used. Targets off the train or
 * beyond melee range get a ranged attack, if a ranged weapon reaches them. Close targets on the
 * train get a melee attack.
 */
using UnityEngine;

namespace GOAP {
	public class HoldPositionPrecondition : BasePrecondition<HoldPositionPrecondition> {
		private Character _character;
		/// <summary>
		/// When true, the ranged branch is skipped, and targets that only a ranged attack could
		/// reach produce no action.
		/// </summary>
		private bool _meleeOnly;

		public static HoldPositionPrecondition 	Instantiate	(Character character, bool meleeOnly = false){
			var precondition = SmartObject<HoldPositionPrecondition>.Allocate();	
			precondition._character		= character;		
			precondition._meleeOnly		= meleeOnly;

			return precondition;
		}

		protected override IAction NextActionInternal {
			get {
				float shootingRange = _character.AttackRange;
				// An enemy in the carriage takes priority even if it is beyond shooting range. The
				// distance checks below may then reject it.
				var enemy = Singleton<CharacterManager>.instance.GetNearestEnemyInCarriage(_character);
				if (enemy == null) {
					enemy = Singleton<CharacterManager>.instance.GetNearestEnemyInRange(_character, shootingRange);
                    if (enemy == null)
                        return null;
				}

                var meleeAttackRange = _character.MeleeAttackRange;
                float distSqr = Vector3.SqrMagnitude(_character.Position - enemy.Position);
                // Check for target in train first
                var targetConnectedToTrain = enemy.IsConnectedToCarriage;
                // Entered for any target off the train, or on the train but beyond melee range.
                // For example, melee range 1.5 and distance 2 give 4 > 2.25.
                if (!targetConnectedToTrain || distSqr > meleeAttackRange*meleeAttackRange ){
				    if (!_meleeOnly) { // if meleeOnly, do not use ranged attack yet (when out of train)
                        if (_character.RangedWeapon != null && distSqr <= shootingRange * shootingRange) {
					    	
						    // The attack ends when the enemy dies. A rotation precondition and
						    // then a shot delay precondition are queued, in that order, before it
						    // fires.
						    var attack = RangeAttack.Instantiate(_character, enemy);
						    attack.AddCondition( IsDeadCondition.Instantiate(enemy));
						    attack.EnqueuePrecondition( RotatePrecondition.Instantiate(_character, enemy));		
						    attack.EnqueuePrecondition( ShotDelayPrecondition.Instantiate(_character, EWeapon.PrimaryWeapon));
						    return attack;
                        }
                        // Returning here keeps out-of-range targets from reaching the melee
                        // branch, which could not accept them anyway.
                        return null;
                    }
                }

                if (targetConnectedToTrain && _character.MeleeWeapon != null && distSqr <= meleeAttackRange * meleeAttackRange) {

                    var attack = MeleeAttack.Instantiate(_character, enemy);
                    attack.AddCondition( IsDeadCondition.Instantiate(enemy));
                    // Rotation is queued only when the enemy's parent id is not -1.
                    if( enemy.ParentId != -1)
                        attack.EnqueuePrecondition(RotatePrecondition.Instantiate(_character, enemy));
                    return attack;
                }

				return null;
			}
		}
	}
}
