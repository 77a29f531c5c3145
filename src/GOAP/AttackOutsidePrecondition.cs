/*
 * Picks a ranged attack for a character that carries a ranged weapon. The target is the given
 * enemy or, if that is missing or dead, the nearest character and then the nearest tactical point
 * in attack range. A living given target not on a carriage is shot at once when the character
 * occupies its current cell, the weapon reaches and the target lies in the cell's sector. In every
 * other surviving case an attack is still returned if the user train reports a shooting point for
 * the character and target.
 */
using UnityEngine;

namespace GOAP {
    public class AttackOutsidePrecondition : BasePrecondition<AttackOutsidePrecondition> {
        private Character _character;
        private IAttackable _enemy;
        
        public static AttackOutsidePrecondition Instantiate(Character character, IAttackable enemy = null) {
            var precondition = Allocate();
            precondition._character = character;
            precondition._enemy = enemy;
            return precondition;
        }
        
        protected override IAction NextActionInternal {
            get {
                if (_character.RangedWeapon == null) {
                    return null;
                }

                var enemy = _enemy;
                // An explicit target already attached to a carriage is left for other
                // preconditions and produces nothing here.
                if (enemy != null && enemy.IsConnectedToCarriage) {
                    return null;
                }

                // A missing or dead target is replaced by a search within AttackRange. Characters
                // are tried before tactical points, and finding neither ends the evaluation.
                if (enemy == null || enemy.Hp <= 0) {
                    var range = _character.AttackRange;
                    enemy = Singleton<CharacterManager>.instance.GetNearestInRange(_character, range, _character.IsEnemy, false);
                    if (enemy == null) {
                        enemy = Singleton<TacticalPointManager>.instance.GetNearestInRange(_character, range);
                        
                    }
                    if (enemy == null) {
                        return null;
                    }
                    var currentCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
                    // The sector test's flag is true only when the found target is off the
                    // carriage and the character is not standing, unlike the explicit-target test,
                    // which depends on standing alone.
                    if (!currentCell.IsInSector(enemy.Position, !enemy.IsConnectedToCarriage && !_character.IsStanding)) {
                        return null;
                    }
                }
                else {
                    var curCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
                    if (curCell.IsOccupied(_character) && PlannerHelper.InWeaponRange(_character, enemy, _character.RangedWeapon) && curCell.IsInSector(enemy.Position, !_character.IsStanding)) {
                        return Planner.RangeAttackAction(_character, enemy);
                    }
                }
                Carriage carriage;
                var shootingPoint = Train.userTrain.FindNearestShootingPoint(_character, enemy, out carriage);
                if (shootingPoint != null) {
                    return Planner.RangeAttackAction(_character, enemy);
                }

                return null;
            }
        }
    }
}
