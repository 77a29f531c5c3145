/*
 * Keeps a character at a cell from which it can shoot an enemy. The character stays and claims its
 * cell, returning null, only when all of these hold: the enemy is within attack range on the
 * ground plane, the character stands centred in a cell it may stay in, and that cell's sector
 * covers the enemy. Otherwise it asks the user train for the nearest shooting point and moves
 * there, unless that point is occupied.
 */
using UnityEngine;

namespace GOAP {
    public class FindEmptyWindowCellPrecondition : BasePrecondition<FindEmptyWindowCellPrecondition> {
        private Character _character;
        private IAttackable _enemy;

        public static FindEmptyWindowCellPrecondition Instantiate(Character character, IAttackable enemy)
        {
            var precondition = SmartObject<FindEmptyWindowCellPrecondition>.Allocate();			
            precondition._character		= character;
            precondition._enemy			= enemy;

            return precondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                float shootingRange = _character.AttackRange;
                Vector3 targetPos = _enemy.Position;
                Vector3 myPos = _character.Position;
                // Height is dropped, so range is measured on the ground plane. For example, attack
                // range 5 with offsets 3 and 4 gives distSqr 25, which is not below 25, so the
                // stay check is skipped.
                Vector3 distVec = myPos - targetPos;
                distVec.y = 0;
                float distSqr = distVec.sqrMagnitude;
                if (distSqr < shootingRange * shootingRange)
                {
                    Cell currentCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
                    Vector3 cellPos = currentCell.Position - _character.Position;
                    cellPos.y = 0;
                    // A horizontal offset under about 0.03 units (squared 0.001) counts as centred
                    // here. This is looser than the 0.0001 squared tolerance used by the move
                    // checks.
                    if (currentCell.CharacterCanStay(_character) && cellPos.sqrMagnitude < 0.001f)
                    {
                        // The second argument is true only when the enemy is off the carriage and
                        // the character is not standing.
                        if (currentCell.IsInSector(targetPos, !_enemy.IsConnectedToCarriage && !_character.IsStanding))
                        {
                            // The cell is claimed only when IsOccupiedByCharacter reports it free,
                            // so repeated evaluations do not claim it again.
                            if (!currentCell.IsOccupiedByCharacter())
                                currentCell.Occupy(_character);
                            return null;
                        }
                    }
                }
                Carriage destCarriage;
                var shootingPoint = Train.userTrain.FindNearestShootingPoint(_character, _enemy, out destCarriage);
                // destCarriage is filled by the out parameter. A point that is occupied for this
                // character, or a missing point, yields null and no move.
                if (shootingPoint != null && !shootingPoint.IsOccupied(_character))
                {
                    var MoveAction = Planner.MoveToCellAction(_character, destCarriage, shootingPoint);
                    return MoveAction;
                }

                return null;
            }
        }
    }
}
